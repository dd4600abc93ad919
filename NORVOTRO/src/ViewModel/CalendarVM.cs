/*
 * Backs a date picker that keeps three values in step: the calendar's SelectedDate, the IPDate in
 * ImpDate, and the typed shortcut in AdjustValue. Setting SelectedDate or AdjustValue rebuilds
 * ImpDate, and every ImpDate assignment calls CloseCallback with the new value, so the caller
 * hears of each change and not only of Save. Save hands back the current ImpDate and Close hands
 * back null.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class CalendarVM : BaseViewModel
    {
        public Action<IPDate> CloseCallback { get; set; }
        private DateTime _selectedDate;
        private DateTime _displayDate;

        private IPDate _impDate = new IPDate();
        private string _adjustValue = "";

        public CalendarVM()
        {
            SelectedDate = DateTime.Today;
            SelectedDate = DateTime.Today;
            DisplayDateEnd = DateTime.Today;
            DisplayDate = DateTime.Today;
        }

        public DateTime DisplayDateEnd { get; set; }

        public IPDate ImpDate
        {
            get { return _impDate; }
            set
            {
                _impDate = value;
                NotifyPropertyChanged("ImpDate");
                if (CloseCallback != null) CloseCallback(_impDate);
            }
        }

        public string AdjustValue
        {
            get { return _adjustValue; }
            set
            {
                _adjustValue = value;
                // Input is upper-cased and trimmed before it is tested, so "t-2" and " T - 2 " are
                // handled alike; the raw value stays in _adjustValue.
                var txt = _adjustValue.ToUpper().Trim();
                if (txt.StartsWith("T"))
                {
                    // Worked example: "T-3" splits to ["T","3"]; ImpDate becomes today, then three
                    // days earlier, and AdjustValue, SelectedDate and DisplayDate all move to that
                    // date. A plain "T" sets ImpDate to today but leaves the calendar where it
                    // was, and text such as "TX" changes nothing.
                    var val = txt.Split(new [] {'-'}, StringSplitOptions.RemoveEmptyEntries);
                    val[0] = val[0].Trim();
                    if (val[0] == "T")
                    {
                        ImpDate = IPDate.ToIPDate(DateTime.Now.ToShortDateString());
                        int daysToSubtract = 0;
                        if (val.Length > 1 && int.TryParse(val[1].Trim(), out daysToSubtract))
                        {
                            ImpDate = ImpDate.IPAddDays(-daysToSubtract);
                            AdjustValue = ImpDate.Display;
                            SelectedDate = ImpDate.DateTime;
                            DisplayDate = ImpDate.DateTime;
                        }
                    }
                }
                else
                {
                    // Any other text is handed to IPDate.ToIPDate in its upper-cased, trimmed
                    // form.
                    ImpDate = IPDate.ToIPDate(txt);
                }
                NotifyPropertyChanged("AdjustValue");
            }
        }

        public DateTime DisplayDate
        {
            get { return _displayDate; }
            set { _displayDate = value; NotifyPropertyChanged("DisplayDate"); }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                // ImpDate is rebuilt from the date part only, so any time of day in the value is
                // dropped.
                ImpDate = IPDate.ToIPDate(value.Date.ToShortDateString());
                NotifyPropertyChanged("SelectedDate");
            }
        }

        public ICommand TodayCommand
        {
            get
            {
                return GetCommand("TodayCommand", _ =>
                {
                    SelectedDate = DateTime.Today;
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null) CloseCallback(ImpDate);
                }, _ => true);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }
    }
}
