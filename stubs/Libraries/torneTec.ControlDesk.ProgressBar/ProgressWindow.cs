// Stand-in for torneTec.ControlDesk.ProgressBar (the host's progress window): a small window with a title, a status
// text and a progress bar, shown while a long action runs.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.FrameComponent;

namespace torneTec.ControlDesk.ProgressBar
{
    /// <summary>
    /// When a progress window appears.
    /// </summary>
    public enum StartBehavior
    {
        /// <summary>At once.</summary>
        WithoutWait,

        /// <summary>Only when the action still runs after a short wait.</summary>
        WithWait,
    }

    /// <summary>
    /// What a progress window shows.
    /// </summary>
    public interface IProgressContext
    {
        string Title { get; set; }

        string Status { get; set; }

        /// <summary>Whether the bar runs without showing a percentage.</summary>
        bool IsIndeterminate { get; set; }
    }

    /// <summary>
    /// A progress window; its methods may be called from any thread.
    /// </summary>
    public interface IProgressWindow
    {
        /// <summary>What the window shows.</summary>
        IProgressContext GetContext();

        /// <summary>Shows the window.</summary>
        void SafeShow();

        /// <summary>Closes the window.</summary>
        void SafeClose();
    }

    /// <summary>
    /// Creates progress windows of the frame application.
    /// </summary>
    public class ProgressWindowFactory
    {
        /// <summary>
        /// Initializes a new factory for the given frame application.
        /// </summary>
        public ProgressWindowFactory(IApplication application)
        {
        }

        /// <summary>
        /// Creates a progress window, not shown yet.
        /// </summary>
        public IProgressWindow CreateProgressWindow(StartBehavior startBehavior)
        {
            return new ProgressWindow(startBehavior);
        }

        private sealed class ProgressWindow : IProgressWindow, IProgressContext
        {
            private const int WaitMilliseconds = 500;

            private readonly StartBehavior startBehavior;
            private Form form;
            private Label statusLabel;
            private System.Windows.Forms.ProgressBar bar;
            private System.Windows.Forms.Timer waitTimer;
            private string title = string.Empty;
            private string status = string.Empty;
            private bool isIndeterminate;

            public ProgressWindow(StartBehavior startBehavior)
            {
                this.startBehavior = startBehavior;
            }

            public string Title
            {
                get => title;
                set
                {
                    title = value ?? string.Empty;
                    Update();
                }
            }

            public string Status
            {
                get => status;
                set
                {
                    status = value ?? string.Empty;
                    Update();
                }
            }

            public bool IsIndeterminate
            {
                get => isIndeterminate;
                set
                {
                    isIndeterminate = value;
                    Update();
                }
            }

            public IProgressContext GetContext() => this;

            public void SafeShow()
            {
                if (form != null || waitTimer != null)
                {
                    return;
                }

                if (startBehavior == StartBehavior.WithWait)
                {
                    waitTimer = new System.Windows.Forms.Timer { Interval = WaitMilliseconds };
                    waitTimer.Tick += (sender, e) =>
                    {
                        StopTimer();
                        Show();
                    };
                    waitTimer.Start();
                }
                else
                {
                    Show();
                }
            }

            public void SafeClose()
            {
                StopTimer();
                Form shown = form;
                form = null;
                if (shown != null && !shown.IsDisposed)
                {
                    Run(shown, () =>
                    {
                        shown.Close();
                        shown.Dispose();
                    });
                }
            }

            private static void Run(Control control, Action action)
            {
                if (control.InvokeRequired)
                {
                    control.Invoke(action);
                }
                else
                {
                    action();
                }
            }

            private void StopTimer()
            {
                if (waitTimer != null)
                {
                    waitTimer.Stop();
                    waitTimer.Dispose();
                    waitTimer = null;
                }
            }

            private void Show()
            {
                form = new Form
                {
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    StartPosition = FormStartPosition.CenterScreen,
                    ControlBox = false,
                    ShowInTaskbar = false,
                    ClientSize = new Size(360, 70),
                };
                statusLabel = new Label();
                statusLabel.SetBounds(10, 10, 340, 20);
                bar = new System.Windows.Forms.ProgressBar();
                bar.SetBounds(10, 36, 340, 20);
                form.Controls.Add(statusLabel);
                form.Controls.Add(bar);
                Update();
                form.Show();
                form.Refresh();
            }

            private void Update()
            {
                Form shown = form;
                if (shown == null || shown.IsDisposed)
                {
                    return;
                }

                Run(shown, () =>
                {
                    shown.Text = title;
                    statusLabel.Text = status;
                    bar.Style = isIndeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
                    shown.Refresh();
                });
            }
        }
    }
}
