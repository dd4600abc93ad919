using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A fracture healing choice, read from "description|concept ID".
    /// </summary>
    public class HealingRecord
    {
        public HealingRecord() : this("") { }

        public HealingRecord(string s)
        {
            SNOMEDDesc = s.Piece("|", 1);
            SNOMEDConceptID = s.Piece("|", 2);
        }

        public string SNOMEDDesc { get; set; }
        public string SNOMEDConceptID { get; set; }
        public bool IsSelected { get; set; }
    }
}
