/*
 * Tests open layouts through frame commands and check the .lay file in the experiment storage
 * folder, the title, the dirty flag and the instruments. Export writes a layout to a .lay file one
 * folder above the storage folder through the layout's own command, and the import and
 * linked-import tests read that file back. Instruments sums up a layout as "Type@X" strings, so
 * the results of reopen, copy and import can be compared. The navigator's tree, its context menu
 * and other non-public members are reached through reflection, and some commands run inside an
 * AutomationFlag(true) scope.
 */
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using torneTec.Visualization.Navigator;
using AutomationFlag = torneTec.Common.Automation.AutomationFlag;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The layout jobs of the plug-in (create, save, close/open, rename, copy, remove, export/import, linked layouts,
    /// lock), driven through the frame stand-in.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameLayoutJobsTests(FrameFixture frame)
    {
        [Fact]
        public void CreateLayoutWritesFileAndListsItInLayoutNavigator()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // A new layout is already saved as "<title>.lay" in the storage folder.
                Assert.True(File.Exists(Path.Combine(frame.StorageFolder, layout.Title + ".lay")));
                Assert.Contains(Nodes(LayoutNavigatorAccess.Instance.LayoutNavigator.Nodes), n => n.Text == layout.Title);
            });
        }

        [Fact]
        public void SaveLayoutWritesChangesAndClearsDirty()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // The bytes before the change are kept so the save can be shown to have rewritten
                // the file.
                byte[] before = File.ReadAllBytes(layout.FileName);
                layout.Description = "saved description";
                Assert.True(frame.Host.ExecuteCommand("Layouter.SaveLayout"));
                Assert.False(layout.Dirty);
                Assert.NotEqual(before, File.ReadAllBytes(layout.FileName));
            });
        }

        [Fact]
        public void CloseAndOpenBringsInstrumentsBack()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                FrameFixture.AddInstrument(layout, "Display", 20);
                FrameFixture.AddInstrument(layout, "Gauge", 200);
                // The reopened layout must list "Display@20" and then "Gauge@200", in the order
                // they were created.
                Assert.Equal(new[] { "Display@20", "Gauge@200" }, Instruments(frame.Reopen(layout)));
            });
        }

        [Fact]
        public void RenameLayoutRenamesFile()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                string oldFile = layout.FileName;
                string newName = "Renamed" + layout.Title;
                using (new AutomationFlag(true))
                {
                    // The command takes the old title and the new title as its parameters.
                    frame.Host.ExecuteCommand("Layouter.RenameLayout", layout.Title, newName);
                }

                Assert.Equal(newName, layout.Title);
                Assert.False(File.Exists(oldFile));
                Assert.True(File.Exists(Path.Combine(frame.StorageFolder, newName + ".lay")));
            });
        }

        [Fact]
        public void RenameLayoutToNameWithSpacesNamesFileAsTitle()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                string newName = "Spaced" + layout.Title;
                ((LayoutProperties)layout.Properties).Name = " " + newName + " ";
                Assert.Equal(newName, layout.Title);
                Assert.Equal(Path.Combine(frame.StorageFolder, newName + ".lay"), layout.FileName);
                Assert.True(File.Exists(layout.FileName));
            });
        }

        [Fact]
        public void CreateLayoutCopyOpensCopyWithInstruments()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                FrameFixture.AddInstrument(layout);
                // The copy command acts on the active layout, the one just created, and must open
                // exactly one new layout.
                LayoutDocument copy = frame.Opened("Layouter.CreateLayoutCopy");
                Assert.Equal("Copy of " + layout.Title, copy.Title);
                Assert.True(File.Exists(copy.FileName));
                Assert.Equal(Instruments(layout), Instruments(copy));
            });
        }

        [Fact]
        public void RemoveLayoutClosesItAndDeletesFile()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                string file = layout.FileName;
                frame.Host.ExecuteCommand("Layouter.RemoveLayout", layout.Title, true);
                Assert.DoesNotContain(layout, frame.Layouts);
                Assert.False(File.Exists(file));
            });
        }

        [Fact]
        public void ExportedLayoutImportsWithItsInstruments()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                FrameFixture.AddInstrument(layout, "Gauge", 60);
                string file = Export(layout, "Export");
                LayoutDocument imported;
                using (new AutomationFlag(true))
                {
                    imported = frame.Opened("Layouter.ImportLayout", file);
                }

                // The export file is named "Export" plus six hex characters; the imported title
                // only has to start with that name.
                Assert.StartsWith(Path.GetFileNameWithoutExtension(file), imported.Title);
                Assert.Equal(new[] { "Gauge@60" }, Instruments(imported));
            });
        }

        [Fact]
        public void SynchronizeOverwritesLocalLinkedLayout()
        {
            frame.Run(() =>
            {
                string file = Export(frame.CreateLayout(), "Linked");
                LayoutDocument linked;
                using (new AutomationFlag(true))
                {
                    linked = frame.Opened("Layouter.ImportLinkedLayout", file, true);
                }

                Assert.True(linked.IsLinked);
                linked.Description = "local change";
                // Overwriting from the linked source must drop the local description and leave the
                // layout unchanged.
                Assert.True(frame.Host.ExecuteCommand("Layouter.Synchronize", linked, "OverwriteLocalLayout"));
                // The layout is looked up again by title, so the check does not depend on
                // synchronizing keeping the same document object.
                LayoutDocument synchronized = frame.Layouts.Single(l => l.Title == linked.Title);
                Assert.False(synchronized.Dirty);
                Assert.NotEqual("local change", synchronized.Description);
            });
        }

        [Fact]
        public void ToggleLockLayoutLocksAndUnlocks()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // Each run of the command flips the lock; the layout's input mode must follow it
                // into and out of ILockedMode.
                Assert.True(frame.Host.ExecuteCommand("Layouter.ToggleLockLayout"));
                Assert.True(layout.Locked);
                Assert.IsAssignableFrom<ILockedMode>(layout.Uip);
                Assert.True(frame.Host.ExecuteCommand("Layouter.ToggleLockLayout"));
                Assert.False(layout.Locked);
                Assert.False(layout.Uip is ILockedMode);
            });
        }

        [Fact]
        public void LayoutNavigatorMenuActsOnClickedLayout()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // A second layout is created, so the menu must act on the clicked layout and not
                // just the active one.
                frame.CreateLayout();
                Clipboard.SetText("Platform1://Model Root/Signals/Speed");
                // Paste Connection reads the clipboard text, and the layout must end with one
                // instrument connected to that path.
                NavigatorMenuItem(layout, "Paste Connection").PerformClick();
                Assert.Equal("Platform1://Model Root/Signals/Speed", FrameFixture.Connections(layout.InstrumentContainerInternal.ToplevelInstruments.Cast<IInstrumentCore>().Single()));
                NavigatorMenuItem(layout, "Lock Layout").PerformClick();
                Assert.True(layout.Locked);
                // Opening the menu again must show the lock item as checked.
                Assert.True(NavigatorMenuItem(layout, "Lock Layout").Checked);
            });
        }

        [Fact]
        public void RenameLayoutAfterItsNavigatorItemIsDisposed()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // A navigator item is bound to the layout and disposed, and renaming the layout
                // afterwards must still work.
                LayoutNavigatorLayoutItem item = new LayoutNavigatorLayoutItem();
                item.Initialize(layout);
                Assert.Same(layout, item.LayoutDocument);
                item.Dispose();
                string newName = "Renamed" + layout.Title;
                using (new AutomationFlag(true))
                {
                    frame.Host.ExecuteCommand("Layouter.RenameLayout", layout.Title, newName);
                }

                Assert.Equal(newName, layout.Title);
            });
        }

        [Fact]
        public void LayoutNavigatorFindsLayoutInGroupFollowedByAnotherGroup()
        {
            frame.Run(() =>
            {
                LayoutNavigatorLayoutItem layout = new LayoutNavigatorLayoutItem();
                layout.Initialize(frame.StorageFolder, "Grouped.lay");
                LayoutNavigatorGroupItem group = new LayoutNavigatorGroupItem("1");
                ((LayoutNavigatorItems)group.Children).Add(layout);
                LayoutNavigatorItems items = new LayoutNavigatorItems();
                items.Add(group);
                items.Add(new LayoutNavigatorGroupItem("2"));
                // Find looks a layout up by title, the file name without ".lay", and must search
                // inside group "1" before group "2" follows.
                Assert.Same(layout, items.Find("Grouped"));
            });
        }

        [Fact]
        public void OpenLayoutCreatesNoObjectOfOtherType()
        {
            frame.Run(() =>
            {
                // A random six-character suffix keeps the file name apart from other layouts in
                // the shared storage folder.
                string file = Path.Combine(frame.StorageFolder, "Other" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".lay");
                using (var store = new LayoutDocumentStore(file))
                {
                    // The store holds a serialized Marker, an object of another type than a
                    // layout, which Export writes to the file.
                    new BinaryFormatter().Serialize(store.GetWriteStream(), new ConnectionFileTests.Marker());
                    Assert.True(store.Export());
                }

                // Made is reset here, after the Marker above was created, so only objects created
                // while opening the file can set it.
                ConnectionFileTests.Marker.Made = false;
                frame.Host.ExecuteCommand("Layouter.OpenLayout", file);
                Assert.False(ConnectionFileTests.Marker.Made);
            });
        }

        [Fact]
        public void AutomationBoundsOfLayoutAreItsScreenRectangle()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // Undocking lets the layout be moved to a known location before its automation
                // bounds are read.
                layout.Dock = DockStyle.None;
                layout.Location = new Point(30, 40);
                object provider = typeof(LayoutDocument).GetProperty("Provider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layout);
                Rectangle bounds = (Rectangle)provider.GetType().GetMethod("GetBounds", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(provider, null);
                // The bounds must equal the client origin converted to screen coordinates,
                // together with the layout's size.
                Assert.Equal(new Rectangle(layout.PointToScreen(Point.Empty), layout.Size), bounds);
            });
        }

        /// <summary>
        /// Runs the layout's own export command with the file as its one parameter and clears the
        /// parameters afterwards, so they are not left on the command object.
        /// </summary>
        private string Export(LayoutDocument layout, string name)
        {
            string file = Path.Combine(Path.GetDirectoryName(frame.StorageFolder), name + Guid.NewGuid().ToString("N").Substring(0, 6) + ".lay");
            ICommand export = layout.CommandManager.GetCommand("Layouter.ExportLayout");
            export.CommandParams.Add(file);
            export.Execute(false);
            export.CommandParams.Clear();
            Assert.True(File.Exists(file));
            return file;
        }

        /// <summary>
        /// Turns each top-level instrument into "TypeName@X", for example "Gauge@60", in the
        /// container's order.
        /// </summary>
        private static string[] Instruments(LayoutDocument layout)
        {
            return layout.InstrumentContainerInternal.ToplevelInstruments.Cast<InstrumentCore>().Select(i => i.TypeName + "@" + i.Position.X).ToArray();
        }

        /// <summary>
        /// Right-clicks the layout's node through the non-public OnNodeMouseClick, lets queued
        /// messages run with DoEvents, then reads the private contextMenu and returns the item
        /// whose text matches exactly.
        /// </summary>
        private static ToolStripMenuItem NavigatorMenuItem(LayoutDocument layout, string text)
        {
            NavigatorTreeViewBase tree = LayoutNavigatorAccess.Instance.LayoutNavigator;
            TreeNode node = Nodes(tree.Nodes).OfType<TreeViewItem>().Single(n => (n.Info as LayoutNavigatorLayoutItem)?.LayoutDocument == layout);
            typeof(NavigatorTreeViewBase).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, node.Bounds.X, node.Bounds.Y) });
            Application.DoEvents();
            ContextMenuStrip menu = (ContextMenuStrip)typeof(NavigatorTreeViewBase).GetField("contextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tree);
            return menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// Flattens the tree depth-first, with each node placed before its children.
        /// </summary>
        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
        }
    }
}
