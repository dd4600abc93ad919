using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A purpose of visit: a problem diagnosed at a visit. Read from a BGOVPOV GET row: 1 POV IEN,
    /// 2 ICD, 3 provider text, 4 SNOMED description ID, 5 concept ID, 6 primary (1), 7 asthma
    /// control, 8 visit, 9 inpatient (1), 10 episodicity, 11-15 injury (episodicity, associated
    /// with, FM date, cause, place~code), 16 finding concept ID, 24 problem IEN, 25 injury code,
    /// 30 fracture healing (description|concept ID).
    /// </summary>
    public class POVRecord
    {
        private readonly string _row;

        public POVRecord(string row)
        {
            _row = row;
            ReloadInitialState();
        }

        /// <summary>Sets every value back to what the row read gave.</summary>
        public void ReloadInitialState()
        {
            var row = _row;
            POVIEN = row.Piece("^", 1).ToLongDef(0);
            ICD = row.Piece("^", 2);
            ProviderText = row.Piece("^", 3);
            IsPrimaryPOV = row.Piece("^", 6) == "1";
            AsthmaControl = row.Piece("^", 7);
            EpisodicityTerm = row.Piece("^", 10);
            FindingSNOMEDConceptID = row.Piece("^", 16);
            ProblemIEN = row.Piece("^", 24).ToLongDef(0);
            SelectedHealing = new HealingRecord(row.Piece("^", 30));
        }

        public long POVIEN { get; set; }
        public long ProblemIEN { get; set; }
        public string ICD { get; set; }
        public string ProviderText { get; set; }
        public bool IsPrimaryPOV { get; set; }
        public string AsthmaControl { get; set; }
        public string EpisodicityTerm { get; set; }
        public string FindingSNOMEDConceptID { get; set; }
        public HealingRecord SelectedHealing { get; set; }
    }
}
