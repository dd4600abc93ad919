/*
 * Backs a dialog that edits four free-text notes for one problem (a visit instruction and an OB
 * note held as VisitInstruction, a care plan and a goal note held as PlanningInstruction), along
 * with treatments and education details. Each note's setter records a trimmed baseline of its
 * text. Each Save method stamps its note with Context values, sends it to
 * Model.Repository.ProblemRepos, registers an RPCActionSnapShot with PVM.ChangeManager for
 * rollback, updates PVM's list, then reloads Problem and asks PVM to repopulate. SaveCommand runs
 * all four saves and queues non-blank notes for signing. If any text differs from its baseline, it
 * closes only after Signing.Review succeeds. PVM is set by the constructor, but Problem must be
 * assigned before most members are read, because their getters dereference it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Util;

using MSC.VC.Common.VueCentric;
using System.Linq;

using NORVOTRO.Templates;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// CloseCommand passes null to CloseCallback and SaveCommand passes the reloaded Problem, so
    /// the caller can tell a cancel from a save.
    /// </summary>
    public class CVGViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Trimmed text of each note as taken by the constructor or by that note's setter. Only
        /// SaveCommand reads these, to decide whether a signing review is needed. Unlike the
        /// Original*Text properties, no save method changes them.
        /// </summary>
        private string _savedVI;
        private string _savedOB;
        private string _savedCP;
        private string _savedGN;

        /// <summary>
        /// Assigned only in the replace branch of SaveGN or SaveCP: the IEN of the signed note
        /// being superseded and the IEN the store returned for its replacement. Both are copied
        /// onto the Replace snapshot.
        /// </summary>
        public long OldIEN { get; set; }
        public long NewIEN { get; set; }
        /// <summary>
        /// Also assigned by that replace branch: the new instruction sent to ReplaceCarePlan, and a
        /// clone of the signed one carrying the text to restore.
        /// </summary>
        public PlanningInstruction NewPlanningInstruction { get; set; }
        public PlanningInstruction OldPlanningInstruction { get; set; }

        /// <summary>
        /// Filled from the dictionary's keys on the first read that finds it empty. After a normal
        /// construction the blank key makes it non-empty, so it is built once and never rebuilt.
        /// </summary>
        private List<string> _readinessStrings = new List<string>();
        /// <summary>
        /// Maps each readiness Term to its IEN and is filled once in the constructor. Add throws on
        /// a repeated Term.
        /// </summary>
        private readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();
        public List<string> ReadinessStrings
        {
            get
            {
				if (_readinessStrings.Count == 0)
                {
                    _readinessStrings = _readinessDic.Keys.ToList();
                }

                return _readinessStrings;
            }
        }

        /// <summary>
        /// Each note starts as a fresh object. VI and OB share the VisitInstruction type and differ
        /// only by InstructionType; CP and GN get their IType later, in their save methods.
        /// </summary>
        private VisitInstruction _vi = new VisitInstruction(InstructionType.VisitIns);
        private VisitInstruction _ob = new VisitInstruction(InstructionType.OBNote);
        private PlanningInstruction _cp = new PlanningInstruction();
        private PlanningInstruction _gn = new PlanningInstruction();
        private TreatmentRecord _tr = new TreatmentRecord();
        private List<EducationRecord> _selectedEdSubtopics = new List<EducationRecord>();
        /// <summary>
        /// Starts true; only the IsSelected property reads or writes it.
        /// </summary>
        private bool _isSelected = true;

        /// <summary>
        /// PVM is set first. The readiness lookup is then built from the repository, and the four
        /// baselines are taken from the notes the fields were initialized with.
        /// </summary>
        public CVGViewModel(ProblemViewModel pvm)
        {
            this.PVM = pvm;

            try
            {
                foreach (ReadinessRecord rr in Model.Repository.ProblemRepos.ReadinessRecords)
                {
                    // A repeated Term throws here and jumps to the catch, which skips the blank
                    // entry and every baseline assignment below.
                    _readinessDic.Add(rr.Term, rr.IEN);
                }
                // A blank key mapped to 0 gives the readiness choices an empty entry.
                _readinessDic.Add("", 0);
                // Trimmed so that edits adding only leading or trailing whitespace compare equal
                // to the baseline in SaveCommand.
                _savedVI = VI.Texts.Value.Trim();
                OriginalVisitText = _savedVI;
                _savedCP = CP.Texts.Value.Trim();
                OriginalCarePlanText = _savedCP;
                _savedGN = GN.Texts.Value.Trim();
                OriginalGoalNoteText = _savedGN;
                _savedOB = OB.Texts.Value.Trim();
                OriginalOBNoteText = _savedOB;
            }
            catch (Exception e)
            {
                // The error is shown, not rethrown, so the view model is still built. Any baseline
                // not yet reached stays null.
                ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "CVGViewModel Constructor error");
            }
        }

        public ProblemViewModel PVM { get; set; }

        public PlanninInstructionDTO ReplacingPlanningInstruction { get; set; }
        public VisitInstructionDTO ReplacingVisitInstruction { get; set; }
        public string OriginalGoalNoteText { get; set; }
        public string OriginalCarePlanText { get; set; }
        public string OriginalVisitText { get; set; }
        public string OriginalOBNoteText { get; set; }

        /// <summary>
        /// Invoked with null by CloseCommand and with Problem after a completed save. While it is
        /// null, SaveCommand does nothing at all, not even save.
        /// </summary>
        public Action<ProblemRecord> CloseCallback { get; set; }
        /// <summary>
        /// Treatments, education fields and IENs are all read through Problem, so it must be
        /// assigned before binding. The save methods and AddTreatmentCommand replace it with a
        /// freshly loaded copy.
        /// </summary>
        public ProblemRecord Problem { get; set; }

        public string SelectedColumn { get; set; }
        /// <summary>
        /// Read from the repository on every access; nothing is cached here.
        /// </summary>
        public bool IsTelnoRen
        {
            get
            {
                return Model.Repository.ProblemRepos.IsBEHPovCvg;
            }
        }

        public VisitInstruction VI
        {
            get { return _vi; }
            set
            {
                _vi = value;
                // The note the caller opens the dialog on gives the baseline in place of the
                // constructor's empty one.
                _savedVI = _vi.Texts.Value.Trim();
                OriginalVisitText = _savedVI;
                NotifyPropertyChanged("VI");
            }
        }
        /// <summary>
        /// Same baseline capture as the VI setter, feeding OriginalOBNoteText for SaveOB's update
        /// snapshot.
        /// </summary>
        public VisitInstruction OB
        {
            get { return _ob; }
            set
            {
                _ob = value;
                _savedOB = _ob.Texts.Value.Trim();
                OriginalOBNoteText = _savedOB;
                NotifyPropertyChanged("OB");
            }
        }
        /// <summary>
        /// Same baseline capture, feeding OriginalCarePlanText, which SaveCP uses as the text to
        /// restore for both its update and replace snapshots.
        /// </summary>
        public PlanningInstruction CP
        {
            get { return _cp; }
            set
            {
                _cp = value;
                _savedCP = _cp.Texts.Value.Trim();
                OriginalCarePlanText = _savedCP;
                NotifyPropertyChanged("CP");
            }
        }
        /// <summary>
        /// Same baseline capture, feeding OriginalGoalNoteText for SaveGN's update and replace
        /// snapshots.
        /// </summary>
        public PlanningInstruction GN
        {
            get { return _gn; }
            set
            {
                _gn = value;
                _savedGN = _gn.Texts.Value.Trim();
                OriginalGoalNoteText = _savedGN;
                NotifyPropertyChanged("GN");
            }
        }
        public TreatmentRecord TR
        {
            get { return _tr; }
            set
            {
                _tr = value;
                NotifyPropertyChanged("TR");
            }
        }
        
        /// <summary>
        /// No backing field: reads and writes go straight to Problem.Treatments, so a null Problem
        /// throws here. The SaveCommand can-execute test reads this too.
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments
        {
            get
            {
                return Problem.Treatments;
            }
            set
            {
                Problem.Treatments = value;
                NotifyPropertyChanged("SelectedTreatments");
            }
        }
        
        WordProcessingField _treatmentDetail;
        /// <summary>
        /// The getter rebuilds the text from SelectedTreatments on every read and overwrites the
        /// field. A value assigned here therefore only raises the notification, and bindings then
        /// read a fresh build.
        /// </summary>
        public WordProcessingField TreatmentDetail
        {
            get
            {
                _treatmentDetail = GetTreatmentDetail();
                return _treatmentDetail;
            }
            set
            {
                _treatmentDetail = value;
                NotifyPropertyChanged("TreatmentDetail");
            }
        }
        WordProcessingField _educationDetail;
        /// <summary>
        /// Same pattern as TreatmentDetail, built by GetEducationDetail. Several education setters
        /// raise this name so the view rebuilds the summary.
        /// </summary>
        public WordProcessingField EducationDetail
        {
            get
            {
                _educationDetail = GetEducationDetail();
                return _educationDetail;
            }
            set
            {
                _educationDetail = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }

        /// <summary>
        /// One row per distinct SNOMEDDesc. For treatments described A, A and B, the field gets two
        /// rows, A and B. An empty treatment list gives an empty field.
        /// </summary>
        private WordProcessingField GetTreatmentDetail()
        {
            WordProcessingField wpf = new WordProcessingField();
            List<string> treatments = SelectedTreatments.Select(s => s.SNOMEDDesc).Distinct().ToList();
            foreach(string t in treatments)
                wpf.AddRow(t);
            return wpf;
        }
        public List<string> EducationProvided
        {
            get
            {
                // A new list copied from PVM.EducationSummary on each read.
                return PVM.EducationSummary.ToList();
            }
        }
            
        /// <summary>
        /// Header rows come first, then a blank separator row that is always added, then one row
        /// per selected subtopic. For level Good, duration 15, readiness Ready and topics X and Y,
        /// the rows are "Comprehension Level: Good", "Length: 15 mins", "Readiness to Learn:
        /// Ready", "", X, Y. A zero or negative duration omits the length row, and a null or empty
        /// level omits its row.
        /// </summary>
        private WordProcessingField GetEducationDetail()
        {
            WordProcessingField wpf = new WordProcessingField();
            
            if (!string.IsNullOrEmpty(ComprehensionLevel) && ComprehensionLevel.Length > 0)
                wpf.AddRow("Comprehension Level: " + ComprehensionLevel);
            if (EducationDuration > 0)
                wpf.AddRow("Length: " + EducationDuration.ToString() + " mins");
            // An empty readiness term is not null, so it still produces a "Readiness to Learn: "
            // row with nothing after the colon.
            if (ReadinessString != null)
                wpf.AddRow("Readiness to Learn: " + ReadinessString);
            wpf.AddRow("");
            if (SelectedEdSubtopics.Count > 0)
            {
                foreach (EducationRecord edu in SelectedEdSubtopics)
                {
                    wpf.AddRow(edu.Topic);
                }
            }
            return wpf;
        }

        /// <summary>
        /// The setter raises EducationDetail rather than its own name, so the built summary follows
        /// the chosen subtopics.
        /// </summary>
        public List<EducationRecord> SelectedEdSubtopics
        {
            get
            {
                return _selectedEdSubtopics;
            }
            set
            {
                _selectedEdSubtopics = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        
        private ObservableCollection<EducationRecord> _edSubtopics;
        /// <summary>
        /// Built once, on first read. The repository's subtopics are loaded, then each education
        /// already on Problem is matched by Topic ignoring case, through ToUpper. A match is marked
        /// selected; an education with no match is copied in as a new selected record at the end.
        /// For repository topics DIET and EXERCISE and a problem education "Diet", DIET becomes
        /// selected and nothing is added. Later changes to Problem.Educations are not merged.
        /// </summary>
        public ObservableCollection<EducationRecord> EdSubtopics
        {
            get
            {
                if (_edSubtopics == null)
                {
                    _edSubtopics = Model.Repository.ProblemRepos.GetEdSubtopics();

                    foreach (EducationRecord edu in Problem.Educations)
                    {
                        EducationRecord edrec = _edSubtopics.FirstOrDefault(e => e.Topic.ToUpper() == edu.Topic.ToUpper());
                        if (edrec == null)
                        {
                            edrec = new EducationRecord()
                            {
                                IEN = edu.IEN,
                                Topic = edu.Topic,
                                EdMneumonic = edu.EdMneumonic,
                                EducationDate = edu.EducationDate,
                                ProviderIEN = edu.ProviderIEN,
                                ProviderName = edu.ProviderName,
                                IsSelected = true
                            };
                            _edSubtopics.Add(edrec);
                        }
                        else
                        {
                                edrec.IsSelected = true;
                        }
                    }
                }
                return _edSubtopics;
            }
        }

        private ObservableCollection<string> _comprehensionLevels;
        /// <summary>
        /// Loaded from the repository once, with a blank entry appended so that no level can be
        /// chosen. The setter replaces the list without adding that blank.
        /// </summary>
        public ObservableCollection<string> ComprehensionLevels
        {
            get
            {
                if (_comprehensionLevels == null)
                {
                    _comprehensionLevels = Model.Repository.ProblemRepos.GetComprehensionLevels();
                    _comprehensionLevels.Add("");
                }
                return _comprehensionLevels;
            }
            set
            {
                _comprehensionLevels = value;
                NotifyPropertyChanged("ComprehensionLevels");
            }
        }

        /// <summary>
        /// Read from the repository on each access; it is the same source the constructor used to
        /// build the readiness lookup.
        /// </summary>
        public IList<ReadinessRecord> ReadinessRecords
        {
            get
            {
                return Model.Repository.ProblemRepos.ReadinessRecords;
            }
        }
        private bool _problemHasEducations;
        public bool ProblemHasEducations
        {
            get
            {
                return _problemHasEducations;
            }
            set
            {
                _problemHasEducations = value;
                NotifyPropertyChanged("ProblemHasEducations");
            }
        }
        /// <summary>
        /// Reads PVM.Problem, not Problem. This is the term that keeps SaveCommand enabled even
        /// with every note blank and no treatments.
        /// </summary>
        public bool HasEducations
        {
            get
            {
                return PVM.Problem.Educations.Any();
            }
        }
        /// <summary>
        /// Writes straight into Problem.ReadinessToLearn.Term, so ReadinessToLearn must be
        /// non-null. The setter raises EducationDetail so the summary shows the new term.
        /// </summary>
        public string ReadinessString
        {
            set
            {
                Problem.ReadinessToLearn.Term = value;
                NotifyPropertyChanged("EducationDetail");
            }
            get
            {
                return Problem.ReadinessToLearn.Term;
            }
        }
        /// <summary>
        /// Like ReadinessString, this and EducationDuration store their values on Problem and raise
        /// EducationDetail, so the summary row for each is rebuilt.
        /// </summary>
        public string ComprehensionLevel
        {
            get
            {
                return Problem.ComprehensionLevel;
            }
            set
            {
                Problem.ComprehensionLevel = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        public int EducationDuration
        {
            get
            {
                return Problem.EducationDuration;
            }
            set
            {
                Problem.EducationDuration = value;
                NotifyPropertyChanged("EducationDetail");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        
        /// <summary>
        /// Set to true just before CloseCallback runs in CloseCommand or SaveCommand; nothing here
        /// clears it.
        /// </summary>
        public bool IsClosing { get; private set; }
        /// <summary>
        /// Always executable. It sets IsClosing and passes null to CloseCallback, without saving
        /// anything or touching the signing queue.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand
                (
                    "CloseCommand",
                    _ =>
                    {
                        IsClosing = true;

                        if (CloseCallback != null)
                            CloseCallback(null);
                    },
                    _ => true
                );
            }
        }
        
        /// <summary>
        /// Trims the text in place first. A blank visit instruction returns before anything is
        /// marked for update or sent to the store. False when the store refused it.
        /// </summary>
        public bool SaveVI()
        {
            VI.Texts.Value = VI.Texts.Value.Trim();
            if (VI.Texts.Value.Length == 0)
                return true;
            // Recorded before the store call, so the problem is listed for update even if
            // AddVisitInstruction then fails. This uses PVM.Problem's IEN, while the note below
            // takes Problem's.
            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            // Every save restamps encounter, user, host time, site and patient from Context. An
            // edited note therefore carries the current session's values rather than those it was
            // first stored with.
            VI.VisitIEN = Context.Encounter.Handle;
            VI.ProblemIEN = Problem.IEN;
            VI.ProviderIEN = Context.User.Handle;
            VI.EnteredDate = Context.Session.HostDateTime;
            VI.VisitDate = Problem.Visit.ResolvedVisitDate;
            VI.Facility = Context.Site.FacilityID;
            VI.Location = Context.Encounter.LocationName;
            VI.ProviderName = Context.User.Name;
            VI.PatientIEN = Context.Patient.Handle;
            VI.IsSelected = true;
            OperationResult result = Model.Repository.ProblemRepos.AddVisitInstruction(VI);
            // StatusOk is nullable; a null counts as failure and takes the error branch.
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                // An IEN of 0 marks a note not yet stored. The store's new IEN comes back in
                // result.Code and is written onto VI, so a second save in the same dialog takes
                // the update branch below.
                if (VI.IEN == 0)
                {
                    try
                    {
                        VI.IEN = result.Code;
                        VisitInstruction visitInstruction = VI.Clone();
                        visitInstruction.IEN = VI.IEN;
                        // The snapshot's copy has each "\r\n" pair turned into a space, so "Line
                        // one\r\nLine two" becomes "Line one Line two". VI keeps its line breaks,
                        // and so does the rollback description built from VI's text.
                        visitInstruction.Texts.Value = VI.Texts.Value.Replace("\r\n", " ");
                        // Registered as an Add keyed by the new IEN, with an empty original text.
                        // Its description says that rolling back deletes the note.
                        RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, visitInstruction, RPCAction.Add,
                            "Created a visit instruction.", "Rolling back will delete the following Instruction--> " + VI.Texts.Value,
                            IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, "", VI.IEN);
                        rpcActionSnapShot.IsSelected = true;
                        PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                        if (!string.IsNullOrEmpty(VI.Texts.Value) && PVM.VisitInstructions != null)
                        {
                            // VI itself, not the clone, goes to the top of PVM's list, so that
                            // entry and the dialog's note are the same object.
                            PVM.VisitInstructions.Insert(0, VI);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure after the store accepted the note is only shown. The method
                        // still reloads Problem and returns true.
                        ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveVI Create error");
                    }
                }
                else
                {
                    try
                    {
                        // As in SaveGN, an empty list makes the restore text equal to the text
                        // being saved.
                        if (PVM.VisitInstructions != null && PVM.VisitInstructions.Count == 0)
                            OriginalVisitText = VI.Texts.Value;
                        VisitInstruction visitInstruction = VI.Clone();
                        visitInstruction.Texts.Value = VI.Texts.Value;
                        // Flattened the same way as the Add copy. An empty original shows as
                        // "<empty string>" in the rollback description.
                        string originalText = OriginalVisitText.Replace("\r\n", " ");
                        RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, visitInstruction, RPCAction.Update,
                            "Changed a Visit instruction.", "Rolling back will restore the instruction--> " + (originalText == "" ? "<empty string>" : originalText),
                            IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns,
                            originalText, 0);
                        // The Update snapshot is built with 0 as its last argument and gets the
                        // note's IEN through NewIEN instead.
                        rpcActionSnapShot.NewIEN = VI.IEN;
                        rpcActionSnapShot.IsSelected = true;
                        PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                        if (PVM.VisitInstructions != null)
                        {
                            if (PVM.VisitInstructions.Count > 0)
                            {
                                // Only the list's first entry is checked. If its IEN is 42 and
                                // VI.IEN is 42, that entry's text is overwritten in place. If
                                // VI.IEN is 17, the clone is appended at the end.
                                if (PVM.VisitInstructions.FirstOrDefault().IEN == VI.IEN)
                                    PVM.VisitInstructions.FirstOrDefault().Texts.Value = visitInstruction.Texts.Value;
                                else if (!string.IsNullOrEmpty(VI.Texts.Value))
                                    PVM.VisitInstructions.Add(visitInstruction);
                            }
                            else if(!string.IsNullOrEmpty(VI.Texts.Value))
                                PVM.VisitInstructions.Add(visitInstruction);
                        }
                    }
                    catch (Exception e)
                    {
                        ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveVI Update error");
                    }
                }
                // refresh problem signed status
                try
                {
                    // Runs after both the create and update paths. Problem becomes a freshly
                    // loaded copy, and PVM rebuilds its note lists from what the store now
                    // reports. A failure here is shown but does not change the return value.
                    Problem = PVM.MVM.LoadProblem(Problem);
                    PVM.RePopulateCVGs();
                }
                catch (Exception e)
                {
                    ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveVI refresh signed status error");
                }
            }
            else
            {
                // The note keeps its trimmed text and new stamps, but no snapshot is registered
                // and no reload happens.
                ShowMessage(result.Message + " Code: " + result.Code.ToString(), "AddVisitInstruction error");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Mirrors SaveVI step for step, using OB, AddOBNote, PVM.OBNotes and OriginalOBNoteText.
        /// Its snapshots use IPLType.OBNote and InstructionType.OBNote.
        /// </summary>
        public bool SaveOB()
        {
            OB.Texts.Value = OB.Texts.Value.Trim();
            if (OB.Texts.Value.Length == 0)
                return true;
            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            OB.VisitIEN = Context.Encounter.Handle;
            OB.ProblemIEN = Problem.IEN;
            OB.ProviderIEN = Context.User.Handle;
            OB.EnteredDate = Context.Session.HostDateTime;
            OB.VisitDate = Problem.Visit.ResolvedVisitDate;
            OB.Facility = Context.Site.FacilityID;
            OB.Location = Context.Encounter.LocationName;
            OB.ProviderName = Context.User.Name;
            OB.PatientIEN = Context.Patient.Handle;
            OB.IsSelected = true;
            OperationResult result = Model.Repository.ProblemRepos.AddOBNote(OB);
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                if (OB.IEN == 0)
                {
                    try
                    {
                        OB.IEN = result.Code;
                        VisitInstruction oBNote = OB.Clone();
                        oBNote.IEN = OB.IEN;
                        oBNote.Texts.Value = OB.Texts.Value.Replace("\r\n", " ");
                        RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, oBNote, RPCAction.Add,
                            "Created a OB Note.", "Rolling back will delete the following OB Note--> " + OB.Texts.Value,
                            IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, "", OB.IEN);
                        rpcActionSnapShot.IsSelected = true;
                        PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                        if (!string.IsNullOrEmpty(OB.Texts.Value) && PVM.OBNotes != null)
                        {
                            PVM.OBNotes.Insert(0, OB);
                        }
                    }
                    catch (Exception e)
                    {
                        ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveOB Create error");
                    }
                }
                else
                {
                    try
                    {
                        if (PVM.OBNotes != null && PVM.OBNotes.Count == 0)
                            OriginalOBNoteText = OB.Texts.Value;
                        VisitInstruction oBNote = OB.Clone();
                        oBNote.Texts.Value = OB.Texts.Value;
                        string originalText = OriginalOBNoteText.Replace("\r\n", " ");
                        RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, oBNote, RPCAction.Update,
                            "Changed a OB Note.", "Rolling back will restore the OB Note--> " + (originalText == "" ? "<empty string>" : originalText),
                            IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote,
                            originalText, 0);
                        rpcActionSnapShot.NewIEN = OB.IEN;
                        rpcActionSnapShot.IsSelected = true;
                        PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                        if (PVM.OBNotes != null)
                        {
                            if (PVM.OBNotes.Count > 0)
                            {
                                if (PVM.OBNotes.FirstOrDefault().IEN == OB.IEN)
                                    PVM.OBNotes.FirstOrDefault().Texts.Value = oBNote.Texts.Value;
                                else if (!string.IsNullOrEmpty(OB.Texts.Value))
                                    PVM.OBNotes.Add(oBNote);
                            }
                            else if (!string.IsNullOrEmpty(OB.Texts.Value))
                                PVM.OBNotes.Add(oBNote);
                        }
                    }
                    catch (Exception e)
                    {
                        ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveOB Update error");
                    }
                }
                // refresh problem signed status
                try
                {
                    Problem = PVM.MVM.LoadProblem(Problem);
                    PVM.RePopulateCVGs();
                }
                catch (Exception e)
                {
                    ShowMessage(e.Message + "\r\n\r\n" + e.StackTrace, "SaveOB refresh signed status error");
                }
            }
            else
            {
                // Same failure handling as SaveVI, with the caption naming AddOBNote.
                ShowMessage(result.Message + " Code: " + result.Code.ToString(), "AddOBNote error");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Unlike SaveVI, this has three paths, chosen by IEN and IsSigned. A new note is created
        /// with AddCarePlan. A stored unsigned note is rewritten with AddCarePlan under its IEN. A
        /// signed note is left as it is and superseded through ReplaceCarePlan. The same add method
        /// serves care plans, and the note sent has IType GoalNote.
        /// </summary>
        public bool SaveGN()
        {
            GN.Texts.Value = GN.Texts.Value.Trim();
            if(GN.Texts.Value.Length == 0)
                return true;
            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            GN.ProblemIEN = Problem.IEN;
            GN.ProviderIEN = Context.User.Handle;
            GN.PatientIEN = Context.Patient.Handle;
            GN.EnteredDate = Context.Session.HostDateTime;
            // Event and EnteredDate both take the full host time on this note.
            GN.Event = Context.Session.HostDateTime;
            GN.EnteredByIEN = Context.User.Handle;
            GN.Author = Context.User.Name;
            GN.IType = InstructionType.GoalNote;
            OperationResult result;
            PlanningInstruction planningInstruction = new PlanningInstruction();
            // When the problem has no goal notes yet, the original text is set to the text being
            // saved. Otherwise it keeps the value captured when GN was set, which the update
            // snapshot uses as the text to restore.
            if (PVM != null)
                if (PVM.GoalNotes != null && PVM.GoalNotes.Count == 0)
                    OriginalGoalNoteText = GN.Texts.Value;
            if (GN.IEN == 0)
            {
                result = Model.Repository.ProblemRepos.AddCarePlan(GN);
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    // The new IEN is written onto GN, so a later save from this dialog no longer
                    // takes the create path.
                    GN.IEN = result.Code;
                    planningInstruction.IEN = result.Code;
                    PlanningInstruction planningInstructionRA = GN.Clone();
                    planningInstructionRA.IEN = result.Code;
                    // Flattened copy for the snapshot. The rollback description keeps GN's own
                    // line breaks.
                    planningInstructionRA.Texts.Value = GN.Texts.Value.Replace("\r\n", " ");
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Add,
                        "Created a goal note.", "Rolling back will delete the following goal note --> " + GN.Texts.Value,
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote, "", result.Code);
                    rpcActionSnapShot.IsSelected = true;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                    if (!string.IsNullOrEmpty(GN.Texts.Value) && PVM.GoalNotes != null)
                        PVM.GoalNotes.Insert(0, GN);
                }
            }
            else if (!GN.IsSigned)
            {
                result = Model.Repository.ProblemRepos.AddCarePlan(GN);
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    PlanningInstruction planningInstructionRA = GN.Clone();
                    planningInstructionRA.Texts.Value = GN.Texts.Value;
                    string originalText = OriginalGoalNoteText.Replace("\r\n", " ");
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Update,
                        "Changed a goal note.", "Rolling back will restore the goal note --> " + (originalText == "" ? "<empty string>" : originalText),
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote,
                        originalText, 0);
                    rpcActionSnapShot.NewIEN = GN.IEN;
                    rpcActionSnapShot.IsSelected = true;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                    if (PVM.GoalNotes != null)
                    {
                        if (PVM.GoalNotes.Count > 0)
                        {
                            // Same head-of-list check as SaveVI: a matching IEN updates the head's
                            // text, and otherwise the clone is appended.
                            if (PVM.GoalNotes.FirstOrDefault().IEN == GN.IEN)
                                PVM.GoalNotes.FirstOrDefault().Texts.Value = planningInstructionRA.Texts.Value;
                            else if (!string.IsNullOrEmpty(GN.Texts.Value))
                                PVM.GoalNotes.Add(planningInstructionRA);
                        }
                        else if (!string.IsNullOrEmpty(GN.Texts.Value))
                            PVM.GoalNotes.Add(planningInstructionRA);
                    }      
                }
            }
            else
            {
                // A signed note is not rewritten. A new PlanningInstruction with IEN 0 carries the
                // current text and context, and its EnteredDate keeps only the date part of the
                // host time, unlike the other paths.
                NewPlanningInstruction = new PlanningInstruction()
                {
                    IEN = 0,
                    ProblemIEN = PVM.Problem.IEN,
                    PatientIEN = Context.Patient.Handle,
                    ProviderIEN = Context.User.Handle,
                    EnteredDate = Context.Session.HostDateTime.Date,
                    EnteredByIEN = Context.User.Handle,
                    Author = Context.User.Name,
                    IType = InstructionType.GoalNote,
                    Event = Context.Session.HostDateTime,
                    Texts = { Value = GN.Texts.Value }
                };
                OldIEN = GN.IEN;
                // The old note is captured as a clone whose text is set back to
                // OriginalGoalNoteText.
                OldPlanningInstruction = GN.Clone();
                OldPlanningInstruction.Texts.Value = OriginalGoalNoteText;
                // The store receives the new instruction and the IEN of the signed one it
                // supersedes; GN itself is not sent.
                result = Model.Repository.ProblemRepos.ReplaceCarePlan(NewPlanningInstruction, GN.IEN);
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    NewPlanningInstruction.IEN = result.Code;
                    NewIEN = result.Code;
                    planningInstruction = NewPlanningInstruction;
                    // GN now carries the replacement's IEN, so a further save from this dialog
                    // works on the replacement.
                    GN.IEN = result.Code;
                    planningInstruction.IEN = result.Code;

                    // planningInstructionRA and NewPlanningInstruction are the same object. The
                    // flattening below therefore also changes NewPlanningInstruction's text, and
                    // that flattened text is what the snapshot receives as its text argument.
                    PlanningInstruction planningInstructionRA = NewPlanningInstruction;
                    planningInstructionRA.IEN = result.Code;
                    planningInstructionRA.Texts.Value = NewPlanningInstruction.Texts.Value.Replace("\r\n", " ");
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Replace,
                        "Replaced a care planning instruction.", "Rolling back will recover the previous goal note--> " + OriginalGoalNoteText,
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote,
                        NewPlanningInstruction.Texts.Value, result.Code);
                    // The Replace snapshot carries both IENs and the old instruction. The old
                    // instruction's text and context fields are set again here before
                    // registration. Its description quotes OriginalGoalNoteText with its line
                    // breaks.
                    rpcActionSnapShot.OldIEN = OldIEN;
                    rpcActionSnapShot.NewIEN = NewIEN;
                    rpcActionSnapShot.OldPlanningInstruction = OldPlanningInstruction;
                    rpcActionSnapShot.IsSelected = true;
                    rpcActionSnapShot.OldPlanningInstruction.Texts.Value = OriginalGoalNoteText;
                    rpcActionSnapShot.OldPlanningInstruction.ProblemIEN = PVM.Problem.IEN;
                    rpcActionSnapShot.OldPlanningInstruction.PatientIEN = Context.Patient.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.ProviderIEN = Context.User.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.EnteredDate = Context.Session.HostDateTime.Date;
                    rpcActionSnapShot.OldPlanningInstruction.EnteredByIEN = Context.User.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.Author = Context.User.Name;
                    rpcActionSnapShot.OldPlanningInstruction.IType = InstructionType.GoalNote;
                    rpcActionSnapShot.OldPlanningInstruction.Event = Context.Session.HostDateTime;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);
                }
            }
            // Unlike SaveVI and SaveOB, this reload has no try/catch and runs even when the store
            // call failed; a failed AddCarePlan or ReplaceCarePlan is then told.
            Problem = PVM.MVM.LoadProblem(Problem);
            PVM.RePopulateCVGs();
            // Every path above assigns result, so it can always be tested here. The caption reads
            // AddCarePlan even when ReplaceCarePlan was the call that failed.
            if (result.StatusOk.HasValue && result.StatusOk.Value)
                return true;
            ShowMessage(result.Message + " Code: " + result.Code.ToString(), "AddCarePlan error");
            return false;
        }
        
        /// <summary>
        /// Same three paths as SaveGN, using CP, PVM.CarePlans, OriginalCarePlanText and IType
        /// CarePlan.
        /// </summary>
        public bool SaveCP()
        {
            CP.Texts.Value = CP.Texts.Value.Trim();
            if(CP.Texts.Value.Length == 0)
                return true;
            MainViewModel.AppendToUpdateDictionary(PVM.Problem.IEN);
            CP.ProblemIEN = Problem.IEN;
            CP.ProviderIEN = Context.User.Handle;
            CP.PatientIEN = Context.Patient.Handle;
            CP.EnteredDate = Context.Session.HostDateTime;
            CP.Event = Context.Session.HostDateTime;
            CP.EnteredByIEN = Context.User.Handle;
            CP.Author = Context.User.Name;
            CP.IType = InstructionType.CarePlan;
            OperationResult result;
            PlanningInstruction planningInstruction = new PlanningInstruction();
            // Same empty-list rule as SaveGN: with no care plans on PVM, the restore text becomes
            // the text being saved.
            if (PVM != null)
                if (PVM.CarePlans != null && PVM.CarePlans.Count == 0)
                    OriginalCarePlanText = CP.Texts.Value;
            if (CP.IEN == 0)
            {
                result = Model.Repository.ProblemRepos.AddCarePlan(CP);
                // Only this path tests result for null; the other two read StatusOk directly.
                if (result != null && result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    CP.IEN = result.Code;
                    planningInstruction.IEN = result.Code;
                    PlanningInstruction planningInstructionRA = CP.Clone();
                    planningInstructionRA.IEN = result.Code;
                    // Unlike SaveGN, the Add copy keeps its line breaks.
                    planningInstructionRA.Texts.Value = CP.Texts.Value;
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Add,
                        "Created a care planning instruction.", "Rolling back will delete the following care planning instruction--> " + CP.Texts.Value,
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan, "", result.Code);
                    rpcActionSnapShot.IsSelected = true;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                    if (!string.IsNullOrEmpty(CP.Texts.Value) && PVM.CarePlans != null)
                        PVM.CarePlans.Insert(0, CP);
                }
            }
            else if (!CP.IsSigned)
            {
                // A stored care plan that is not yet signed is rewritten under its IEN, with
                // OriginalCarePlanText as the restore text.
                result = Model.Repository.ProblemRepos.AddCarePlan(CP);
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    PlanningInstruction planningInstructionRA = CP.Clone();
                    planningInstructionRA.Texts.Value = CP.Texts.Value;
                    string originalText = OriginalCarePlanText.Replace("\r\n", " ");
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Update,
                        "Changed a care planning instruction.", "Rolling back will restore the care planning instruction--> " + (originalText == "" ? "<empty string>" : originalText),
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan,
                        originalText, 0);
                    rpcActionSnapShot.NewIEN = CP.IEN;
                    rpcActionSnapShot.IsSelected = true;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);

                    if (PVM.CarePlans != null)
                    {
                        if (PVM.CarePlans.Count > 0)
                        {
                            if (PVM.CarePlans.FirstOrDefault().IEN == CP.IEN)
                                PVM.CarePlans.FirstOrDefault().Texts.Value = planningInstructionRA.Texts.Value;
                            else if (!string.IsNullOrEmpty(CP.Texts.Value))
                                PVM.CarePlans.Add(planningInstructionRA);
                        }
                        else if (!string.IsNullOrEmpty(CP.Texts.Value))
                            PVM.CarePlans.Add(planningInstructionRA);
                    }
                }
            }
            else
            {
                // A signed care plan is superseded the same way SaveGN supersedes a goal note,
                // with IType CarePlan and a date-only EnteredDate.
                NewPlanningInstruction = new PlanningInstruction()
                {
                    IEN = 0,
                    ProblemIEN = PVM.Problem.IEN,
                    PatientIEN = Context.Patient.Handle,
                    ProviderIEN = Context.User.Handle,
                    EnteredDate = Context.Session.HostDateTime.Date,
                    EnteredByIEN = Context.User.Handle,
                    Author = Context.User.Name,
                    IType = InstructionType.CarePlan,
                    Event = Context.Session.HostDateTime,
                    Texts = { Value = CP.Texts.Value }
                };
                OldIEN = CP.IEN;
                OldPlanningInstruction = CP.Clone();
                OldPlanningInstruction.Texts.Value = OriginalCarePlanText;
                result = Model.Repository.ProblemRepos.ReplaceCarePlan(NewPlanningInstruction, CP.IEN);
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    NewPlanningInstruction.IEN = result.Code;
                    NewIEN = result.Code;
                    planningInstruction = NewPlanningInstruction;
                    CP.IEN = result.Code;
                    planningInstruction.IEN = result.Code;

                    // This is the same object as NewPlanningInstruction, so the flattening also
                    // applies to the text handed to the snapshot.
                    PlanningInstruction planningInstructionRA = NewPlanningInstruction;
                    planningInstructionRA.IEN = result.Code;
                    planningInstructionRA.Texts.Value = NewPlanningInstruction.Texts.Value.Replace("\r\n", " ");
                    RPCActionSnapShot rpcActionSnapShot = new RPCActionSnapShot(PVM, null, planningInstructionRA, RPCAction.Replace,
                        "Replaced a care planning instruction.", "Rolling back will recover the previous care planning instruction--> " + OriginalCarePlanText,
                        IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan,
                        NewPlanningInstruction.Texts.Value, result.Code);
                    rpcActionSnapShot.OldIEN = OldIEN;
                    rpcActionSnapShot.NewIEN = NewIEN;
                    rpcActionSnapShot.OldPlanningInstruction = OldPlanningInstruction;
                    rpcActionSnapShot.IsSelected = true;
                    rpcActionSnapShot.OldPlanningInstruction.Texts.Value = OriginalCarePlanText;
                    rpcActionSnapShot.OldPlanningInstruction.ProblemIEN = PVM.Problem.IEN;
                    rpcActionSnapShot.OldPlanningInstruction.PatientIEN = Context.Patient.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.ProviderIEN = Context.User.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.EnteredDate = Context.Session.HostDateTime.Date;
                    rpcActionSnapShot.OldPlanningInstruction.EnteredByIEN = Context.User.Handle;
                    rpcActionSnapShot.OldPlanningInstruction.Author = Context.User.Name;
                    rpcActionSnapShot.OldPlanningInstruction.IType = InstructionType.CarePlan;
                    rpcActionSnapShot.OldPlanningInstruction.Event = Context.Session.HostDateTime;
                    PVM.ChangeManager.RegisterRPCAction(rpcActionSnapShot);
                }
            }
            // This runs whether or not the store call succeeded, and it is not guarded by a
            // try/catch; a failed call is then told.
            Problem = PVM.MVM.LoadProblem(Problem);
            PVM.RePopulateCVGs();
            if (result.StatusOk.HasValue && result.StatusOk.Value)
                return true;
            ShowMessage(result.Message + " Code: " + result.Code.ToString(), "AddCarePlan error");
            return false;
        }
        
        /// <summary>
        /// The parameter is cast to string, so any other type throws. It is kept whole as
        /// TemplateID, and Piece reads its second caret-separated part for the title and its third
        /// as the group (VI, OB, GN or CP) that picks which note receives text. If TemplateStr
        /// comes back empty, the command returns before any dialog is created.
        /// </summary>
        public ICommand TemplateSelectionCommand
        {
            get
            {
                return GetCommand
                (
                    "TemplateSelectionCommand",
                    cp =>
                    {
                        string cpArray = (string)cp;
                        
                        TemplateViewModel vm = new TemplateViewModel()
                        {
                            Title = cpArray.Piece("^", 2) + " Template",
                            TemplateID = cpArray
                        };
                        string templateGroup = cpArray.Piece("^", 3);
                        
                        if (vm.TemplateStr == "")
                            return;

                        // The dialog and its view model are linked both ways before the template
                        // is built, because the Template also takes the dialog as its View.
                        TemplateView dlg = new TemplateView();
                        vm.TView = dlg;
                        dlg.Context = vm;
                        // The template is constructed and its Text read while the BusyCursor with
                        // the wait cursor is held.
                        using (BusyCursor bc = new BusyCursor(System.Windows.Input.Cursors.Wait))
                        {
                            vm.Template = new Template(vm.TemplateStr)
                            {
                                View = dlg,
                                FDialog = true,
                                FRealType = TemplateType.TtGroup
                            };
                            
                            List<string> temp = vm.Template.Text;
                        }

                        // Set before ShowDialog. The callback closes the dialog, and for a
                        // non-null result it starts from the template's boilerplate lines, which
                        // the view then fills through GetText.
                        vm.CloseCallback = cr =>
                        {
                            dlg.Close();

                            if (cr != null)
                            {
                                List<string> t = vm.Template.FBoilerplate.ToList();
                                vm.Template.View.GetText(ref t, true);
                                // Each line is trimmed and added as a new row after the note's
                                // existing text. The focus flag and notification let the bound
                                // editor show it. A group not matched below only shows a message,
                                // and no note changes.
                                if (templateGroup == "VI")
                                {
                                    foreach (string s in t)
                                    {
                                        VI.Texts.AddRow(s.Trim());
                                    }
                                    VIIsFocused = true;
                                    NotifyPropertyChanged("VI");
                                }
                                else if (templateGroup == "OB")
                                {
                                    foreach (string s in t)
                                    {
                                        OB.Texts.AddRow(s.Trim());
                                    }
                                    OBIsFocused = true;
                                    NotifyPropertyChanged("OB");
                                }
                                else if (templateGroup == "GN")
                                {
                                    foreach (string s in t)
                                    {
                                        GN.Texts.AddRow(s.Trim());
                                    }
                                    GNIsFocused = true;
                                    NotifyPropertyChanged("GN");
                                }
                                else if (templateGroup == "CP")
                                {
                                    foreach (string s in t)
                                    {
                                        CP.Texts.AddRow(s.Trim());
                                    }
                                    CPIsFocused = true;
                                    NotifyPropertyChanged("CP");
                                }
                                else
                                {
                                    ShowMessage("The configured TYPE for template " + vm.Title + " is " + templateGroup + ".  The TYPE value must be VI, CP, or GN.",
                                        "Invalid Template Type");
                                }
                            }
                        };

                        // Modal; all the command's remaining work happens inside CloseCallback.
                        dlg.ShowDialog();
                    },
                    cp => true
                );
            }
        }

        /// <summary>
        /// Set to true by template insertion for the note that received text; nothing here sets
        /// them back to false.
        /// </summary>
        private bool _viIsFocused;
        public bool VIIsFocused
        {
            get
            {
                return _viIsFocused;
            }
            set
            {
                _viIsFocused = value;
                NotifyPropertyChanged("VIIsFocused");
            }
        }

        private bool _obIsFocused;
        public bool OBIsFocused
        {
            get
            {
                return _obIsFocused;
            }
            set
            {
                _obIsFocused = value;
                NotifyPropertyChanged("OBIsFocused");
            }
        }

        private bool _gnIsFocused;
        public bool GNIsFocused
        {
            get
            {
                return _gnIsFocused;
            }
            set
            {
                _gnIsFocused = value;
                NotifyPropertyChanged("GNIsFocused");
            }
        }

        private bool _cpIsFocused;
        public bool CPIsFocused
        {
            get
            {
                return _cpIsFocused;
            }
            set
            {
                _cpIsFocused = value;
                NotifyPropertyChanged("CPIsFocused");
            }
        }

        /// <summary>
        /// Opens a treatment picker for Problem. When the picker returns a list, each entry is
        /// sorted into keep, delete or restore, and then ProcessTreatments sends the changes to the
        /// store.
        /// </summary>
        public ICommand AddTreatmentCommand
        {
            get
            {
                return GetCommand
               (
                   "AddTreatmentCommand",
                   cp =>
                   {
                       TreatmentSelectViewModel vm = new TreatmentSelectViewModel()
                       {
                           Title = "Treatment/Regimen",
                           Problem = Problem
                       };

                       TreatmentSelectView dlg = new TreatmentSelectView()
                       {
                           Context = vm
                       };

                       vm.CloseCallback = cr =>
                       {
                           dlg.Close();

                           // A null result leaves the treatments and both details untouched.
                           if (cr != null)
                           {
                               List<TreatmentRecord> tr = new List<TreatmentRecord>();
                               foreach (TreatmentRecord tri in cr)
                               {
                                   // Every returned entry is stamped with the problem, encounter,
                                   // encounter provider and host time, even entries that end up
                                   // dropped.
                                   tri.ProblemIEN = Problem.IEN;
                                   tri.VisitIEN = Context.Encounter.Handle;
                                   tri.ProviderIEN = Context.Encounter.Provider;
                                   tri.EnteredDate = Context.Session.HostDateTime;
                                   // A selected entry without the Delete flag is kept as it is, to
                                   // be added if its IEN is 0. An unselected entry with IEN 0
                                   // matches none of the three tests and is dropped.
                                   if (tri.IsSelected && !tri.Delete)
                                   {
                                       tr.Add(tri);
                                   }
                                   // An unselected entry that is already stored is flagged so that
                                   // ProcessTreatments deletes it.
                                   if (!tri.IsSelected && tri.IEN != 0)
                                   {
                                       tri.Delete = true;
                                       tr.Add(tri);
                                   }
                                   // A selected entry still flagged Delete is added here only, once
                                   // its flag is cleared.
                                   if (tri.Delete && tri.IsSelected)
                                   {
                                       tri.Delete = false;
                                        tr.Add(tri);
                                   }
                               }
                               // An empty list means there is nothing to store. Otherwise the
                               // store is updated, the kept list becomes the treatments on both
                               // this view model and PVM, and Problem is reloaded.
                               if (tr.Count > 0)
                               {
                                   ProcessTreatments(ref tr);
                                   SelectedTreatments = tr;
                                   PVM.SelectedTreatments = tr;
                                   Problem = PVM.MVM.LoadProblem(Problem);
                               }
                               // Rebuilt even when nothing changed; the assignments raise
                               // notifications for both details.
                               TreatmentDetail = GetTreatmentDetail();
                               EducationDetail = GetEducationDetail();
                           }
                       };

                       dlg.ShowDialog();
                   },
                   cp => true
               );
            }
        }

        /// <summary>
        /// The first pass deletes and removes every entry flagged Delete or with an empty
        /// SNOMEDDesc. The index advances only when an entry is kept, because Remove shifts later
        /// entries down. For [A flagged, B, C with empty description], it deletes A, keeps B at
        /// index 0, then deletes C, leaving [B]. The second pass adds selected entries whose IEN is
        /// 0.
        /// </summary>
        private void ProcessTreatments(ref List<TreatmentRecord> treatmentRecords)
        {
            int i = 0;
            while (i < treatmentRecords.Count)
            {
                if (treatmentRecords[i].Delete || string.IsNullOrEmpty(treatmentRecords[i].SNOMEDDesc))
                {
                    Model.Repository.ProblemRepos.DeleteTreatment(treatmentRecords[i]);
                    treatmentRecords.Remove(treatmentRecords[i]);
                }
                else
                {
                    i++;
                }
            }
            foreach (TreatmentRecord treatmentRecord in treatmentRecords)
            {
                // Entries that are already stored (IEN not 0) are left as they are.
                if (treatmentRecord.IsSelected && treatmentRecord.IEN == 0)
                {
                    Model.Repository.ProblemRepos.AddTreatment(treatmentRecord);
                }
            }
        }
       
        /// <summary>
        /// Enabled when any note has non-blank text or there is at least one treatment, and always
        /// when HasEducations is true. With four blank notes, no treatments and no educations, it
        /// is disabled.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return GetCommand
                (
                    "SaveCommand",
                    _ =>
                    {
                        // The four saves are joined with the non-short-circuit &, so every one
                        // runs even after another has returned false.
                        if (CloseCallback != null)
                        {
                            // The four saves run in a fixed order (visit instruction, care plan,
                            // goal note, OB note). Each one reloads Problem and repopulates the
                            // CVG lists, so later saves see the state produced by earlier ones.
                            // A note the store refused has been told: nothing is queued and the
                            // dialog stays open with the texts.
                            if (!(SaveVI() & SaveCP() & SaveGN() & SaveOB()))
                                return;
                            // Each non-blank note is queued for signing with its own numeric code.
                            if (!string.IsNullOrEmpty(VI.Texts.Value))
                                Signing.Enqueue(VI, 835);
                            if (!string.IsNullOrEmpty(OB.Texts.Value))
                                Signing.Enqueue(OB, 838);
                            if (!string.IsNullOrEmpty(GN.Texts.Value))
                                Signing.Enqueue(GN, 836);
                            if (!string.IsNullOrEmpty(CP.Texts.Value))
                                Signing.Enqueue(CP, 837);
                            
                            // Compares against the trimmed texts captured when the notes were set,
                            // not the Original*Text properties, which the save methods overwrite when
                            // a list is empty. If nothing differs, the dialog closes without a
                            // signing review.
                            if (((VI.Texts.Value.Trim() != _savedVI) || (OB.Texts.Value.Trim() != _savedOB) || 
                                (GN.Texts.Value.Trim() != _savedGN) || (CP.Texts.Value.Trim() != _savedCP)))
                            {
                                // If the review does not complete, all four notes are taken off
                                // the signing queue, including any not queued above, and the
                                // dialog stays open. The stored changes are not undone here.
                                if (!Signing.Review())
                                {
                                    Signing.Remove(new ISignable[] { VI,  OB, GN, CP});
                                }
                                else
                                {
                                    // A completed review closes the dialog with the reloaded
                                    // Problem.
                                    IsClosing = true;
                                    CloseCallback(Problem);
                                }
                            }
                            else
                            {
                                // All texts match their baselines, so the dialog closes without a
                                // review; notes queued above stay queued.
                                IsClosing = true;
                                CloseCallback(Problem);
                            }
                        }
                    },
                    _ => !(VI.Texts.Value.Trim().Length <= 0 && OB.Texts.Value.Trim().Length <= 0 && 
                        GN.Texts.Value.Trim().Length <= 0 && CP.Texts.Value.Trim().Length <= 0 && 
                        SelectedTreatments.Count <= 0) ||
                        (HasEducations)
                );
            }
        }
    }
}
