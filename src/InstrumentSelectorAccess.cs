using torneTec.Common.FrameComponent;
using System;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Encapsulates the creation and destruction of an <see cref="InstrumentSelector"/>
    /// and provides a singleton instance to access these.
    /// </summary>
    internal sealed class InstrumentSelectorAccess : IDisposable
    {

        #region Constructor and Destructor Stuff

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public  static readonly InstrumentSelectorAccess Instance = new();

        /// <summary>
        /// Indicates if the instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Encapsulated <see cref="InstrumentSelector"/> instance.
        /// </summary>
        private InstrumentSelector instrumentSelector;

        /// <summary>
        /// The InstrumentSelector's ToolWindow.
        /// </summary>
        private InstrumentSelectorToolWindow toolWindow;

        /// <summary>
        /// Prevent construction from outside.
        /// Creates the <see cref="InstrumentSelector"/> instance.
        /// </summary>
        private InstrumentSelectorAccess()
        {
            // The selector is created once, when the static Instance field is initialized, and
            // later tool windows reuse it rather than getting their own.
            instrumentSelector = new InstrumentSelector();
        }
        #endregion Constructor and Destructor Stuff

        #region Public Properties

        /// <summary>
        /// The encapsulated <see cref="InstrumentSelector"/> instance.
        /// </summary>
        public InstrumentSelector InstrumentSelector { get => instrumentSelector; }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// If not already disposed, adds the <see cref="InstrumentSelectorToolWindow"/> to the provided list and specifies the <paramref name="libManager"/> to use.
        /// </summary>
        /// <param name="list">a list of control bars</param>
        /// <param name="libManager">The <see cref="ILibraryManager"/> to be used by the encapsulated InstrumentSelector</param>
        public void AddControlBar(ref List<IToolWindow> list, ILibraryManager libManager)
        {
            // After Dispose the selector reference is null, so this check keeps Initialize from
            // running on it.
            if (!disposed)
            {
                // Each call makes a new tool window and overwrites the stored one, so ShowWindow
                // only acts on the most recently added window.
                toolWindow = new InstrumentSelectorToolWindow();
                instrumentSelector.Initialize(libManager, toolWindow);
                toolWindow.WindowContent = instrumentSelector;
                list.Add(toolWindow);
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            instrumentSelector = null;
            disposed = true;
        }

        /// <summary>
        /// Shows window.
        /// </summary>
        public void ShowWindow()
        {
            // The tool window is null until AddControlBar has run, so ShowWindow does nothing
            // before that.
            if (toolWindow != null)
            {
                // The hosting site is activated first, then the selector is raised and given focus
                // inside it.
                toolWindow.ToolWindowSite.Activate();
                this.instrumentSelector.BringToFront();
                this.instrumentSelector.Focus();
            }
        }
        #endregion Public Methods
    }
}
