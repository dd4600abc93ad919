using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// One row of a duplicate or laterality check: "action^description^lateralized (1 or 0)".
    /// Every row of a laterality check is lateralized.
    /// </summary>
    public class LatDupRecord
    {
        public LatDupRecord(string row, bool isLatCheck)
        {
            Action = row.Piece("^", 1);
            Desc = row.Piece("^", 2);
            Lateralized = isLatCheck || row.Piece("^", 3) == "1";
        }

        public string Action { get; set; }
        public string Desc { get; set; }
        public bool Lateralized { get; private set; }
    }
}
