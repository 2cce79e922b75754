// Stand-in for torneTec.Visualization (the instrument library): instruments. An instrument has a type, a name, a
// position, a unique id and (for plain instruments) connections to variables; a group holds child instruments.
// Each instrument draws itself as a labelled rectangle and reports a new position to the property grid.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using torneTec.Common;
using torneTec.Common.Automation.Events;
using torneTec.Visualization.Instruments.COMInterfaces;
using torneTec.Visualization.Navigator;
using IKeyboardContext = torneTec.Common.Keyboard.IKeyboardContext;

namespace torneTec.Visualization
{
    /// <summary>
    /// Descriptive attributes of an instrument type.
    /// </summary>
    public class InstrumentAttributes
    {
        /// <summary>
        /// Creates the attributes of an instrument type.
        /// </summary>
        public InstrumentAttributes(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Gets the name shown for the instrument type; new instruments are named after it.
        /// </summary>
        public string DisplayName { get; }
    }

    /// <summary>
    /// The base of all instruments of a container.
    /// </summary>
    public abstract class InstrumentCore : IInstrumentCore, IPosition, IEventSourceInformation, IEventSourceInformationDynamic, INotifyPropertyChanged
    {
        private static readonly IInstrumentList NoChilds = new InstrumentList();
        private string name = string.Empty;
        private Rectangle position;
        private InstrumentNavigatorInfo navigatorInfo;

        /// <summary>
        /// Creates an instrument of the type <paramref name="typeName"/>.
        /// </summary>
        protected InstrumentCore(string typeName)
        {
            TypeName = typeName ?? string.Empty;
            InstrumentAttributes = new InstrumentAttributes(TypeName);
            KeyboardContext = new KeyboardContextImpl("Visualization.Instrument");
        }

        /// <summary>
        /// Raised after the name changed.
        /// </summary>
        public event EventHandler NameChanged;

        /// <summary>
        /// Raised after the position changed (the property grid shows the new one).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the child instruments (empty for a plain instrument).
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual IInstrumentList Childs
        {
            get { return NoChilds; }
        }

        /// <summary>
        /// Gets the container the instrument belongs to.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public InstrumentManager Container { get; internal set; }

        /// <summary>
        /// Gets the attributes of the instrument's type.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public InstrumentAttributes InstrumentAttributes { get; }

        /// <summary>
        /// Gets the keyboard context of the instrument.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IKeyboardContext KeyboardContext { get; }

        /// <summary>
        /// Gets or sets the instrument's name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                string newName = value ?? string.Empty;
                if (newName != name)
                {
                    name = newName;
                    NameChanged?.Invoke(this, EventArgs.Empty);
                    Container?.OnModified();
                }
            }
        }

        /// <summary>
        /// Gets the group the instrument belongs to, or null.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IInstrumentCore Parent
        {
            get { return ParentGroup; }
        }

        /// <summary>
        /// Gets or sets the instrument's rectangle in container coordinates.
        /// </summary>
        public virtual Rectangle Position
        {
            get
            {
                return position;
            }
            set
            {
                if (value != position)
                {
                    position = value;
                    OnPropertyChanged(nameof(Position));
                    Container?.OnModified();
                }
            }
        }

        /// <summary>
        /// Gets the name of the instrument's type.
        /// </summary>
        public string TypeName { get; }

        /// <summary>
        /// Gets the id of the instrument, unique within its container.
        /// </summary>
        public int UniqueID { get; internal set; }

        /// <summary>
        /// Gets the path of the instrument: the names of its groups and its own name, separated by '/'.
        /// </summary>
        public string Path
        {
            get { return ParentGroup == null ? Name : ParentGroup.Path + "/" + Name; }
        }

        int[] IEventSourceInformation.UniqueKey
        {
            get { return new[] { UniqueID }; }
        }

        IList<IEventSourceInformation> IEventSourceInformation.Children
        {
            get { return Childs.Cast<IEventSourceInformation>().ToList(); }
        }

        internal GroupInstrumentCore ParentGroup { get; set; }

        /// <summary>
        /// Gets the instrument's entry in the Instrument Navigator.
        /// </summary>
        internal InstrumentNavigatorInfo NavigatorInfo
        {
            get { return navigatorInfo ??= new InstrumentNavigatorInfo(this); }
        }

        /// <summary>
        /// Returns the instrument's path.
        /// </summary>
        public override string ToString()
        {
            return Path;
        }

        void IEventSourceInformationDynamic.OnAncestorChanged()
        {
        }

        void IEventSourceInformationDynamic.OnParentDeleting()
        {
        }

        void IEventSourceInformationDynamic.SetCallbacks(IEventSourceCallbacks eventSourceCallbacks)
        {
        }

        /// <summary>
        /// Draws the instrument as a rectangle labelled with its name and type.
        /// </summary>
        protected internal virtual void Draw(Graphics graphics, Point offset, bool selected, bool highlightMissingConnections)
        {
            Rectangle bounds = Position;
            bounds.Offset(-offset.X, -offset.Y);
            using (Brush fill = new SolidBrush(Color.FromArgb(236, 240, 248)))
            {
                graphics.FillRectangle(fill, bounds);
            }
            Color borderColor = highlightMissingConnections && HasMissingConnections() ? Color.Red : Color.DimGray;
            using (Pen border = new Pen(borderColor, highlightMissingConnections && HasMissingConnections() ? 2 : 1))
            {
                graphics.DrawRectangle(border, bounds);
            }
            DrawLabel(graphics, bounds, Name + Environment.NewLine + "(" + TypeName + ")");
            if (selected)
            {
                DrawSelection(graphics, bounds);
            }
        }

        /// <summary>
        /// Tells whether the instrument has connections whose variable is missing.
        /// </summary>
        protected internal virtual bool HasMissingConnections()
        {
            return false;
        }

        /// <summary>
        /// Draws a centered label into <paramref name="bounds"/>.
        /// </summary>
        protected static void DrawLabel(Graphics graphics, Rectangle bounds, string text)
        {
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            {
                graphics.DrawString(text, SystemFonts.DefaultFont, Brushes.Black, bounds, format);
            }
        }

        /// <summary>
        /// Draws the selection frame and grab handles around <paramref name="bounds"/>.
        /// </summary>
        protected static void DrawSelection(Graphics graphics, Rectangle bounds)
        {
            using (Pen pen = new Pen(Color.RoyalBlue) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                graphics.DrawRectangle(pen, Rectangle.Inflate(bounds, 2, 2));
            }
            foreach (Point corner in new[] { new Point(bounds.Left, bounds.Top), new Point(bounds.Right, bounds.Top), new Point(bounds.Left, bounds.Bottom), new Point(bounds.Right, bounds.Bottom) })
            {
                graphics.FillRectangle(Brushes.RoyalBlue, corner.X - 3, corner.Y - 3, 6, 6);
            }
        }

        /// <summary>
        /// Writes the instrument's own data (after type, name, id and position, which the container writes).
        /// </summary>
        protected internal virtual void WriteData(BinaryWriter writer)
        {
        }

        /// <summary>
        /// Reads what <see cref="WriteData"/> wrote.
        /// </summary>
        protected internal virtual void ReadData(BinaryReader reader)
        {
        }

        /// <summary>
        /// Sets the position without notifying the container.
        /// </summary>
        internal void SetPositionSilently(Rectangle value)
        {
            position = value;
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the name without notifications.
        /// </summary>
        internal void SetNameSilently(string value)
        {
            name = value ?? string.Empty;
        }
    }

    /// <summary>
    /// A plain instrument with connections to variables.
    /// </summary>
    public partial class Instrument : InstrumentCore, IConnectableInstrument, IInternalInstrumentServices
    {
        /// <summary>
        /// Creates an instrument of the type <paramref name="typeName"/>.
        /// </summary>
        public Instrument(string typeName)
            : base(typeName)
        {
            ConnectionObject = new ConnectionObject(this);
        }

        /// <summary>
        /// Gets the instrument's connections.
        /// </summary>
        public ConnectionObject ConnectionObject { get; }

        /// <summary>
        /// Removes the connections whose variable is missing.
        /// </summary>
        public void RemoveInvalidConnections()
        {
            ConnectionObject.RemoveInvalidConnections();
        }

        /// <summary>
        /// Draws the instrument with its connected variables and data source.
        /// </summary>
        protected internal override void Draw(Graphics graphics, Point offset, bool selected, bool highlightMissingConnections)
        {
            base.Draw(graphics, offset, selected, highlightMissingConnections);
            string connections = ConnectionObject.Describe();
            if (connections.Length > 0)
            {
                Rectangle bounds = Position;
                bounds.Offset(-offset.X, -offset.Y);
                Rectangle footer = new Rectangle(bounds.Left + 2, bounds.Bottom - 16, Math.Max(0, bounds.Width - 4), 14);
                using (StringFormat format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                {
                    graphics.DrawString(connections, SystemFonts.DefaultFont, Brushes.DarkBlue, footer, format);
                }
            }
        }

        /// <summary>
        /// Tells whether a connection's variable is missing.
        /// </summary>
        protected internal override bool HasMissingConnections()
        {
            return ConnectionObject.HasInvalidConnections();
        }
    }

    /// <summary>
    /// A group of instruments; its position is the union of its children's positions.
    /// </summary>
    public class GroupInstrumentCore : InstrumentCore, IGroupInstrumentCore, IInternalInstrumentServices
    {
        /// <summary>
        /// The type name of groups.
        /// </summary>
        public const string GroupTypeName = "Group";

        /// <summary>
        /// Creates an empty group.
        /// </summary>
        public GroupInstrumentCore()
            : base(GroupTypeName)
        {
        }

        /// <summary>
        /// Gets the child instruments.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override IInstrumentList Childs
        {
            get { return Children; }
        }

        /// <summary>
        /// Gets or sets the group's rectangle; setting it moves and scales the children.
        /// </summary>
        public override Rectangle Position
        {
            get
            {
                Rectangle result = Rectangle.Empty;
                foreach (InstrumentCore child in Children.Items)
                {
                    result = result.IsEmpty ? child.Position : Rectangle.Union(result, child.Position);
                }
                return result;
            }
            set
            {
                Rectangle old = Position;
                if (value == old || old.IsEmpty)
                {
                    return;
                }
                double scaleX = old.Width == 0 ? 1.0 : (double)value.Width / old.Width;
                double scaleY = old.Height == 0 ? 1.0 : (double)value.Height / old.Height;
                foreach (InstrumentCore child in Children.Items)
                {
                    Rectangle r = child.Position;
                    child.Position = new Rectangle(
                        value.X + (int)Math.Round((r.X - old.X) * scaleX),
                        value.Y + (int)Math.Round((r.Y - old.Y) * scaleY),
                        Math.Max(1, (int)Math.Round(r.Width * scaleX)),
                        Math.Max(1, (int)Math.Round(r.Height * scaleY)));
                }
                OnPropertyChanged(nameof(Position));
            }
        }

        internal InstrumentList Children { get; } = new InstrumentList();

        /// <summary>
        /// Removes the connections of the children whose variable is missing.
        /// </summary>
        public void RemoveInvalidConnections()
        {
            foreach (IInternalInstrumentServices child in Children.Items.OfType<IInternalInstrumentServices>())
            {
                child.RemoveInvalidConnections();
            }
        }

        /// <summary>
        /// Dissolves the group: its children take its place in the parent list.
        /// </summary>
        public void Ungroup()
        {
            Container?.Ungroup(this);
        }

        /// <summary>
        /// Draws the children and a frame around them.
        /// </summary>
        protected internal override void Draw(Graphics graphics, Point offset, bool selected, bool highlightMissingConnections)
        {
            foreach (InstrumentCore child in Children.Items)
            {
                child.Draw(graphics, offset, false, highlightMissingConnections);
            }
            Rectangle bounds = Position;
            bounds.Offset(-offset.X, -offset.Y);
            using (Pen pen = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
            {
                graphics.DrawRectangle(pen, Rectangle.Inflate(bounds, 4, 4));
            }
            if (selected)
            {
                DrawSelection(graphics, Rectangle.Inflate(bounds, 4, 4));
            }
        }

        /// <summary>
        /// Tells whether a child has a missing connection.
        /// </summary>
        protected internal override bool HasMissingConnections()
        {
            return Children.Items.Any(child => child.HasMissingConnections());
        }
    }

    /// <summary>
    /// An ordered list of instruments (first is bottom-most); it offers the navigator entries of its instruments.
    /// </summary>
    public sealed class InstrumentList : IInstrumentList, INavigatorInfosAccess
    {
        private InstrumentNavigatorInfos navigatorInfos;

        internal List<InstrumentCore> Items { get; } = new List<InstrumentCore>();

        /// <summary>
        /// Gets the navigator entries of the instruments.
        /// </summary>
        public INavigatorInfos NavigatorInfos
        {
            get { return navigatorInfos ??= new InstrumentNavigatorInfos(this); }
        }

        /// <summary>
        /// Gets the number of instruments.
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Gets the instrument at <paramref name="index"/>.
        /// </summary>
        public IInstrumentCore GetItem(int index)
        {
            return Items[index];
        }

        /// <summary>
        /// Enumerates the instruments from bottom to top.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Brings the navigator that shows the list's entries up to date.
        /// </summary>
        internal void OnNavigatorContentChanged()
        {
            navigatorInfos?.OnContentChanged();
        }
    }
}
