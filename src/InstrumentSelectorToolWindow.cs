using torneTec.Common.FrameComponent;
using System;
using System.Drawing;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    ///   The InstrumentSelector's ToolWindow.
    /// </summary>
    internal class InstrumentSelectorToolWindow : XDeskLayouterToolWindow
    {
        #region Protected Properties
        protected override string Caption => Properties.Resources.DISPLAYNAME_InstrumentSelectorControlBar;

        protected override Type ClassType => typeof(InstrumentSelector);

        /// <summary>
        /// The help id is read through the singleton each time it is requested, not from the
        /// window's content.
        /// </summary>
        protected override int HelpId => InstrumentSelectorAccess.Instance.InstrumentSelector.HelpID;

        protected override Bitmap Image => Properties.Resources.InstrumentSelectorImage;
        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// If reloading of the InstrumentSelector is supported, stores the <paramref name="site"/>
        /// in the <see cref="InstrumentSelector"/> to enable unloading.
        /// </summary>
        /// <param name="site"></param>
        public override void SetSite(IToolWindowSite site)
        {
            base.SetSite(site);
            // The base class always receives the site, but the selector only keeps it when
            // configuration enables support for it.
            if (Configuration.Instance.InstrumentSelectorSupported)
            {
                InstrumentSelectorAccess.Instance.InstrumentSelector.SetToolWindowSite(site);
            }
        }
        #endregion Public Methods

    }
}
