using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// One problem of the dialog, with what the user chose for it at this visit.
    /// </summary>
    public class ProblemViewModel : BaseViewModel
    {
        /// <summary>How many instructions of each kind are read for a problem.</summary>
        private const int MaxInstructions = 5;

        private bool _localIsPOV;
        private EpisodicityResolution _episodicityResolution;

        public MainViewModel MVM { get; set; }
        public ProblemRecord Problem { get; set; }
        /// <summary>The POV of this problem that the dialog works on: a new one until ResetActivePOV.</summary>
        public POVRecord ActivePOV { get; set; } = new POVRecord("");
        public HealingRecord SelectedFractureHealing { get; set; }
        public string POVProviderText { get; set; }
        public bool IsPrimaryPOV { get; set; }

        public string ProviderText { get { return Problem.ProviderText; } set { Problem.ProviderText = value; } }
        public string SNOMEDConceptID { get { return Problem.SNOMEDConceptID; } }
        public string SNOMEDDesc { get { return Problem.SNOMEDDesc; } }
        public bool HasSNOMED { get { return !string.IsNullOrEmpty(Problem.SNOMEDConceptID); } }
        public bool IsAsthmaRelated { get { return Problem.IsAsthmaRelated; } }
        public bool HasFractureHealings { get { return Problem.HasFractureHealings; } }

        /// <summary>The saved state: the problem is a POV of the visit.</summary>
        public bool IsPOV { get { return Problem.IsPOV; } set { Problem.IsPOV = value; } }

        /// <summary>The dialog's tick: the problem is to be saved as a POV.</summary>
        public bool LocalIsPOV
        {
            get { return _localIsPOV; }
            set
            {
                _localIsPOV = value;
                NotifyPropertyChanged("LocalIsPOV");
            }
        }

        /// <summary>The episodicity chosen for the POV, out of the server's terms (read when first asked for).</summary>
        public EpisodicityResolution EpisodicityResolution
        {
            get { return _episodicityResolution ?? (_episodicityResolution = new EpisodicityResolution()); }
        }

        /// <summary>Makes the problem's POV at the visit, as the server holds it, the active one.</summary>
        public void ResetActivePOV()
        {
            ActivePOV = ProblemRepos.GetPOV(Context.Encounter.Handle, Problem.POVIEN);
        }

        /// <summary>Reads the injury and the fracture healing saved with the problem's POV at the visit.</summary>
        public void GetInjuryForProblemViewModel()
        {
            var problem = Problem;
            ProblemRepos.GetInjuryForProblem(ref problem, Context.Encounter.Handle, this);
        }

        // The finding the POV records: the concept of one of the main view model's finding headers.
        public bool FindingAbnormal { get { return IsFinding(MVM.FindingAbnormalHeader); } set { SetFinding(MVM.FindingAbnormalHeader, value); } }
        public bool FindingNormal { get { return IsFinding(MVM.FindingNormalHeader); } set { SetFinding(MVM.FindingNormalHeader, value); } }
        public bool FindingUnspecified { get { return IsFinding(MVM.FindingUnspecifiedHeader); } set { SetFinding(MVM.FindingUnspecifiedHeader, value); } }

        private bool IsFinding(StringId header)
        {
            return header != null && Problem.FindingSNOMEDConceptID == header.SIEN;
        }

        private void SetFinding(StringId header, bool value)
        {
            if (value) Problem.FindingSNOMEDConceptID = header.SIEN;
            else if (IsFinding(header)) Problem.FindingSNOMEDConceptID = "";
            NotifyPropertyChanged("FindingAbnormal");
            NotifyPropertyChanged("FindingNormal");
            NotifyPropertyChanged("FindingUnspecified");
        }

        // --- education ---

        public bool HasAnyEducation { get { return Problem.Educations.Any(); } }

        /// <summary>The topics of the problem's educations.</summary>
        public IEnumerable<string> EducationSummary { get { return Problem.Educations.Select(e => e.Topic).ToList(); } }

        /// <summary>The education topics to tick, those of the problem's educations ticked.</summary>
        public IEnumerable<EducationRecord> EdSubtopics
        {
            get
            {
                var topics = ProblemRepos.GetEdSubtopics();
                foreach (var topic in topics) topic.IsSelected = Problem.Educations.Any(e => e.EdMneumonic == topic.EdMneumonic);
                return topics;
            }
        }

        /// <summary>Adds the education topic of the mnemonic to the problem's educations, or takes it away.</summary>
        public void UpdateEducationsByMnemonic(string mnemonic, bool check)
        {
            var education = Problem.Educations.FirstOrDefault(e => e.EdMneumonic == mnemonic);
            if (check && education == null)
                Problem.Educations.Add(ProblemRepos.GetEdSubtopics().First(e => e.EdMneumonic == mnemonic));
            else if (!check && education != null)
                Problem.Educations.Remove(education);
            NotifyPropertyChanged("HasAnyEducation");
            NotifyPropertyChanged("EducationSummary");
        }

        public string ComprehensionLevel { get { return Problem.ComprehensionLevel; } set { Problem.ComprehensionLevel = value; } }

        public string ReadinessString
        {
            get { return Problem.ReadinessToLearn == null ? null : Problem.ReadinessToLearn.Term; }
            set { Problem.ReadinessToLearn = new ReadinessRecord { Term = value }; }
        }

        public int EducationDuration { get { return Problem.EducationDuration; } set { Problem.EducationDuration = value; } }

        public List<TreatmentRecord> SelectedTreatments
        {
            get { return Problem.Treatments; }
            set
            {
                Problem.Treatments = value;
                NotifyPropertyChanged("SelectedTreatments");
            }
        }

        // --- care plans, goal notes, visit instructions and OB notes ---

        public IList<PlanningInstruction> GoalNotes { get; private set; } = new List<PlanningInstruction>();
        public IList<PlanningInstruction> CarePlans { get; private set; } = new List<PlanningInstruction>();
        public IList<VisitInstruction> VisitInstructions { get; private set; } = new List<VisitInstruction>();
        public IList<VisitInstruction> OBNotes { get; private set; } = new List<VisitInstruction>();
        public PlanningInstruction SelectedGoalNote { get; set; }
        public PlanningInstruction SelectedCarePlan { get; set; }
        public VisitInstruction SelectedVisitInstruction { get; set; }
        public VisitInstruction SelectedOBNote { get; set; }

        /// <summary>Those of the instructions the signed-in user wrote, newest first.</summary>
        public ProviderInfo LoginProviderLatestInfo { get; private set; }

        /// <summary>The instructions the dialog shows and edits: the user's latest of each kind.</summary>
        public ProviderInfo ProviderInfo { get; private set; }

        /// <summary>
        /// Reads the problem's instructions in force again: rows "type (G goal note, C care plan, V
        /// visit instruction, O OB note)^IEN^FM date^author^status (A in force)^signed (1)^visit IEN",
        /// each followed by its text lines "~text", newest first. The first read also gives
        /// LoginProviderLatestInfo and ProviderInfo, which the dialogs keep up to date after that.
        /// </summary>
        public void RePopulateCVGs()
        {
            bool first = LoginProviderLatestInfo == null;
            if (first) LoginProviderLatestInfo = new ProviderInfo();
            GoalNotes = new List<PlanningInstruction>();
            CarePlans = new List<PlanningInstruction>();
            VisitInstructions = new List<VisitInstruction>();
            OBNotes = new List<VisitInstruction>();
            WordProcessingField text = null;
            var lines = new List<string>();
            foreach (var row in ProblemRepos.GetCarePlanData(Problem.IEN, MaxInstructions))
            {
                if (row.StartsWith("~"))
                {
                    lines.Add(row.Substring(1));
                    if (text != null) text.Value = string.Join("\r\n", lines);
                    continue;
                }
                lines.Clear();
                text = row.Piece("^", 5) == "A" ? new WordProcessingField() : null;
                if (text == null) continue;
                bool mine = first && row.Piece("^", 4) == Context.User.Handle.ToString();
                string type = row.Piece("^", 1);
                if (type == "G" || type == "C")
                {
                    var plan = new PlanningInstruction
                    {
                        IEN = row.Piece("^", 2).ToLongDef(0),
                        IType = type == "G" ? InstructionType.GoalNote : InstructionType.CarePlan,
                        PatientIEN = Context.Patient.Handle,
                        ProblemIEN = Problem.IEN,
                        Event = DateFunctions.FMDateStrToDateTime(row.Piece("^", 3)),
                        ProviderIEN = row.Piece("^", 4).ToLongDef(0),
                        Texts = text
                    };
                    (type == "G" ? GoalNotes : CarePlans).Add(plan);
                    if (mine) (type == "G" ? LoginProviderLatestInfo.InUnitGoalNotes : LoginProviderLatestInfo.InUnitCarePlans).Add(plan);
                }
                else
                {
                    var note = new VisitInstruction(type == "O" ? InstructionType.OBNote : InstructionType.VisitIns)
                    {
                        IEN = row.Piece("^", 2).ToLongDef(0),
                        VisitIEN = row.Piece("^", 7).ToLongDef(0),
                        PatientIEN = Context.Patient.Handle,
                        ProblemIEN = Problem.IEN,
                        EnteredDate = DateFunctions.FMDateStrToDateTime(row.Piece("^", 3)),
                        ProviderIEN = row.Piece("^", 4).ToLongDef(0),
                        Texts = text
                    };
                    (type == "O" ? OBNotes : VisitInstructions).Add(note);
                    if (mine) (type == "O" ? LoginProviderLatestInfo.InUnitOBNotes : LoginProviderLatestInfo.InUnitVisitInstructions).Add(note);
                }
            }
            if (first) ProviderInfo = LoginProviderLatestInfo.Latest();
            NotifyPropertyChanged("ProviderInfo");
        }
    }
}
