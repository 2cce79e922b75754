using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The .lay file format of <see cref="LayoutDocumentStore"/>: the layout, connections and automation-events streams.
    /// </summary>
    public class LayoutDocumentStoreTests : IDisposable
    {
        /// <summary>
        /// xunit creates a new instance for each test, so every test gets its own folder and runs
        /// cannot collide on file names.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "XDeskLayouterTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Creates the folder of the test.
        /// </summary>
        public LayoutDocumentStoreTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Deletes the folder of the test.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The three streams written as the layout export does come back intact when the file is opened,
        /// also a stream longer than the store's copy buffer (4 MiB).
        /// </summary>
        [Theory]
        [InlineData(1000)]
        [InlineData(4194304 + 1000)]
        public void StreamsComeBackIntact(int layoutLength)
        {
            string file = Path.Combine(folder, "Layout1.lay");
            byte[] layoutBytes = Bytes(layoutLength, 1);
            byte[] connectionBytes = Bytes(300, 2);
            byte[] eventBytes = Bytes(200, 3);
            // One store writes and exports, then a fresh store reopens the file, so the read goes
            // through the file and not through streams held in memory.
            using (var store = new LayoutDocumentStore(file))
            {
                store.GetWriteStream().Write(layoutBytes, 0, layoutBytes.Length);
                store.GetLayoutConnectionStreamWrite().Write(connectionBytes, 0, connectionBytes.Length);
                store.GetLayoutEventsStream().Write(eventBytes, 0, eventBytes.Length);
                Assert.True(store.Export());
            }

            using (var store = new LayoutDocumentStore(file))
            {
                Assert.Equal(layoutBytes, ReadAll(store.GetReadStream()));
                Assert.Equal(connectionBytes, ReadAll(store.GetLayoutConnectionStreamRead()));
                Assert.Equal(eventBytes, ReadAll(store.GetLayoutEventsStream()));
            }
        }

        /// <summary>
        /// A file of another format version is not read (no layout stream), and opening it does not fail.
        /// </summary>
        [Fact]
        public void OtherVersionIsNotRead()
        {
            string file = Path.Combine(folder, "Old.lay");
            using (FileStream stream = File.Create(file))
            {
                // The file starts with a BinaryFormatter-serialized version the store does not
                // read, followed by further bytes; the store must leave them unread without
                // throwing.
                new BinaryFormatter().Serialize(stream, 4);
                stream.Write(BitConverter.GetBytes(1), 0, 4);
                stream.Write(BitConverter.GetBytes(3L), 0, 8);
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }

            using (var store = new LayoutDocumentStore(file))
            {
                // A null layout stream, not an empty one, marks a file that was not read.
                Assert.Null(store.GetReadStream());
            }
        }

        /// <summary>
        /// A new (empty) file gives an empty automation-events stream.
        /// </summary>
        [Fact]
        public void NewFileGivesEmptyEventsStream()
        {
            // The file does not exist yet in the fresh folder.
            using (var store = new LayoutDocumentStore(Path.Combine(folder, "New.lay")))
            {
                Assert.Equal(0, store.GetLayoutEventsStream().Length);
            }
        }

        private static byte[] Bytes(int length, int seed)
        {
            var bytes = new byte[length];
            // The seeded Random gives the same bytes on every run, and the distinct seeds keep the
            // three streams apart, so swapped streams fail the test.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        private static byte[] ReadAll(Stream stream)
        {
            // A missing stream fails here as an assertion instead of throwing in CopyTo.
            Assert.NotNull(stream);
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
