using System;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Provider for the application internal undo stack manager.
    /// </summary>
    internal sealed class UndoStackManager : IDisposable

    {
        #region Properties

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static UndoStackManager Instance { get; } = new UndoStackManager();
        /// <summary>
        /// Gets the undo manager service, if available.
        /// </summary>
        internal torneTec.Common.UndoService.IUndoManager Service
        {
            // Null when the service was unavailable at construction.
            get { return undoManager; }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Clearing the field makes a second Dispose, and the finalizer after Dispose, skip the
            // stack.
            if (null != globalUndoStack)
            {
                globalUndoStack.Dispose();
                globalUndoStack = null;
            }
        }

        #endregion

        #region internal functions

        // obtain and create undo stack
        private UndoStackManager()
        {
            // The service is looked up once, when Instance is first created; if no undo manager is
            // registered then, Service stays null and no stack is created.
            undoManager = torneTec.Visualization.ServiceProvider.Instance.GetService<torneTec.Common.UndoService.IUndoManager>();
            if (null != undoManager)
            {
                globalUndoStack = undoManager.CreateStack();
            }
        }

        ~UndoStackManager()
        {
            if (null != globalUndoStack)
            {
                globalUndoStack.Dispose();
                globalUndoStack = null;
                undoManager = null;
            }
        }

        #endregion

        #region private fields

        // undo service handle
        static torneTec.Common.UndoService.IUndoManager undoManager;

        // the global undo stack
        torneTec.Common.UndoService.IUndoStack globalUndoStack;

        #endregion
    }
}
