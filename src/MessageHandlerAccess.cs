using System;
using System.Collections.Generic;
using System.Diagnostics;
using torneTec.Common.MessageHandler;
using torneTec.Common.Types.Utilities;
using torneTec.Visualization.Layouter.Messages;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Hands the Layouter's messages to the host's message handler (<see cref="IMessageHandler"/>, a service of the frame)
    /// and returns the user's answers to questions. Instruments find it among the client components of a layout.
    /// </summary>
    internal sealed class MessageHandlerAccess : IMessageHandler, IDisposable
    {
        /// <summary>
        /// The actions begun with <see cref="AddMessage"/> (top-level info messages not submitted yet) that <see cref="AddFinishMessage"/> ends.
        /// </summary>
        private readonly List<IMessage> openActions = new List<IMessage>();

        /// <summary>
        /// Caches the host's handler after the first successful lookup. Dispose resets it.
        /// </summary>
        private IMessageHandler messageHandler;

        private MessageHandlerAccess()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static MessageHandlerAccess Instance { get; } = new MessageHandlerAccess();

        /// <summary>
        /// Gets the host's message handler, or <c>null</c> if the host has none.
        /// </summary>
        private IMessageHandler MessageHandler
        {
            get
            {
                // A null result is not cached, so the lookup runs again on every access until a
                // handler is found.
                if (messageHandler == null)
                {
                    // The frame's provider is asked first; ServiceAccess is only the fallback.
                    messageHandler = ServiceProvider.Instance.GetService<IMessageHandler>() ?? ServiceAccess.GetService<IMessageHandler>();
                }

                return messageHandler;
            }
        }

        /// <summary>
        /// Writes a message to the message log.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parent">The message to place it below, or <c>null</c> for a top-level message.</param>
        /// <returns>The submitted message.</returns>
        public IMessage SubmitMessage(IMessage message, IMessage parent = null)
        {
            if (message == null)
            {
                return null;
            }

            // Submitting a message ends it as an open action, so AddFinishMessage will not pick it
            // up later.
            openActions.Remove(message);
            IMessageHandler handler = MessageHandler;
            if (handler == null)
            {
                // Without a handler the text goes only to the trace. The message itself is still
                // returned, so callers can use it as a parent.
                Trace.WriteLine(message.Text);
                return message;
            }

            // If the handler returns null, the given message is returned instead.
            return handler.SubmitMessage(message, parent) ?? message;
        }

        /// <summary>
        /// Adds a message without writing it to the log yet: the start of an action (ended by <see cref="AddFinishMessage"/>),
        /// a question to show with <see cref="DisplayMessages(IMessage)"/>, or a message to submit later.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parent">The message to place it below, or <c>null</c> for a top-level message.</param>
        /// <returns>The added message.</returns>
        public IMessage AddMessage(IMessage message, IMessage parent = null)
        {
            if (message == null)
            {
                return null;
            }

            // The instance the handler returns is the one recorded. Later Remove calls match by
            // that instance, not by the argument.
            IMessage added = MessageHandler?.AddMessage(message, parent) ?? message;
            // Only top-level info messages start an action. Child messages and messages of any
            // other severity are never tracked.
            if (parent == null && message.Severity == Severity.Info)
            {
                openActions.Add(added);
            }

            return added;
        }

        /// <summary>
        /// Ends the action begun last with <see cref="AddMessage"/>: writes the action and, below it, the finishing message.
        /// </summary>
        /// <param name="message">The finishing message (e.g. "action finished" or an error).</param>
        /// <returns>The submitted finishing message.</returns>
        public IMessage AddFinishMessage(IMessage message)
        {
            IMessage action = null;
            // With no open action, the finishing message is submitted at the top level.
            if (openActions.Count > 0)
            {
                action = openActions[openActions.Count - 1];
            }

            if (action != null)
            {
                // SubmitMessage removes the action from the open list. Repeated calls therefore
                // end the actions last-begun first.
                action = SubmitMessage(action);
            }

            return SubmitMessage(message, action);
        }

        /// <summary>
        /// Shows a message (with the messages below it) to the user and returns the answer: a
        /// <see cref="System.Windows.Forms.DialogResult"/> for an option-select message box, otherwise a <see cref="DialogResultCode"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The user's answer.</returns>
        public object DisplayMessages(IMessage message)
        {
            // Stays None when there is no handler, no message, or an answer of any other type.
            DialogResultCode code = DialogResultCode.None;
            openActions.Remove(message);
            IMessageHandler handler = MessageHandler;
            if (handler != null && message != null)
            {
                object answer = handler.DisplayMessages(message);
                if (answer is DialogResultCode resultCode)
                {
                    code = resultCode;
                }
                else if (answer is System.Windows.Forms.DialogResult dialogResult)
                {
                    // The cast maps by numeric value, so the values of the two enums must
                    // correspond.
                    code = (DialogResultCode)dialogResult;
                }
            }
            else if (message != null)
            {
                Trace.WriteLine(message.Text);
            }

            // Callers of option-select boxes get a DialogResult back. All other messages get the
            // DialogResultCode.
            if (message is BaseMessage baseMessage && baseMessage.DialogFormat == DialogFormat.OptionSelectMessageBox)
            {
                return (System.Windows.Forms.DialogResult)code;
            }

            return code;
        }

        /// <summary>
        /// Reports an exception that occurred in a dialog or a view: writes it to the log and shows it to the user.
        /// </summary>
        /// <param name="sender">The object in which the exception occurred.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>The user's answer.</returns>
        public object DisplayMessages(object sender, Exception exception)
        {
            // A null exception or message yields an empty text. The error is logged first and then
            // shown.
            IMessage message = SubmitMessage(new ErrorException(exception?.Message ?? string.Empty));
            return DisplayMessages(message);
        }

        /// <summary>
        /// Releases the host's message handler and forgets the open actions.
        /// </summary>
        public void Dispose()
        {
            // The instance is a singleton and stays usable after Dispose. The next access looks
            // the handler up again.
            openActions.Clear();
            messageHandler = null;
        }
    }
}
