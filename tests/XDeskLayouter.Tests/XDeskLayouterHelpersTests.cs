namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The name checks and the relative paths of <see cref="XDeskLayouterHelpers"/>.
    /// </summary>
    [Collection(LayoutDocumentCollection.Name)]
    public class XDeskLayouterHelpersTests : IDisposable
    {
        /// <summary>
        /// The experiment folder sits inside a unique parent folder, and Dispose deletes that
        /// parent as a whole.
        /// </summary>
        private readonly string experiment = Path.Combine(Path.GetTempPath(), "XDeskLayouterTests-" + Guid.NewGuid().ToString("N"), "Experiment");

        /// <summary>
        /// Deletes the folders of the test.
        /// </summary>
        public void Dispose()
        {
            // Only the relative-path test creates folders, so the other tests must not fail on a
            // missing one.
            if (Directory.Exists(Path.GetDirectoryName(experiment)))
            {
                Directory.Delete(Path.GetDirectoryName(experiment), true);
            }
        }

        /// <summary>
        /// A name is refused as a layout name if it holds a character a file name must not hold or is a reserved
        /// device name; while typing, only the characters are checked (so "CON" can still grow into "CONSOLE").
        /// </summary>
        [Theory]
        [InlineData("Layout 1", false, false)]
        [InlineData("My.Layout", false, false)]
        [InlineData("CONSOLE", false, false)]
        [InlineData("Lay/out", true, true)]
        [InlineData("Lay\\out", true, true)]
        [InlineData("Lay?out", true, true)]
        [InlineData("Lay\tout", true, true)]
        [InlineData("CON", true, false)]
        [InlineData("com1", true, false)]
        [InlineData("NUL.lay", true, false)]
        [InlineData(" LPT9 ", true, false)]
        public void LayoutNameCheck(string name, bool invalidName, bool invalidCharacters)
        {
            // ContainsInvalidCharacters also refuses device names, after trimming and ignoring an
            // extension (" LPT9 ", "NUL.lay"). ContainsInvalidFilenameChars checks the characters
            // only.
            Assert.Equal(invalidName, XDeskLayouterHelpers.ContainsInvalidCharacters(name));
            Assert.Equal(invalidCharacters, XDeskLayouterHelpers.ContainsInvalidFilenameChars(name));
        }

        /// <summary>
        /// The title of a layout (and the key of its connection stream) is its file name without folder and extension.
        /// </summary>
        [Theory]
        [InlineData("Main.lay", "Main")]
        [InlineData("Layouts/Main.lay", "Main")]
        [InlineData("My.Layout.lay", "My.Layout")]
        public void LayoutTitleIsFileNameWithoutExtension(string path, string title)
        {
            // The data uses '/', which is turned into the platform separator so the same cases
            // hold on any system.
            Assert.Equal(title, XDeskLayouterHelpers.ExtractLayoutTitle(path.Replace('/', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Switching a linked layout's source path to relative gives the path relative to the layout's folder,
        /// and switching back gives the absolute path again (LayoutSourcePathProperty.RelativeSourcePath).
        /// </summary>
        [Theory]
        [InlineData("Shared/Source.lay", "../Shared/Source.lay")]
        [InlineData("Layouts/Sub/Source.lay", "Sub/Source.lay")]
        [InlineData("Shared Layouts/Source.lay", "../Shared Layouts/Source.lay")]
        public void RelativeSourcePathRoundTrip(string target, string relative)
        {
            string linked = Path.Combine(experiment, target.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(linked));
            using (LayoutDocument layout = LayoutDocumentCollection.NewLayout())
            {
                // FileName is set before the link, so the relative path has a folder to start
                // from: Experiment/Layouts.
                layout.FileName = Path.Combine(experiment, "Layouts", "Main.lay");
                layout.LinkedLayoutFilename = linked;
                var sourcePath = (LayoutSourcePathProperty)((LayoutProperties)layout.Properties).LinkedSourcePath;

                sourcePath.RelativeSourcePath = true;
                // Layouts/Main.lay and Shared/Source.lay give ../Shared/Source.lay, while a source
                // below Layouts gives Sub/Source.lay with no "..".
                Assert.Equal(relative.Replace('/', Path.DirectorySeparatorChar), layout.LinkedLayoutFilename);

                sourcePath.RelativeSourcePath = false;
                // Switching back must give exactly the absolute path that was set.
                Assert.Equal(linked, layout.LinkedLayoutFilename);
            }
        }
    }
}
