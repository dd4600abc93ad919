using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The treatments and regimens to tick for a problem: the server's list, where those already
    /// given for the problem stand ticked. Save hands every entry to CloseCallback, ticked or not;
    /// Close hands it null.
    /// </summary>
    public class TreatmentSelectViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private ProblemRecord _problem;

        public TreatmentRecord Treatment { get; set; }

        public ProblemRecord Problem
        {
            get { return _problem; }
            set
            {
                _problem = value;
                Treatments = ProblemRepos.GetTreatments()
                                         .Select(t => value.Treatments.FirstOrDefault(g => g.SNOMEDConceptID == t.SNOMEDConceptID) ?? t)
                                         .ToList();
                NotifyPropertyChanged("Treatments");
            }
        }

        public List<TreatmentRecord> Treatments { get; private set; }

        public Action<List<TreatmentRecord>> CloseCallback { get; set; }

        public bool IsClosing { get; private set; }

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
                    if (CloseCallback != null) CloseCallback(Treatments);
                }, _ => true);
            }
        }
    }
}
