using torneTec.XDeskFrame;

namespace torneTec.Visualization.Layouter.Tests
{
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameStartTests
    {
        [Fact]
        public void StartLoadsComponentAndCreateNewLayoutWritesOpenLayout()
        {
            string projectFolder = Path.Combine(Path.GetTempPath(), "XDeskFrameStart" + Guid.NewGuid().ToString("N"));
            FrameHost host = new FrameHost();
            host.Log.Unattended = true;
            host.Start(projectFolder);

            Assert.True(host.ExecuteCommand("Layouter.ProjectExperiment.CreateNewLayout"));

            LayoutDocument layout = Assert.Single(host.Documents.Select(d => d.Document).OfType<LayoutDocument>());
            Assert.Equal("Layout1", layout.Title);
            Assert.True(layout.IsOpen);
            Assert.True(File.Exists(Path.Combine(host.ProjectManager.ActiveExperiment.StorageFolder, "Layout1.lay")));
            Assert.Equal(0, host.ErrorCount);
        }
    }
}
