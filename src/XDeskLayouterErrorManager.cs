using System;
using torneTec.Visualization.Layouter.Messages;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Gives the instruments of a layout (as a client component) a place to report their errors: they go to the
    /// message log through <see cref="MessageHandlerAccess"/>.
    /// </summary>
    internal sealed class XDeskLayouterErrorManager
    {
        private XDeskLayouterErrorManager()
        {
            // Created once, so all instruments share this one reporter.
            VisualizationErrorManager = new ErrorReporter();
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static XDeskLayouterErrorManager Instance { get; } = new XDeskLayouterErrorManager();

        /// <summary>
        /// Gets the error reporter handed to the instruments.
        /// </summary>
        public ErrorReporter VisualizationErrorManager { get; }

        /// <summary>
        /// Reports errors of instruments to the message log.
        /// </summary>
        internal sealed class ErrorReporter
        {
            /// <summary>
            /// Reports an error.
            /// </summary>
            /// <param name="text">The error text.</param>
            public void ReportError(string text)
            {
                // Null text is submitted as an empty string, so every call logs an entry.
                MessageHandlerAccess.Instance.SubmitMessage(new ErrorException(text ?? string.Empty));
            }

            /// <summary>
            /// Reports an exception.
            /// </summary>
            /// <param name="exception">The exception.</param>
            public void ReportError(Exception exception)
            {
                // Only the message travels on, so the stack trace and inner exceptions never reach
                // the log. A null exception still produces an entry, with empty text.
                ReportError(exception?.Message);
            }
        }
    }
}
