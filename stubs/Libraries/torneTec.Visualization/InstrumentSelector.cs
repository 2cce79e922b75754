// Stand-in for torneTec.Visualization (the instrument library): instrument libraries and the Instrument Selector,
// the tool window that lists the library elements and inserts instruments into the active layout (double-click
// or drag onto the layout).
using System.Drawing;
using System.Windows.Forms;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization
{
    /// <summary>
    /// An instrument library: a named set of library elements.
    /// </summary>
    public interface ILibrary
    {
        /// <summary>Gets the elements (instrument kinds) of the library.</summary>
        IEnumerable<ILibraryElement> LibraryElements { get; }
    }

    /// <summary>
    /// Manages the instrument libraries available to the layouts.
    /// </summary>
    public interface ILibraryManager
    {
        /// <summary>Gets the libraries.</summary>
        ILibrary[] Libraries { get; }
    }

    /// <summary>
    /// A plain instrument library.
    /// </summary>
    public class InstrumentLibrary : ILibrary
    {
        /// <summary>
        /// Creates the library <paramref name="name"/> with <paramref name="elements"/>.
        /// </summary>
        public InstrumentLibrary(string name, IEnumerable<ILibraryElement> elements)
        {
            Name = name ?? string.Empty;
            LibraryElements = (elements ?? Enumerable.Empty<ILibraryElement>()).ToList();
        }

        /// <summary>Gets the library's name.</summary>
        public string Name { get; }

        /// <summary>Gets the elements of the library.</summary>
        public IEnumerable<ILibraryElement> LibraryElements { get; }

        /// <summary>
        /// Creates the standard library of the instrument library: its basic instrument kinds.
        /// </summary>
        public static InstrumentLibrary CreateStandard()
        {
            string[] kinds = { "Display", "Gauge", "Plotter", "Slider", "Push Button", "Check Button", "Numeric Input", "Static Text" };
            return new InstrumentLibrary("Standard Instruments", kinds.Select(kind => new LibraryElement(kind, kind)));
        }

        /// <summary>Returns the library's name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The Instrument Selector's interface for its host.
    /// </summary>
    public interface IInstrumentSelector
    {
        /// <summary>Hides the selector.</summary>
        void Hide();
    }

    /// <summary>
    /// The Instrument Selector: lists the library elements and inserts instruments into the active container.
    /// </summary>
    public class InstrumentSelector : UserControl, IInstrumentSelector, IClientComponent
    {
        private const int HelpTopic = 34200;
        private readonly ListBox elementList;
        private ILibraryManager libraryManager;
        private Rectangle dragBox = Rectangle.Empty;

        /// <summary>
        /// Creates the selector.
        /// </summary>
        public InstrumentSelector()
        {
            elementList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            elementList.DoubleClick += ElementList_DoubleClick;
            elementList.MouseDown += ElementList_MouseDown;
            elementList.MouseMove += ElementList_MouseMove;
            Controls.Add(elementList);
        }

        /// <summary>Gets or sets the container instruments are inserted into (the active layout's), or null.</summary>
        public IInstrumentManager ActiveContainer { get; set; }

        /// <summary>Gets the object automation clients use.</summary>
        public object AutomationObject
        {
            get { return this; }
        }

        /// <summary>Gets the help topic of the selector.</summary>
        public int HelpID
        {
            get { return HelpTopic; }
        }

        /// <summary>Gets the library elements offered.</summary>
        public IEnumerable<ILibraryElement> Elements
        {
            get { return elementList.Items.Cast<ILibraryElement>().ToArray(); }
        }

        /// <summary>Gets the tool window the selector is shown in.</summary>
        public object ToolWindow { get; private set; }

        /// <summary>Gets the site of the tool window.</summary>
        public object ToolWindowSite { get; private set; }

        /// <summary>
        /// Takes the library manager whose elements are offered and the tool window the selector is shown in.
        /// </summary>
        public void Initialize(ILibraryManager manager, object toolWindow)
        {
            libraryManager = manager;
            ToolWindow = toolWindow;
            elementList.Items.Clear();
            foreach (ILibrary library in libraryManager?.Libraries ?? new ILibrary[0])
            {
                foreach (ILibraryElement element in library?.LibraryElements ?? Enumerable.Empty<ILibraryElement>())
                {
                    elementList.Items.Add(element);
                }
            }
        }

        /// <summary>
        /// Inserts an instrument of <paramref name="element"/> into the active container, at a free place, and selects it.
        /// </summary>
        public IInstrumentCore Insert(ILibraryElement element)
        {
            if (!(ActiveContainer is InstrumentManager container) || element == null || !VisualizationFeatures.Full || container.Mode is ILockedMode)
            {
                return null;
            }
            int offset = 20 * (container.ToplevelInstruments.Count % 10);
            Rectangle position = ModeBase.Snap(container, new Rectangle(new Point(20 + offset, 20 + offset), InstrumentFactory.DefaultSize), InstrRegionType.Center, InstrRegionType.None);
            IInstrumentCore instrument = element.CreateInstrument(container, position, null) as IInstrumentCore;
            if (instrument is InstrumentCore core)
            {
                ((SelectionList)container.Selection).SelectOnly(core);
            }
            return instrument;
        }

        /// <summary>
        /// Stores the site of the tool window the selector is shown in.
        /// </summary>
        public void SetToolWindowSite(object site)
        {
            ToolWindowSite = site;
        }

        private void ElementList_DoubleClick(object sender, EventArgs e)
        {
            Insert(elementList.SelectedItem as ILibraryElement);
        }

        private void ElementList_MouseDown(object sender, MouseEventArgs e)
        {
            dragBox = Rectangle.Empty;
            if (e.Button == MouseButtons.Left && elementList.IndexFromPoint(e.Location) >= 0)
            {
                Size dragSize = SystemInformation.DragSize;
                dragBox = new Rectangle(new Point(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2), dragSize);
            }
        }

        private void ElementList_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0 && !dragBox.IsEmpty && !dragBox.Contains(e.Location))
            {
                int index = elementList.IndexFromPoint(dragBox.X + dragBox.Width / 2, dragBox.Y + dragBox.Height / 2);
                dragBox = Rectangle.Empty;
                if (index >= 0 && elementList.Items[index] is LibraryElement element)
                {
                    elementList.DoDragDrop(new DataObject(element), DragDropEffects.Copy);
                }
            }
        }
    }
}
