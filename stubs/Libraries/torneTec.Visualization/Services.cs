// Stand-in for torneTec.Visualization (the instrument library): small services and helpers of the library: the
// clipboard formats, the instrumentation options, the "assign properties" and "highlight missing connections"
// switches, the host's variable browser, the connection modification notifier, snapping, the context menu of a
// container, the binder for stored library types and the instrument factory.
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization
{
    /// <summary>
    /// The clipboard and drag-and-drop formats of the library.
    /// </summary>
    public static class ClipboardDataFormats
    {
        /// <summary>A reference to selected instruments.</summary>
        public const string InstrumentSelectionReference = "torneTec.Visualization.InstrumentSelectionReference";

        /// <summary>Information about variables.</summary>
        public const string VariableInformation = "torneTec.Visualization.VariableInformation";

        /// <summary>Descriptions of variables.</summary>
        public const string VariableDescription = "torneTec.Visualization.VariableDescription";

        /// <summary>Information about measurement variables.</summary>
        public const string MeasurementVariableInformation = "torneTec.Visualization.MeasurementVariableInformation";

        /// <summary>Descriptions of measurement variables.</summary>
        public const string MeasurementVariableDescription = "torneTec.Visualization.MeasurementVariableDescription";

        /// <summary>Items dragged in the Layout Navigator.</summary>
        public const string LayoutNavigatorData = "torneTec.Visualization.LayoutNavigatorData";
    }

    /// <summary>
    /// The library's note whether the clipboard holds instruments that may be pasted.
    /// </summary>
    public static class DataObjectTransport
    {
        /// <summary>
        /// Gets or sets whether copied instruments may be pasted; set to false when something else was put on the clipboard.
        /// </summary>
        public static bool PasteAllowed { get; set; } = true;
    }

    /// <summary>
    /// The client component that tells the instruments of a layout that they run in a project and experiment.
    /// </summary>
    public class EnvironmentInfo : IClientComponent
    {
    }

    /// <summary>
    /// The instrumentation options of the application (registered by the frame).
    /// </summary>
    public interface IInstrumentationProperties
    {
        /// <summary>Gets whether a custom background color is used for new layouts.</summary>
        bool UseCustomBackgroundColor { get; }

        /// <summary>Gets the custom background color of new layouts.</summary>
        Color CustomBackgroundColor { get; }

        /// <summary>Gets the standard background color of new layouts.</summary>
        Color InitialBackgroundColor { get; }

        /// <summary>Gets whether the user is asked before a layout with the same name is overwritten.</summary>
        bool AskOverwriteLayoutsWithSameName { get; }
    }

    /// <summary>
    /// The "assign properties" switch: properties of the source instrument are applied to instruments clicked next.
    /// </summary>
    public interface IApplyPropertiesProvider
    {
        /// <summary>Gets or sets whether assigning is switched on.</summary>
        bool Checked { get; set; }

        /// <summary>Gets whether assigning is possible.</summary>
        bool Enabled { get; }

        /// <summary>Gets or sets the instrument whose properties are applied.</summary>
        object Source { get; set; }
    }

    /// <summary>
    /// The host's variable browser (registered by the frame): the library selects the variables of instruments in it.
    /// </summary>
    public interface IVariableBrowser
    {
        /// <summary>Selects the given variables (and only them).</summary>
        void SelectVariables(IEnumerable<IVaVariableInfo> variables);
    }

    /// <summary>
    /// The "highlight missing connections" switch: instruments with missing variables get a red border.
    /// </summary>
    public class RedBorderInfo
    {
        private bool isChecked;

        /// <summary>Gets or sets whether missing connections are highlighted.</summary>
        public bool Checked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Invalidate(true);
                    }
                }
            }
        }

        /// <summary>Gets or sets whether highlighting is possible.</summary>
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Takes the notes that connections are being modified; nothing in the solution listens to them.
    /// </summary>
    public class ConnectionModificationNotifier : IConnectionModificationNotifier
    {
        /// <summary>Begins a modification.</summary>
        public void StartConnectionModification(ConnectionModificationType type)
        {
        }

        /// <summary>Ends a modification.</summary>
        public void EndConnectionModification(ConnectionModificationType type)
        {
        }
    }

    /// <summary>
    /// The library's registry of command handlers (by command id).
    /// </summary>
    public class CommandManager
    {
    }

    /// <summary>
    /// The part of an instrument rectangle a snap operation works on.
    /// </summary>
    public enum InstrRegionType
    {
        /// <summary>No region.</summary>
        None,

        /// <summary>The whole rectangle (moving).</summary>
        Center,

        /// <summary>The top left corner.</summary>
        TopLeft,

        /// <summary>The top right corner.</summary>
        TopRight,

        /// <summary>The bottom left corner.</summary>
        BottomLeft,

        /// <summary>The bottom right corner.</summary>
        BottomRight,

        /// <summary>The top edge.</summary>
        Up,

        /// <summary>The right edge.</summary>
        Right,

        /// <summary>The bottom edge.</summary>
        Down,

        /// <summary>The left edge.</summary>
        Left,
    }

    /// <summary>
    /// Snaps instrument rectangles (to a grid).
    /// </summary>
    public interface ISnapComponent
    {
        /// <summary>Adjusts the rectangle (<paramref name="x0"/>, <paramref name="y0"/>)-(<paramref name="x1"/>, <paramref name="y1"/>).</summary>
        void GetSnapCoordinates(ref int x0, ref int y0, ref int x1, ref int y1, InstrRegionType region, InstrRegionType offset);
    }

    /// <summary>
    /// The context menu of a container window: the edit commands on the selection.
    /// </summary>
    public class ContextMenuProvider : IClientComponent
    {
        /// <summary>
        /// Creates the provider for <paramref name="owner"/> (the layout document).
        /// </summary>
        public ContextMenuProvider(object owner)
        {
            Owner = owner;
        }

        /// <summary>Gets the owner.</summary>
        public object Owner { get; }

        /// <summary>
        /// Builds the context menu for <paramref name="window"/>.
        /// </summary>
        public ContextMenuStrip CreateMenu(ContainerWindow window)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            AddItem(menu, window, "Cut", "Visualization.UipBase.EditCut");
            AddItem(menu, window, "Copy", "Visualization.UipBase.EditCopy");
            AddItem(menu, window, "Paste", "Visualization.UipBase.EditPaste");
            AddItem(menu, window, "Delete", "Visualization.UipBase.InstrumentDelete");
            AddItem(menu, window, "Select All", "Visualization.UipBase.SelectAllInstruments");
            return menu;
        }

        private static void AddItem(ContextMenuStrip menu, ContainerWindow window, string text, string command)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text) { Tag = command };
            item.Click += (sender, e) => window.HandleCommandMessage(command);
            menu.Items.Add(item);
        }
    }

    /// <summary>
    /// Resolves types of stored data written by earlier versions of the library to the types of this one.
    /// </summary>
    public class InstrumentDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Finds the type <paramref name="typeName"/>: in <paramref name="assemblyName"/>, else in the loaded assemblies.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null)
            {
                return type;
            }
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Creates instruments by type name.
    /// </summary>
    public sealed class InstrumentFactory
    {
        private InstrumentFactory()
        {
        }

        /// <summary>Gets the size of an instrument created without a given size.</summary>
        public static Size DefaultSize { get; } = new Size(160, 80);

        /// <summary>Gets the one factory of the process.</summary>
        public static InstrumentFactory Instance { get; } = new InstrumentFactory();

        /// <summary>
        /// Creates an instrument of the type <paramref name="typeName"/> (a group for "Group").
        /// </summary>
        public InstrumentCore Create(string typeName)
        {
            string type = string.IsNullOrEmpty(typeName) ? "Instrument" : typeName;
            return type == GroupInstrumentCore.GroupTypeName ? (InstrumentCore)new GroupInstrumentCore() : new Instrument(type);
        }

        /// <summary>
        /// Forgets the state of the closed experiment.
        /// </summary>
        public void Reset()
        {
        }
    }
}
