// Stand-in for the XDesk frame program: the entry point. Usage:
//   mono XDeskFrame.exe <project folder> [--run <commandId>[,<commandId>...]] [--exit]
// --run executes the commands after start-up; --exit then closes the main window (messages are answered without
// dialogs). The exit code is 0 unless a start-up, command or shutdown step failed.
using System.Windows.Forms;

namespace torneTec.XDeskFrame
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string projectFolder = null;
            List<string> commands = new List<string>();
            bool exit = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--run" when i + 1 < args.Length:
                        commands.AddRange(args[++i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()));
                        break;
                    case "--exit":
                        exit = true;
                        break;
                    default:
                        projectFolder = args[i];
                        break;
                }
            }

            if (string.IsNullOrEmpty(projectFolder))
            {
                Console.Error.WriteLine("Usage: XDeskFrame.exe <project folder> [--run <commandId>[,<commandId>...]] [--exit]");
                return 2;
            }

            Application.EnableVisualStyles();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            FrameHost host = new FrameHost();
            host.Log.Unattended = exit;
            Application.ThreadException += (sender, e) => host.ReportError("event handler", e.Exception);
            host.Start(projectFolder);
            host.BeginInvokeOnMainWindow(() =>
            {
                foreach (string command in commands)
                {
                    bool handled = host.ExecuteCommand(command);
                    host.Log.Write(torneTec.Common.MessageHandler.Severity.Info, "--run " + command + ": " + (handled ? "executed" : "not handled"), 0);
                }

                if (exit)
                {
                    host.MainWindow.Close();
                }
            });
            Application.Run(host.MainWindow);
            return host.ErrorCount == 0 ? 0 : 1;
        }
    }
}
