// Stand-in for torneTec.Visualization.Instruments (the instrument library's instrument interfaces): the entries of
// an instrument library (the instruments the Instrument Selector offers), each of which creates instruments of
// its type in a container.
using System.Drawing;

namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// An entry of an instrument library.
    /// </summary>
    public interface ILibraryElement
    {
        /// <summary>
        /// Creates an instrument of the entry's type.
        /// </summary>
        /// <param name="container">The instrument container (an <see cref="InstrumentManager"/>).</param>
        /// <param name="position">The instrument's rectangle in container coordinates.</param>
        /// <param name="parent">The group the instrument goes into, or null for top level.</param>
        /// <returns>The new instrument, or null when the container cannot take it.</returns>
        object CreateInstrument(object container, Rectangle position, object parent);
    }

    /// <summary>
    /// The type of the instruments a library entry creates.
    /// </summary>
    public sealed class InstrumentTypeInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentTypeInfo"/> class.
        /// </summary>
        /// <param name="name">The instrument type name (see <see cref="InstrumentCore.TypeName"/>).</param>
        public InstrumentTypeInfo(string name)
        {
            Name = name ?? string.Empty;
        }

        /// <summary>
        /// Gets the instrument type name.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// An entry of an instrument library that creates instruments of one type.
    /// </summary>
    public class LibraryElement : ILibraryElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryElement"/> class.
        /// </summary>
        /// <param name="name">The name of the entry.</param>
        /// <param name="instrumentTypeName">The type name of the instruments it creates.</param>
        public LibraryElement(string name, string instrumentTypeName)
        {
            Name = name ?? string.Empty;
            InstrumentType = new InstrumentTypeInfo(instrumentTypeName);
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <summary>
        /// Gets the type of the instruments the entry creates.
        /// </summary>
        public InstrumentTypeInfo InstrumentType { get; }

        /// <inheritdoc />
        public object CreateInstrument(object container, Rectangle position, object parent)
        {
            if (!(container is InstrumentManager manager))
            {
                return null;
            }

            return manager.CreateInstrument(InstrumentType.Name, position, parent as IInstrumentCore);
        }

        /// <summary>
        /// Returns the name of the entry.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
