// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): the section stream in
// which components keep their information in project, experiment and local settings files (see DSSerializeStream).
namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A stream of nested named sections holding named values. Methods return 0 on success.
    /// </summary>
    public interface IDSSerialize
    {
        /// <summary>Gets the name of the stream.</summary>
        string StreamName { get; }

        /// <summary>
        /// Opens a subsection of the current section. A section that does not exist yet opens empty and comes into
        /// being when something is written into it. With an empty or null name the next subsection (see
        /// <see cref="GetSubsection"/>) is opened and its name returned.
        /// </summary>
        int OpenSection(ref string name);

        /// <summary>Creates (or empties) a subsection of the current section and opens it.</summary>
        int NewSection(string name);

        /// <summary>Closes the current section; its parent becomes the current section.</summary>
        int CloseSection();

        /// <summary>Deletes a subsection of the current section.</summary>
        int DeleteSection(string name);

        /// <summary>
        /// Gets the name of the next subsection of the current section (a cursor that starts again when the section
        /// is opened). Returns not 0 when there is none left.
        /// </summary>
        int GetSubsection(ref string name);

        /// <summary>Reads a value of the current section; the value is null if there is none.</summary>
        int ReadData(ref string name, out object value);

        /// <summary>Writes a value into the current section.</summary>
        int WriteData(string name, object value);
    }

    /// <summary>
    /// A section stream that tells the name of its current section.
    /// </summary>
    public interface IDSSerializeExt : IDSSerialize
    {
        /// <summary>Gets the name of the current section.</summary>
        string SectionName { get; }
    }

    /// <summary>
    /// The version information of a section stream.
    /// </summary>
    public interface IDSStreamInfo
    {
        /// <summary>Gets or sets the version of the current section (0 if none was written).</summary>
        int CurrentSectionVersion { get; set; }
    }
}
