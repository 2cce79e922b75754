// Stand-in for torneTec.Common.Automation (the XDesk frame's automation library): the flag that tells code
// whether it runs on behalf of an automation client (no dialogs then).
namespace torneTec.Common.Automation
{
    /// <summary>
    /// Marks a scope as running on behalf of an automation client. Creating an instance sets the flag,
    /// disposing it restores the previous value, so scopes can be nested.
    /// </summary>
    public sealed class AutomationFlag : IDisposable
    {
        private static bool isAutomated;

        private readonly bool previousValue;
        private bool disposed;

        /// <summary>
        /// Sets the flag to <paramref name="automated"/> until the instance is disposed.
        /// </summary>
        /// <param name="automated">Whether the scope runs on behalf of an automation client.</param>
        public AutomationFlag(bool automated)
        {
            previousValue = isAutomated;
            isAutomated = automated;
        }

        /// <summary>
        /// Gets or sets whether the current call runs on behalf of an automation client.
        /// </summary>
        public static bool IsAutomated
        {
            get { return isAutomated; }
            set { isAutomated = value; }
        }

        /// <summary>
        /// Restores the value the flag had before this instance was created.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                isAutomated = previousValue;
                disposed = true;
            }
        }
    }
}
