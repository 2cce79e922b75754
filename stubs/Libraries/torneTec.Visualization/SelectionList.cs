// Stand-in for torneTec.Visualization (the instrument library): the selection of an instrument container with the
// arrange operations of the layouter (align, center in view, same size, even spacing, z-order, group).
using System.Collections;
using System.Drawing;

namespace torneTec.Visualization
{
    /// <summary>
    /// The selected instruments of a container; the first one is the primary (reference) instrument.
    /// </summary>
    public class SelectionList : ISelectionList
    {
        private readonly InstrumentManager container;
        private readonly List<InstrumentCore> items = new List<InstrumentCore>();

        internal SelectionList(InstrumentManager container)
        {
            this.container = container;
        }

        /// <summary>Gets the number of selected instruments.</summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Gets whether the selection can be grouped: at least two instruments with the same parent.</summary>
        public bool IsGroupable
        {
            get { return items.Count >= 2 && items.All(item => item.ParentGroup == items[0].ParentGroup); }
        }

        /// <summary>Adds <paramref name="instrument"/> to the selection.</summary>
        public void Add(IInstrumentCore instrument)
        {
            if (instrument is InstrumentCore core && core.Container == container && !items.Contains(core))
            {
                items.Add(core);
                OnChanged();
            }
        }

        /// <summary>Aligns the bottom edges to the primary instrument's.</summary>
        public void AlignBottom()
        {
            Arrange(reference => reference.Bottom, (r, value) => new Rectangle(r.X, value - r.Height, r.Width, r.Height));
        }

        /// <summary>Aligns the horizontal centers to the primary instrument's.</summary>
        public void AlignHorizontalCenter()
        {
            Arrange(reference => reference.X + reference.Width / 2, (r, value) => new Rectangle(value - r.Width / 2, r.Y, r.Width, r.Height));
        }

        /// <summary>Aligns the left edges to the primary instrument's.</summary>
        public void AlignLeft()
        {
            Arrange(reference => reference.Left, (r, value) => new Rectangle(value, r.Y, r.Width, r.Height));
        }

        /// <summary>Aligns the right edges to the primary instrument's.</summary>
        public void AlignRight()
        {
            Arrange(reference => reference.Right, (r, value) => new Rectangle(value - r.Width, r.Y, r.Width, r.Height));
        }

        /// <summary>Aligns the top edges to the primary instrument's.</summary>
        public void AlignTop()
        {
            Arrange(reference => reference.Top, (r, value) => new Rectangle(r.X, value, r.Width, r.Height));
        }

        /// <summary>Aligns the vertical centers to the primary instrument's.</summary>
        public void AlignVerticalCenter()
        {
            Arrange(reference => reference.Y + reference.Height / 2, (r, value) => new Rectangle(r.X, value - r.Height / 2, r.Width, r.Height));
        }

        /// <summary>Centers the selection as a whole horizontally in the container's view.</summary>
        public void CenterHorizontalInView()
        {
            if (items.Count > 0)
            {
                Rectangle bounds = Bounds();
                int dx = (ViewSize().Width - bounds.Width) / 2 - bounds.X;
                MoveBy(new Size(dx, 0));
            }
        }

        /// <summary>Centers the selection as a whole vertically in the container's view.</summary>
        public void CenterVerticalInView()
        {
            if (items.Count > 0)
            {
                Rectangle bounds = Bounds();
                int dy = (ViewSize().Height - bounds.Height) / 2 - bounds.Y;
                MoveBy(new Size(0, dy));
            }
        }

        /// <summary>Removes all instruments from the selection.</summary>
        public void DeselectAll()
        {
            if (items.Count > 0)
            {
                items.Clear();
                OnChanged();
            }
        }

        /// <summary>Enumerates the selected instruments.</summary>
        public IEnumerator GetEnumerator()
        {
            return items.ToArray().GetEnumerator();
        }

        /// <summary>Gets the selected instrument at <paramref name="index"/>.</summary>
        public IInstrumentCore GetItem(int index)
        {
            return items[index];
        }

        /// <summary>Groups the selected instruments.</summary>
        public void Group()
        {
            if (IsGroupable)
            {
                container.GroupInstruments(items.ToArray());
            }
        }

        /// <summary>Gives all selected instruments the primary instrument's height.</summary>
        public void MakeSameHeight()
        {
            Arrange(reference => reference.Height, (r, value) => new Rectangle(r.X, r.Y, r.Width, value));
        }

        /// <summary>Gives all selected instruments the primary instrument's size.</summary>
        public void MakeSameSize()
        {
            container.BeginChange();
            try
            {
                MakeSameWidth();
                MakeSameHeight();
            }
            finally
            {
                container.EndChange();
            }
        }

        /// <summary>Gives all selected instruments the primary instrument's width.</summary>
        public void MakeSameWidth()
        {
            Arrange(reference => reference.Width, (r, value) => new Rectangle(r.X, r.Y, value, r.Height));
        }

        /// <summary>Spaces the selected instruments evenly between the left-most and the right-most.</summary>
        public void MakeSpaceEvenlyAcross()
        {
            SpaceEvenly(r => r.X, r => r.Width, (r, value) => new Rectangle(value, r.Y, r.Width, r.Height));
        }

        /// <summary>Spaces the selected instruments evenly between the top-most and the bottom-most.</summary>
        public void MakeSpaceEvenlyDown()
        {
            SpaceEvenly(r => r.Y, r => r.Height, (r, value) => new Rectangle(r.X, value, r.Width, r.Height));
        }

        /// <summary>Sends the selected instruments to the back of their sibling lists.</summary>
        public void MoveToBottom()
        {
            Reorder((list, item) => { list.Remove(item); list.Insert(0, item); }, true);
        }

        /// <summary>Moves the selected instruments one step to the back.</summary>
        public void MoveDown()
        {
            Reorder((list, item) =>
            {
                int index = list.IndexOf(item);
                if (index > 0 && !items.Contains(list[index - 1]))
                {
                    list.RemoveAt(index);
                    list.Insert(index - 1, item);
                }
            }, false);
        }

        /// <summary>Brings the selected instruments to the front of their sibling lists.</summary>
        public void MoveToTop()
        {
            Reorder((list, item) => { list.Remove(item); list.Add(item); }, false);
        }

        /// <summary>Moves the selected instruments one step to the front.</summary>
        public void MoveUp()
        {
            Reorder((list, item) =>
            {
                int index = list.IndexOf(item);
                if (index >= 0 && index < list.Count - 1 && !items.Contains(list[index + 1]))
                {
                    list.RemoveAt(index);
                    list.Insert(index + 1, item);
                }
            }, true);
        }

        /// <summary>Removes <paramref name="instrument"/> from the selection.</summary>
        public void Remove(IInstrumentCore instrument)
        {
            if (instrument is InstrumentCore core && items.Remove(core))
            {
                OnChanged();
            }
        }

        /// <summary>Selects all top-level instruments.</summary>
        public void SelectAll()
        {
            SelectOnly(container.ToplevelInstruments.Cast<InstrumentCore>().ToArray());
        }

        internal void Clear()
        {
            items.Clear();
        }

        internal bool Contains(InstrumentCore instrument)
        {
            return items.Contains(instrument);
        }

        internal void MoveBy(Size offset)
        {
            if (offset.IsEmpty)
            {
                return;
            }
            container.BeginChange();
            try
            {
                foreach (InstrumentCore item in items.Where(item => item.ParentGroup == null || !items.Contains(item.ParentGroup)))
                {
                    Rectangle r = item.Position;
                    r.Offset(offset.Width, offset.Height);
                    item.Position = r;
                }
            }
            finally
            {
                container.EndChange();
            }
        }

        internal void OnChanged()
        {
            container.OnSelectionChanged();
        }

        internal void RemoveSilently(InstrumentCore instrument)
        {
            items.Remove(instrument);
            if (instrument is GroupInstrumentCore group)
            {
                foreach (InstrumentCore child in group.Children.Items)
                {
                    RemoveSilently(child);
                }
            }
        }

        internal void SelectOnly(params InstrumentCore[] instruments)
        {
            items.Clear();
            items.AddRange(instruments.Where(instrument => instrument != null && instrument.Container == container).Distinct());
            OnChanged();
        }

        internal void Toggle(InstrumentCore instrument)
        {
            if (!items.Remove(instrument))
            {
                items.Add(instrument);
            }
            OnChanged();
        }

        private void Arrange(Func<Rectangle, int> referenceValue, Func<Rectangle, int, Rectangle> apply)
        {
            if (items.Count < 2)
            {
                return;
            }
            int value = referenceValue(items[0].Position);
            container.BeginChange();
            try
            {
                foreach (InstrumentCore item in items.Skip(1))
                {
                    item.Position = apply(item.Position, value);
                }
            }
            finally
            {
                container.EndChange();
            }
        }

        private Rectangle Bounds()
        {
            Rectangle bounds = items[0].Position;
            foreach (InstrumentCore item in items.Skip(1))
            {
                bounds = Rectangle.Union(bounds, item.Position);
            }
            return bounds;
        }

        private void Reorder(Action<List<InstrumentCore>, InstrumentCore> move, bool fromBottom)
        {
            if (items.Count == 0)
            {
                return;
            }
            foreach (IGrouping<GroupInstrumentCore, InstrumentCore> siblings in items.GroupBy(item => item.ParentGroup))
            {
                List<InstrumentCore> list = container.ListOf(siblings.Key).Items;
                IEnumerable<InstrumentCore> ordered = siblings.OrderBy(item => list.IndexOf(item));
                foreach (InstrumentCore item in fromBottom ? ordered.Reverse().ToList() : ordered.ToList())
                {
                    move(list, item);
                }
            }
            container.OnModified();
        }

        private void SpaceEvenly(Func<Rectangle, int> start, Func<Rectangle, int> extent, Func<Rectangle, int, Rectangle> apply)
        {
            if (items.Count < 3)
            {
                return;
            }
            List<InstrumentCore> ordered = items.OrderBy(item => start(item.Position)).ToList();
            int first = start(ordered[0].Position);
            int last = start(ordered[ordered.Count - 1].Position) + extent(ordered[ordered.Count - 1].Position);
            int total = ordered.Sum(item => extent(item.Position));
            double gap = (double)(last - first - total) / (ordered.Count - 1);
            double position = first;
            container.BeginChange();
            try
            {
                foreach (InstrumentCore item in ordered)
                {
                    item.Position = apply(item.Position, (int)Math.Round(position));
                    position += extent(item.Position) + gap;
                }
            }
            finally
            {
                container.EndChange();
            }
        }

        private Size ViewSize()
        {
            IContainerWindowPosition2 window = container.ContainerWindow;
            Size size = window?.ContentSize ?? Size.Empty;
            return size.IsEmpty && window != null ? window.Position.Size : size;
        }
    }
}
