/*
 * Each test creates a layout, places instruments through AddInstrument or the instrument selector,
 * and sets the selection with FrameFixture.Select. It then runs a Layouter command through the
 * host and checks positions, grouping, names or the list of instruments; two tests also run Undo
 * to check that the old state comes back. Mouse input goes through the Mouse helper, which invokes
 * the non-public Control handlers, and keyboard contexts are read from a
 * CurrentKeyboardContextProvider built directly and walked by Chain.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using IKeyboardContext = torneTec.Common.Keyboard.IKeyboardContext;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The instrument jobs on a layout (place, align, group, delete, move on the grid), driven through the frame stand-in.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class FrameInstrumentJobsTests(FrameFixture frame)
    {
        [Fact]
        public void InstrumentSelectorInsertPlacesSelectedInstrumentOnActiveLayout()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentSelector selector = InstrumentSelectorAccess.Instance.InstrumentSelector;
                // Insert places the first selector element on the active layout, which is the one
                // just created.
                IInstrumentCore inserted = selector.Insert(selector.Elements.First());
                Assert.Same(inserted, Assert.Single(layout.InstrumentContainerInternal.ToplevelInstruments.Cast<IInstrumentCore>()));
                // The inserted instrument must also be the only selected one.
                Assert.Same(inserted, Assert.Single(layout.InstrumentContainerInternal.Selection.Cast<IInstrumentCore>()));
            });
        }

        [Fact]
        public void AlignLeftAlignsSelectionAndUndoRestores()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore first = FrameFixture.AddInstrument(layout, "Display", 150);
                InstrumentCore second = FrameFixture.AddInstrument(layout, "Gauge", 300);
                FrameFixture.Select(layout, first, second);
                // AlignLeft moves the second instrument's X from 300 to the first one's 150, as
                // checked next.
                Assert.True(frame.Host.ExecuteCommand("Layouter.Instruments.AlignLeft"));
                Assert.Equal(150, second.Position.X);
                // Undo must put the X back to 300.
                Assert.True(frame.Host.ExecuteCommand("Visualization.UipBase.Undo"));
                Assert.Equal(300, second.Position.X);
            });
        }

        [Fact]
        public void GroupInstrumentsMakesOneGroupOfTheSelection()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore first = FrameFixture.AddInstrument(layout, "Display", 20);
                InstrumentCore second = FrameFixture.AddInstrument(layout, "Gauge", 200);
                FrameFixture.Select(layout, first, second);
                Assert.True(frame.Host.ExecuteCommand("Layouter.GroupInstruments"));
                InstrumentCore group = Assert.Single(layout.InstrumentContainerInternal.ToplevelInstruments.Cast<InstrumentCore>());
                // Assert.Equal on sequences also checks order, so the children must come in
                // selection order: first, then second.
                Assert.Equal(new[] { first, second }, group.Childs.Cast<InstrumentCore>());
            });
        }

        [Fact]
        public void SelectionDeleteRemovesInstrumentAndUndoBringsItBack()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                FrameFixture.Select(layout, FrameFixture.AddInstrument(layout, "Plotter"));
                Assert.True(frame.Host.ExecuteCommand("Layouter.SelectionDelete"));
                Assert.Empty(layout.InstrumentContainerInternal.ToplevelInstruments);
                Assert.True(frame.Host.ExecuteCommand("Visualization.UipBase.Undo"));
                // The restored instrument comes back under its name "Plotter".
                Assert.Equal("Plotter", Assert.Single(layout.InstrumentContainerInternal.ToplevelInstruments.Cast<InstrumentCore>()).Name);
            });
        }

        [Fact]
        public void RenamingInstrumentToSiblingsNameGivesUnusedName()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore first = FrameFixture.AddInstrument(layout, "Display", 20);
                InstrumentCore second = FrameFixture.AddInstrument(layout, "Display", 200);
                InstrumentCore third = FrameFixture.AddInstrument(layout, "Display", 400);
                first.Name = "Speed";
                second.Name = "Speed_1";
                // "Speed" collides with the first instrument and "Speed_1" is taken by the second,
                // so the third gets the next free suffix, "Speed_2".
                third.Name = "Speed";
                Assert.Equal(new[] { "Speed", "Speed_1", "Speed_2" }, new[] { first.Name, second.Name, third.Name });
            });
        }

        [Fact]
        public void MovingWithTheMouseSnapsToGrid()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                // The off-grid position 43,23 makes snapping visible after the drag.
                instrument.Position = new Rectangle(43, 23, 100, 50);
                // ToggleGrid switches the grid on; the cell size must be 10 by 10.
                Assert.True(frame.Host.ExecuteCommand("Layouter.ToggleGrid"));
                Assert.Equal(new Size(10, 10), layout.Grid.Size);
                // The press at (53,33) lies inside the instrument (43..143, 23..73); the drag by
                // (+17,+4) to (70,37) gives (60,27), which the grid turns into (60,30).
                Mouse(layout, "OnMouseDown", 53, 33);
                Mouse(layout, "OnMouseMove", 70, 37);
                Mouse(layout, "OnMouseUp", 70, 37);
                Assert.Equal(new Rectangle(60, 30, 100, 50), instrument.Position);
            });
        }

        [Fact]
        public void KeyboardContextOfInstrumentAndModeStaysOneChainWhenAskedAgain()
        {
            frame.Run(() =>
            {
                LayoutDocument layout = frame.CreateLayout();
                InstrumentCore instrument = FrameFixture.AddInstrument(layout);
                // The layouter context gets a parent with the ID "Frame", so the expected chain
                // ends there.
                LayouterKeyboardContext layouterContext = new LayouterKeyboardContext();
                layouterContext.Context.SetParent(new torneTec.Common.KeyboardContextImpl("Frame"));
                CurrentKeyboardContextProvider provider = new CurrentKeyboardContextProvider(layout.ClientComponents, layouterContext);
                IUserInputProcessor mode = layout.ClientComponents.Component<IUserInputProcessor>();
                // Each sender is asked twice, so a repeated request must return the same chain and
                // not link the contexts again.
                foreach (object sender in new object[] { instrument, instrument, mode, mode })
                {
                    // Expected chain: the mode's context, then the layouter's, then the frame's.
                    Assert.Equal("Visualization.UipBase/LayouterBase/Frame", Chain(provider.GetContext(sender)));
                }
            });
        }

        /// <summary>
        /// Walks up through GetParent and joins the IDs with "/"; at most 10 contexts are read, so
        /// a chain that loops back on itself cannot make the walk run forever.
        /// </summary>
        private static string Chain(IKeyboardContext context)
        {
            List<string> ids = new List<string>();
            for (int i = 0; context != null && i < 10; i++)
            {
                context.GetContextID(out string id);
                ids.Add(id);
                context.GetParent(out context);
            }

            return string.Join("/", ids);
        }

        /// <summary>
        /// Picks the overload of the protected Control handler that takes MouseEventArgs and
        /// invokes it on the container window with a single left click at client coordinates.
        /// </summary>
        private static void Mouse(LayoutDocument layout, string handler, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(layout.InstrumentContainerInternal.ContainerWindow, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }
    }
}
