// Stand-in for torneTec.Common.PythonInterpreter (the XDesk frame's embedded Python interpreter). IronPython runs the
// code: each execution context has its own engine and scope, with a small win32com.client module in place of pywin32's.
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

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
    /// An execution context on an IronPython engine of its own (private binding: the members of internal automation
    /// objects are reachable, as through COM): one scope for variables and code; handler exceptions go to the sinks.
    /// </summary>
    public class PythonExecutionContext : IPythonExecutionContext
    {
        /// <summary>
        /// pywin32's win32com.client as scripts use it: Dispatch hands the object back, DispatchWithEvents connects
        /// the On&lt;EventName&gt; methods of a new instance of the class to the object's .NET events.
        /// </summary>
        private const string Win32ComClient = @"
import builtins
_connected = []
_opened = []

def _open(*args, **kwargs):
    _opened.append(_builtin_open(*args, **kwargs))
    return _opened[-1]

_builtin_open, builtins.open = builtins.open, _open

def Dispatch(obj):
    return obj

def DispatchWithEvents(obj, cls):
    instance = cls()
    for event in obj.GetType().GetEvents():
        method = getattr(instance, 'On' + event.Name, None)
        if method is not None:
            def handler(*args, method=method):
                try:
                    method(*args)
                except Exception as e:
                    _report(e.clsException)
                # CPython writes a file nobody refers to at once, IronPython only when it is collected
                for f in _opened:
                    if not f.closed:
                        f.flush()
                del _opened[:]
            getattr(obj, event.Name).__iadd__(handler)
            _connected.append((obj, event.Name, handler))
    return instance

def _disconnect():
    for obj, name, handler in _connected:
        getattr(obj, name).__isub__(handler)
";

        private readonly ScriptEngine engine = Python.CreateEngine(new Dictionary<string, object> { ["PrivateBinding"] = true });
        private readonly ScriptScope scope;
        private readonly ScriptScope client;
        private readonly Dictionary<int, IPythonExecutionContextEvents> sinks = new Dictionary<int, IPythonExecutionContextEvents>();
        private int nextCookie = 1;

        /// <summary>
        /// Creates the context with an empty scope and its win32com.client module.
        /// </summary>
        public PythonExecutionContext()
        {
            scope = engine.CreateScope();
            Python.CreateModule(engine, "win32com");
            client = Python.CreateModule(engine, "win32com.client");
            client.SetVariable("_report", new Action<Exception>(Report));
            // Unlike pywin32's win32com.client, where Dispatch creates or wraps a COM object (a
            // ProgID string starts the server), this module's Dispatch returns its argument
            // unchanged, and DispatchWithEvents returns only the new instance of the event class,
            // not an object that also carries the methods of the object it was given. Running the
            // module also replaces builtins.open for all code of this engine, which pywin32 does
            // not do.
            engine.Execute(Win32ComClient, client);
        }

        /// <inheritdoc />
        public void SetVariable(string name, object value)
        {
            scope.SetVariable(name, value);
        }

        /// <inheritdoc />
        public bool ExecuteCode(string code, out string errorText)
        {
            try
            {
                engine.Execute(code, scope);
                errorText = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorText = engine.GetService<ExceptionOperations>().FormatException(ex);
                return false;
            }
        }

        /// <inheritdoc />
        public int AdviseEvents(IPythonExecutionContextEvents sink)
        {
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
            engine.Execute("_disconnect()", client);
            engine.Runtime.Shutdown();
        }

        private void Report(Exception exception)
        {
            string text = engine.GetService<ExceptionOperations>().FormatException(exception);
            foreach (IPythonExecutionContextEvents sink in sinks.Values.ToList())
            {
                sink.ExceptionOccurred(text);
            }
        }
    }
}
