using System.Collections;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Writes the instruments of a layout into the connection file.
    /// </summary>
    internal partial class ConnectionFileExporter
    {
        /// <summary>
        /// Writes one <c>Instrument</c> element (name and type) with its connections per instrument. The instruments of a
        /// group follow the group's place one after the other: the importer reads every instrument element on its own and
        /// finds the instrument by its name, so groups (which have no connections) get no element of their own.
        /// </summary>
        /// <param name="instruments">The instruments to write, in z-order.</param>
        /// <param name="parent">The group the instruments belong to, or <c>null</c> for the top-level instruments.</param>
        private void AddInstruments(IEnumerable instruments, IInstrumentCore parent)
        {
            if (instruments == null)
            {
                return;
            }

            foreach (IInstrumentCore instrument in instruments)
            {
                if (instrument == null)
                {
                    continue;
                }

                // Any instrument with children is handled as a group, even if it is not a
                // GroupInstrumentCore, so its own name and connections are not written.
                if (instrument is GroupInstrumentCore || (instrument.Childs != null && instrument.Childs.Count > 0))
                {
                    AddInstruments(instrument.Childs, instrument);
                    continue;
                }

                writer.WriteStartElement(ConnectionFileStrings.InstrumentString);
                // The finally block writes the end element even when writing the attributes or
                // connections throws, so the element nesting stays balanced.
                try
                {
                    AddAttribute(ConnectionFileStrings.NameString, instrument.Name);
                    AddAttribute(ConnectionFileStrings.TypeString, GetInstrumentType(instrument));
                    AddConnections(instrument as IConnectableInstrument);
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Returns the name of the instrument's type as the user sees it (e.g. "Static Text").
        /// </summary>
        private static string GetInstrumentType(IInstrumentCore instrument)
        {
            string type = (instrument as InstrumentCore)?.InstrumentAttributes?.DisplayName;
            // Falls back to the CLR type name when the instrument has no display name.
            return string.IsNullOrEmpty(type) ? instrument.GetType().Name : type;
        }
    }
}
