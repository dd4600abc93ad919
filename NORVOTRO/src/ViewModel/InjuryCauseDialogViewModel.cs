using System;
using System.Collections.Generic;
using System.Windows.Input;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The injury cause search (InjuryCauseDialogView): the causes of injury whose text holds the
    /// search term, for the patient's sex on the day; CloseCallback gets the chosen cause, or null.
    /// </summary>
    public class InjuryCauseDialogViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>The lookup's modes: not the lexicon, external causes (E codes), the codes' own texts.</summary>
        private const int IsLexicon = 0, ECodeMode = 1, DisplayTextMode = 0;

        private List<ItemRecord> _causes = new List<ItemRecord>();

        public string SearchTerm { get; set; }

        public List<ItemRecord> Causes
        {
            get { return _causes; }
            private set
            {
                _causes = value;
                NotifyPropertyChanged("Causes");
            }
        }

        public ItemRecord SelectedCause { get; set; }

        public Action<ItemRecord> CloseCallback { get; set; }
        public bool IsClosing { get; private set; }

        public ICommand SearchCommand
        {
            get
            {
                return GetCommand("SearchCommand", _ =>
                {
                    Causes = ProblemRepos.RetrieveInjuryCauses(SearchTerm.Trim(), IsLexicon, Context.Session.HostDateTime, Context.Patient.Sex, ECodeMode, DisplayTextMode);
                    SelectedCause = null;
                }, _ => !string.IsNullOrWhiteSpace(SearchTerm));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null) CloseCallback(SelectedCause);
                }, _ => SelectedCause != null);
            }
        }
    }
}
