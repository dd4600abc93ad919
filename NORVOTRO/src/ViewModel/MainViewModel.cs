using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The problem list of the shell's current patient at the current visit: every problem, those
    /// the user selected for a dialog, the visit's POVs and educations, and the headers of the
    /// findings a POV may need. The dialogs read these and tell it which problems they changed.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        /// <summary>The qualifier type the server is asked whether a problem needs a finding of.</summary>
        private const string FindingQualifier = "N";

        private static readonly HashSet<long> UpdateDictionary = new HashSet<long>();
        private static readonly HashSet<long> POVUpdateDictionary = new HashSet<long>();

        /// <summary>
        /// Reads the lists the dialogs choose from, the finding headers ("order^concept ID^header^hint"
        /// rows) and the patient's problems with their state at the visit.
        /// </summary>
        public MainViewModel()
        {
            ProblemRepos.ReadinessRecords = ProblemRepos.GetReadinessRecords();
            ProblemRepos.AsthmaControls = ProblemRepos.GetAsthmaControls();
            foreach (var row in ProblemRepos.GetFindingHeaders())
            {
                var header = new StringId(row.Piece("^", 2), row.Piece("^", 3));
                switch (header.Str.ToUpper())
                {
                    case "ABNORMAL":
                        FindingAbnormalHeader = header;
                        FindingAbnormalHint = row.Piece("^", 4);
                        break;
                    case "NORMAL":
                        FindingNormalHeader = header;
                        FindingNormalHint = row.Piece("^", 4);
                        break;
                    case "UNSPECIFIED":
                        FindingUnspecifiedHeader = header;
                        FindingUnspecifiedHint = row.Piece("^", 4);
                        break;
                }
            }
            var povs = ExistingPOVs;
            var educations = VisitEducations;
            AllProblems = ProblemRepos.GetProblemRecords(ProblemRepos.IsBEHPovCvg)
                                      .Select(p => new ProblemViewModel { MVM = this, Problem = Load(p, povs, educations) }).ToList();
            foreach (var pvm in AllProblems) pvm.RePopulateCVGs();
        }

        public List<ProblemViewModel> AllProblems { get; private set; }

        /// <summary>The problems the user selected for the next dialog.</summary>
        public List<ProblemViewModel> SelectedProblemViewModels { get; set; } = new List<ProblemViewModel>();

        public IList<POVRecord> ExistingPOVs { get { return ProblemRepos.GetPOVs(Context.Encounter.Handle); } }

        public IList<EducationRecord> VisitEducations { get { return ProblemRepos.GetVisitEducations(Context.Encounter.Handle); } }

        public StringId FindingAbnormalHeader { get; private set; }
        public string FindingAbnormalHint { get; private set; }
        public StringId FindingNormalHeader { get; private set; }
        public string FindingNormalHint { get; private set; }
        public StringId FindingUnspecifiedHeader { get; private set; }
        public string FindingUnspecifiedHint { get; private set; }

        /// <summary>The problem as the server holds it now, with its state at the visit.</summary>
        public ProblemRecord LoadProblem(ProblemRecord problem)
        {
            return Load(ProblemRepos.GetProblemRecord(problem.IEN, ProblemRepos.IsBEHPovCvg), ExistingPOVs, VisitEducations);
        }

        /// <summary>Gives every problem the visit's educations for it again, as the server holds them.</summary>
        public void RebuildProblemEducations()
        {
            var educations = VisitEducations;
            foreach (var pvm in AllProblems) SetEducations(pvm.Problem, educations);
        }

        /// <summary>A dialog changed the problem's instructions: the problem list is to read it again.</summary>
        public static void AppendToUpdateDictionary(long problemIEN)
        {
            UpdateDictionary.Add(problemIEN);
        }

        /// <summary>A dialog changed the problem's POV or education at the visit: the problem list is to read it again.</summary>
        public static void AppendToPOVUpdateDictionary(long problemIEN)
        {
            POVUpdateDictionary.Add(problemIEN);
        }

        /// <summary>
        /// Fills in the problem's state at the visit: its POV (with the asthma control given there),
        /// its educations, the treatments given, and what the server says it needs (asthma control,
        /// a finding, a fracture healing).
        /// </summary>
        private static ProblemRecord Load(ProblemRecord problem, IList<POVRecord> povs, IList<EducationRecord> educations)
        {
            var pov = povs.FirstOrDefault(v => v.ProblemIEN == problem.IEN);
            problem.IsPOV = pov != null;
            if (pov != null)
            {
                problem.POVIEN = pov.POVIEN;
                problem.AsthmaControl = pov.AsthmaControl;
                problem.FindingSNOMEDConceptID = pov.FindingSNOMEDConceptID;
            }
            problem.IsInpatient = Context.Encounter.Inpatient;
            problem.IsAsthmaRelated = ProblemRepos.IsAsthmaCode(problem.ICD, problem.SNOMEDDescID);
            problem.RequireAbNorm = ProblemRepos.GetShowAbNorm(problem.SNOMEDDescID, FindingQualifier);
            if (ProblemRepos.GetShowFractureHealings(problem.SNOMEDConceptID))
            {
                string summary;
                problem.FractureHealings = ProblemRepos.GetFractureHealings(ProblemRepos.GetFractureHealings(problem.SNOMEDConceptID), out summary);
            }
            problem.Treatments = problem.Treatments.Where(t => t.VisitIEN == Context.Encounter.Handle).ToList();
            SetEducations(problem, educations);
            return problem;
        }

        /// <summary>The problem's educations, with the comprehension, readiness and minutes they were given with.</summary>
        private static void SetEducations(ProblemRecord problem, IEnumerable<EducationRecord> educations)
        {
            problem.Educations = new ObservableCollection<EducationRecord>(educations.Where(e => e.ProblemIEN == problem.IEN));
            var first = problem.Educations.FirstOrDefault();
            problem.ComprehensionLevel = first == null ? null : first.ComprehensionLevel;
            problem.ReadinessToLearn = new ReadinessRecord { Term = first == null ? null : first.ReadinessToLearn };
            problem.EducationDuration = problem.Educations.Sum(e => e.PortionOfDuration);
        }
    }
}
