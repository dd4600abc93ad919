/*
 * A view model that wraps one QualifierRecord and exposes its fields as properties, where every
 * read and write passes straight through to the wrapped record. Only Term and IsSelected raise
 * property-change notifications through BaseViewModel.NotifyPropertyChanged, so bound views
 * refresh automatically for those two alone. Changes to the other properties reach the record but
 * are not announced.
 */
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class QualifierRecordViewModel : BaseViewModel
    {
        private QualifierRecord wr;

        #region QualifierRecord
        /// <summary>
        /// Every pass-through property dereferences this, so a null record makes them all throw
        /// NullReferenceException.
        /// </summary>
        public QualifierRecord QualRecord { get => wr; set => wr = value; }
        #endregion

        public QualifierRecordViewModel(QualifierRecord qr)
        {
            QualRecord = qr;
        }

        public string Term
        {
            get { return QualRecord.Term; }
            set
            {
                QualRecord.Term = value;
                // The record is updated first, so listeners that read Term back get the new value.
                NotifyPropertyChanged("Term");
            }
        }

        /// <summary>
        /// These write through without notifying, so a bound view keeps showing the old value until
        /// something else refreshes it.
        /// </summary>
        public string Type { get { return QualRecord.Type; } set { QualRecord.Type = value; } }
        public string IEN { get { return QualRecord.IEN; } set { QualRecord.IEN = value; } }
        public string SNOMEDConceptID { get { return QualRecord.SNOMEDConceptID; } set { QualRecord.SNOMEDConceptID = value; } }
        public string SNOMEDDescID { get { return QualRecord.SNOMEDDescID; } set { QualRecord.SNOMEDDescID = value; } }
        public string EnteredBy { get { return QualRecord.EnteredBy; } set { QualRecord.EnteredBy = value; } }
        public string EnteredDate { get { return QualRecord.EnteredDate; } set { QualRecord.EnteredDate = value; } }
        public string Delete { get { return QualRecord.Delete; } set { QualRecord.Delete = value; } }
        public bool IsSelected {  get { return QualRecord.IsSelected; }
            // Notifies after storing the value, which keeps selection bindings in step with the
            // record.
            set { QualRecord.IsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }
    }
}
