/*
 * Holds the Python source attached to a layout document, persists it through serialization and
 * runs it in an execution context obtained from a shared factory. Initialize binds the layout and
 * its script events object. Every code change then goes through SetCode, which normalizes the
 * text, marks the layout dirty and rebuilds the context through InitializeExecutionContext. That
 * step injects LayoutEvents and Layout as globals, executes the code, and keeps the context only
 * when execution reported no error, so IsAttached reflects a successful run. COM-facing members
 * marshal onto the STA thread, require a bound layout and delegate to the internal interface.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using torneTec.Common.Automation;
using torneTec.Common.PythonInterpreter;
using torneTec.Common.Types.Automation;
using torneTec.Common.Types.Automation.Attributes;
using torneTec.Common.Types.Automation.Events;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Messages;

namespace torneTec.Visualization.Layouter
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IViLayoutScript))]
    [Serializable]
    public class LayoutScript : MarshalByRefObject, IViLayoutScript, IPythonConvertMessages, IPythonExecutionContextEvents, IPythonExecutionEditorContext, IDisposable, ISerializable, ILayoutScriptInternal, IDataErrorInfo
    {
        /// <summary>
        /// Static, so the factory is looked up once and shared by every script instance; see the
        /// PythonExecutionContextFactory property.
        /// </summary>
        private static IPythonExecutionContextFactory pythonExecutionContextFactory;

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutScript"/> class.
        /// </summary>
        public LayoutScript()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutScript"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        private LayoutScript(SerializationInfo info, StreamingContext context)
        {
            // Only the code and a version number are persisted; the layout binding is not, so a
            // deserialized script stays unattached until Initialize is called.
            code = info.GetString("LayoutScript.Code");
            int version = info.GetInt32("LayoutScript.Version");

            // Data written with a version below 3 holds Python 2 code and is converted on load;
            // GetObjectData writes 3, so resaved data is not converted again. Conversion messages
            // reach this instance through IPythonConvertMessages. If no converter service is
            // registered, the code is kept unchanged.
            if (version < 3)
            {
                //convert python code from version Python 2 to Python 3
                IPythonConvert2To3 tool = ServiceProvider.Instance.GetService<IPythonConvert2To3>();
                if (tool != null)
                {
                    code = tool.ConvertString(code, this);
                }
            }
        }

        #endregion ctor

        #region Properties

        /// <summary>
        /// Gets or sets the code of the script engine.
        /// </summary>
        /// <value>The code.</value>
        public string Code
        {
            // The getter never returns null, because a null field reads as empty. The public
            // setter does not throw on execution errors, unlike the internal interface setter.
            get { return code ?? string.Empty; }
            set { SetCode(value, false); }
        }

        /// <summary>
        /// Returns if the script is attached to an layout control.
        /// </summary>
        /// <value><c>true</c> if this instance is attached; otherwise, <c>false</c>.</value>
        public bool IsAttached
        {
            get
            {
                // A context survives InitializeExecutionContext only when the code ran without
                // error, and ExceptionOccurred or DeleteExecutionContext drop it again.
                return (pythonExecutionContext != null);
            }
        }

        /// <summary>
        /// Gets or sets the last error string.
        /// </summary>
        /// <value>The last error string.</value>
        public string LastErrorString { get; private set; }

        /// <summary>
        /// Gets whether the script is bound to a layout.
        /// </summary>
        private bool IsValid
        {
            // Layout stays null until Initialize runs, and the COM members refuse calls until
            // then.
            get { return Layout != null; }
        }

        /// <summary>
        /// Gets or sets the layout the script belongs to.
        /// </summary>
        private LayoutDocument Layout { get; set; }

        /// <summary>
        /// Gets or sets the scripting object of the layout.
        /// </summary>
        private object LayoutScriptObject { get; set; }

        /// <summary>
        /// Gets the factory for python execution contexts.
        /// </summary>
        private IPythonExecutionContextFactory PythonExecutionContextFactory
        {
            // Fetches the factory from the service provider on first use and caches it in the
            // static field; a null result is not cached, so the lookup repeats on the next access.
            get { return pythonExecutionContextFactory ?? (pythonExecutionContextFactory = ServiceProvider.Instance.GetService<IPythonExecutionContextFactory>()); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Releases the execution context of the script.
        /// </summary>
        public void Dispose()
        {
            // Only the execution context is released; the code and the layout binding remain, so a
            // later SetCode or Reload can create a new context.
            DeleteExecutionContext();
        }

        /// <summary>
        /// Stores the reported stack trace as LastErrorString and drops the context, so IsAttached
        /// turns false and the layout is notified of the state change.
        /// </summary>
        public void ExceptionOccurred(string stackTrace)
        {
            //fill in the string with the formatted Exception's stack trace
            LastErrorString = stackTrace;

            //clean up
            DeleteExecutionContext();
        }

        public void Export(string path)
        {
            // UTF8Encoding(true) writes a byte order mark at the start of the file.
            System.Text.UTF8Encoding encoding = new UTF8Encoding(true);
            File.WriteAllText(path, Code ?? string.Empty, encoding);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LayoutScript.Version", 3);
            info.AddValue("LayoutScript.Code", Code);
        }

        public void Import(string path)
        {
            // Passes raiseException true, so code that fails to run makes Import throw
            // ArgumentException. The text is still stored and the layout marked dirty, because
            // SetCode does both before execution is attempted.
            SetCode(File.ReadAllText(path), true);
        }

        /// <summary>
        /// Shows the script editor for this instance.
        /// </summary>
        public void ShowEditor()
        {
            //delete what we have, we want a fresh context
            DeleteExecutionContext();

            // Stays true when no editor service exists or the dialog returns false; in both cases
            // the context deleted above is rebuilt from the unchanged code.
            bool usePythonEditor = true;

            IPythonExecutionEditor editor = ServiceProvider.Instance.GetService<IPythonExecutionEditor>();
            if (editor != null)
            {
                string code = Code;
                // An empty script opens as the generated template; if that template comes back
                // unchanged, SetCode stores it as empty.
                if (string.IsNullOrEmpty(code))
                {
                    code = GetDefaultImplementation();
                }

                if (editor.ShowDialog(this, ref code))
                {
                    // Assigning Code goes through SetCode, which already rebuilds the context, so
                    // the explicit initialization below is skipped.
                    Code = code;
                    usePythonEditor = false;
                }
            }

            if (usePythonEditor)
            {
                InitializeExecutionContext();
            }
        }

        /// <summary>
        /// Returns a text describing whether the script is attached.
        /// </summary>
        public override string ToString()
        {
            // Yields (attached) while a context exists, the base implementation's text when there
            // is no code, and (not attached) when code exists but is not running.
            if (IsAttached)
            {
                return "(attached)";
            }

            return string.IsNullOrEmpty(Code) ? base.ToString() : "(not attached)";
        }

        #endregion Methods

        #region Private fields

        private string code;

        /// <summary>
        /// Non-null only between a successful execution and the next deletion; owned by this
        /// instance and released through Delete.
        /// </summary>
        private IPythonExecutionContext pythonExecutionContext;

        /// <summary>
        /// Subscription token returned by AdviseEvents; -1 means no subscription, and
        /// DeleteExecutionContext resets it to -1 every time it runs.
        /// </summary>
        private int pythonExecutionContextEventsCookie = -1;

        /// <summary>
        /// Used to synchronization calls generated due to STA calls.
        /// </summary>
        private torneTec.Common.Automation.STAInvoker m_STAInvoker = new torneTec.Common.Automation.STAInvoker();

        #endregion Private fields

        #region IViLayoutScript Member

        /// <summary>
        /// Each COM member follows the same pattern. Called off the STA thread, it re-enters itself
        /// on that thread through the invoker. Otherwise, inside an AutomationFlag scope, it throws
        /// COMException if no layout is bound and delegates to the ILayoutScriptInternal member.
        /// </summary>
        string IViLayoutScript.Code
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> dlgt = () => ((IViLayoutScript)this).Code;
                    return m_STAInvoker.Call<string>(dlgt);
                }
                using (new AutomationFlag(true))
                {
                    if (!IsValid)
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }

                    return ((ILayoutScriptInternal)this).Code;
                }
            }
            // The internal setter raises on execution errors, so a COM client assigning failing
            // code gets an ArgumentException, although the code is still stored.
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<string> dlgt = newCode => ((IViLayoutScript)this).Code = newCode;
                    m_STAInvoker.Call<string>(dlgt, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    if (!IsValid)
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }

                    ((ILayoutScriptInternal)this).Code = value;
                }
            }
        }

        bool IViLayoutScript.IsAttached
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> dlgt = () => ((IViLayoutScript)this).IsAttached;
                    return m_STAInvoker.Call<bool>(dlgt);
                }
                using (new AutomationFlag(true))
                {
                    if (!IsValid)
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }

                    return ((ILayoutScriptInternal)this).IsAttached;
                }
            }
        }

        string IViLayoutScript.LastError
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> dlgt = () => ((IViLayoutScript)this).LastError;
                    return m_STAInvoker.Call<string>(dlgt);
                }
                using (new AutomationFlag(true))
                {
                    if (!IsValid)
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }

                    // Returns the text of the last failed execution or reported exception, and
                    // null after a successful run, since InitializeExecutionContext clears it
                    // first.
                    return ((ILayoutScriptInternal)this).LastError;
                }
            }
        }

        void IViLayoutScript.Clear()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid dlgt = () => ((IViLayoutScript)this).Clear();
                m_STAInvoker.Call(dlgt);
                return;
            }
            using (new AutomationFlag(true))
            {
                if (!IsValid)
                {
                    throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                }

                ((ILayoutScriptInternal)this).Clear();
            }
        }

        void IViLayoutScript.Export(string Path)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid<string> dlgt = exportPath => ((IViLayoutScript)this).Export(exportPath);
                m_STAInvoker.Call<string>(dlgt, Path);
                return;
            }
            using (new AutomationFlag(true))
            {
                if (!IsValid)
                {
                    throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                }

                ((ILayoutScriptInternal)this).Export(Path);
            }
        }

        void IViLayoutScript.Import(string Path)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid<string> dlgt = importPath => ((IViLayoutScript)this).Import(importPath);
                m_STAInvoker.Call<string>(dlgt, Path);
                return;
            }
            using (new AutomationFlag(true))
            {
                if (!IsValid)
                {
                    throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                }

                ((ILayoutScriptInternal)this).Import(Path);
            }
        }

        /// <summary>
        /// Reload re-executes the current code with exceptions enabled, which rebuilds a context
        /// removed by an earlier error.
        /// </summary>
        void IViLayoutScript.Reload()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid dlgt = () => ((IViLayoutScript)this).Reload();
                m_STAInvoker.Call(dlgt);
                return;
            }
            using (new AutomationFlag(true))
            {
                if (!IsValid)
                {
                    throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                }

                ((ILayoutScriptInternal)this).Reload();
            }
        }

        #endregion IViLayoutScript Member

        #region ILayoutScriptInternal Member

        string ILayoutScriptInternal.Code
        {
            get
            {
                return Code;
            }
            set
            {
                SetCode(value, true);
            }
        }

        bool ILayoutScriptInternal.IsAttached
        {
            get
            {
                return IsAttached;
            }
        }

        string ILayoutScriptInternal.LastError
        {
            get
            {
                return LastErrorString;
            }
        }

        void ILayoutScriptInternal.Clear()
        {
            // Goes through the non-throwing setter, so the code becomes empty, the context is
            // deleted and nothing is executed.
            Code = string.Empty;
        }

        void ILayoutScriptInternal.Export(string path)
        {
            Export(path);
        }

        void ILayoutScriptInternal.Import(string path)
        {
            Import(path);
        }

        void ILayoutScriptInternal.Reload()
        {
            // For stored non-null code the ordinal comparison in SetCode finds no change, so Dirty
            // is not set; only the context is rebuilt, with exceptions enabled.
            SetCode(Code, true);
        }

        #endregion ILayoutScriptInternal Member

        #region Internal methods

        internal void Initialize(LayoutDocument layout)
        {
            //save references to layout and scripting object
            Layout = layout;
            // The script events object becomes the LayoutEvents global. Through its type's event
            // interface attribute, it also decides which handler stubs the template offers.
            LayoutScriptObject = layout.ScriptEvents;

            //and set the code
            InitializeExecutionContext();
        }

        internal void SetCode(string codeToSet, bool raiseException = false)
        {
            // Compared against the raw stored field before normalization. For example, stored abc
            // and new abc gives 0, so there is no change and no dirty flag, while stored abc and
            // new abd marks the layout dirty.
            bool modified = (string.CompareOrdinal(code, codeToSet) != 0);

            // Empty text and text equal to the generated template are both stored as empty, so an
            // untouched template is not persisted as a script.
            if ((string.IsNullOrEmpty(codeToSet)) || (codeToSet == GetDefaultImplementation()))
            {
                code = string.Empty;
            }
            else
            {
                code = codeToSet;
            }

            if ((modified) && (Layout != null))
            {
                Layout.Dirty = true;
            }
            // Runs even when nothing changed, so every SetCode call rebuilds the context and
            // resets LastErrorString.
            InitializeExecutionContext(raiseException);
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Deletes the current execution context
        /// </summary>
        private void DeleteExecutionContext()
        {
            if (pythonExecutionContext != null)
            {
                // Unadvises only with a real cookie, since -1 marks that no subscription was made.
                if (pythonExecutionContextEventsCookie != -1)
                {
                    pythonExecutionContext.UnadviseEvents(pythonExecutionContextEventsCookie);
                }

                pythonExecutionContext.Delete();
                pythonExecutionContext = null;

                // The layout is notified only when a context actually existed, so repeated
                // deletions do not raise repeated state changes.
                Layout?.OnLayoutScriptAttachedStateChanged();
            }

            pythonExecutionContextEventsCookie = -1;
        }

        /// <summary>
        /// Gets the default implementation.
        /// </summary>
        private string GetDefaultImplementation()
        {
            StringBuilder code = new StringBuilder();

            // Without a bound layout the template is the empty string, which SetCode and
            // InitializeExecutionContext treat like having no code.
            if (Layout != null)
            {
                code.AppendLine("# Available global variables:");
                code.AppendLine();
                code.AppendLine("# Application - The Application object.");
                code.AppendLine("# Layout - The Layout object.");
                code.AppendLine();
                code.AppendLine("from win32com.client import Dispatch, DispatchWithEvents");
                code.AppendLine();
                code.AppendLine("class LayoutEventsClass(object):");

                //Check if our object has an CLRAutomationEventInterface attribute set
                var attribute = System.Attribute.GetCustomAttributes(LayoutScriptObject.GetType()).FirstOrDefault(attr => attr is CLRAutomationEventInterfaceAttribute) as CLRAutomationEventInterfaceAttribute;

                if (attribute != null)
                {
                    Type eventType = attribute.Value;
                    if (eventType != null)
                    {
                        foreach (EventInfo eventInfo in eventType.GetEvents())
                        {
                            // Each event becomes a method named On plus the event name, taking
                            // self and the delegate's Invoke parameters with their first letter
                            // lowercased. For example, an event Foo with parameters Sender and
                            // Width yields def OnFoo(self, sender, width):.
                            string eventName = "On" + eventInfo.Name;

                            code.Append("    ");
                            code.Append("def " + eventName);
                            code.Append("(");

                            code.Append("self");

                            //get parameter infos
                            ParameterInfo[] parameters = eventInfo.EventHandlerType.GetMethod("Invoke")?.GetParameters();

                            if (parameters != null)
                            {
                                foreach (ParameterInfo param in parameters)
                                {
                                    code.Append(", ");
                                    string name = param.Name;
                                    char[] chars = name.ToCharArray();
                                    chars[0] = char.ToLower(chars[0]);
                                    name = new string(chars);
                                    code.Append(name);
                                }
                            }
                            code.Append("):");

                            code.AppendLine();
                            code.AppendLine("        # Insert your code here.");
                            code.AppendLine("        # e.g.: Layout.MyProp = 1");
                            code.AppendLine("        pass");
                            code.AppendLine(string.Empty);
                        }
                    }
                }

                // LayoutEvents is the global injected into the execution context, so the generated
                // script connects the handler class to the script events object when it runs.
                code.AppendLine("LayoutWithEvents = DispatchWithEvents(LayoutEvents, LayoutEventsClass)");
            }

            return code.ToString();
        }

        /// <summary>
        /// Initializes the execution context.
        /// </summary>
        /// <exception cref="System.ArgumentException">If Code failed to be loaded.</exception>
        private void InitializeExecutionContext(bool raiseException = false)
        {
            // Cleared first so that an error from an earlier run does not outlive this attempt.
            LastErrorString = null;

            //delete the old one
            DeleteExecutionContext();

            // Nothing is executed for empty code, an unbound layout or the unchanged template. The
            // layout is still notified, because the context deleted above may have existed.
            if ((string.IsNullOrEmpty(Code)) || (Layout == null) || (Code == GetDefaultImplementation()))
            {
                //notify about state change
                Layout?.OnLayoutScriptAttachedStateChanged();

                //there is nothing to parse
                return;
            }

            //create a context for the execution
            pythonExecutionContext = PythonExecutionContextFactory.CreatExecutionContext();

            //inject objects into context
            pythonExecutionContext.SetVariable("LayoutEvents", LayoutScriptObject);
            // Both globals are set before the code runs, because the script's top level, like the
            // template's last line, refers to them. Layout receives the automation interface
            // implementation for this layout, not the document itself.
            pythonExecutionContext.SetVariable("Layout", Configuration.Instance.GetAutomationInterfaceImpl(AutomationInterface.Layout, Layout));

            // Subscribes this instance, as IPythonExecutionContextEvents, to the context's events;
            // the returned cookie is kept for unadvising.
            pythonExecutionContextEventsCookie = pythonExecutionContext.AdviseEvents(this);

            string errorText;
            if (!pythonExecutionContext.ExecuteCode(Code, out errorText))
            {
                LastErrorString = errorText;
            }

            //if failed...
            if (!string.IsNullOrEmpty(LastErrorString))
            {
                // A failed run leaves no context behind, so IsAttached is false while
                // LastErrorString keeps the error text.
                DeleteExecutionContext();

                //throw on demand
                if (raiseException)
                {
                    // Thrown after the context is deleted, so the final notification below is
                    // skipped, though DeleteExecutionContext has already notified.
                    throw new ArgumentException(LastErrorString);
                }
            }

            //notify explicitly about state change, airbag in case "SetCode" fails (note: no notify if "code" has been changed)
            Layout.OnLayoutScriptAttachedStateChanged();
        }
        #endregion Private methods

        #region IDataErrorInfo Member

        /// <see cref="System.ComponentModel.IDataErrorInfo.Error"/>
        string IDataErrorInfo.Error
        {
            // Exposes the last execution error to data-binding consumers, while the per-column
            // indexer below always returns empty.
            get { return LastErrorString; }
        }

        /// <see cref="System.ComponentModel.IDataErrorInfo.this"/>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion IDataErrorInfo Member

        #region Interface methods IPythonConvertMessages

        void IPythonConvertMessages.Error(string text)
        {
            // Errors and warnings from the Python 2 to 3 conversion in the deserialization
            // constructor are submitted as messages instead of being thrown.
            MessageHandlerAccess.Instance.SubmitMessage(new ScriptConversionError(text));
        }

        void IPythonConvertMessages.Warning(string text)
        {
            MessageHandlerAccess.Instance.SubmitMessage(new ScriptConversionWarning(text));
        }

        #endregion

        #region Interface methods IPythonExecutionEditorContext

        string IPythonExecutionEditorContext.CreateNew()
        {
            return GetDefaultImplementation();
        }

        /// <summary>
        /// Runs the code in a throwaway context with the same two globals and deletes that context
        /// afterwards, leaving the attached context and LastErrorString untouched. Empty code or
        /// the unchanged template counts as success with empty error text.
        /// </summary>
        bool IPythonExecutionEditorContext.ExecuteCode(string codeToExecute, out string errorText)
        {
            bool returnValue = true;

            //only execute the python-code if it is filled with something else then the defaults
            if ((!string.IsNullOrEmpty(codeToExecute)) && (codeToExecute != GetDefaultImplementation()))
            {
                IPythonExecutionContext context = PythonExecutionContextFactory.CreatExecutionContext();

                //inject objects into context
                context.SetVariable("LayoutEvents", LayoutScriptObject);
                context.SetVariable("Layout", Configuration.Instance.GetAutomationInterfaceImpl(AutomationInterface.Layout, Layout));

                returnValue = context.ExecuteCode(codeToExecute, out errorText);

                context.Delete();
            }
            else
            {
                errorText = string.Empty;
            }

            return returnValue;
        }

        #endregion
    }
}
