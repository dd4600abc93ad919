using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalvoZa.BMXNet;
using GalvoZa.SNOMEDCTSearch;
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// One problem of the dialog, with what the user chose for it at this visit; also the view
    /// model of the problem entry dialog (ProblemView), which adds or edits the problem.
    /// </summary>
    public class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>How many instructions of each kind are read for a problem.</summary>
        private const int MaxInstructions = 5;

        private bool _localIsPOV;
        private string _povProviderText;
        private EpisodicityResolution _episodicityResolution;
        private HealingRecord _selectedFractureHealing;

        public MainViewModel MVM { get; set; }
        public ProblemRecord Problem { get; set; }
        /// <summary>The POV of this problem that the dialog works on: a new one until ResetActivePOV.</summary>
        public POVRecord ActivePOV { get; set; } = new POVRecord("");
        /// <summary>The fracture healing chosen for the POV: the problem's healing of its concept is the one marked selected.</summary>
        public HealingRecord SelectedFractureHealing
        {
            get { return _selectedFractureHealing; }
            set
            {
                _selectedFractureHealing = value;
                foreach (var healing in Problem.FractureHealings)
                    healing.IsSelected = value != null && healing.SNOMEDConceptID == value.SNOMEDConceptID;
            }
        }
        public string POVProviderText
        {
            get { return _povProviderText; }
            set
            {
                _povProviderText = value;
                NotifyPropertyChanged("POVProviderText");
            }
        }
        public bool IsPrimaryPOV { get; set; }

        public string ProviderText { get { return Problem.ProviderText; } set { Problem.ProviderText = value; } }
        public string SNOMEDConceptID { get { return Problem.SNOMEDConceptID; } }
        public string SNOMEDDesc { get { return Problem.SNOMEDDesc; } }
        public bool HasSNOMED { get { return Problem.HasSNOMEDConceptID; } }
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
        /// <summary>Where the dialogs register their writes, so that the POV dialog's Cancel can undo them.</summary>
        public RPCChangeManager ChangeManager { get; set; }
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
                bool own = row.Piece("^", 4) == Context.User.Handle.ToString();
                bool mine = first && own;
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
                        IsSigned = row.Piece("^", 6) == "1",
                        Texts = text
                    };
                    plan.UserCanDelete = own && ProblemRepos.ProviderCanDelete(plan.IType, plan.IEN, Context.User.Handle);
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
                    note.UserCanDelete = own && type == "V" && ProblemRepos.ProviderCanDelete(InstructionType.VisitIns, note.IEN, Context.User.Handle);
                    (type == "O" ? OBNotes : VisitInstructions).Add(note);
                    if (mine) (type == "O" ? LoginProviderLatestInfo.InUnitOBNotes : LoginProviderLatestInfo.InUnitVisitInstructions).Add(note);
                }
            }
            if (first) ProviderInfo = LoginProviderLatestInfo.Latest();
            NotifyPropertyChanged("ProviderInfo");
            NotifyPropertyChanged("GoalNotes");
            NotifyPropertyChanged("CarePlans");
            NotifyPropertyChanged("VisitInstructions");
        }

        // --- the problem entry dialog (ProblemView) ---

        private string _hintText;
        private string _newComment = "";
        // Empty, not null: WPF opens no tooltip (and raises no ToolTipOpening, which fills them) for a null one.
        private string _selectedFindingSites = "";
        private string _selectedClinicalCourses = "";
        private bool _providerCanDelete;
        private List<QualifierRecord> _findingSites;
        private List<QualifierRecord> _clinicalCourses;
        private List<QualifierRecord> _severities;
        private List<ProblemStatusCheckBox> _statuses;

        /// <summary>Gets the saved problem, or null when the dialog is closed without saving or the problem was deleted.</summary>
        public Action<ProblemRecord> CloseCallback { get; set; }
        public bool IsClosing { get; private set; }

        /// <summary>The problem is on the server already: the dialog edits it.</summary>
        public bool InEditMode { get { return Problem.IEN > 0; } }

        /// <summary>The text the SNOMED CT search starts with.</summary>
        public string HintText
        {
            get { return _hintText; }
            set
            {
                _hintText = value;
                NotifyPropertyChanged("HintText");
            }
        }

        /// <summary>The qualifier lists to choose from, those the problem has ticked.</summary>
        public List<QualifierRecord> FindingSites { get { return _findingSites ?? (_findingSites = Choices(ProblemRepos.GetFindingSites())); } }
        public List<QualifierRecord> ClinicalCourses { get { return _clinicalCourses ?? (_clinicalCourses = Choices(ProblemRepos.GetClinicalCourses())); } }
        public List<QualifierRecord> Severities { get { return _severities ?? (_severities = Choices(ProblemRepos.GetSeverities())); } }

        /// <summary>The problem's severity: at most one of Severities.</summary>
        public QualifierRecord SelectedSeverity
        {
            get { return Severities.FirstOrDefault(q => q.IsSelected); }
            set
            {
                foreach (var q in Severities) q.IsSelected = q == value;
                NotifyPropertyChanged("SelectedSeverity");
            }
        }

        /// <summary>The tooltips' texts of the ticked finding sites and clinical courses.</summary>
        public string SelectedFindingSites
        {
            get { return _selectedFindingSites; }
            set
            {
                _selectedFindingSites = value;
                NotifyPropertyChanged("SelectedFindingSites");
            }
        }

        public string SelectedClinicalCourses
        {
            get { return _selectedClinicalCourses; }
            set
            {
                _selectedClinicalCourses = value;
                NotifyPropertyChanged("SelectedClinicalCourses");
            }
        }

        /// <summary>The statuses a problem may be given, the problem's ticked.</summary>
        public List<ProblemStatusCheckBox> Statuses
        {
            get
            {
                return _statuses ?? (_statuses = new[] { ProblemStatus.Active, ProblemStatus.Inactive, ProblemStatus.PersonalHx }
                                                     .Select(st => new ProblemStatusCheckBox(st, Problem.Status == st)).ToList());
            }
        }

        /// <summary>The grid (GN goal notes, CP care plans, VI visit instructions) whose menu the user opened last.</summary>
        public string SelectedGridColumn { get; set; }

        /// <summary>The user may delete the instruction selected in that grid.</summary>
        public bool ProviderCanDelete
        {
            get { return _providerCanDelete; }
            set
            {
                _providerCanDelete = value;
                NotifyPropertyChanged("ProviderCanDelete");
            }
        }

        public ObservableCollection<CommentRecord> Comments { get { return Problem.Comments; } }
        public List<CommentRecord> SelectedComments { get; set; } = new List<CommentRecord>();

        /// <summary>The text of the comment to add.</summary>
        public string NewComment
        {
            get { return _newComment; }
            set
            {
                _newComment = value;
                NotifyPropertyChanged("NewComment");
            }
        }

        /// <summary>The qualifiers of the list that the problem has, ticked.</summary>
        private List<QualifierRecord> Choices(List<QualifierRecord> list)
        {
            foreach (var q in list)
                q.IsSelected = Problem.Qualifiers.Any(p => p.Type == q.Type && p.SNOMEDConceptID == q.SNOMEDConceptID && p.Delete != "1");
            return list;
        }

        /// <summary>
        /// Looks the hint up in SNOMED CT (DSNOMEDCTLookup, on the problem list's terms, asking for the
        /// side of a concept that takes one); the chosen term becomes the problem's.
        /// </summary>
        public ICommand GetSNOMEDCommand
        {
            get
            {
                return GetCommand("GetSNOMEDCommand", hint =>
                {
                    using (var lookup = new DSNOMEDCTLookup { SNOMEDCTRemoteSession = new RemoteSession(), SearchValue = (string)hint, EnableLaterality = true })
                    {
                        lookup.ShowDialog();
                        // Select closes the lookup with no DialogResult: a chosen term has a concept.
                        if (string.IsNullOrEmpty(lookup.ConceptID)) return;
                        Problem.SNOMEDConceptID = lookup.ConceptID;
                        Problem.SNOMEDDescID = lookup.DescriptionID;
                        Problem.SNOMEDDesc = lookup.Description;
                        // The server maps a blank ICD from the concept (and the side).
                        Problem.ICD = "";
                        Problem.AdditionalICD = "";
                        // "Laterality|Left": the side, as the laterality prompt names it.
                        Problem.Laterality = (lookup.ExternalLateralityValues ?? "").Piece("|", 2);
                        NotifyPropertyChanged("Problem");
                    }
                }, _ => true);
            }
        }

        /// <summary>Searches the injury causes for the text (InjuryCauseDialogView); the chosen one is the injury's cause.</summary>
        public ICommand InjuryResolveCommand
        {
            get
            {
                return GetCommand("InjuryResolveCommand", text =>
                {
                    var vm = new InjuryCauseDialogViewModel { Title = "Injury Cause", SearchTerm = (string)text };
                    vm.SearchCommand.Execute(null);
                    var dlg = new InjuryCauseDialogView { Context = vm };
                    vm.CloseCallback = cause =>
                    {
                        dlg.Close();
                        if (cause != null) SetInjuryCause(cause);
                    };
                    dlg.ShowDialog();
                }, text => !string.IsNullOrEmpty(text as string));
            }
        }

        /// <summary>The injury (saved with the problem's POV at the visit) was caused by the cause: its description and code.</summary>
        private void SetInjuryCause(ItemRecord cause)
        {
            if (Problem.Injury == null) Problem.Injury = new InjuryRecord { VisitIEN = Context.Encounter.Handle };
            Problem.Injury.Cause = cause.SNOMEDDesc;
            Problem.Injury.Code = cause.MappedICD;
            NotifyPropertyChanged("Problem");
        }

        /// <summary>Adds the comment: at once to a problem on the server, else when Save has written the problem.</summary>
        public ICommand AddCommentCommand
        {
            get
            {
                return GetCommand("AddCommentCommand", _ =>
                {
                    var comment = new CommentRecord { ProblemIEN = Problem.IEN, FacilityIEN = Context.Site.FacilityID.ToLongDef(0), Narrative = NewComment.Trim() };
                    if (InEditMode)
                    {
                        comment = ProblemRepos.AddCommentRecord(comment);
                        if (comment.CommentIEN == 0) return;
                    }
                    Comments.Add(comment);
                    NewComment = "";
                }, _ => NewComment.Trim().Length > 0);
            }
        }

        /// <summary>Deletes the selected comments (from the server those saved there).</summary>
        public ICommand DeleteCommentsCommand
        {
            get
            {
                return GetCommand("DeleteCommentsCommand", _ =>
                {
                    foreach (var comment in SelectedComments.ToList())
                    {
                        if (comment.CommentIEN > 0)
                        {
                            OperationResult result = ProblemRepos.DeleteCommentRecord(comment);
                            if (!result.StatusOk.GetValueOrDefault())
                            {
                                ShowMessage(result.Message + " Code: " + result.Code, "Delete comment error");
                                continue;
                            }
                        }
                        Comments.Remove(comment);
                    }
                }, _ => SelectedComments.Count > 0);
            }
        }

        /// <summary>The problem's detail as the server gives it (ProblemDetailWindow).</summary>
        public ICommand ShowDetailCommand
        {
            get
            {
                return GetCommand("ShowDetailCommand", _ =>
                {
                    // The window only shows the lines: it has no close or save of a view model.
                    new ProblemDetailWindow { DataContext = ProblemRepos.GetProblemDetails(Problem.IEN, Context.Patient.Handle) }.ShowDialog();
                }, _ => InEditMode);
            }
        }

        /// <summary>Deletes the problem for a reason (ProblemDeleteView); the dialog then closes.</summary>
        public ICommand DeleteCommand
        {
            get
            {
                return GetCommand("DeleteCommand", _ =>
                {
                    var vm = new ProblemDeleteViewModel { Title = "Delete Problem", Problem = Problem };
                    var dlg = new ProblemDeleteView { Context = vm };
                    vm.CloseCallback = problem =>
                    {
                        dlg.Close();
                        if (problem != null) DeleteProblem(vm.DeleteType, vm.OtherReason);
                    };
                    dlg.ShowDialog();
                }, _ => InEditMode);
            }
        }

        /// <summary>Deletes the problem (D duplicate, E entered in error, O other with otherReason).</summary>
        private void DeleteProblem(string deleteType, string otherReason)
        {
            OperationResult result = ProblemRepos.DeleteProblem(Problem, deleteType, otherReason);
            if (!result.StatusOk.GetValueOrDefault())
            {
                ShowMessage(result.Message + " Code: " + result.Code, "Delete problem error");
                return;
            }
            MainViewModel.AppendToUpdateDictionary(Problem.IEN);
            IsClosing = true;
            if (CloseCallback != null) CloseCallback(null);
        }

        // The grids' menus: those of the POV grid's cells (POVChildMenuViewModel), on the grid of SelectedGridColumn.
        public ICommand AddInstructionCommand { get { return GridCommand("AddInstructionCommand", m => m.ExecuteOpenAddWindowCommand); } }
        public ICommand EditInstructionCommand { get { return GridCommand("EditInstructionCommand", m => m.ExecuteShowReplaceWindowCommand); } }
        public ICommand SignInstructionCommand { get { return GridCommand("SignInstructionCommand", m => m.ExecuteSignCommand); } }
        public ICommand InactivateInstructionCommand { get { return GridCommand("InactivateInstructionCommand", m => m.ExecuteInactivateCommand); } }
        public ICommand DeleteInstructionCommand { get { return GridCommand("DeleteInstructionCommand", m => m.ExecuteDeleteCommand); } }

        private ICommand GridCommand(string name, Func<POVChildMenuViewModel, ICommand> command)
        {
            return GetCommand(name, _ => command(GridMenu).Execute(null), _ => InEditMode && SelectedGridColumn != null && command(GridMenu).CanExecute(null));
        }

        /// <summary>The menu of the grid; its writes are registered with the dialog's own change manager.</summary>
        private POVChildMenuViewModel GridMenu
        {
            get
            {
                if (ChangeManager == null) ChangeManager = new RPCChangeManager(new[] { this });
                return new POVChildMenuViewModel(this) { CellName = POVChildMenuViewModel.CellOf(SelectedGridColumn) };
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }

        /// <summary>
        /// Writes the problem with its status and qualifiers, after the user has seen the problems
        /// it may duplicate (a new problem) or those of its concept with another side (a problem
        /// given a side); then the comments added to a new problem.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return GetCommand("SaveCommand", _ => Save(), _ => Problem.HasSNOMEDConceptID); }
        }

        private void Save()
        {
            bool adding = !InEditMode;
            var status = Statuses.FirstOrDefault(st => st.IsChecked);
            if (status != null)
            {
                Problem.Status = status.ProblemStatus;
                Problem.IsPersonalHistory = status.ProblemStatus == ProblemStatus.PersonalHx;
            }
            SetQualifiers(FindingSites.Concat(ClinicalCourses).Concat(Severities));

            List<LatDupRecord> found = adding ? ProblemRepos.CheckForDuplication(Problem)
                                       : string.IsNullOrEmpty(Problem.Laterality) ? new List<LatDupRecord>() : ProblemRepos.GetLateralityEquivalents(Problem);
            // An "Add" row names the problem as it would be added; the others are the patient's problems.
            var others = found.Where(d => d.Action != "Add").Select(d => d.Action + ": " + d.Desc).ToList();
            if (others.Count > 0 && MessageService.Ask("The patient already has:\r\n" + string.Join("\r\n", others) + "\r\n\r\nSave " + Problem.SNOMEDDesc + " anyway?",
                                                       adding ? "Possible duplicate" : "Other laterality", QuestionType.YesNo) != InteractionResult.Yes)
                return;

            OperationResult result = adding ? ProblemRepos.AddProblem(Problem) : ProblemRepos.UpdateProblem(Problem);
            if (!result.StatusOk.GetValueOrDefault())
            {
                ShowMessage(result.Message + " Code: " + result.Code, "Save problem error");
                return;
            }
            if (adding)
            {
                Problem.IEN = result.Code;
                for (int i = 0; i < Comments.Count; i++)
                {
                    Comments[i].ProblemIEN = Problem.IEN;
                    Comments[i] = ProblemRepos.AddCommentRecord(Comments[i]);
                }
            }
            MainViewModel.AppendToUpdateDictionary(Problem.IEN);
            if (CloseCallback != null) CloseCallback(Problem);
        }

        /// <summary>The ticked qualifiers the problem has not are added to it, and those it has and are no longer ticked are marked for removal.</summary>
        private void SetQualifiers(IEnumerable<QualifierRecord> choices)
        {
            foreach (var choice in choices)
            {
                var had = Problem.Qualifiers.Find(q => q.Type == choice.Type && q.SNOMEDConceptID == choice.SNOMEDConceptID);
                if (had != null) had.Delete = choice.IsSelected ? "0" : "1";
                else if (choice.IsSelected)
                    Problem.Qualifiers.Add(new QualifierRecord
                    {
                        Type = choice.Type,
                        Term = choice.Term,
                        SNOMEDConceptID = choice.SNOMEDConceptID,
                        SNOMEDDescID = choice.SNOMEDDescID,
                        EnteredByIEN = Context.User.Handle,
                        EnteredDate = DateFunctions.DateToFMDateStr(Context.Session.HostDateTime.Date),
                        Delete = "0"
                    });
            }
        }
    }
}
