using NORVOTRO.Base;

namespace NORVOTRO.Model
{
    /// <summary>
    /// An entry of a lookup list: its IEN, its description and the ICD code it maps to. As a pick
    /// list item it also has its concept, its group, how often it was picked, whether it needs a
    /// laterality (chosen into LateralityInfo), and whether it is picked or already on the problem
    /// list; the pick list dialog shows the last two as they change.
    /// </summary>
    public class ItemRecord : BaseModel
    {
        public int IEN { get; set; }
        public string SNOMEDDesc { get; set; }
        public string MappedICD { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string SNOMEDDescID { get; set; }
        /// <summary>The group the item is shown under in its pick list.</summary>
        public string Group { get; set; }
        public int Freq { get; set; }
        public bool RequireLaterality { get; set; }
        public QualifierRecord LateralityInfo { get; set; } = new QualifierRecord { Term = "", SNOMEDConceptID = "" };
        /// <summary>The picked item is also to be set as a purpose of visit.</summary>
        public bool SetToPOV { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private bool _inUse;
        public bool InUse
        {
            get { return _inUse; }
            set
            {
                _inUse = value;
                NotifyPropertyChanged("InUse");
            }
        }
    }
}
