using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using torneTec.Common.Automation.Events;
using torneTec.Visualization.Serialization;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Binds the types that a connection file or a layout file holds by their names without assembly versions, so
    /// that files of earlier versions read as before; any other type is refused.
    /// </summary>
    internal sealed class KnownTypesBinder : SerializationBinder
    {
        /// <summary>
        /// The types of a connection file: the list of connection streams, the connection stream and its memory stream.
        /// </summary>
        internal static readonly KnownTypesBinder ConnectionFile = new KnownTypesBinder(typeof(List<ConnectionStream>), typeof(ConnectionStream), typeof(MemoryStreamSerializationProxy));

        /// <summary>
        /// The types of the layout and automation-events streams of a layout file.
        /// </summary>
        internal static readonly KnownTypesBinder LayoutFile = new KnownTypesBinder(typeof(int), typeof(bool), typeof(string), typeof(Color), typeof(Size), typeof(Point),
            typeof(LayoutGrid), typeof(LayoutScript), typeof(EventSourceSerializationVersion));

        private readonly Type[] knownTypes;

        /// <summary>
        /// The list is fixed here. The constructor is private, so the two static instances are the
        /// only binders.
        /// </summary>
        private KnownTypesBinder(params Type[] knownTypes)
        {
            this.knownTypes = knownTypes;
        }

        /// <summary>
        /// Returns the known type named <paramref name="typeName"/>.
        /// </summary>
        /// <param name="assemblyName">The assembly name stored with the type (not used: the types are known).</param>
        /// <param name="typeName">The type name stored in the file.</param>
        /// <returns>The type of this version with that name.</returns>
        /// <exception cref="SerializationException">The type is none of the known types.</exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in knownTypes)
            {
                // Both names are stripped the same way, so a type written by any assembly version
                // matches. The first matching entry wins.
                if (WithoutAssemblyNames(type.FullName) == WithoutAssemblyNames(typeName))
                {
                    return type;
                }
            }

            // Any name outside the list stops deserialization here, so the formatter never builds
            // an unlisted type.
            throw new SerializationException("The type '" + typeName + "' does not belong in this file.");
        }

        private static string WithoutAssemblyNames(string typeName)
        {
            return Regex.Replace(typeName, @",[^\[\]]*", String.Empty);
        }
    }
}
