using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The experiment's connection file (<see cref="ConnectionFile"/>, opened through <see cref="ConnectionFileProvider"/>):
    /// one connection stream per layout.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class ConnectionFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and no files
        /// are shared between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "XDeskLayouterTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Deletes the folder of the test.
        /// </summary>
        public void Dispose()
        {
            // A test may end before anything creates the folder, and Directory.Delete throws
            // DirectoryNotFoundException on a missing folder.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Each layout gets its own connections back after the file is saved and opened again; writing a layout's
        /// stream again replaces its content.
        /// </summary>
        [Fact]
        public void EachLayoutKeepsItsOwnStreamAcrossSaveAndOpen()
        {
            string file = Path.Combine(folder, "Experiment", "Experiment1" + Configuration.Instance.ConnectionFileExtension);
            ConnectionFile connections = ConnectionFileProvider.Instance.OpenConnectionFile(file, ItemLocation.ProjectFolder);
            Write(connections, "Layout1", 1, 2, 3);
            Write(connections, "Layout2", 4, 5);
            // Layout1 is written a second time. The assertion below expects only 6, not 1, 2, 3,
            // 6, so a new write stream must replace the layout's content rather than append to it.
            Write(connections, "Layout1", 6);
            connections.SaveToDisk();
            connections.Close();

            ConnectionFile reopened = ConnectionFileProvider.Instance.OpenConnectionFile(file, ItemLocation.ProjectFolder);
            Assert.Equal(new byte[] { 6 }, Read(reopened, "Layout1"));
            Assert.Equal(new byte[] { 4, 5 }, Read(reopened, "Layout2"));
            reopened.Close();
        }

        /// <summary>
        /// A connection file holding a type that does not belong in it is not read: no object of that type is made.
        /// </summary>
        [Fact]
        public void OpenMakesNoObjectOfATypeThatDoesNotBelongInTheFile()
        {
            string file = Path.Combine(folder, "Experiment", "Experiment1" + Configuration.Instance.ConnectionFileExtension);
            // File.Create does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                // The file holds a BinaryFormatter graph with a Marker in it. Marker is a type
                // that does not belong in a connection file.
                new BinaryFormatter().Serialize(stream, new List<object> { new Marker() });
            }

            // Made is static and so shared by every Marker in the process. It is reset here so
            // that only this Open can set it.
            Marker.Made = false;
            Open(file).Close();
            Assert.False(Marker.Made);
        }

        /// <summary>
        /// A connection file that is locked by someone else is reported on save and on open, instead of being opened
        /// empty; its connections are there again when it is free.
        /// </summary>
        [Fact]
        public void LockedFileIsReportedOnSaveAndOpenAndKeepsItsConnections()
        {
            string file = Path.Combine(folder, "Experiment", "Experiment1" + Configuration.Instance.ConnectionFileExtension);
            ConnectionFile connections = Open(file);
            Write(connections, "Layout1", 1, 2);
            connections.SaveToDisk();
            // FileShare.None keeps the file locked until the block ends, so both SaveToDisk and
            // Open must fail. ThrowsAny also accepts subclasses of IOException.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.ThrowsAny<IOException>(() => connections.SaveToDisk());
                Assert.ThrowsAny<IOException>(() => Open(file));
            }

            // The lock is gone here. Reading 1, 2 back shows that the failed save neither emptied
            // nor overwrote the file.
            connections.Close();
            ConnectionFile reopened = Open(file);
            Assert.Equal(new byte[] { 1, 2 }, Read(reopened, "Layout1"));
            reopened.Close();
        }

        private static ConnectionFile Open(string file)
        {
            var connections = new ConnectionFile(file, ItemLocation.ProjectFolder);
            connections.Open(!File.Exists(file), ItemLocation.ProjectFolder);
            return connections;
        }

        private static void Write(ConnectionFile connections, string layout, params byte[] content)
        {
            connections.GetConnectionStreamWrite(layout).Stream.Write(content, 0, content.Length);
        }

        private static byte[] Read(ConnectionFile connections, string layout)
        {
            // A layout without a stream fails here with a clear message instead of a
            // NullReferenceException on the next line.
            ConnectionStream stream = connections.GetConnectionStream(layout, false);
            Assert.NotNull(stream);
            var copy = new MemoryStream();
            stream.Stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>
        /// A serializable type of the tests that notes when an object of it is made from a stream.
        /// </summary>
        [Serializable]
        public sealed class Marker : ISerializable
        {
            public Marker()
            {
            }

            /// <summary>
            /// BinaryFormatter calls this constructor only when it makes a Marker from a stream, so
            /// Made set to true means the file was read.
            /// </summary>
            private Marker(SerializationInfo info, StreamingContext context)
            {
                Made = true;
            }

            public static bool Made { get; set; }

            /// <summary>
            /// Writes no values, since the constructor reads none.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            }
        }
    }
}
