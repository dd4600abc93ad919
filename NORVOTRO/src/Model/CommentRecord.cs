/*
 * Converts one comment row to an object and back. FromRecord reads pieces 2 to 5, and ToRecords
 * writes those fields in the same order behind a leading N.
 */
using System.Collections.Generic;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A comment on a problem, as the row "N^problem IEN^facility IEN^comment IEN^narrative".
    /// </summary>
    public class CommentRecord
    {
        public long ProblemIEN { get; set; }
        public long FacilityIEN { get; set; }
        public long CommentIEN { get; set; }
        public string Narrative { get; set; }

        /// <summary>
        /// Any IEN that is not a number reads as 0. The narrative takes every piece from 5 onward,
        /// so a caret inside the comment text is kept.
        /// </summary>
        public static CommentRecord FromRecord(string record)
        {
            return new CommentRecord
            {
                ProblemIEN = record.Piece("^", 2).ToLongDef(0),
                FacilityIEN = record.Piece("^", 3).ToLongDef(0),
                CommentIEN = record.Piece("^", 4).ToLongDef(0),
                Narrative = record.Piece("^", 5, int.MaxValue)
            };
        }

        public static ICollection<string> ToRecords(CommentRecord record)
        {
            // Gives back a one-row list, so it can be joined to the rows of other records.
            return new List<string> { string.Join("^", "N", record.ProblemIEN, record.FacilityIEN, record.CommentIEN, record.Narrative) };
        }
    }
}
