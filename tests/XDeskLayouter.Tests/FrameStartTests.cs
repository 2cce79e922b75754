namespace torneTec.Visualization.Layouter.Tests
{
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameStartTests(FrameFixture frame)
    {
        [Fact]
        public void StartLoadsComponentAndCreateNewLayoutWritesOpenLayout()
        {
            frame.Run(() =>
            {
                Assert.IsType<XDeskLayouter>(frame.Host.Component);
                Assert.NotNull(frame.Host.ExperimentSupport);
                Assert.Equal(0, frame.StartErrors);
                LayoutDocument layout = frame.CreateLayout();
                Assert.Matches("^Layout[0-9]+$", layout.Title);
                Assert.True(layout.IsOpen);
                Assert.True(File.Exists(Path.Combine(frame.StorageFolder, layout.Title + ".lay")));
            });
        }
    }
}
