using System.Collections.Generic;
using System.Collections.ObjectModel;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A problem of the patient's problem list. The server sends and takes a problem as a row
    /// "P^IEN^problem ID^provider text^SNOMED concept ID^description ID^ICD^additional ICD^status
    /// code^personal history (1)^laterality^asthma control^finding concept ID^visit IEN^SNOMED description" (the
    /// description is only read) followed
    /// by a row "Q^type^term^concept ID^entered by^entered date^delete" for each qualifier and a
    /// row "T^IEN^description^description ID^concept ID^visit IEN" for each treatment given for it
    /// and a row "N^problem IEN^facility IEN^comment IEN^narrative" for each comment (read only).
    /// The rest is the dialogs' state of the problem at the current visit.
    /// </summary>
    public class ProblemRecord
    {
        public long IEN { get; set; }
        public string ProblemID { get; set; }
        public string ProviderText { get; set; }
        /// <summary>The provider text as it was read from the server.</summary>
        public string OriginalProviderText { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string SNOMEDDescID { get; set; }
        public string SNOMEDDesc { get; set; }
        public string ICD { get; set; }
        public string AdditionalICD { get; set; }
        public ProblemStatus Status { get; set; } = ProblemStatus.Active;
        public bool IsPersonalHistory { get; set; }
        public string Laterality { get; set; }
        public string AsthmaControl { get; set; }
        public string FindingSNOMEDConceptID { get; set; }
        public Visit Visit { get; set; }
        public long POVIEN { get; set; }
        public InjuryRecord Injury { get; set; }
        public List<QualifierRecord> Qualifiers { get; set; } = new List<QualifierRecord>();
        public ObservableCollection<EducationRecord> Educations { get; set; } = new ObservableCollection<EducationRecord>();
        public ObservableCollection<HealingRecord> FractureHealings { get; set; } = new ObservableCollection<HealingRecord>();
        public List<TreatmentRecord> Treatments { get; set; } = new List<TreatmentRecord>();
        public ObservableCollection<CommentRecord> Comments { get; set; } = new ObservableCollection<CommentRecord>();
        public bool HasFractureHealings { get { return FractureHealings.Count > 0; } }
        public bool HasSNOMEDConceptID { get { return !string.IsNullOrEmpty(SNOMEDConceptID); } }
        public bool IsAsthmaRelated { get; set; }
        /// <summary>The problem needs an abnormal, normal or unspecified finding when it is a POV.</summary>
        public bool RequireAbNorm { get; set; }
        /// <summary>The visit is an inpatient stay, where the problem is used for it rather than a POV.</summary>
        public bool IsInpatient { get; set; }
        /// <summary>The problem is a purpose of the current visit.</summary>
        public bool IsPOV { get; set; }
        public string ComprehensionLevel { get; set; }
        public ReadinessRecord ReadinessToLearn { get; set; }
        public int EducationDuration { get; set; }

        public static List<ProblemRecord> FromRecords(List<string> records)
        {
            var problems = new List<ProblemRecord>();
            foreach (var row in records)
            {
                if (row.Piece("^", 1) == "P")
                {
                    var status = row.Piece("^", 9);
                    problems.Add(new ProblemRecord
                    {
                        IEN = row.Piece("^", 2).ToLongDef(0),
                        ProblemID = row.Piece("^", 3),
                        ProviderText = row.Piece("^", 4),
                        OriginalProviderText = row.Piece("^", 4),
                        SNOMEDConceptID = row.Piece("^", 5),
                        SNOMEDDescID = row.Piece("^", 6),
                        ICD = row.Piece("^", 7),
                        AdditionalICD = row.Piece("^", 8),
                        Status = status.Length == 0 ? ProblemStatus.Active : (ProblemStatus)status[0],
                        IsPersonalHistory = row.Piece("^", 10) == "1",
                        Laterality = row.Piece("^", 11),
                        AsthmaControl = row.Piece("^", 12),
                        FindingSNOMEDConceptID = row.Piece("^", 13),
                        Visit = new Visit { IEN = row.Piece("^", 14).ToIntDef(0) },
                        SNOMEDDesc = row.Piece("^", 15)
                    });
                }
                else if (row.Piece("^", 1) == "Q" && problems.Count > 0)
                {
                    problems[problems.Count - 1].Qualifiers.Add(new QualifierRecord
                    {
                        Type = row.Piece("^", 2),
                        Term = row.Piece("^", 3),
                        SNOMEDConceptID = row.Piece("^", 4),
                        EnteredByIEN = row.Piece("^", 5).ToLongDef(0),
                        EnteredDate = row.Piece("^", 6),
                        Delete = row.Piece("^", 7)
                    });
                }
                else if (row.Piece("^", 1) == "T" && problems.Count > 0)
                {
                    problems[problems.Count - 1].Treatments.Add(new TreatmentRecord
                    {
                        IEN = row.Piece("^", 2).ToLongDef(0),
                        SNOMEDDesc = row.Piece("^", 3),
                        SNOMEDDescID = row.Piece("^", 4),
                        SNOMEDConceptID = row.Piece("^", 5),
                        VisitIEN = row.Piece("^", 6).ToLongDef(0),
                        IsSelected = true
                    });
                }
                else if (row.Piece("^", 1) == "N" && problems.Count > 0)
                {
                    problems[problems.Count - 1].Comments.Add(CommentRecord.FromRecord(row));
                }
            }
            return problems;
        }

        public static ICollection<string> ToRecords(ProblemRecord problem)
        {
            var rows = new List<string>
            {
                string.Join("^", "P", problem.IEN, problem.ProblemID, problem.ProviderText, problem.SNOMEDConceptID, problem.SNOMEDDescID,
                            problem.ICD, problem.AdditionalICD, ((char)problem.Status).ToString(), problem.IsPersonalHistory ? "1" : "0",
                            problem.Laterality, problem.AsthmaControl, problem.FindingSNOMEDConceptID, problem.Visit == null ? 0 : problem.Visit.IEN)
            };
            foreach (var q in problem.Qualifiers)
                rows.Add(string.Join("^", "Q", q.Type, q.Term, q.SNOMEDConceptID, q.EnteredByIEN, q.EnteredDate, q.Delete));
            return rows;
        }
    }
}
