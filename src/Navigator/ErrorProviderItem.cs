/*
 * Shows an error text as a balloon tooltip on one control for a fixed time and blocks further
 * errors until that time has passed. ShowError sets a showing flag and starts a timer, and the
 * timer's tick clears the flag. ResetError clears the text, hides the balloon and stops the timer
 * at once. Once the control is disposed, the tooltip is released, and both methods stop touching
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace torneTec.Visualization.Layouter.Navigator
{
    /// <summary>
    /// Helper class for displaying errors.
    /// </summary>
    internal class ErrorProviderItem
    {
        #region Fields

        readonly Control parentControl;
        readonly Timer timer;
        /// <summary>
        /// The time in milliseconds that the balloon stays visible.
        /// </summary>
        readonly int duration = 6000;
        bool showing;
        ToolTip toolTip;
        #endregion

        /// <summary>
        /// Creates an ErrorProviderItem for the given control.
        /// </summary>
        /// <param name="parentControl"></param>
        public ErrorProviderItem(Control parentControl)
        {
            showing = false;
            // The interval is 6001 ms, one past the balloon duration, so a new error can only be
            // shown after the previous balloon has timed out.
            timer = new Timer
            {
                Interval = duration + 1
            };
            timer.Tick += new EventHandler(timer_Tick);

            toolTip = new ToolTip
            {
                IsBalloon = true,
                UseFading = true,
                ShowAlways = true,
                ReshowDelay = 0,
            };
            this.parentControl = parentControl;
            this.parentControl.Disposed += parentControl_Disposed;
        }

        #region Methods

        /// <summary>
        /// Resets the shown error.
        /// </summary>
        public void ResetError()
        {
            if (toolTip != null)
            {
                toolTip.SetToolTip(parentControl, string.Empty);
                toolTip.Hide(parentControl);
            }
            showing = false;
            timer.Stop();
        }

        /// <summary>
        /// Shows an error at position.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="error"></param>
        public void ShowError(Point position, string error)
        {
            if (toolTip != null)
            {
                // While an error is showing, further calls are ignored, even when they bring a
                // different text.
                if (!showing)
                {
                    showing = true;
                    toolTip.SetToolTip(parentControl, error);
                    toolTip.Show(error, parentControl, position, duration);
                    timer.Start();
                }
            }
        }

        #endregion

        private void parentControl_Disposed(object sender, EventArgs e)
        {
            // After this, the null checks make ShowError a no-op and skip the tooltip part of
            // ResetError.
            toolTip.Dispose();
            toolTip = null;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            showing = false;
            timer.Stop();
        }
    }
}
