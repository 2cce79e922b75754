/*
 * Checks the plug-in's jobs against the frame's services: a layout script reacting to a reopened
 * layout, refusing a script with a syntax error, global search finding and selecting an
 * instrument, copying a Python reference to the clipboard, Save All, and the menu check state of
 * layout locking. Each test runs its body through frame.Run and makes fresh layouts with
 * frame.CreateLayout. The collection shares one started frame, so a test may see layouts left by
 * earlier tests and must pick out its own layout, for example by title.
 */
using System.Diagnostics;
using System.Windows.Forms;
using torneTec.XDeskFrame;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The jobs the plug-in does with the frame's services (layout script, global search, Python reference, Save All,
    /// menu state), driven through the frame stand-in.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameScriptSearchJobsTests(FrameFixture frame)
    {
        [Fact]
        public void LayoutScriptHandlesLayoutOpenedAfterReopen()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // The script's OnLayoutOpened handler writes Layout.Name into this file, so the
                // file's content shows that the handler ran.
                string file = Path.Combine(frame.StorageFolder, "opened.txt");
                ((LayoutScript)((ILayoutDocument)layout).Script).Code = "from win32com.client import DispatchWithEvents\n" +
                    "class LayoutEventsClass(object):\n    def OnLayoutOpened(self, sender):\n" +
                    "        open(r'" + file + "', 'w').write(Layout.Name)\n" +
                    "LayoutWithEvents = DispatchWithEvents(LayoutEvents, LayoutEventsClass)\n";
                // Reopening has to attach the stored script again and raise the opened event; the
                // check expects the script's Layout.Name to equal the reopened layout's Title.
                LayoutDocument reopened = frame.Reopen(layout);
                Assert.True(((LayoutScript)((ILayoutDocument)reopened).Script).IsAttached);
                Assert.Equal(reopened.Title, File.ReadAllText(file));
            });
        }

        [Fact]
        public void LayoutScriptWithSyntaxErrorIsRefused()
        {
            frame.Run(() =>
            {
                LayoutScript script = (LayoutScript)((ILayoutDocument)frame.CreateLayout()).Script;
                // The handler's parameter list lacks the comma between self and sender, so the
                // script's second line fails to compile; the script must stay detached and keep
                // the error text.
                script.Code = "class C(object):\n    def OnLayoutOpened(self sender):\n        pass\n";
                Assert.False(script.IsAttached);
                Assert.Contains("line 2", script.LastErrorString);
                Assert.Contains("SyntaxError", script.LastErrorString);
            });
        }

        [Fact]
        public void ConnectedInstrumentIsFoundByGlobalSearchAndSelected()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout, "Gauge");
                frame.Connect(instrument, "Platform2://Model Root/Signals/Pressure");
                // The indexed entry is matched by its LayoutName data, not by its text, so entries
                // from other layouts in the shared frame do not count.
                Func<bool> indexed = () => frame.Host.SearchIndex.Items.Any(e => e.Item.AdditionalData.TryGetValue("LayoutName", out string name) && name == layout.Title);
                // The check polls for up to 2000 ms, pumping window messages with DoEvents so work
                // queued on this thread can run, and sleeps 20 ms between checks.
                for (Stopwatch watch = Stopwatch.StartNew(); !indexed() && watch.ElapsedMilliseconds < 2000;)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.True(indexed());
                // The selection is cleared first, so the single selected instrument afterwards can
                // only come from the search result's action.
                layout.InstrumentContainerInternal.Selection.DeselectAll();
                // Results from other layouts can also match "pressure"; the detail text starting
                // with this layout's title and a space picks out the one result from this layout.
                Assert.True(frame.Host.SearchIndex.Search("pressure").Single(r => r.DetailText.StartsWith(layout.Title + " ")).SelectedAction());
                Assert.Same(instrument, Assert.Single(layout.InstrumentContainerInternal.Selection.Cast<InstrumentCore>()));
            });
        }

        [Fact]
        public void CreatePythonReferencePutsLayoutReferenceOnClipboard()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                Assert.True(frame.Host.ExecuteCommand("Layouter.CreatePyhtonReference"));
                Assert.Equal("Application.LayoutManagement.Layouts[\"" + layout.Title + "\"]", Clipboard.GetText());
            });
        }

        [Fact]
        public void SaveAllSavesEveryChangedLayout()
        {
            frame.Run(() =>
            {
                LayoutDocument[] layouts = { frame.CreateLayout(), frame.CreateLayout() };
                // The file bytes are taken before the change, so the final check can show that
                // each file was rewritten.
                byte[][] before = layouts.Select(l => File.ReadAllBytes(l.FileName)).ToArray();
                Array.ForEach(layouts, l => l.Description = "changed");
                Assert.True(frame.Host.ExecuteCommand(FrameCommandTable.SaveAllId));
                Assert.All(layouts, l => Assert.False(l.Dirty));
                // Each layout is paired with its own snapshot through its index in the array.
                Assert.All(layouts, l => Assert.NotEqual(before[Array.IndexOf(layouts, l)], File.ReadAllBytes(l.FileName)));
            });
        }

        [Fact]
        public void ToggleLockLayoutMenuStateFollowsLockedState()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                // A new layout starts unlocked, and the menu check state is queried again after
                // Locked changes.
                Assert.False(frame.Host.QueryCommandState("Layouter.ToggleLockLayout").IsChecked);
                layout.Locked = true;
                Assert.True(frame.Host.QueryCommandState("Layouter.ToggleLockLayout").IsChecked);
            });
        }
    }
}
