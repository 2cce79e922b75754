// Stand-in for torneTec.Visualization (the instrument library): the stream wrapper the container reads and writes
// through, and the client component that carries the instruments' connections to and from a connection stream.
using System.Text;

namespace torneTec.Visualization
{
    /// <summary>
    /// A stream over another stream; disposing it leaves the inner stream open for its owner.
    /// </summary>
    public class MultiAccessStream : Stream
    {
        private Stream inner;

        /// <summary>
        /// Wraps <paramref name="inner"/>.
        /// </summary>
        public MultiAccessStream(Stream inner)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>Gets whether the stream can be read.</summary>
        public override bool CanRead
        {
            get { return inner != null && inner.CanRead; }
        }

        /// <summary>Gets whether the stream can seek.</summary>
        public override bool CanSeek
        {
            get { return inner != null && inner.CanSeek; }
        }

        /// <summary>Gets whether the stream can be written.</summary>
        public override bool CanWrite
        {
            get { return inner != null && inner.CanWrite; }
        }

        /// <summary>Gets the length of the inner stream.</summary>
        public override long Length
        {
            get { return Inner.Length; }
        }

        /// <summary>Gets or sets the position in the inner stream.</summary>
        public override long Position
        {
            get { return Inner.Position; }
            set { Inner.Position = value; }
        }

        private Stream Inner
        {
            get { return inner ?? throw new ObjectDisposedException(nameof(MultiAccessStream)); }
        }

        /// <summary>Flushes the inner stream.</summary>
        public override void Flush()
        {
            Inner.Flush();
        }

        /// <summary>Reads from the inner stream.</summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return Inner.Read(buffer, offset, count);
        }

        /// <summary>Seeks in the inner stream.</summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return Inner.Seek(offset, origin);
        }

        /// <summary>Sets the length of the inner stream.</summary>
        public override void SetLength(long value)
        {
            Inner.SetLength(value);
        }

        /// <summary>Writes to the inner stream.</summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            Inner.Write(buffer, offset, count);
        }

        /// <summary>Detaches from the inner stream without closing it.</summary>
        protected override void Dispose(bool disposing)
        {
            inner = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Carries the instruments' connections to and from a connection stream while a container is saved or loaded;
    /// the container finds it among its client components.
    /// </summary>
    public class ConnectionSerializer : IClientComponent
    {
        private const int FormatMagic = 0x4E4E4F43;
        private readonly Stream stream;
        private readonly Dictionary<int, byte[]> records = new Dictionary<int, byte[]>();

        /// <summary>
        /// Creates a serializer that keeps the connections in memory only.
        /// </summary>
        public ConnectionSerializer()
        {
        }

        /// <summary>
        /// Creates a serializer for <paramref name="stream"/>, reading the connections it already holds.
        /// </summary>
        public ConnectionSerializer(Stream stream)
        {
            this.stream = stream;
            ReadAll();
        }

        /// <summary>
        /// Writes the collected connections to the stream, replacing its content.
        /// </summary>
        public void Flush()
        {
            if (stream == null || !stream.CanWrite)
            {
                return;
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
                stream.SetLength(0);
            }
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(FormatMagic);
                writer.Write(records.Count);
                foreach (KeyValuePair<int, byte[]> record in records)
                {
                    writer.Write(record.Key);
                    writer.Write(record.Value.Length);
                    writer.Write(record.Value);
                }
            }
            stream.Flush();
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
        }

        internal void Set(int instrumentId, byte[] data)
        {
            records[instrumentId] = data;
        }

        internal bool TryGet(int instrumentId, out byte[] data)
        {
            return records.TryGetValue(instrumentId, out data);
        }

        private void ReadAll()
        {
            if (stream == null || !stream.CanRead || (stream.CanSeek && stream.Length - stream.Position < 8))
            {
                return;
            }
            long start = stream.CanSeek ? stream.Position : 0;
            try
            {
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    if (reader.ReadInt32() != FormatMagic)
                    {
                        return;
                    }
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int id = reader.ReadInt32();
                        int length = reader.ReadInt32();
                        records[id] = reader.ReadBytes(length);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                records.Clear();
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = start;
                }
            }
        }
    }
}
