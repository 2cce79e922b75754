// Stand-in for torneTec.Visualization.Instruments (the instrument library's instrument interfaces): the service
// through which instruments bring files they show (pictures, documents) into the layout's folder and the project.
namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// Copies and registers files that instruments refer to.
    /// </summary>
    public interface IInstrumentRelatedFileManager : IDisposable
    {
        /// <summary>
        /// Copies a file to the layout's folder and registers the copy.
        /// </summary>
        /// <param name="sourcePath">The file to copy.</param>
        /// <param name="relativeTargetPath">The target, relative to the layout's folder; empty for the default folder.</param>
        /// <returns>The path of the copy, or an empty string when copying failed.</returns>
        string CopyAndRegister(string sourcePath, string relativeTargetPath);

        /// <summary>
        /// Registers a file with the project.
        /// </summary>
        /// <param name="path">The file's path, absolute or relative to the project.</param>
        /// <returns>The full path of the registered file.</returns>
        string Register(string path);
    }
}
