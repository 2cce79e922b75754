/*
 * Forwards a layout document's lifecycle and size events to script-facing events that COM and
 * automation clients subscribe to. The constructor subscribes five handlers on the document. Each
 * handler raises the matching public event with the layout's automation parent as sender, but only
 * while the layout has automation info. When the document reports Closed, all five subscriptions
 * are removed, so nothing is forwarded after that.
 */
using torneTec.Common.Types.Automation.Attributes;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;

namespace torneTec.Visualization.Layouter
{
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(torneTec.Visualization.Automation.COMEvents.IViLayoutDocumentScriptEvents))]
    [torneTec.Common.Types.Automation.Events.CLRAutomationEventInterface(typeof(torneTec.Visualization.Automation.IViLayoutDocumentScriptEvents))]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IViLayoutDocumentScript))]
    public class LayoutDocumentScript : IViLayoutDocumentScriptEvents, ILayoutDocumentScriptInternal, IViLayoutDocumentScript
    {
        /// <summary>
        /// The document whose events are forwarded; it is set once in the constructor and also
        /// supplies the automation parent that is passed as sender.
        /// </summary>
        private readonly LayoutDocument layout;

        public event ILayoutDocumentScriptEvents_LayoutClosing_EventHandler LayoutClosing;

        /// <summary>
        /// Calls each subscriber separately from the invocation list and discards any exception it
        /// throws, so one failing handler does not stop the remaining handlers from being notified.
        /// The other three raise methods repeat this pattern.
        /// </summary>
        protected internal virtual void OnLayoutClosing(object sender)
        {
            if (this.LayoutClosing == null) return;
            foreach (ILayoutDocumentScriptEvents_LayoutClosing_EventHandler eventDelegate in this.LayoutClosing.GetInvocationList())
            {
                try
                {
                    eventDelegate(sender);
                }
                catch
                {
                }
            }
        }

        public event ILayoutDocumentScriptEvents_LayoutContentSizeChanged_EventHandler LayoutContentSizeChanged;

        /// <summary>
        /// Width and height come from the Size reported by the document's ContentSizeChanged event,
        /// split into two integers for subscribers.
        /// </summary>
        protected internal virtual void OnLayoutContentSizeChanged(object sender, int width, int height)
        {
            if (this.LayoutContentSizeChanged == null) return;
            foreach (ILayoutDocumentScriptEvents_LayoutContentSizeChanged_EventHandler eventDelegate in this.LayoutContentSizeChanged.GetInvocationList())
            {
                try
                {
                    eventDelegate(sender, width, height);
                }
                catch
                {
                }
            }
        }

        public event ILayoutDocumentScriptEvents_LayoutOpened_EventHandler LayoutOpened;

        protected internal virtual void OnLayoutOpened(object sender)
        {
            if (this.LayoutOpened == null) return;
            foreach (ILayoutDocumentScriptEvents_LayoutOpened_EventHandler eventDelegate in this.LayoutOpened.GetInvocationList())
            {
                try
                {
                    eventDelegate(sender);
                }
                catch
                {
                }
            }
        }

        public event ILayoutDocumentScriptEvents_LayoutSizeChanged_EventHandler LayoutSizeChanged;

        protected internal virtual void OnLayoutSizeChanged(object sender, int width, int height)
        {
            if (this.LayoutSizeChanged == null) return;
            foreach (ILayoutDocumentScriptEvents_LayoutSizeChanged_EventHandler eventDelegate in this.LayoutSizeChanged.GetInvocationList())
            {
                try
                {
                    eventDelegate(sender, width, height);
                }
                catch
                {
                }
            }
        }

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutDocumentScript"/> class.
        /// </summary>
        /// <param name="layout">The layout.</param>
        public LayoutDocumentScript(LayoutDocument layout)
        {
            // The subscriptions are made here, so events are forwarded from the moment the wrapper
            // exists; the document's delegates keep this instance reachable until Closed removes
            // them.
            this.layout = layout;
            this.layout.Closing += new DocumentClosingEventHandler(LayoutEvents_Closing);
            this.layout.Opened += new DocumentEventHandler(LayoutEvents_Opened);
            this.layout.Closed += new DocumentEventHandler(LayoutEvents_Closed);
            this.layout.SizeChanged += new SizeChangedDelegate(LayoutEvents_SizeChanged);
            this.layout.ContentSizeChanged += new SizeChangedDelegate(LayoutEvents_ContentSizeChanged);
        }

        /// <summary>
        /// Handles the Closed event of the layout control.
        /// </summary>
        private void LayoutEvents_Closed(ILayoutDocument lay)
        {
            // Removing with freshly created delegates works because delegate equality compares
            // target and method. This handler also unsubscribes itself, so this instance forwards
            // no later Opened, Closing or size events of the same document.
            layout.Closing -= new DocumentClosingEventHandler(LayoutEvents_Closing);
            layout.Opened -= new DocumentEventHandler(LayoutEvents_Opened);
            layout.Closed -= new DocumentEventHandler(LayoutEvents_Closed);
            layout.SizeChanged -= new SizeChangedDelegate(LayoutEvents_SizeChanged);
            layout.ContentSizeChanged -= new SizeChangedDelegate(LayoutEvents_ContentSizeChanged);
        }

        /// <summary>
        /// Handles the Closing event of the layout control.
        /// </summary>
        private void LayoutEvents_Closing(ILayoutDocumentClosingEventArgs e)
        {
            // Without automation info there is no automation parent to pass as sender, so the
            // closing notification is dropped rather than raised.
            if (layout.LayoutAutomationInfo != null)
            {
                OnLayoutClosing(layout.LayoutAutomationInfo.AutomationParent);
            }
        }

        /// <summary>
        /// Handles the Opened event of the layout control.
        /// </summary>
        private void LayoutEvents_Opened(ILayoutDocument lay)
        {
            if (layout.LayoutAutomationInfo != null)
            {
                OnLayoutOpened(layout.LayoutAutomationInfo.AutomationParent);
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the layout control.
        /// </summary>
        private void LayoutEvents_SizeChanged(System.Drawing.Size size)
        {
            if (layout.LayoutAutomationInfo != null)
            {
                // A Size of 800 by 600 reaches subscribers as sender, 800, 600.
                OnLayoutSizeChanged(layout.LayoutAutomationInfo.AutomationParent, size.Width, size.Height);
            }
        }

        /// <summary>
        /// Handles the ContentSizeChanged event of the layout control.
        /// </summary>
        private void LayoutEvents_ContentSizeChanged(System.Drawing.Size size)
        {
            if (layout.LayoutAutomationInfo != null)
            {
                // Content size is forwarded the same way but through the separate
                // ContentSizeChanged event, so subscribers can tell the two sizes apart.
                OnLayoutContentSizeChanged(layout.LayoutAutomationInfo.AutomationParent, size.Width, size.Height);
            }
        }

        #endregion ctor
    }
}
