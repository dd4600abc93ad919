/*
 * Holds the state of a dialog for deleting a problem record. The dialog has three mutually
 * exclusive reason flags, a free-text other reason and a one-letter delete type code. Setting a
 * flag to true clears the other two and stores its code: "D", "E" or "O". Close marks IsClosing
 * and hands null to CloseCallback, while Save hands back Problem and is enabled only once a valid
 * reason is chosen. Problem must be assigned before ProblemDesc is read.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class ProblemDeleteViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<ProblemRecord> CloseCallback { get; set; }
        /// <summary>
        /// Stays empty until some flag is set true; setting a flag back to false leaves the last
        /// code in place.
        /// </summary>
        public String DeleteType;

        public ProblemRecord Problem { get; set; }

        /// <summary>
        /// Starting OtherReason as empty lets the Save check read its Length without meeting a
        /// null.
        /// </summary>
        public ProblemDeleteViewModel()
        {
            OtherReason = "";
            DeleteType = "";
            
        }

        public String ProblemDesc
        {
            get
            {
                // Reads Problem directly, so it throws if Problem is still unset.
                return Problem.SNOMEDDesc + " | " + Problem.ProviderText;
            }
        }

        public String OtherReason { get; set; }

        private bool _duplicateIsChecked;

        public bool DuplicateIsChecked
        {
            get 
            {
                return _duplicateIsChecked;
            }
            set
            {
                _duplicateIsChecked = value;
                if (_duplicateIsChecked)
                {
                    // The sibling setters get false, so they skip their own clearing branch and
                    // the calls do not loop, but they still raise their change notifications.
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
            get
            {
                return _enteredInErrorIsChecked;
            }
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
            get
            {
                return _otherIsChecked;
            }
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

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                    _ =>
                    {
                        IsClosing = true;
                        // A null argument tells the callback that nothing is to be deleted.
                        CloseCallback?.Invoke(null);
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Enabled only for Duplicate, Entered in error, or Other with text, so Other
                // checked with an empty reason keeps Save disabled.
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        // Passing the record, not null, is what tells the callback that the
                        // deletion was confirmed.
                        CloseCallback?.Invoke(Problem);
                    },
                    _ => _duplicateIsChecked || _enteredInErrorIsChecked || (_otherIsChecked && OtherReason.Length > 0));
            }
        }
    }
}
