using System;
using System.Drawing;
using torneTec.Common.FrameComponent;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Base of the Layouter's tool windows (Layout Navigator, Instrument Navigator, Instrument Selector): the frame
    /// hosts <see cref="WindowContent"/> in a dockable window named <see cref="Caption"/>.
    /// </summary>
    internal abstract class XDeskLayouterToolWindow : IToolWindow
    {
        /// <summary>
        /// Gets or sets the control the frame shows in the tool window.
        /// </summary>
        public object WindowContent { get; set; }

        /// <summary>
        /// Gets the frame's site of the tool window; <c>null</c> until <see cref="SetSite"/> was called.
        /// </summary>
        public IToolWindowSite ToolWindowSite { get; private set; }

        /// <summary>
        /// Gets the command bindings of the tool window, or <c>null</c> if it has no commands of its own.
        /// </summary>
        public virtual FrameCommandBindings Commands
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the caption of the tool window.
        /// </summary>
        protected abstract string Caption { get; }

        /// <summary>
        /// Gets the type of the control shown in the tool window; it names the tool window.
        /// </summary>
        protected abstract Type ClassType { get; }

        /// <summary>
        /// Gets the help id of the tool window.
        /// </summary>
        protected virtual int HelpId
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the image of the tool window.
        /// </summary>
        protected abstract Bitmap Image { get; }

        string IToolWindow.Caption => this.Caption;

        Image IToolWindow.Image => this.Image;

        int IToolWindow.HelpId => this.HelpId;

        /// <summary>
        /// Hands the tool window its site: the site gets the caption and help id of the tool window.
        /// </summary>
        /// <param name="site">The frame's site of the tool window.</param>
        public virtual void SetSite(IToolWindowSite site)
        {
            this.ToolWindowSite = site;
            if (site != null)
            {
                site.Caption = this.Caption;
                site.HelpID = this.HelpId.ToString();
            }
        }

        /// <summary>
        /// Returns the id of the tool window at the frame, e.g. "Layouter.LayoutNavigator"; it is distinct per tool window.
        /// </summary>
        public override string ToString()
        {
            return XDeskLayouterHelpers.ComponentName + "." + this.ClassType.Name;
        }
    }
}
