using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using torneTec.Visualization.Serialization;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Represents a data stream for storing and providing serialized connections between instruments.  
    /// </summary>
    [Serializable]
    internal sealed class ConnectionStream : ISerializable, IDisposable
    {
        /// <summary>
        /// Written on every serialization. The constructor accepts this version and the one before
        /// it (1 and 2), so raising it to 3 stops reading version 1.
        /// </summary>
        private const int Version = 2;

        /// <summary>
        /// name of the connectionstream
        /// </summary>
        private string name = null;

        /// <summary>
        /// the memoryStream
        /// </summary>
        private MemoryStreamSerializationProxy stream = null;

        /// <summary>
        /// Create instance of ConnectionStream
        /// </summary>
        /// <param name="name">name of the stream</param>
        public ConnectionStream(string name)
        {
            this.name = name;
            this.stream = new MemoryStreamSerializationProxy();
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private ConnectionStream(SerializationInfo info, StreamingContext context)
        {
            var version = info.GetInt32("ConnectionStream.Version");
            // For any other version, name and stream stay null and no exception is thrown, so
            // Stream returns null.
            if (version >= (Version - 1) && version <= Version)
            {
                this.name = info.GetString("ConnectionStream.Name");
                this.stream = info.GetValue<MemoryStreamSerializationProxy>("ConnectionStream.Stream");
            }
        }

        /// <summary>
        /// name of the stream
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            internal set
            {
                // Null, empty or whitespace values are ignored and the previous name is kept.
                if (String.IsNullOrWhiteSpace(value) == false)
                {
                    this.name = value;
                }
            }
        }

        /// <summary>
        /// MemoryStream containing the specific informatione.g. connections
        /// </summary>
        public Stream Stream
        {
            get { return this.stream; }
        }

        /// <summary>
        /// Dispose stream
        /// </summary>
        public void Dispose()
        {
            // Clearing the field makes a second Dispose a no-op. Afterwards Stream returns null,
            // and Truncate and CopyFrom must not be called.
            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }

        /// <summary>
        /// Serializing object data
        /// </summary>
        /// <param name="info">destination info</param>
        /// <param name="context">context of serialization</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ConnectionStream.Version", Version);
            info.AddValue("ConnectionStream.Name", this.name);
            info.AddValue("ConnectionStream.Stream", this.stream);
        }

        /// <summary>
        /// Empty the stream
        /// </summary>
        public void Truncate()
        {
            this.stream.SetLength(0);
        }

        /// <summary>
        /// Copies the content of the ICOMStream to the internal MemoryStream
        /// </summary>
        /// <param name="comStream">A com stream</param>
        internal void CopyFrom(System.Runtime.InteropServices.ComTypes.IStream comStream)
        {
            StreamConverter.CopyUnmanagedToManaged(comStream, this.stream);
            // Rewinds so readers start at the beginning of the copied data rather than at its end.
            this.stream.Position = 0;
        }
    }
}
