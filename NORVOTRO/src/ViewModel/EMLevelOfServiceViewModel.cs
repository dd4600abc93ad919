using System;
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// An E&amp;M level of service the user can tick; ticking it tells the POV dialog, which keeps
    /// only one ticked.
    /// </summary>
    public class EMLevelOfServiceViewModel : BaseViewModel
    {
        private readonly EMLevelOfService _levelOfService;
        private bool _isSelected;

        public EMLevelOfServiceViewModel(EMLevelOfService levelOfService)
        {
            _levelOfService = levelOfService;
        }

        public event Action<EMLevelOfServiceViewModel> OnEMLevelOfServiceSelected;

        public string CPTCode { get { return _levelOfService.CPTCode; } }

        public string Description { get { return _levelOfService.Description; } }

        /// <summary>A level whose code starts with N is for a new patient, the others for an established one.</summary>
        public EMPatientType PatientType
        {
            get { return _levelOfService.Code.StartsWith("N") ? EMPatientType.NewPatient : EMPatientType.EstablishedPatient; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
                if (value && OnEMLevelOfServiceSelected != null) OnEMLevelOfServiceSelected(this);
            }
        }
    }
}
