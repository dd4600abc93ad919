// Stand-in for the EHR desktop shell's Windows Forms controls (MSC.VC.Controls) that the note
// template dialog builds: a check box that can act as a radio button of a group, a combo box, a
// date combo (month, day and year parts and a calendar button) and a date box. The shell is a host
// program that is not rebuilt here; these are plain Windows Forms controls with the members called.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MSC.VC.Common;

namespace MSC.VC.Controls
{
    /// <summary>
    /// A check box carrying a string and an associated control. Boxes of one parent that share a
    /// GroupIndex other than 0 act as radio buttons: checking one unchecks the others.
    /// </summary>
    public class TvcCheckBox : CheckBox
    {
        public int GroupIndex { get; set; }
        public bool RadioStyle { get; set; }
        public string StringData { get; set; }
        public Control Associate { get; set; }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && GroupIndex != 0 && Parent != null)
                foreach (var other in Parent.Controls.OfType<TvcCheckBox>().Where(c => c != this && c.GroupIndex == GroupIndex))
                    other.Checked = false;
            base.OnCheckedChanged(e);
        }
    }

    /// <summary>A combo box; TemplateField marks one built for a template field.</summary>
    public class TvcComboBox : ComboBox
    {
        public bool TemplateField { get; set; }
    }

    /// <summary>
    /// A date picked by its parts: month and day lists (either may be left blank, or left out) and a
    /// year box, with a button that drops down a calendar. Its Text is the date as DateText gives it.
    /// </summary>
    public class TvcDateCombo : UserControl
    {
        private readonly ComboBox _month = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 50 };
        private readonly ComboBox _day = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 40 };
        private readonly TextBox _year = new TextBox { Width = 40, MaxLength = 4 };
        private readonly Button _button = new Button { Text = "...", Width = 24 };
        private bool _includeBtn = true, _includeDay = true, _includeMonth = true;

        public TvcDateCombo()
        {
            _month.Items.Add("");
            _month.Items.AddRange(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames.Take(12).ToArray());
            _day.Items.Add("");
            _day.Items.AddRange(Enumerable.Range(1, 31).Select(d => (object)d.ToString()).ToArray());
            Controls.AddRange(new Control[] { _month, _day, _year, _button });
            _month.SelectedIndexChanged += (s, e) => Text = DateText();
            _day.SelectedIndexChanged += (s, e) => Text = DateText();
            _year.TextChanged += (s, e) => Text = DateText();
            _button.Click += (s, e) => DropCalendar();
            Arrange();
        }

        public bool IncludeBtn { get { return _includeBtn; } set { _includeBtn = value; Arrange(); } }
        public bool IncludeDay { get { return _includeDay; } set { _includeDay = value; Arrange(); } }
        public bool IncludeMonth { get { return _includeMonth; } set { _includeMonth = value; Arrange(); } }
        public bool TemplateField { get; set; }

        /// <summary>The FileMan date (YYYMMDD, a blank month or day as 00); 0 when no year is given.</summary>
        public double FMDate
        {
            get
            {
                int year;
                if (!int.TryParse(_year.Text, out year) || year < 1700) return 0;
                int month = _includeMonth ? Math.Max(_month.SelectedIndex, 0) : 0;
                int day = _includeDay && month > 0 ? Math.Max(_day.SelectedIndex, 0) : 0;
                return (year - 1700) * 10000 + month * 100 + day;
            }
            set
            {
                int date = (int)value;
                _year.Text = date == 0 ? "" : (date / 10000 + 1700).ToString();
                _month.SelectedIndex = _includeMonth ? date / 100 % 100 : 0;
                _day.SelectedIndex = _includeDay ? date % 100 : 0;
            }
        }

        /// <summary>The date as shown: "Dec 14, 2026", "Dec 2026" or "2026"; "" when no year is given.</summary>
        public string DateText()
        {
            int date = (int)FMDate;
            if (date == 0) return "";
            string year = (date / 10000 + 1700).ToString(), month = date / 100 % 100 == 0 ? "" : (string)_month.Items[date / 100 % 100];
            return month == "" ? year : date % 100 == 0 ? month + " " + year : month + " " + date % 100 + ", " + year;
        }

        private void Arrange()
        {
            int x = 0;
            foreach (var c in new Control[] { _month, _day, _year, _button })
            {
                c.Visible = c == _month ? _includeMonth : c == _day ? _includeDay && _includeMonth : c != _button || _includeBtn;
                if (!c.Visible) continue;
                c.Left = x;
                x += c.Width + 2;
            }
            Width = x;
            Height = _month.Height;
        }

        private void DropCalendar()
        {
            var calendar = new MonthCalendar { MaxSelectionCount = 1 };
            var drop = new ToolStripDropDown();
            drop.Items.Add(new ToolStripControlHost(calendar));
            calendar.DateSelected += (s, e) =>
            {
                FMDate = DateFunctions.DateToFMDate(e.Start.Date);
                drop.Close();
            };
            drop.Show(this, 0, Height);
        }
    }

    /// <summary>
    /// A date (and time) typed as text, e.g. "Dec 14, 2026@09:30"; DateOnly shows no time.
    /// </summary>
    public class TvcDateBox : TextBox
    {
        public bool DateOnly { get; set; }
        public bool RequireTime { get; set; }
        public bool TemplateField { get; set; }

        /// <summary>Shows the FileMan date and time as the text; "" for 0.</summary>
        public double FMDateTime
        {
            set
            {
                if (value <= 0) { Text = ""; return; }
                var date = DateFunctions.FMDateStrToDateTime(value.ToString(CultureInfo.InvariantCulture));
                Text = date.ToString(DateOnly || date.TimeOfDay == TimeSpan.Zero ? "MMM d, yyyy" : "MMM d, yyyy@HH:mm", CultureInfo.InvariantCulture);
            }
        }
    }
}
