using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using torneTec.Visualization.Serialization;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Binds the types a connection file holds (the list of connection streams, the connection stream and its memory
    /// stream) by their names without assembly versions, so that files of earlier versions read as before;
    /// any other type is refused.
    /// </summary>
    internal sealed class ConnectionFileBinder : SerializationBinder
    {
        private static readonly Type[] ConnectionFileTypes = { typeof(List<ConnectionStream>), typeof(ConnectionStream), typeof(MemoryStreamSerializationProxy) };

        /// <summary>
        /// Returns the connection file's type named <paramref name="typeName"/>.
        /// </summary>
        /// <param name="assemblyName">The assembly name stored with the type (not used: the types are known).</param>
        /// <param name="typeName">The type name stored in the file.</param>
        /// <returns>The type of this version with that name.</returns>
        /// <exception cref="SerializationException">The type is none of a connection file's types.</exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in ConnectionFileTypes)
            {
                if (WithoutAssemblyNames(type.FullName) == WithoutAssemblyNames(typeName))
                {
                    return type;
                }
            }

            throw new SerializationException("The type '" + typeName + "' does not belong in a connection file.");
        }

        private static string WithoutAssemblyNames(string typeName)
        {
            return Regex.Replace(typeName, @",[^\[\]]*", String.Empty);
        }
    }
}
