// Stand-in for torneTec.Common.Configuration (the XDesk frame's configuration library): the program's environment and
// its settings; the frame stand-in implements them and registers them as services.
namespace torneTec.Common.Configuration
{
    /// <summary>
    /// Facts about the running program.
    /// </summary>
    public interface IEnvironmentAccessor
    {
        /// <summary>The folder of the program's executable.</summary>
        string ExecutablePath { get; }

        /// <summary>The product name shown to the user.</summary>
        string ProductName { get; }
    }

    /// <summary>
    /// Reads the program's settings, by section and key.
    /// </summary>
    public interface IReadSettings
    {
        /// <summary>Reads a text setting; returns the default when it is not set.</summary>
        string ReadString(string section, string key, string defaultValue);

        /// <summary>Reads a number setting; returns the default when it is not set.</summary>
        int ReadInt32(string section, string key, int defaultValue);
    }
}
