using System;
using System.Linq;
using System.Reflection;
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
            Form last = null, seen = null;
            Exception failure = null;
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                if (++ticks > 400) { timer.Stop(); failure = new TimeoutException("a window stayed open"); CloseAll(); return; }
                var top = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                // A window must be on top for two ticks in a row: between one modal window closing
                // and the next one showing, the window under them is briefly on top.
                bool settled = top == seen;
                seen = top;
                if (top == null || top == last || queue.Count == 0 || !settled) return;
                last = top;
                var step = queue.Dequeue();
                // Run from the message loop, not inside this tick: Mono fires no tick while one is
                // running, so a window the step opens would otherwise never get its own step.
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

        /// <summary>The text of a message box (Mono's MessageBox form keeps it in a field).</summary>
        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        /// <summary>Clicks the form's button (of a message box too) that has the given text.</summary>
        public static void Press(Form form, string text)
        {
            form.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>Calls a method or reads a property that the target does not make public, such as a control's OnKeyDown.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var property = target.GetType().GetProperty(name, any);
            if (property != null && args.Length == 0)
                return property.GetValue(target);
            return target.GetType().GetMethods(any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);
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
