// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the COM collections of
// strings, numbers and objects that components hand to the project manager (commands, ids, keys, items).
using System.Collections;

namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A list of strings.
    /// </summary>
    public interface IStrings : IEnumerable<string>
    {
        /// <summary>Gets the number of strings.</summary>
        int Count { get; }

        /// <summary>Appends a string.</summary>
        void Add(string value);

        /// <summary>Gets the string at the index.</summary>
        string Item(int index);
    }

    /// <summary>
    /// A list of numbers.
    /// </summary>
    public interface ILongs : IEnumerable<int>
    {
        /// <summary>Appends a number.</summary>
        void Add(int value);
    }

    /// <summary>
    /// A list of objects (e.g. the selected navigator items).
    /// </summary>
    public interface IUnknowns : IEnumerable<object>
    {
        /// <summary>Gets the number of objects.</summary>
        int Count { get; }

        /// <summary>Gets the object at the index.</summary>
        object Item(int index);
    }

    /// <summary>
    /// A list of values kept in memory; the base of the collection classes.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public abstract class ListCollection<T> : IEnumerable<T>
    {
        private readonly List<T> values = new List<T>();

        /// <summary>Gets the number of values.</summary>
        public int Count => this.values.Count;

        /// <summary>Appends a value.</summary>
        /// <param name="value">The value.</param>
        public void Add(T value)
        {
            this.values.Add(value);
        }

        /// <summary>Gets the value at the index.</summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The value.</returns>
        public T Item(int index)
        {
            return this.values[index];
        }

        /// <inheritdoc/>
        public IEnumerator<T> GetEnumerator()
        {
            return this.values.GetEnumerator();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.values.GetEnumerator();
        }
    }

    /// <summary>
    /// A list of strings kept in memory.
    /// </summary>
    public class StringsClass : ListCollection<string>, IStrings
    {
    }

    /// <summary>
    /// A list of numbers kept in memory.
    /// </summary>
    public class LongsClass : ListCollection<int>, ILongs
    {
    }

    /// <summary>
    /// A list of navigator items (the children of an item, the selected items).
    /// </summary>
    public class NavigatorItems : ListCollection<IDSNavigatorItem>
    {
        /// <summary>Initializes a new instance of the <see cref="NavigatorItems"/> class with items.</summary>
        /// <param name="items">The items.</param>
        public NavigatorItems(IEnumerable<IDSNavigatorItem> items)
        {
            foreach (IDSNavigatorItem item in items)
            {
                this.Add(item);
            }
        }
    }
}
