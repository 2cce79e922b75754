/*
 * Each test runs its steps on the frame's UI thread through frame.Run and starts from a fresh
 * layout made by CreateLayout. It adds instruments with FrameFixture.AddInstrument, connects them
 * with frame.Connect, then drives a command, menu or handler and compares
 * FrameFixture.Connections, the ";"-joined serialization paths. Persistence is checked with
 * frame.Reopen, which saves, closes and reopens the file and returns a new document. Export,
 * import and conversion steps run inside an AutomationFlag(true) scope, and non-public handlers
 * and fields are reached through reflection. All tests share one frame through the collection, so
 * settings such as the auto-select toggle are restored before a test ends.
 */
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.XDeskFrame;
using AutomationFlag = torneTec.Common.Automation.AutomationFlag;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The connection jobs (connect, connection files, mappings, data sources, platform mapping), driven through the
    /// frame stand-in with its demo variables.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameConnectionJobsTests(FrameFixture frame)
    {
        /// <summary>
        /// The device part before "://" is what the platform tests replace, and the conversion
        /// tests expect this path prefixed with "mapping:".
        /// </summary>
        private const string Speed = "Platform1://Model Root/Signals/Speed";

        [Fact]
        public void VariableDroppedOnInstrumentStaysConnectedAfterCloseAndOpen()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                ContainerWindow window = layout.InstrumentContainerInternal.ContainerWindow;
                // The drop carries the path as variable information, in the same format the
                // variable browser puts on the clipboard.
                DataObject data = new DataObject();
                data.SetData(ClipboardDataFormats.VariableInformation, Speed);
                // DragEventArgs takes screen coordinates, so client point (40,40) is converted
                // first; it lies inside the instrument's rectangle x 20..120, y 20..70.
                System.Drawing.Point point = window.PointToScreen(new System.Drawing.Point(40, 40));
                // Invokes the window's non-public OnDragDrop directly, so no real drag and drop
                // with the mouse is needed.
                typeof(ContainerWindow).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(window, new object[] { new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
                Assert.Equal(Speed, FrameFixture.Connections(instrument));
                // Reopen returns a new LayoutDocument, so the instrument is looked up again in it
                // by name.
                IInstrumentCore reopened = frame.Reopen(layout).InstrumentContainerInternal.GetInstrument(instrument.Name);
                // Beyond the path comparison at the next line, this requires the reloaded
                // connection to have an OriginalElement.
                Assert.NotNull(((IConnectableInstrument)reopened).ConnectionObject.ConnectedVariables.Single().OriginalElement);
                Assert.Equal(Speed, FrameFixture.Connections(reopened));
            });
        }

        [Fact]
        public void SelectedInstrumentSelectsItsVariableInVariableBrowserOnlyWhenAutoSelectIsOn()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                frame.Connect(instrument, Speed);
                // Find with searchAllChildren true matches nodes whose Name equals the path;
                // Single requires exactly one such node in the whole tree.
                TreeNode speed = frame.Host.MainWindow.VariableBrowser.Nodes.Find(Speed, true).Single();
                FrameFixture.Select(layout, instrument);
                // While auto-select is off, selecting the instrument must leave the node without
                // the highlight color.
                Assert.NotEqual(System.Drawing.SystemColors.Highlight, speed.BackColor);
                // The command toggles the setting, so running it again in the finally block turns
                // it back off for the other tests that share the frame.
                Assert.True(frame.Host.ExecuteCommand("Layouter.AutoSelectVariablesInVariableBrowser"));
                try
                {
                    // The selection is made again after the toggle, because only a selection
                    // change with auto-select on is expected to highlight the node.
                    FrameFixture.Select(layout, instrument);
                    Assert.Equal(System.Drawing.SystemColors.Highlight, speed.BackColor);
                }
                finally
                {
                    frame.Host.ExecuteCommand("Layouter.AutoSelectVariablesInVariableBrowser");
                }
            });
        }

        [Fact]
        public void ImportConnectionsRestoresExportedConnection()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                frame.Connect(instrument, Speed);
                // The .conx file goes one folder above the experiment storage folder and is named
                // after the layout title.
                string file = Path.Combine(Path.GetDirectoryName(frame.StorageFolder), layout.Title + ".conx");
                using (new AutomationFlag(true))
                {
                    frame.Host.ExecuteCommand("Layouter.ExportConnections", file);
                    // Reconnecting to another variable between export and import means the final
                    // assertion can only pass if the import restored Speed.
                    frame.Connect(instrument, "Platform1://Model Root/Parameters/Gain");
                    frame.Host.ExecuteCommand("Layouter.ImportConnections", file);
                }

                Assert.Equal(Speed, FrameFixture.Connections(instrument));
            });
        }

        [Fact]
        public void ReplaceVariablesActiveLayoutTurnsConnectionsIntoMappings()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                frame.Connect(instrument, Speed);
                Assert.True(frame.Host.ExecuteCommand("Layouter.ReplaceVariablesActiveLayout"));
                // Single requires the conversion to replace the connected variable rather than add
                // a mapping beside it.
                IVariablePathSerialization variable = (IVariablePathSerialization)((IConnectableInstrument)instrument).ConnectionObject.ConnectedVariables.Single();
                Assert.True(variable.IsMappingVariableInfo);
                Assert.Equal("mapping:" + Speed, variable.CurrentVariableSerializationPath);
            });
        }

        [Fact]
        public void ReplaceVariablesInOpenAndExperimentLayoutsReportsSuccess()
        {
            frame.Run(() =>
            {
                // ToList copies the layouts first, because closing them changes the collection;
                // afterwards only the new layout is open for ConvertVariablesOpenLayouts.
                foreach (LayoutDocument other in frame.Layouts.ToList())
                {
                    other.Close(false);
                }

                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                LayoutDocumentManager documents = (LayoutDocumentManager)((IXDeskLayouter)frame.Host.Component).DocumentManager;
                using (new AutomationFlag(true))
                {
                    frame.Connect(instrument, Speed);
                    Assert.True(new ConnectionConverter().ConvertVariablesOpenLayouts(documents));
                    // Connecting again gives the experiment conversion a plain path to convert;
                    // the final assertion still expects a single mapping path.
                    frame.Connect(instrument, Speed);
                    // The experiment conversion is given the layout by its file name, not by its
                    // document.
                    Assert.True(new ConnectionConverter().ConvertVariablesExperiment(documents, new[] { layout.FileName }));
                }

                Assert.Equal("mapping:" + Speed, FrameFixture.Connections(instrument));
            });
        }

        [Fact]
        public void SwitchDataSourceFromTabMenuSwitchesInstruments()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                frame.Connect(instrument, Speed);
                // The layout's workbook tab is reached through the host's document entry that
                // holds this layout.
                WorkbookTab tab = (WorkbookTab)frame.Host.Documents.Single(d => d.Document == layout).WorkbookTab;
                // OnMenuOpening is called first, as opening the menu would, before its items are
                // searched.
                tab.OnMenuOpening();
                // Buttons flattens the submenus, and exactly one button must have the caption
                // "Measurement1".
                Buttons(tab.Items).Single(b => b.Caption == "Measurement1").OnExecuted();
                Assert.Equal("Measurement1", ((IConnectableInstrument)instrument).ConnectionObject.DataSource);
                // Switching the data source must also mark the layout as changed.
                Assert.True(layout.Dirty);
            });
        }

        [Fact]
        public void UnassignedPlatformIsDetectedOnOpenAndReplacementApplied()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // The layout is saved with a connection to "OldPlatform", which the reopened
                // layout must report as unassigned.
                frame.Connect(FrameFixture.AddInstrument(layout), "OldPlatform://Model Root/Signals/Torque");
                layout = frame.Reopen(layout);
                Assert.True(PlatformMapping.Instance.UnassignedPlatformsForLayout(layout));
                Assert.True(frame.Host.QueryCommandState("Layouter.AssignPlatforms").IsEnabled);
                ((IVaDeviceNameReplacement)frame.Host.VariableAccess).SetTargetDeviceName("OldPlatform", "Platform1");
                // The replacement OldPlatform to Platform1 is set on the variable access first;
                // then the non-public handler is invoked with the titles of the layouts to
                // resolve.
                typeof(PlatformMapping).GetMethod("PlatformMapping_ApplyResolvePlatform", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(PlatformMapping.Instance, new object[] { new[] { layout.Title } });
                Assert.Equal("Platform1://Model Root/Signals/Torque", FrameFixture.Connections(layout.InstrumentContainerInternal.ToplevelInstruments.Cast<IInstrumentCore>().Single()));
                Assert.False(PlatformMapping.Instance.UnassignedPlatformsForLayout(layout));
            });
        }

        [Fact]
        public void PlatformOfTwoLayoutsStaysUnassignedWhenOnlyTheFirstLayoutNoLongerMissesIt()
        {
            frame.Run(() =>
            {
                LayoutDocument first = frame.CreateLayout();
                frame.Connect(FrameFixture.AddInstrument(first), "LostPlatform://Model Root/Signals/Torque");
                // Reopening registers the layout's missing platform; the second layout below also
                // misses "LostPlatform", with another signal.
                first = frame.Reopen(first);
                LayoutDocument second = frame.CreateLayout();
                frame.Connect(FrameFixture.AddInstrument(second), "LostPlatform://Model Root/Signals/Speed");
                frame.Reopen(second);
                // The private platformInfo is read to reach the accessor that the first layout
                // registered for its missing platform.
                FieldInfo platformInfo = typeof(PlatformMapping).GetField("platformInfo", BindingFlags.Instance | BindingFlags.NonPublic);
                // LayoutToMissingPlatforms is keyed by layout title and then by platform name; the
                // first layout has exactly one accessor for "LostPlatform".
                IVaVariableAccessor accessor = ((PlatformItemInfo)platformInfo.GetValue(PlatformMapping.Instance)).LayoutToMissingPlatforms[first.Title]["LostPlatform"].VariableAccessors.Single();
                ((IVaVariableAccessorModification)accessor).SwitchDevice("Platform1");
                // After its only accessor switched device, the first layout no longer has
                // unassigned platforms.
                Assert.False(PlatformMapping.Instance.UnassignedPlatformsForLayout(first));
                FieldInfo missingDevices = typeof(PlatformMapping).GetField("missingDevices", BindingFlags.Instance | BindingFlags.NonPublic);
                // The platform still stays in the private missingDevices, because the second
                // layout keeps using it.
                Assert.Contains("LostPlatform", ((Dictionary<string, PlatformItem>)missingDevices.GetValue(PlatformMapping.Instance)).Keys);
            });
        }

        [Fact]
        public void DeleteInvalidConnectionsRemovesThoseOfGroupedInstruments()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // The x positions 20, 140 and 260 keep the 100-wide rectangles apart from each
                // other.
                InstrumentCore gauge = FrameFixture.AddInstrument(layout, "Gauge", 20);
                InstrumentCore slider = FrameFixture.AddInstrument(layout, "Slider", 140);
                InstrumentCore display = FrameFixture.AddInstrument(layout, "Display", 260);
                frame.Connect(gauge, Speed);
                // Per the expected result, the Platform8 and Platform9 paths count as invalid
                // connections, while Speed stays valid.
                frame.Connect(slider, "Platform8://X/Y");
                frame.Connect(display, "Platform9://A/B");
                // Display is grouped with a fourth, unconnected instrument at 380, so its invalid
                // connection sits inside a group.
                layout.InstrumentContainerInternal.GroupInstruments(new[] { display, FrameFixture.AddInstrument(layout, "Display", 380) });
                frame.Host.ExecuteCommand("Layouter.DeleteInvalidConnections");
                // Expected: gauge keeps Speed, while slider and display end with no connections,
                // which Connections joins to an empty string.
                Assert.Equal(new[] { Speed, string.Empty, string.Empty }, new[] { gauge, slider, display }.Select(FrameFixture.Connections));
            });
        }

        /// <summary>
        /// Flattens a menu depth-first and in entry order: submenus are expanded recursively,
        /// buttons are returned, and other kinds of entries are dropped.
        /// </summary>
        private static IEnumerable<MenuButton> Buttons(MenuItems menu)
        {
            return menu.Entries.SelectMany(e => e.Entry is MenuItems submenu ? Buttons(submenu) : e.Entry is MenuButton button ? new[] { button } : Enumerable.Empty<MenuButton>());
        }
    }
}
