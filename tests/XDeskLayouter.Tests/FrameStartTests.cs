/*
 * Checks the frame's start and the plug-in's link to the project manager. After start the
 * component must be loaded with no start errors, and a new layout gets a numbered "Layout" title,
 * is open and has a .lay file in the storage folder.
 */
using System.Runtime.InteropServices.ComTypes;
using torneTec.ProjectExperimentInternalLib5;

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

        [Fact]
        public void ProjectManagerEventsAreAdvisedAgainAfterDisconnectAndConnect()
        {
            frame.Run(() =>
            {
                // The project manager's connection point is looked up by the GUID of the events
                // interface, and exactly one ProjectExperimentEvents sink must be advised on it.
                Guid guid = typeof(IDSProjectManagerEvents).GUID;
                ((IConnectionPointContainer)frame.Host.ProjectManager).FindConnectionPoint(ref guid, out IConnectionPoint point);
                ProjectExperimentEvents events = Assert.Single(((DSConnectionPoint)point).GetSinks<ProjectExperimentEvents>());
                events.Disconnect();
                Assert.Empty(((DSConnectionPoint)point).GetSinks<ProjectExperimentEvents>());
                // Connecting again must advise the same sink object, not a new one.
                events.Connect();
                Assert.Same(events, Assert.Single(((DSConnectionPoint)point).GetSinks<ProjectExperimentEvents>()));
            });
        }
    }
}
