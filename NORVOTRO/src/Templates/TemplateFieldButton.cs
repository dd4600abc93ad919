using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NORVOTRO.Templates
{
    /// <summary>
    /// A button template field: it shows one of its items, and each click steps to the next item
    /// (after the last, back to the first) and reports the change through OnChange.
    /// </summary>
    public class TemplateFieldButton : Button
    {
        private readonly List<string> _items = new List<string>();

        public List<string> Items { get { return _items; } }

        public EventHandler OnChange { private get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Items.Count == 0) return;
            Text = Items[(Items.IndexOf(Text) + 1) % Items.Count];
            if (OnChange != null) OnChange(this, e);
        }
    }
}
