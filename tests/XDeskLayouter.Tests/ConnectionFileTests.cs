namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The experiment's connection file (<see cref="ConnectionFile"/>, opened through <see cref="ConnectionFileProvider"/>):
    /// one connection stream per layout.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class ConnectionFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "XDeskLayouterTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Deletes the folder of the test.
        /// </summary>
        public void Dispose()
        {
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
            Write(connections, "Layout1", 6);
            connections.SaveToDisk();
            connections.Close();

            ConnectionFile reopened = ConnectionFileProvider.Instance.OpenConnectionFile(file, ItemLocation.ProjectFolder);
            Assert.Equal(new byte[] { 6 }, Read(reopened, "Layout1"));
            Assert.Equal(new byte[] { 4, 5 }, Read(reopened, "Layout2"));
            reopened.Close();
        }

        private static void Write(ConnectionFile connections, string layout, params byte[] content)
        {
            connections.GetConnectionStreamWrite(layout).Stream.Write(content, 0, content.Length);
        }

        private static byte[] Read(ConnectionFile connections, string layout)
        {
            ConnectionStream stream = connections.GetConnectionStream(layout, false);
            Assert.NotNull(stream);
            var copy = new MemoryStream();
            stream.Stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
