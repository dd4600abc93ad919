using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests drive real Windows Forms windows under Xvfb and share the server stand-in: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Drives modal windows from a test: each step runs on the UI thread once a new modal window is up.</summary>
    public static class Ui
    {
        /// <summary>
        /// Shows the form modally and runs the steps, one per modal window that opens after it
        /// (the form itself first, then any message box or dialog it opens). Returns the form's DialogResult.
        /// </summary>
        public static DialogResult ShowDialog(Form form, params Action<Form>[] steps)
        {
            var queue = new System.Collections.Generic.Queue<Action<Form>>(steps);
            var timer = new Timer { Interval = 50 };
            Form last = null;
            Exception failure = null;
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                if (++ticks > 400) { timer.Stop(); failure = new TimeoutException("a window stayed open"); CloseAll(); return; }
                var top = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null || top == last || queue.Count == 0) return;
                last = top;
                var step = queue.Dequeue();
                // Run from the message queue, not inside the tick: a step that opens a modal window
                // then leaves the timer free to drive that window (Mono's timer does not tick again
                // while its Tick handler runs).
                top.BeginInvoke((Action)(() =>
                {
                    try { step(top); }
                    catch (Exception ex) { failure = ex; timer.Stop(); CloseAll(); }
                }));
            };
            timer.Start();
            DialogResult result;
            try { result = form.ShowDialog(); }
            finally { timer.Stop(); timer.Dispose(); }
            if (failure != null) throw new Exception("a step failed: " + failure.Message, failure);
            return result;
        }

        private static void CloseAll()
        {
            foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
        }

        /// <summary>The control of the given name anywhere under the parent.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true).OfType<T>().FirstOrDefault();
            Assert.True(found != null, "no control " + name);
            return found;
        }
    }
}
