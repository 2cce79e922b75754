using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.XDeskFrame;

namespace torneTec.Visualization.Layouter.Tests
{
    /// <summary>
    /// The one frame of the test run (the plug-in's singletons allow one start per process): the frame stand-in hosts
    /// the plug-in in a new project, with its main window's message loop on a thread of its own. Tests run their steps
    /// on that thread through <see cref="Run"/>.
    /// </summary>
    public sealed class FrameFixture : IDisposable
    {
        /// <summary>
        /// A fresh folder per test run, so no project from an earlier run is opened again; Dispose
        /// deletes it.
        /// </summary>
        private readonly string projectFolder = Path.Combine(Path.GetTempPath(), "XDeskFrameTests-" + Guid.NewGuid().ToString("N"));
        private readonly Thread thread;

        /// <summary>
        /// Starts the frame on a new thread and waits until the project is open.
        /// </summary>
        public FrameFixture()
        {
            using ManualResetEventSlim started = new ManualResetEventSlim();
            // The frame is built on the thread that runs its message loop, so its windows belong
            // to that thread and Run can marshal steps onto it with BeginInvoke.
            thread = new Thread(() =>
            {
                Host = new FrameHost();
                Host.Log.Unattended = true;
                try
                {
                    Host.Start(projectFolder);
                    StartErrors = Host.ErrorCount;
                }
                finally
                {
                    // Set in finally so the constructor stops waiting even when Start throws.
                    started.Set();
                }

                Application.Run(Host.MainWindow);
            });
            // Windows Forms and the clipboard used by the tests need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if the message loop never
            // ends.
            thread.IsBackground = true;
            thread.Start();
            started.Wait(TimeSpan.FromSeconds(60));
        }

        /// <summary>The frame.</summary>
        public FrameHost Host { get; private set; }

        /// <summary>The number of errors the frame reported during its start.</summary>
        public int StartErrors { get; private set; }

        /// <summary>The storage folder of the active experiment.</summary>
        public string StorageFolder => Host.ProjectManager.ActiveExperiment.StorageFolder;

        /// <summary>
        /// Runs <paramref name="steps"/> on the frame's thread and passes on their exceptions; fails when the frame
        /// reported an error meanwhile or did not finish them within a minute.
        /// </summary>
        public void Run(Action steps)
        {
            ExceptionDispatchInfo failure = null;
            // Taken before the steps, so only errors logged while they run fail the test.
            int errors = Host.ErrorCount;
            // BeginInvoke rather than Invoke, so a hung frame ends in the timed wait below instead
            // of blocking the test thread.
            IAsyncResult done = Host.MainWindow.BeginInvoke((Action)(() =>
            {
                try
                {
                    steps();
                }
                catch (Exception ex)
                {
                    // Captured so the rethrow on the test thread keeps the stack trace from the
                    // frame's thread.
                    failure = ExceptionDispatchInfo.Capture(ex);
                }
            }));
            // The wait completes only after the delegate has finished, so failure is read after it
            // was written.
            Assert.True(done.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "The frame did not finish the steps within 60 s.");
            failure?.Throw();
            // On failure, the message lists every logged error line.
            Assert.True(errors == Host.ErrorCount, string.Join(Environment.NewLine, Host.Log.Lines.Where(l => l.Contains("[Error]"))));
        }

        /// <summary>The open layouts.</summary>
        public IEnumerable<LayoutDocument> Layouts => Host.Documents.Select(d => d.Document).OfType<LayoutDocument>();

        /// <summary>Executes a command and returns the layout it opened.</summary>
        public LayoutDocument Opened(string id, params object[] parameters)
        {
            List<LayoutDocument> before = Layouts.ToList();
            Host.ExecuteCommand(id, parameters);
            // The command must open exactly one layout that was not open before.
            return Assert.Single(Layouts.Except(before));
        }

        /// <summary>Creates a layout as the project tree's command does and returns it.</summary>
        public LayoutDocument CreateLayout()
        {
            return Opened("Layouter.ProjectExperiment.CreateNewLayout");
        }

        /// <summary>Saves and closes the layout, opens its file again and returns the opened layout.</summary>
        public LayoutDocument Reopen(LayoutDocument layout)
        {
            string file = layout.FileName;
            // SaveLayout and CloseLayout act on the active layout, so this one is activated first.
            Host.Documents.First(d => d.Document == layout).Form.Activate();
            Assert.True(Host.ExecuteCommand("Layouter.SaveLayout"));
            Host.ExecuteCommand("Layouter.CloseLayout");
            Assert.DoesNotContain(layout, Layouts);
            return Opened("Layouter.OpenLayout", file);
        }

        /// <summary>Makes <paramref name="instruments"/> the layout's selection.</summary>
        public static void Select(LayoutDocument layout, params InstrumentCore[] instruments)
        {
            SelectionList selection = (SelectionList)layout.InstrumentContainerInternal.Selection;
            selection.DeselectAll();
            foreach (InstrumentCore instrument in instruments)
            {
                selection.Add(instrument);
            }
        }

        /// <summary>Creates an instrument in the layout.</summary>
        public static InstrumentCore AddInstrument(LayoutDocument layout, string type = "Display", int x = 20)
        {
            return layout.InstrumentContainerInternal.CreateInstrument(type, new Rectangle(x, 20, 100, 50));
        }

        /// <summary>Connects the instrument to a variable of the variable access manager (e.g. a demo variable).</summary>
        public void Connect(InstrumentCore instrument, string path)
        {
            ((IConnectableInstrument)instrument).ConnectionObject.Connect(Host.VariableAccess.GetVariableInfo(path));
        }

        /// <summary>The paths of the instrument's connected variables, ";"-separated.</summary>
        public static string Connections(IInstrumentCore instrument)
        {
            return string.Join(";", ((IConnectableInstrument)instrument).ConnectionObject.ConnectedVariables
                .Select(v => ((IVariablePathSerialization)v).CurrentVariableSerializationPath));
        }

        /// <summary>Shuts the frame down, ends its thread and deletes the project folder.</summary>
        public void Dispose()
        {
            // Shutdown has to run on the frame's thread. It is posted there because the test
            // thread waits on Join.
            Host.MainWindow.BeginInvoke((Action)Host.Shutdown);
            thread.Join(TimeSpan.FromSeconds(30));
            // The folder is deleted only after the thread has ended.
            Directory.Delete(projectFolder, true);
        }
    }
}
