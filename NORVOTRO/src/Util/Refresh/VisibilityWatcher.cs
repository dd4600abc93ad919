/*
 * Polls a control with a one-shot timer, every 500 ms by default, until VisibilityHelper reports
 * it visible to the user, then stops.
 */
using System;
using System.Windows.Forms;

using Timer = System.Timers.Timer;

namespace NORVOTRO.Util.Refresh
{
    public class VisibilityWatcher
    {
        const double defaultInterval = 500;

        Timer timer;
        Control monitored;

        public VisibilityWatcher(Control monitored)
        {
            this.monitored = monitored;
        }

        public void PaintOnceWhenVisible(double? recheckInterval = null)
        {
            if (timer != null)
            {
                // A new call disposes the previous timer, so one polling loop runs.
                timer.Dispose();
            }

            timer = new Timer(recheckInterval ?? defaultInterval);
            // Runs Elapsed on the control's UI thread.
            timer.SynchronizingObject = monitored;
            timer.AutoReset = false;
            timer.Elapsed += (x, e) =>
            {
                try
                {
                    // AutoReset is off, so restarting only while hidden ends the loop once the
                    // control shows; a disposed control also ends it.
                    if (!VisibilityHelper.IsControlVisibleToUser(monitored))
                        timer.Start();
                }
                catch (ObjectDisposedException)
                {
                }
            };
            timer.Start();
        }
    }

}
