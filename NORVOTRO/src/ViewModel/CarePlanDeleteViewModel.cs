/*
 * Collects the reason for deleting a care plan item and reports the choice through CloseCallback:
 * "Delete" on Save, null on Close. Three check boxes act as one radio group, and each one that is
 * switched on clears the other two and writes its one-letter code into DeleteType. When
 * LogicalDelete is true a reason is needed before Save is enabled; when it is false Save is always
 * enabled.
 */
using System;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    public class CarePlanDeleteViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public string DeleteType;
        public Action<string> CloseCallback { get; set; }
        public CarePlanDeleteViewModel()
        {
            // OtherReason starts as an empty string because the enabled check for Save reads its
            // Length.
            OtherReason = "";
            DeleteType = "";
            QueryText = "Reason for deleting ";
            LogicalDelete = true;
        }

        public string QueryText { get; set; }
        public bool LogicalDelete { get; set; }
        public string ItemText { get; set; }
        public string OtherReason { get; set; }

        private bool _duplicateIsChecked;
        public bool DuplicateIsChecked
        {
            get { return _duplicateIsChecked; }
            set
            {
                _duplicateIsChecked = value;
                // Only switching a box on changes the others; switching it off leaves DeleteType
                // with its last code, so it can stay "D" after every box is cleared.
                if (_duplicateIsChecked)
                {
                    EnteredInErrorIsChecked = false;
                    OtherIsChecked = false;
                    DeleteType = "D";
                }
                NotifyPropertyChanged("DuplicateIsChecked");
            }
        }

        private bool _enteredInErrorIsChecked;
        public bool EnteredInErrorIsChecked
        {
            get { return _enteredInErrorIsChecked; }
            set
            {
                _enteredInErrorIsChecked = value;
                if (_enteredInErrorIsChecked)
                {
                    DuplicateIsChecked = false;
                    OtherIsChecked = false;
                    DeleteType = "E";
                }
                NotifyPropertyChanged("EnteredInErrorIsChecked");
            }
        }

        private bool _otherIsChecked;
        public bool OtherIsChecked
        {
            get { return _otherIsChecked; }
            set
            {
                _otherIsChecked = value;
                if (_otherIsChecked)
                {
                    DuplicateIsChecked = false;
                    EnteredInErrorIsChecked = false;
                    DeleteType = "O";
                }
                NotifyPropertyChanged("OtherIsChecked");
            }
        }

        public bool IsClosing { get; private set; }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    // IsClosing is set only on Close, so it stays false after Save.
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ => 
                {
                    if (CloseCallback != null) CloseCallback("Delete");
                }, _ =>
                {
                    // For example, with LogicalDelete true, ticking Other enables Save only once
                    // OtherReason has at least one character, while Duplicate or Entered in error
                    // enables it at once.
                    if (LogicalDelete && (_duplicateIsChecked || _enteredInErrorIsChecked || (_otherIsChecked && OtherReason.Length > 0)))
                    {
                        return true;
                    }
                    return !LogicalDelete;
                });
            }
        }
    }
}
