// Stand-in for torneTec.Common.PythonInterpreter (the XDesk frame's embedded Python interpreter). No Python engine
// is available here: an execution context keeps the variables and the code handed to it and reports honestly that
// the code was not executed.
namespace torneTec.Common.PythonInterpreter
{
    /// <summary>
    /// Creates Python execution contexts.
    /// </summary>
    public interface IPythonExecutionContextFactory
    {
        /// <summary>
        /// Creates a new, empty execution context.
        /// </summary>
        IPythonExecutionContext CreatExecutionContext();
    }

    /// <summary>
    /// A Python namespace in which code runs.
    /// </summary>
    public interface IPythonExecutionContext
    {
        /// <summary>
        /// Sets a global variable of the context.
        /// </summary>
        void SetVariable(string name, object value);

        /// <summary>
        /// Runs <paramref name="code"/> in the context.
        /// </summary>
        /// <returns><c>true</c> if the code ran; otherwise <c>false</c> and <paramref name="errorText"/> says why.</returns>
        bool ExecuteCode(string code, out string errorText);

        /// <summary>
        /// Registers a sink for the events of the context and returns its cookie.
        /// </summary>
        int AdviseEvents(IPythonExecutionContextEvents sink);

        /// <summary>
        /// Removes the sink registered with <paramref name="cookie"/>.
        /// </summary>
        void UnadviseEvents(int cookie);

        /// <summary>
        /// Releases the context; it cannot be used afterwards.
        /// </summary>
        void Delete();
    }

    /// <summary>
    /// The events of a Python execution context.
    /// </summary>
    public interface IPythonExecutionContextEvents
    {
        /// <summary>
        /// A Python exception occurred in code of the context (e.g. in an event handler).
        /// </summary>
        void ExceptionOccurred(string stackTrace);
    }

    /// <summary>
    /// Receives the messages of a Python 2 to Python 3 conversion.
    /// </summary>
    public interface IPythonConvertMessages
    {
        /// <summary>Reports a conversion error.</summary>
        void Error(string text);

        /// <summary>Reports a conversion warning.</summary>
        void Warning(string text);
    }

    /// <summary>
    /// Converts Python 2 code to Python 3.
    /// </summary>
    public interface IPythonConvert2To3
    {
        /// <summary>
        /// Returns <paramref name="code"/> converted to Python 3; problems go to <paramref name="messages"/>.
        /// </summary>
        string ConvertString(string code, IPythonConvertMessages messages);
    }

    /// <summary>
    /// What the Python editor needs from the owner of the edited code.
    /// </summary>
    public interface IPythonExecutionEditorContext
    {
        /// <summary>
        /// Returns the code of a new script.
        /// </summary>
        string CreateNew();

        /// <summary>
        /// Runs <paramref name="code"/> in the owner's context to check it.
        /// </summary>
        bool ExecuteCode(string code, out string errorText);
    }

    /// <summary>
    /// The editor for Python code.
    /// </summary>
    public interface IPythonExecutionEditor
    {
        /// <summary>
        /// Shows the editor for <paramref name="code"/>; returns <c>true</c> and the edited code if the user accepted it.
        /// </summary>
        bool ShowDialog(IPythonExecutionEditorContext context, ref string code);
    }

    /// <summary>
    /// Creates <see cref="PythonExecutionContext"/> instances.
    /// </summary>
    public class PythonExecutionContextFactory : IPythonExecutionContextFactory
    {
        /// <inheritdoc />
        public IPythonExecutionContext CreatExecutionContext()
        {
            return new PythonExecutionContext();
        }
    }

    /// <summary>
    /// An execution context without a Python engine: it keeps the variables and the code it is given,
    /// keeps the event sinks, and reports that code was not executed.
    /// </summary>
    public class PythonExecutionContext : IPythonExecutionContext
    {
        /// <summary>
        /// The error text <see cref="ExecuteCode"/> reports.
        /// </summary>
        public const string NotExecutedText = "The code was not executed: no Python interpreter is available.";

        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        private readonly Dictionary<int, IPythonExecutionContextEvents> sinks = new Dictionary<int, IPythonExecutionContextEvents>();
        private int nextCookie = 1;

        /// <summary>
        /// Gets the code handed to the context, in order.
        /// </summary>
        public List<string> Code { get; } = new List<string>();

        /// <summary>
        /// Gets whether the context was deleted.
        /// </summary>
        public bool IsDeleted { get; private set; }

        /// <inheritdoc />
        public void SetVariable(string name, object value)
        {
            CheckNotDeleted();
            variables[name] = value;
        }

        /// <inheritdoc />
        public bool ExecuteCode(string code, out string errorText)
        {
            CheckNotDeleted();
            Code.Add(code);
            errorText = NotExecutedText;
            return false;
        }

        /// <inheritdoc />
        public int AdviseEvents(IPythonExecutionContextEvents sink)
        {
            CheckNotDeleted();
            int cookie = nextCookie++;
            sinks.Add(cookie, sink ?? throw new ArgumentNullException(nameof(sink)));
            return cookie;
        }

        /// <inheritdoc />
        public void UnadviseEvents(int cookie)
        {
            sinks.Remove(cookie);
        }

        /// <inheritdoc />
        public void Delete()
        {
            sinks.Clear();
            variables.Clear();
            IsDeleted = true;
        }

        private void CheckNotDeleted()
        {
            if (IsDeleted)
            {
                throw new InvalidOperationException("The Python execution context was deleted.");
            }
        }
    }
}
