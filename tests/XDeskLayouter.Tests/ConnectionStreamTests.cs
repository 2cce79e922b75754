/*
 * Checks that a ConnectionStream named "Layout1", with four bytes written to its Stream, survives
 * a BinaryFormatter round trip through a MemoryStream, and that the loaded object keeps the name
 * and yields the same bytes.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Visualization.Layouter.Tests
{
    public class ConnectionStreamTests
    {
        [Fact]
        public void RoundTripThroughBinaryFormatterKeepsNameAndContent()
        {
            byte[] content = { 1, 2, 3, 250 };
            var stored = new MemoryStream();
            using (var connections = new ConnectionStream("Layout1"))
            {
                connections.Stream.Write(content, 0, content.Length);
                // Serializing happens inside the using block, so the content is captured before
                // the ConnectionStream is disposed.
                new BinaryFormatter().Serialize(stored, connections);
            }

            // Serialize leaves the position at the end of the written data, so without rewinding,
            // Deserialize would start reading at the end.
            stored.Position = 0;
            using (var loaded = (ConnectionStream)new BinaryFormatter().Deserialize(stored))
            {
                Assert.Equal("Layout1", loaded.Name);
                var read = new MemoryStream();
                // CopyTo reads from the current position, so the comparison needs the loaded
                // Stream to start at the beginning of the content.
                loaded.Stream.CopyTo(read);
                Assert.Equal(content, read.ToArray());
            }
        }
    }
}
