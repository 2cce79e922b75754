// Stand-in for torneTec.ControlDesk.VariablesManagementInterfaces.Identifier (the host's variables management):
// the identifier of a signal (a variable of a platform, a mapping, a calculated variable or a measurement).
namespace torneTec.ControlDesk.VariablesManagementInterfaces.Identifier
{
    /// <summary>
    /// Identifies a variable.
    /// </summary>
    public class VariableIdentifier
    {
        /// <summary>The id of the variable's platform, or null.</summary>
        public string PlatformId { get; set; }

        /// <summary>The name of the variable mapping, or null.</summary>
        public string VariableMappingName { get; set; }

        /// <summary>Whether the variable is a calculated variable.</summary>
        public bool IsCalculatedVariable { get; set; }

        /// <summary>The measurement file the variable comes from, or null.</summary>
        public string MeasurementFileName { get; set; }
    }

    /// <summary>
    /// Identifies a signal: the variable it shows.
    /// </summary>
    public class SignalIdentifier
    {
        /// <summary>
        /// Initializes a new identifier of the given variable.
        /// </summary>
        public SignalIdentifier(VariableIdentifier variableIdentifier)
        {
            VariableIdentifier = variableIdentifier ?? throw new ArgumentNullException(nameof(variableIdentifier));
        }

        /// <summary>The variable.</summary>
        public VariableIdentifier VariableIdentifier { get; }
    }
}
