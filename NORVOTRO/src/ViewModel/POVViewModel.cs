/*
 * Backs a dialog where the problems chosen in the main view model are marked as purposes of visit,
 * or as used for an inpatient stay, with an E&M level of service, treatments, instructions and
 * education, and then saved or rolled back. The constructor loads readiness terms, comprehension
 * levels, security keys and the E&M options, and then sets the visit context, which preselects the
 * CPT code already saved for the encounter. Instruction edits are written through ProblemRepos as
 * soon as UpdateInstructionsCommand runs, and each is registered with the RPCChangeManager so that
 * Cancel can offer to roll it back. SaveCommand copies each problem's LocalIsPOV into IsPOV and
 * then runs Save, which writes the E&M code, the POVs and the education. When some problems are
 * unchecked, Save asks for confirmation first and then deletes their POVs. ExistingPOVs is loaded
 * lazily and cached; primary-POV selection, saving and rollback all read it, and TryToDeletePOVs
 * clears it.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Model;
using MSC.VC.Common.Service.Logging;
using NORVOTRO.Repository;
using NORVOTRO.Model.Repository;
using MSC.VC.Common.Service.Message;
using NORVOTRO.View;
using NORVOTRO.Util;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// View Model for POV
    /// </summary>
    public class POVViewModel : BaseViewModel, ISaveCommandProvider
    {
        /// <summary>
        /// Main view model that owns this dialog; it supplies the existing POVs, the full problem
        /// list, the finding header texts and the visit educations, and its selected problems seed
        /// the change manager.
        /// </summary>
        public readonly MainViewModel MVM;
        /// <summary>
        /// Every E&amp;M level of service for both patient types. It is filled once by _fillEandM,
        /// and EMLevelOfServiceListFiltered is rebuilt from it each time SelectedPatientType
        /// changes.
        /// </summary>
        readonly List<EMLevelOfServiceViewModel> _emLevelOfServiceList = new List<EMLevelOfServiceViewModel>();
        /// <summary>
        /// Maps each readiness term to its IEN, plus one blank key added after the repository
        /// terms. Its keys become ReadinessStrings.
        /// </summary>
        readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();
        SecurityKeys _emSecurityKeys;
        /// <summary>
        /// The E&amp;M levels that match SelectedPatientType. The bound view and SelectedEMLevel
        /// read it, and it is replaced by a new collection rather than edited in place.
        /// </summary>
        ObservableCollection<EMLevelOfServiceViewModel> _emLevelOfServiceListFiltered = new ObservableCollection<EMLevelOfServiceViewModel>();
        /// <summary>
        /// Null means not loaded yet. The ExistingPOVs getter fills it on first read, and
        /// TryToDeletePOVs sets it back to null so the next read reloads from MVM.
        /// </summary>
        IList<POVRecord> _existingPOVs;
        IList<ReadinessRecord> _readinessRecords = new ObservableCollection<ReadinessRecord>();
        /// <summary>
        /// Filled from the readiness dictionary keys the first time ReadinessStrings is read while
        /// it is empty.
        /// </summary>
        List<string> _readinessStrings = new List<string>();

        /// <summary>
        /// Backing field for PrimaryPOVProblemViewModel. The getter resolves it only while it is
        /// null, so after that it keeps its value until the setter replaces it.
        /// </summary>
        ProblemViewModel _primaryPOVProblemViewModel;

        EMLevelOfServiceViewModel _highlightedEMLevel;
        private VisitContext _visitContext;
        /// <summary>
        /// The CPT code that EMGetCPTCode found saved on the visit and matched to a shown level, or
        /// null. EMSaveCPTCode skips the write when the selection still equals it, and otherwise
        /// sends its SIEN for removal.
        /// </summary>
        StringId _originalCPTCode;
        ObservableCollection<ProblemViewModel> _problemViewModels = new ObservableCollection<ProblemViewModel>();
        /// <summary>
        /// Three states: null means not yet worked out, and the RollbackHasBeenCompleted getter
        /// then computes it from the change manager. CancelCommand resets it to null when there is
        /// nothing to roll back.
        /// </summary>
        bool? _rollbackHasBeenCompleted;
        EMPatientType _selectedPatientType;

        ProblemViewModel _selectedProblemViewModel;

        /// <summary>
        /// Mirrors the selected problem's HasAnyEducation and is copied each time
        /// SelectedProblemViewModel changes.
        /// </summary>
        bool _hasAnyEducation;

        /// <summary>
        /// MVVM ViewModel for POV
        /// </summary>
        /// <param name="mvmodel">Main View Model</param>

        public POVViewModel(MainViewModel mvmodel, VisitContext visitContext)
        {
            // Setup order matters. The readiness map and comprehension levels come first, then the
            // change manager and security keys, then the E&M levels; the visit context is set
            // last.
            MVM = mvmodel;
            // Dictionary.Add throws ArgumentException on a repeated key, so two readiness records
            // with the same Term, or one whose Term is blank, would make the constructor throw.
            foreach (ReadinessRecord readinessRecord in ProblemRepos.ReadinessRecords)
            {
                _readinessDic.Add(readinessRecord.Term, readinessRecord.IEN);
            }
            // The extra blank key gives ReadinessStrings an empty choice, mapped to IEN 0.
            _readinessDic.Add("", 0);
            // The repository's collection replaces this empty one on the next line, and the blank
            // choice is then appended as the last entry of the returned list.
            ComprehensionLevels = new ObservableCollection<string>();
            ComprehensionLevels = ProblemRepos.GetComprehensionLevels();
            ComprehensionLevels.Add("");

            // The change manager is built over the main view model's selected problems. The
            // instruction helpers below register every successful server write with it, and Cancel
            // and Rollback read it back.
            ChangeManager = new RPCChangeManager(mvmodel.SelectedProblemViewModels);

            // Two key names are checked in one call. The resulting flags drive EMVisible and
            // EMEnabled, so this must be assigned before either getter is read, because both
            // dereference it.
            EMSecurityKeys = ProblemRepos.CheckSecurity("BGO DISABLE E&M EDITING", "BGOZ VCPT EDIT");

            // Builds one view model per E&M option and picks the patient type, which also fills
            // the filtered list that EMGetCPTCode searches.
            _fillEandM();

            // Set last: it reads the visit's saved CPT code, which needs the E&M levels filled.
            VisitContext = visitContext;
        }

        public ICommand AddTreatmentCommand
        {
            get
            {
                // Opens the treatment picker modally for SelectedProblemViewModel, which must be
                // non-null because both the new record and the dialog read its Problem. The
                // command can always execute.
                return GetCommand("AddTreatmentCommand",
                    cp =>
                    {
                        // This record only seeds the dialog. The records that come back through
                        // the close callback are what get processed.
                        TreatmentRecord tr = new TreatmentRecord { ProblemIEN = SelectedProblemViewModel.Problem.IEN };
                        TreatmentSelectViewModel treatmentContext = new TreatmentSelectViewModel
                                                                    {
                                                                        Treatment = tr,
                                                                        Title = "Treatment/Regimen",
                                                                        Problem = SelectedProblemViewModel.Problem
                                                                    };
                        TreatmentSelectView dlg = new TreatmentSelectView {Context = treatmentContext};

                        // The callback closes the dialog first. A null result means the dialog
                        // ended without a list, and nothing is changed.
                        treatmentContext.CloseCallback = cr =>
                                                         {
                                                             dlg.Close();
                                                             if (cr != null)
                                                             {
                                                                 // Each returned record is stamped with the selected
                                                                 // problem, the current encounter handle and
                                                                 // provider, and the session host time, and is then
                                                                 // sorted into at most one of three cases.
                                                                 List<TreatmentRecord> postTreatments = new List<TreatmentRecord>();
                                                                 foreach (TreatmentRecord trm in cr)
                                                                 {
                                                                     trm.ProblemIEN = SelectedProblemViewModel.Problem.IEN;
                                                                     trm.VisitIEN = MSC.VC.Common.VueCentric.Context.Encounter.Handle;
                                                                     trm.ProviderIEN = MSC.VC.Common.VueCentric.Context.Encounter.Provider;
                                                                     trm.EnteredDate = MSC.VC.Common.VueCentric.Context.Session.HostDateTime;

                                                                     // Case 1: a checked record that is not flagged for
                                                                     // deletion is queued as it is. Its Delete is false,
                                                                     // so case 3 cannot queue it again.
                                                                     if (trm.IsSelected && !trm.Delete)
                                                                     {
                                                                         postTreatments.Add(trm);
                                                                     }
                                                                     // Case 2: an unchecked record that already has an
                                                                     // IEN is flagged for deletion. An unchecked new
                                                                     // record (IEN 0) matches no case and is dropped. For
                                                                     // example, an unchecked record with IEN 5 is queued
                                                                     // with Delete true.
                                                                     if (!trm.IsSelected && trm.IEN != 0)
                                                                     {
                                                                         trm.Delete = true;
                                                                         postTreatments.Add(trm);
                                                                     }
                                                                     // A checked record still flagged for deletion is
                                                                     // queued here only, once its flag is cleared.
                                                                     if(trm.Delete && trm.IsSelected)
                                                                     {
                                                                         trm.Delete = false;
                                                                         postTreatments.Add(trm);
                                                                     }
                                                                 }
                                                                 // When nothing is queued, neither the repository nor
                                                                 // SelectedTreatments is touched.
                                                                 if (postTreatments.Count > 0)
                                                                 {
                                                                     // ProcessTreatments removes the deleted records from
                                                                     // the list in place, so SelectedTreatments receives
                                                                     // only the records that remain, such as checked
                                                                     // existing ones and newly added ones.
                                                                     ProcessTreatments(ref postTreatments);
                                                                     SelectedProblemViewModel.SelectedTreatments = postTreatments;
                                                                 }
                                                             }
                                                         };
                        // ShowDialog blocks until the callback above closes the window, so all the
                        // treatment processing finishes before the command returns.
                        dlg.ShowDialog();
                    },
                    cp => true);
            }
            
        }


        public bool ApplyToAllEducations { get; set; }

        public ObservableCollection<string> AsthmaControls { get { return ProblemRepos.AsthmaControls; } }

        public ICommand CancelCommand
        {
            get
            {
                // Cancel first discards the unsaved check marks, and then either offers the
                // rollback dialog or just closes. In both cases CloseCallback is called with
                // false, so it must be set before Cancel runs.
                return GetCommand("CancelCommand",
                    _ =>
                    {
                        try
                        {
                            foreach (ProblemViewModel pvm in ProblemViewModels)
                            {
                                // Restores each check box to the problem's saved IsPOV, so changes
                                // that were never saved are not carried into the rollback dialog.
                                pvm.LocalIsPOV = pvm.Problem.IsPOV;
                            }
                            // Reading RollbackHasBeenCompleted while its field is null computes it
                            // as "no rescindable actions". For example, with zero registered
                            // actions it yields true and the count is 0, so the else branch runs;
                            // with two actions the Rollback2View dialog opens, and its DataContext
                            // is this object so it can reach RollbackCommand.
                            if (!RollbackHasBeenCompleted ||
                                ChangeManager.RescindableActions.Count > 0)
                            {
                                Rollback2View dlg = new Rollback2View {DataContext = this};
                                dlg.ShowDialog();
                                CloseCallback(false);
                            }
                            else
                            {
                                // Clears the cached flag so that the next read recomputes it from
                                // the change manager.
                                _rollbackHasBeenCompleted = null;
                                CloseCallback(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            MSC.VC.Common.Service.Message.MessageService.ErrorMessage(ex);
                        }
                    },
                    _ => true);
            }
        }
        public RPCChangeManager ChangeManager { get; set; }
        public Action<bool> CloseCallback { get; set; }
        public ObservableCollection<string> ComprehensionLevels { get; set; }
        public bool EMEnabled
        {

            get
            {
                // The controls are editable only when they are visible and the keys do not mark
                // the user as view-only. A view-only user still sees the E&M section, because
                // EMVisible accepts IsViewOnly.
                return (EMVisible
                    && !EMSecurityKeys.IsViewOnly);
           }
        }

        /// <summary>
        /// List of EM of Service Code records
        /// </summary>
        public ObservableCollection<EMLevelOfServiceViewModel> EMLevelOfServiceListFiltered
        {
            get { return _emLevelOfServiceListFiltered; }
            private set
            {
                _emLevelOfServiceListFiltered = value;
                NotifyPropertyChanged("EMLevelOfServiceListFiltered");
            }
        }

        /// <summary>
        /// E&M Security Keys
        /// </summary>
        public SecurityKeys EMSecurityKeys
        {
            get { return _emSecurityKeys; }
            set
            {
                // EMVisible and EMEnabled have no fields of their own, so they are re-announced
                // here whenever the keys change.
                _emSecurityKeys = value;
                NotifyPropertyChanged("EMSecurityKeys");
                NotifyPropertyChanged("EMVisible");
                NotifyPropertyChanged("EMEnabled");
            }
        }
        public ICommand EMShowCPTLongNameCommand
        {
            get
            {
                return GetCommand("EMShowCPTLongNameCommand",
                    _ =>
                    {
                        // Nothing is looked up until a level has been clicked, which sets
                        // HighlightedEMLevel; the user gets a warning instead.
                        if (HighlightedEMLevel == null)
                            MSC.VC.Common.Utility.ShowWarning("Click on an E&M Code to view its Long Name", "CPT Long Name");
                        else
                        {
                            string cptLongName = ProblemRepos.EMGetCPTLongName(HighlightedEMLevel.CPTCode);
                            // A null or empty long name from the repository is reported as an
                            // error that names the CPT code. Otherwise the code and its long name
                            // are shown together.
                            if (String.IsNullOrEmpty(cptLongName))
                                MSC.VC.Common.Utility.ShowError("A CPT Long Name was not found for CPT Code " + HighlightedEMLevel.CPTCode, "CPT Long Name");
                            else
                                MSC.VC.Common.Utility.ShowInfo(HighlightedEMLevel.CPTCode + ": " + cptLongName, "CPT Long Name");
                        }
                    },
                    _ => true);
            }
        }
        public bool EMVisible
        {
            get
            {
                // Visible only when at least one of the four role flags is set, neither disable
                // flag is set, and the encounter is outpatient. An inpatient encounter hides the
                // E&M section whatever the keys are, and EMSaveCPTCode then skips the save.
                return ((EMSecurityKeys.IsProvider
                        || EMSecurityKeys.IsCAC
                        || EMSecurityKeys.IsViewOnly
                        || EMSecurityKeys.IsEnabled)
                    && !EMSecurityKeys.DisabledForUser
                    && !EMSecurityKeys.DisabledForClass
                    && IsOutpatient);
            }
        }

        public IList<POVRecord> ExistingPOVs
        {
            // The list is loaded once from MVM and cached until TryToDeletePOVs clears it. If
            // there is no visit yet, an empty list is returned and nothing is cached.
            get
            {
                if (_existingPOVs == null)
                {
                    if (_visitContext.Visit == null) return new List<POVRecord>();
                    _existingPOVs = MVM.ExistingPOVs;
                    // For each existing POV that matches a problem in this dialog, the problem's
                    // previously saved provider text, episodicity and fracture healing are restored
                    // onto its view model.
                    foreach (POVRecord pov in _existingPOVs)
                    {
                        // POVs whose problem is not among this dialog's ProblemViewModels are
                        // cached but have nothing restored.
                        ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(s => s.Problem.IEN == pov.ProblemIEN);
                        if (pvm != null)
                        {
                            pvm.ResetActivePOV();
                            pvm.POVProviderText = pov.ProviderText;
                            // The episodicity is matched by term. If no term matches,
                            // ResolvedEpisodicity becomes null and nothing is marked selected.
                            pvm.EpisodicityResolution.ResolvedEpisodicity = pvm.EpisodicityResolution.EREpisodicities.FirstOrDefault(e => e.Term == pov.EpisodicityTerm);
                            if (pvm.EpisodicityResolution.ResolvedEpisodicity != null)
                                pvm.EpisodicityResolution.ResolvedEpisodicity.IsSelected = true;

                            // Healing is restored only when the problem offers fracture healings,
                            // already has a POVIEN, and the POV has a non-empty concept ID. If no
                            // healing has that ID, SelectedFractureHealing becomes null.
                            if ((pvm.Problem.HasFractureHealings) &&
                                pvm.Problem.POVIEN != 0 &&
                                pov.SelectedHealing.SNOMEDConceptID != "")
                            {
                                pvm.SelectedFractureHealing = pvm.Problem.FractureHealings.FirstOrDefault(f => f.SNOMEDConceptID == pov.SelectedHealing.SNOMEDConceptID);
                            }
                        }
                    }
                }
                return _existingPOVs;
            }
        }


        public bool IsTelnoRen
        {
            get { return ProblemRepos.IsBEHPovCvg; }
        }

        public string AsthmaControl
        {
            get
            {
                // Reads and writes go to the first checked or unchecked asthma-related problem.
                // With none, the getter returns "" and the setter stores nothing but still raises
                // the change notice.
                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);
                if (pvm != null)
                    return pvm.Problem.AsthmaControl;
                else return "";
            }
            set
            {
                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);
                if (pvm != null)
                {
                    pvm.Problem.AsthmaControl = value;
                }
                NotifyPropertyChanged("AsthmaControl");
            }
        }

        /// <summary>
        /// The six finding headers and hints are passed straight through from the main view model.
        /// </summary>
        public StringId FindingAbnormalHeader { get { return MVM.FindingAbnormalHeader; } }
        public string FindingAbnormalHint { get { return MVM.FindingAbnormalHint; } }

        public StringId FindingNormalHeader { get { return MVM.FindingNormalHeader; } }
        public string FindingNormalHint { get { return MVM.FindingNormalHint; } }

        public StringId FindingUnspecifiedHeader { get { return MVM.FindingUnspecifiedHeader; } }
        public string FindingUnspecifiedHint { get { return MVM.FindingUnspecifiedHint; } }


        public ProblemViewModel PrimaryPOVProblemViewModel
        {
            get
            {
                // Resolution order: first the problem holding the visit's existing primary POV,
                // from all of MVM's problems, then the first problem in this dialog. It stays
                // null, and is tried again on the next read, only when both are missing.
                if ((_primaryPOVProblemViewModel == null))
                {
                    ProblemViewModel pvm = ExistingPrimaryPOVProblemViewModel;
                    if (pvm != null)
                        _primaryPOVProblemViewModel = pvm;
                    else if (ProblemViewModels.Count > 0)
                        _primaryPOVProblemViewModel = ProblemViewModels[0];
                }
                return _primaryPOVProblemViewModel;
            }
            set => _primaryPOVProblemViewModel = value;
        }

        public ProblemViewModel ExistingPrimaryPOVProblemViewModel
        {
            get
            {
                // Returns the first problem in MVM.AllProblems whose IEN appears among the
                // existing POVs flagged IsPrimaryPOV. It can therefore be a problem that is not in
                // this dialog.
                return MVM.AllProblems.FirstOrDefault(p => ExistingPOVs.Where(epe => epe.IsPrimaryPOV).Select(ep => ep.ProblemIEN).Contains(p.Problem.IEN));
            }
        }

        public void UpdateHasAbNormPVMs()
        {
            // The two abnormal-finding properties are computed on each read, so callers use this
            // method to make bindings read them again.
            NotifyPropertyChanged("HasAbNormPVMs");
            NotifyPropertyChanged("HasAnyPVMsRequiringAbNorm");
        }


        public bool HasAbNormPVMs { get { return HasAnyPVMsRequiringAbNorm != null && HasAnyPVMsRequiringAbNorm.Any(); } }

        public List<ProblemViewModel> HasAnyPVMsRequiringAbNorm
        {
            get
            {
                // A new list on each read: the checked problems whose record requires an
                // abnormal/normal/unspecified finding. AllAbNormSet and HasAbNormPVMs build on it.
                var pvms = (from p in ProblemViewModels
                            where (p.Problem.RequireAbNorm && p.LocalIsPOV)
                            select p);
                return pvms.ToList();
            }
        }

        public EMLevelOfServiceViewModel HighlightedEMLevel
        {
            get { return _highlightedEMLevel; }
            set
            {
                _highlightedEMLevel = value;
                NotifyPropertyChanged("HighlightedEMLevel");
            }
        }

        public Action<object> ImmediateCloseCallback { get; set; }

        public bool IsInpatient { get { return MSC.VC.Common.VueCentric.Context.Encounter.Inpatient; } }

        public bool IsOutpatient { get { return !IsInpatient; } }

        public bool MultipleProblemsSelected { get; set; }

        public List<ProblemViewModel> PrimaryPOVCandidates
        {
            get
            {
                var problems = ProblemViewModels.ToList();
                // Adds to the dialog's problems any of MVM's problems that already hold a POV on
                // this visit, skipping duplicates by IEN. For example, if the dialog has A and B
                // and the visit has POVs for B and C, the result is A, B, C.
                var pvmsInEncounter = from p in MVM.AllProblems
                                      where ExistingPOVs.Select(ep => ep.ProblemIEN).Contains(p.Problem.IEN)
                                      select p;
                foreach (ProblemViewModel safepvm in pvmsInEncounter)
                {
                    if(problems.All(p => p.Problem.IEN != safepvm.Problem.IEN)) 
                        problems.Add(safepvm);
                }
                return problems;
            }
        }

        public IList<ReadinessRecord> ReadinessRecords
        {
            get { return _readinessRecords; }
            set
            {
                _readinessRecords = value;
                NotifyPropertyChanged("ReadinessRecords");
            }
        }

        public List<string> ReadinessStrings
        {
            get
            {
                // The list is built from the dictionary keys once, on the first read, and includes
                // the blank key.
                if (_readinessStrings.Count == 0)
                {
                    _readinessStrings = _readinessDic.Keys.ToList<string>();
                }
                return _readinessStrings;
            }
        }

        public string ReadinessToLearn { get; set; }

        public ICommand RollbackCommand
        {
            get
            {
                return GetCommand("RollbackCommand",
                    param =>
                    {
                        Rollback();
                        // Undoes the registered actions, then records the parameter as the
                        // completion flag. Convert.ToBoolean turns a null parameter into false and
                        // the string "True" into true.
                        RollbackHasBeenCompleted = Convert.ToBoolean(param);
                    },
                    param => true);
            }
        }

        public bool RollbackHasBeenCompleted
        {
            get
            {
                // When the field has no value, it is computed as true exactly when the change
                // manager holds no rescindable actions, and the answer is cached.
                if (!_rollbackHasBeenCompleted.HasValue)_rollbackHasBeenCompleted = ChangeManager.RescindableActions.Count == 0;
                return _rollbackHasBeenCompleted.Value;
            }
            set { _rollbackHasBeenCompleted = value; }
        }
        public ICommand SaveCommand
        {
            get
            {
                // The command is enabled only while AllAbNormSet is true, meaning every checked
                // problem that requires a finding has one of the three findings set. A successful
                // Save closes the dialog with true.
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        try
                        {
                            // The education copying and the IsPOV copying both run only when a
                            // problem is selected. With no selection, IsPOV keeps its previous
                            // values.
                            if (SelectedProblemViewModel != null)
                            {
                                foreach (ProblemViewModel p in ProblemViewModels)
                                {
                                    // Another problem that has education but has none of
                                    // comprehension, readiness or duration filled takes all three
                                    // from the selected problem. For example, if A is selected
                                    // with duration 30, problem B with all three blank receives
                                    // A's comprehension, readiness and 30.
                                    if (p.Problem.IEN != SelectedProblemViewModel.Problem.IEN && p.HasAnyEducation)
                                    {
                                        if (string.IsNullOrEmpty(p.ComprehensionLevel) && string.IsNullOrEmpty(p.ReadinessString) && p.EducationDuration == 0)
                                        {
                                            p.ComprehensionLevel = SelectedProblemViewModel.ComprehensionLevel;
                                            p.ReadinessString = SelectedProblemViewModel.ReadinessString;
                                            p.EducationDuration = SelectedProblemViewModel.EducationDuration;
                                        }
                                    }
                                    // Save decides what to write, and what to warn about, from
                                    // IsPOV, so the check-box state has to be committed here
                                    // first.
                                    p.IsPOV = p.LocalIsPOV;
                                }
                            }
                            // Save returns true unless it catches an exception, so the dialog also
                            // closes after the user declines the confirmation.
                            if (Save() && CloseCallback != null)
                            {
                                CloseCallback(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            ShowMessage("Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "SaveCommand Error");
                        }
                    },
                    _ => AllAbNormSet);
            }
        }

        public bool AllFractureHealingSet
        {
            get
            {
                if (HasAnyFractureHealings)
                {
                    // Reports false only when some problem offers fracture healings and has none
                    // selected. When no problem offers any, it reports true.
                    return !ProblemViewModels.Any(fr =>
                                                  fr.HasFractureHealings &&
                                                  fr.SelectedFractureHealing == null);
                }
                return true;
            }
        }

        bool AllAbNormSet
        {
            get
            {
                List<ProblemViewModel> goodToCheck = HasAnyPVMsRequiringAbNorm;
                if (goodToCheck.Count > 0)
                {
                    // For example, if two checked problems require a finding and one of them has
                    // Normal, Abnormal and Unspecified all unset, the result is false and
                    // SaveCommand is disabled.
                    return
                        !goodToCheck.Any(pv => (!pv.FindingAbnormal && !pv.FindingUnspecified && !pv.FindingNormal));
                }
                return true;
            }
        }

        /// <summary>
        /// Brings up a view allowing the user to set the laterality field.
        /// </summary>
        /// <param name="problem">NORVOTRO.Model.Problem</param>
        /// <returns>If successful result is true else false</returns>
        bool SetLaterality(ProblemRecord problem)
        {
            bool lateralitySet = false;
            // Shows the laterality picker modally, with the problem's SNOMED description in its
            // caption.
            GalvoZa.SNOMEDCTSearch.Laterality dlg = new GalvoZa.SNOMEDCTSearch.Laterality {Text = "Set the Laterality for " + problem.SNOMEDDesc};
            dlg.ShowDialog();
            string laterality = dlg.LateralityValue;
            // A null value leaves the problem unchanged and returns false. Any other value,
            // including an empty one, is stored and returns true.
            if (laterality != null)
            {
                problem.Laterality = laterality;
                lateralitySet = true;
            }
            return lateralitySet;
        }

        public EMLevelOfServiceViewModel SelectedEMLevel
        {
            // Searches only the filtered list, so a level left selected under the other patient
            // type is not reported. Returns null when none is selected.
            get { return EMLevelOfServiceListFiltered.FirstOrDefault(em => em.IsSelected); }
        }

        public EMPatientType SelectedPatientType
        {
            get { return _selectedPatientType; }
            set
            {
                _selectedPatientType = value;
                NotifyPropertyChanged("SelectedPatientType");
                // Rebuilds the filtered list from the full list for the new type. The IsSelected
                // flags stay on the shared level objects, so switching back shows the earlier
                // choice again.
                EMLevelOfServiceListFiltered = new ObservableCollection<EMLevelOfServiceViewModel>(_emLevelOfServiceList.Where(et => et.PatientType == value).ToList());

            }
        }

        public ProblemViewModel SelectedProblemViewModel
        {
            get { return _selectedProblemViewModel; }
            set
            {
                // The guard also makes a repeated null assignment do nothing. Any other value has
                // to be non-null because its HasAnyEducation is read next.
                if (value == _selectedProblemViewModel) return;
                _selectedProblemViewModel = value;
                HasAnyEducation = _selectedProblemViewModel.HasAnyEducation;
                NotifyPropertyChanged("SelectedProblemViewModel");
            }
        }

        public bool HasAnyEducation
        {
            get { return _hasAnyEducation; }
            set
            {
                _hasAnyEducation = value;
                NotifyPropertyChanged("HasAnyEducation");
            }
        }

        /// <summary>
        /// Counts only the problems that are currently checked, unlike the AsthmaControl property,
        /// which uses the first asthma-related problem whether or not it is checked.
        /// </summary>
        public bool HasAnyAsthmaRelated { get { return ProblemViewModels.Any(p => p.LocalIsPOV && p.IsAsthmaRelated); } }

        public bool HasAnyFractureHealings { get { return ProblemViewModels.Any(p => p.HasFractureHealings); } }

        public void UpdateHasAnyAsthmaRelated()
        {
            NotifyPropertyChanged("HasAnyAsthmaRelated");
        }

        public ObservableCollection<ProblemViewModel> ProblemViewModels
        {
            get { return _problemViewModels; }
            set
            {
                _problemViewModels = value;
                if (value != null)
                {
                    // Every incoming problem starts checked, whatever its saved POV state.
                    // CancelCommand later resets the check boxes from Problem.IsPOV.
                    foreach (ProblemViewModel p in _problemViewModels)
                        p.LocalIsPOV = true;
                    // With more than one problem, education settings are applied to all of them by
                    // default. A single problem leaves ApplyToAllEducations unchanged.
                    MultipleProblemsSelected = _problemViewModels.Count > 1;
                    if (MultipleProblemsSelected)
                        ApplyToAllEducations = true;

                    SelectedProblemViewModel = _problemViewModels.FirstOrDefault();
                }
                
                NotifyPropertyChanged("ProblemViewModels");
            }
        }


        public ICommand UpdateInstructionsCommand
        {
            get
            {
                return GetCommand("UpdateInstructionsCommand",
                    parameter =>
                    {
                        // The parameter is cast with as, so anything other than an Action arrives
                        // as null. The helpers invoke the callback once after each successful
                        // write, so it can run several times per command.
                        UpdateInstructions(parameter as Action);
                    },
                    parameter => true);
            }
        }

        public VisitContext VisitContext
        {
            get { return _visitContext; }
            set
            {
                _visitContext = value;
                NotifyPropertyChanged("VisitContext");
                NotifyPropertyChanged("IsInpatient");
                NotifyPropertyChanged("IsOutpatient");
                NotifyPropertyChanged("EMVisible");
                NotifyPropertyChanged("EMEnabled");
                // Looks up the CPT code saved on the new encounter and selects its level, which
                // switches the patient type when needed.
                EMGetCPTCode();
            }
        }

        public void HandleEMLevelOfServiceSelected(EMLevelOfServiceViewModel emLevelOfService)
        {
            foreach (EMLevelOfServiceViewModel emlvl in EMLevelOfServiceListFiltered)
            {
                // Wired to each level's selection event in _fillEandM. The level that raised the
                // event stays selected, and the others in the filtered list are cleared, so at
                // most one shown level is selected.
                if (ReferenceEquals(emlvl, emLevelOfService)) continue;
                emlvl.IsSelected = false;
            }
        }

        public void RollbackPOV_UIAssistance()
        {
            foreach (ProblemViewModel pvm in ProblemViewModels)
            {
                // Only problems that have no existing POV on this visit are unchecked. Problems
                // that already hold a POV keep their IsPOV.
                if (ExistingPOVs.Select(e=> e.ProblemIEN).Contains(pvm.Problem.IEN) == false)
                {

                    pvm.IsPOV = false;
                    // Provider text is cleared only when it still equals the problem's
                    // ProviderText, so text that was changed is kept.
                    if (pvm.POVProviderText == pvm.ProviderText) pvm.POVProviderText = "";
                }
            }
        }

        void _fillEandM()
        {
            EMLevelOfService[] EMOptions = EMRepository.GetEMOptions();
            foreach (EMLevelOfService emOption in EMOptions)
            {
                EMLevelOfServiceViewModel emLevelOfServiceViewModel = new EMLevelOfServiceViewModel(emOption);
                // Each level is subscribed to HandleEMLevelOfServiceSelected so that the filtered
                // list keeps a single selection.
                emLevelOfServiceViewModel.OnEMLevelOfServiceSelected += HandleEMLevelOfServiceSelected;
                _emLevelOfServiceList.Add(emLevelOfServiceViewModel);
            }
            bool isNew = EMRepository.IsNewPatient();
            // New when the repository reports a new patient, otherwise established.
            SelectedPatientType = isNew ? EMPatientType.NewPatient : EMPatientType.EstablishedPatient;
        }

        void AddVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            // Empty text is skipped without writing, registering or calling back.
            if (viD.VisitInstruction.Texts.Value.Length == 0) return;
            // Line breaks become single spaces and the ends are trimmed before sending. For
            // example, "Rest\r\nFluids" is sent as "Rest Fluids".
            if (viD.VisitInstruction.Texts.Value.Contains("\r\n"))
                viD.VisitInstruction.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            OperationResult opRes = ProblemRepos.AddVisitInstruction(viD.VisitInstruction);
            // A null or false status ends here, so a failed write is neither registered for
            // rollback nor shown in the problem's lists.
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            VisitInstruction viSync = viD.VisitInstruction;
            // The server's code becomes the new instruction's IEN, and the same code goes into the
            // snapshot so that rolling back can delete this record.
            viSync.IEN = opRes.Code;
            viSync.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);
            // The snapshot keeps the problem, the callback and the new instruction, tagged as an
            // Add with no previous text, for the change manager's rollback list.
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               viSync,
                                                               RPCAction.Add,
                                                               "Created a visit instruction.",
                                                               "Rolling back will delete the following Instruction--> " + viD.VisitInstruction.Texts.Value,
                                                               IPLType.VisitInstruction,
                                                               IPLType.InstructionText,
                                                               InstructionType.VisitIns,
                                                               "",
                                                               opRes.Code);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                pvm.LoginProviderLatestInfo.InUnitVisitInstructions.Add(viSync);
                // When the problem had no visit instruction shown under ProviderInfo, the first
                // entry of the login provider's list is copied there before the display groups are
                // rebuilt.
                if (pvm.ProviderInfo.InUnitVisitInstructions.Count == 0)
                    pvm.ProviderInfo.InUnitVisitInstructions.Add(pvm.LoginProviderLatestInfo.InUnitVisitInstructions[0]);
                pvm.RePopulateCVGs();
            }
            // The callback runs only after a successful write and after the problem's lists have
            // been refreshed.
            callback();
        }

        void EMGetCPTCode()
        {
            // A zero encounter handle means there is no visit, so no saved code is looked up and
            // nothing is preselected.
            if (MSC.VC.Common.VueCentric.Context.Encounter.Handle == 0) return;
            //A problem was discovered if two patients nave the same appointment on the same day 
            //and they are in an inpatient and outpateiint status. Due to the query going by date only
            //it was trying to load E&M info for the wrong patient. Added the Patient.Handle to correct this.
            StringId cptCode = ProblemRepos.EMGetCPTCode(MSC.VC.Common.VueCentric.Context.Encounter.Handle, MSC.VC.Common.VueCentric.Context.Patient.Handle);
            if (cptCode == null) return;
            // The saved code is first matched against every option, because it may belong to the
            // patient type that is not shown.
            EMLevelOfServiceViewModel emLevelOfService = _emLevelOfServiceList.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);
            if (emLevelOfService != null)
            {
                // Switching the type rebuilds the filtered list. The same code is then found again
                // there, and it is the same object because the filtered list holds the full list's
                // instances.
                SelectedPatientType = emLevelOfService.PatientType;
                emLevelOfService = EMLevelOfServiceListFiltered.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);
            }
            if (emLevelOfService != null)
            {
                emLevelOfService.IsSelected = true;
                // Only a code that matches a known option is remembered. A saved code outside the
                // option list leaves _originalCPTCode null, so EMSaveCPTCode will not send it for
                // removal.
                _originalCPTCode = cptCode;
            }
        }

        void EMSaveCPTCode()
        {
            // When E&M is hidden, for example on an inpatient encounter, nothing is written,
            // whatever is selected.
            if (!EMVisible) return;
            string cptCodeToSave = "";
            string iEnToRemove = "";
            if (SelectedEMLevel != null)
                cptCodeToSave = SelectedEMLevel.CPTCode;
            if (_originalCPTCode != null)
            {
                // An unchanged selection sends nothing. For example, if the original code is A and
                // A is still selected, the method returns here.
                if (cptCodeToSave == _originalCPTCode.Str)
                    return;
                // Any change from the original sends the original's SIEN for removal, including
                // clearing the selection, which sends "" as the new code.
                iEnToRemove = _originalCPTCode.SIEN;
            }
            // The cases: original A with B selected sends B and A's SIEN; original A with nothing
            // selected sends "" and A's SIEN; no original with B selected sends B and ""; no
            // original with nothing selected makes no call.
            if ((!string.IsNullOrEmpty(cptCodeToSave)) || (!string.IsNullOrEmpty(iEnToRemove)))
            {
                OperationResult opRes = ProblemRepos.EMSaveCPTCode(MSC.VC.Common.VueCentric.Context.Encounter.Handle, cptCodeToSave, MSC.VC.Common.VueCentric.Context.Patient.Handle, iEnToRemove);
                // Only an explicit false status is reported. A null result or a null status passes
                // silently.
                if (opRes != null && opRes.StatusOk.HasValue && !opRes.StatusOk.Value)
                    ShowMessage("Unable to save the E&M CPT Code\n\n" + opRes.Message, "E&M Save Warning");
            }
        }

        void ProcessTreatments(ref List<TreatmentRecord> treatmentRecords)
        {
            int i = 0;
            // The index advances only when the current record is kept, because removing a record
            // shifts the next one into the same slot. For example, with [deleted IEN 4, new, kept
            // IEN 7], record 4 is deleted and removed, and the loop continues at index 0 with the
            // new record.
            while (i < treatmentRecords.Count)
            {
                if (treatmentRecords[i].Delete || string.IsNullOrEmpty(treatmentRecords[i].SNOMEDDesc))
                {
                    ProblemRepos.DeleteTreatment(treatmentRecords[i]);
                    treatmentRecords.Remove(treatmentRecords[i]);
                }
                else
                {
                    i++; //wasn't deleted
                }

            }
            // A checked record without an IEN is sent as an addition. A checked record that
            // already has an IEN stays in the list without a repository call.
            foreach (TreatmentRecord tr in treatmentRecords)
            {
                if (tr.IsSelected && tr.IEN == 0)
                {
                    ProblemRepos.AddTreatment(tr);
                }
            }
        }

        void Rollback()
        {
            // Undoes every action registered with the change manager, and then resets each cached
            // POV to the state it was loaded with.
            ChangeManager.Rollback();

            // Reading ExistingPOVs here loads the cache if it is still empty.
            foreach (POVRecord epe in ExistingPOVs) epe.ReloadInitialState();
        }

        bool Save()
        {
            try
            {
                // These are the problems whose committed IsPOV is false. Any such problem triggers
                // the confirmation dialog, and the dialog lists each one by SNOMED concept ID and
                // description.
                var uncheckedProblemViewModels = (ProblemViewModels.Where(p => !p.IsPOV)
                                                                 .ToArray());

                if (uncheckedProblemViewModels.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("The following problems will not be saved as " + (IsInpatient ? "InPatientDx(s)" : "POV(s)") + ":\r\n\r\n");

                    foreach (var problem in uncheckedProblemViewModels)
                    {
                        sb.Append("*SNOMEDConcept ID:");
                        sb.Append(problem.SNOMEDConceptID);
                        sb.Append(" - ");
                        sb.Append(problem.SNOMEDDesc);
                        sb.Append("\r\n");
                    }

                    ConfirmDialogViewModel okContext = new ConfirmDialogViewModel { Title = "Warning!", Message = sb.ToString() };
                    ConfirmDialogView dlg = new ConfirmDialogView { Context = okContext };
                    // On OK, the E&M code, the POVs, the POV deletions and the signing review run
                    // in that order. On cancel, nothing is written.
                    okContext.CloseCallback = ok =>
                        {
                            dlg.Close();
                            if (ok)
                            {
                                EMSaveCPTCode();
                                SavePOVs();
                                TryToDeletePOVs(uncheckedProblemViewModels);
                                Signing.Review();
                            }
                        };
                    // ShowDialog blocks, so the confirmed writes finish before Save returns.
                    dlg.ShowDialog();
                }
                else
                {
                    EMSaveCPTCode();
                    SavePOVs();
                }
                // The confirmation result does not reach the return value; true is returned
                // whenever no exception is caught.
                return true;
            }
            catch (Exception ex)
            {
                // The exception's message and stack trace are shown, and false is returned so the
                // dialog stays open.
                ShowMessage("Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Save POV Error");
                return false;
            }
        }

        void SavePOVs()
        {
            OperationResult opRes;

            // Outpatient encounters write POVs; inpatient encounters instead mark each checked
            // dialog problem as used for the encounter.
            if (IsOutpatient)
            {
                foreach (ProblemViewModel pvm in PrimaryPOVCandidates)
                {
                    // Compared by IEN against PrimaryPOVProblemViewModel, which is read once per
                    // candidate.
                    bool isPrimaryPOVCandidate = (pvm.Problem.IEN == PrimaryPOVProblemViewModel.Problem.IEN);

                    // A checked candidate is written when it is the primary one or is part of this
                    // dialog. An existing-POV problem outside the dialog is rewritten only when it
                    // is primary, so that its primary flag can be stored.
                    if (pvm.IsPOV &&                                            
                        (isPrimaryPOVCandidate || 
                        ProblemViewModels.Any(x => x.Problem.IEN == pvm.Problem.IEN)))
                    {
                        #region Episodicity Resolution
                        // Was there an episodicity resolution ?
                        QualifierRecord qualifierRecord = pvm.EpisodicityResolution.ResolvedEpisodicity;
                        // The chosen episodicity is appended to the problem's qualifiers before
                        // the POV is sent.
                        if (qualifierRecord != null)
                        {
                            // Resolved Episodicity
                            pvm.Problem.Qualifiers.Add(qualifierRecord);
                        }
                        #endregion

                        #region Setting The POV
                        pvm.IsPrimaryPOV = isPrimaryPOVCandidate;
                        pvm.Problem.Visit = _visitContext.Visit;

                        pvm.GetInjuryForProblemViewModel();

                        // SetAsPOVSpecial is used when this problem already has POV records and
                        // every one of them has a POVIEN above zero. With no existing records, or
                        // any record without a positive POVIEN, SetAsPOV is used with that list,
                        // which may be empty.
                        var povsToSend = ExistingPOVs.Where(pov => pov.ProblemIEN == pvm.Problem.IEN).ToList();
                        if (povsToSend.Count > 0 && povsToSend.All(pv => pv.POVIEN > 0))
                        {
                            opRes = ProblemRepos.SetAsPOVSpecial(pvm, povsToSend);
                        }
                        else
                        {
                            opRes = ProblemRepos.SetAsPOV(pvm, povsToSend);
                        }
                        // On success, an existing POVIEN is kept and a new one is taken from the
                        // result code, both flags are set, and the problem is queued for refresh.
                        // On failure, the message is shown and the loop moves on.
                        if (opRes.StatusOk.HasValue && opRes.StatusOk.Value)
                        {
                            if (pvm.Problem.POVIEN == 0) pvm.Problem.POVIEN = opRes.Code;
                            pvm.IsPOV = pvm.LocalIsPOV = true;
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                        else ShowMessage(opRes.Message, "Cannot set POV");
                        #endregion
                    }
                } // end of pvm list for
            }
            else //Inpatient
            {
                // Inpatient path: each checked dialog problem is sent with the encounter handle. A
                // failure is not reported, and only successes are queued for refresh.
                foreach (ProblemViewModel pvm in ProblemViewModels)
                {
                    if (pvm.IsPOV)
                    {
                        opRes = ProblemRepos.SetUsedForInpatient(pvm.Problem.IEN, MSC.VC.Common.VueCentric.Context.Encounter.Handle);
                        if (opRes.StatusOk.HasValue && opRes.StatusOk.Value)
                        {
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                    }
                } // end of pvm list for
            }

            // Counts the education summary entries across all of the dialog's problems. This count
            // decides the branch taken below and, in the first branch, how the duration is split.
            int totalEducations =
                ProblemViewModels.SelectMany(pvm => pvm.EducationSummary).Count();


            // Shared settings: the selected problem's comprehension, readiness and duration go to
            // every checked problem that has education.
            if (totalEducations > 0 && ApplyToAllEducations)
            {
                InteractionResult r = MessageService.Ask(("The Comprehension and Readiness will be applied to all " +
                    (totalEducations + " checked educations.  " +
                        ("The length will be divided evenly among all " +
                            (totalEducations + " checked educations.")))),
                    QuestionType.YesNo);

                // Any answer other than Yes returns at once, which also skips the
                // unchecked-education cleanup and the rebuild at the end of this method.
                if (r != InteractionResult.Yes) return;
                // The duration is split evenly and rounded up. For example, 25 minutes over 3
                // educations gives ceiling(8.33) = 9 minutes each, and 0 minutes gives 0.
                double divduration = totalEducations != 0 ? Math.Ceiling((double)SelectedProblemViewModel.EducationDuration / totalEducations) : 0;
                int duration = Convert.ToInt32(divduration);

                ReadinessRecord readinessToLearnRec = new ReadinessRecord();
                if (SelectedProblemViewModel.Problem.ReadinessToLearn != null)
                {
                    readinessToLearnRec.Term = SelectedProblemViewModel.Problem.ReadinessToLearn.Term;
                    // The readiness IEN comes from the first repository record with the selected
                    // problem's term. If no term matches, the IEN keeps its default, and with no
                    // readiness on the problem the record is left blank.
                    var rrs = NORVOTRO.Model.Repository.ProblemRepos.ReadinessRecords.Where(rr => rr.Term == readinessToLearnRec.Term);
                    foreach (var rr in rrs)
                    {
                        readinessToLearnRec.IEN = rr.IEN;
                        break;
                    }
                }

                foreach (ProblemViewModel pvm in ProblemViewModels)
                {
                    // Every checked problem with education sends all of its education records in
                    // one call, with the shared comprehension, readiness and duration.
                    if (pvm.IsPOV && pvm.Problem.Educations.Count > 0)
                    {
                        opRes = ProblemRepos.AddVisitEducation(pvm.Problem,
                                                    pvm.Problem.Educations.ToArray<EducationRecord>(),
                                                    MSC.VC.Common.VueCentric.Context.Encounter.Handle,
                                                    SelectedProblemViewModel.Problem.ComprehensionLevel,
                                                    readinessToLearnRec,
                                                    duration,
                                                    true);
                        if (opRes.StatusOk.HasValue && opRes.StatusOk.Value)
                        {
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                    }
                }

            }
            else if (totalEducations > 0 && !ApplyToAllEducations)
            {
                ReadinessRecord readinessToLearnRec = new ReadinessRecord();
                int dur = 0;
                double divDur = 0;

                // Duration and readiness are worked out only when a problem is selected and it has
                // education records. Otherwise dur stays 0 and the readiness record stays blank.
                if (SelectedProblemViewModel != null && SelectedProblemViewModel.Problem.Educations.Count > 0)
                {
                    if (SelectedProblemViewModel.EducationDuration > 0)
                    {
                        // The split uses the selected problem's own education count. For example,
                        // 10 minutes over 4 educations gives ceiling(2.5) = 3, while a duration of
                        // 0 or less gives 0.
                        divDur = Math.Ceiling((double)SelectedProblemViewModel.EducationDuration / SelectedProblemViewModel.Problem.Educations.Count);
                    }
                    dur = Convert.ToInt32(divDur);

                    if (SelectedProblemViewModel.Problem.ReadinessToLearn != null)
                    {
                        readinessToLearnRec.Term = SelectedProblemViewModel.Problem.ReadinessToLearn.Term;
                        var rrs = NORVOTRO.Model.Repository.ProblemRepos.ReadinessRecords.Where(rr => rr.Term == readinessToLearnRec.Term);
                        foreach (var rr in rrs)
                        {
                            readinessToLearnRec.IEN = rr.IEN;
                            break;
                        }
                    }
                }

                // Nothing is sent when the selected problem is unchecked, even if it has
                // education.
                if (SelectedProblemViewModel != null && SelectedProblemViewModel.IsPOV && SelectedProblemViewModel.Problem.Educations.Count > 0)
                {
                    opRes = ProblemRepos.AddVisitEducation(SelectedProblemViewModel.Problem,
                                                SelectedProblemViewModel.Problem.Educations.ToArray<EducationRecord>(),
                                                MSC.VC.Common.VueCentric.Context.Encounter.Handle,
                                                SelectedProblemViewModel.Problem.ComprehensionLevel,
                                                readinessToLearnRec,
                                                dur,
                                                true);
                    if (opRes.StatusOk.HasValue && opRes.StatusOk.Value)
                    {
                        MainViewModel.AppendToPOVUpdateDictionary(SelectedProblemViewModel.Problem.IEN);
                    }
                }
            }
              
            // The visit educations are copied to an array once. Each dialog problem then drops the
            // education entries that are no longer checked, and the main view model rebuilds its
            // education lists afterwards.
            var educations = MVM.VisitEducations.AsEnumerable().ToArray();
            foreach (ProblemViewModel pvm in ProblemViewModels)
            {
                ProblemRepos.DeleteUncheckedEducations(pvm.Problem, educations);
            }

            MVM.RebuildProblemEducations();

        }

        void TryToDeletePOVs(IEnumerable<ProblemViewModel> uncheckedProblems)
        {
            foreach (ProblemViewModel pvm in uncheckedProblems)
            {
                // this does not delete the POV until Save is selected and the user
                //  is asked if he wants to remove all the current POVs that got unchecked.
                if (pvm.Problem.IsInpatient)
                {
                    // The choice of path follows the problem's own IsInpatient flag rather than
                    // the encounter's, and for inpatient problems the encounter handle identifies
                    // what to delete.
                    ProblemRepos.DeleteUsedForInpatient(pvm.Problem.IEN, MSC.VC.Common.VueCentric.Context.Encounter.Handle);
                }
                else
                {
                    if (ExistingPOVs.Count > 0)
                    {
                        // Every cached POV record for this problem is deleted. Null entries are
                        // skipped, and each explicit failure shows its message while the loop
                        // continues.
                        foreach (POVRecord pov in ExistingPOVs.Where(p => p != null && p.ProblemIEN == pvm.Problem.IEN))
                        {
                            OperationResult opRes = ProblemRepos.DeletePOV(pov);
                            // A null status is not reported; only an explicit false shows the
                            // message.
                            if (opRes.StatusOk.HasValue && !opRes.StatusOk.Value) ShowMessage(opRes.Message, "NORVOTRO Error deleting POV");
                        }
                    }
                }
                // Every unchecked problem is queued for refresh, whether or not its deletion
                // succeeded.
                MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
            }
            // The cache is dropped so that the next read of ExistingPOVs reloads it from the main
            // view model.
            _existingPOVs = null;
        }

        void UpdateCarePlanInstruction(PlanninInstructionDTO plD, Action callback)
        {
            // Same pattern as the visit instruction helpers: skip empty text, flatten line breaks,
            // write, and stop on a failed status without registering or calling back.
            if (plD.PlanningInstruction.Texts.Value.Length == 0) return;
            if (plD.PlanningInstruction.Texts.Value.Contains("\r\n"))
                plD.PlanningInstruction.Texts.Value = plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            OperationResult opRes = ProblemRepos.AddCarePlan(plD.PlanningInstruction);
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            PlanningInstruction pl = plD.PlanningInstruction;
            pl.Texts.Value = plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // The previous text has its line breaks removed outright, while the new text has them
            // replaced by spaces. For example, "a\r\nb" becomes "ab" as previous text and "a b" as
            // new text.
            string previousText = plD.PreviousText.Replace("\r\n", "");
            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == plD.PlanningInstruction.ProblemIEN);
            // The snapshot is registered as an Update that keeps the previous text and the
            // instruction's existing IEN, so rolling back restores the earlier wording. A blank
            // previous text is shown as "<empty string>".
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               pl,
                                                               RPCAction.Update,
                                                               "Changed a care planning instruction.",
                                                               "Rolling back will restore the instruction--> " + (previousText == "" ? "<empty string>" : previousText), 
                                                               IPLType.PlanningInstruction,
                                                               IPLType.InstructionText,
                                                               InstructionType.CarePlan,
                                                               previousText, plD.PlanningInstruction.IEN);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                PlanningInstruction cpInstruction = pvm.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == plD.PlanningInstruction.IEN);

                if (cpInstruction != null) cpInstruction.Texts.Value = pl.Texts.Value;

                // The first ProviderInfo care plan is indexed directly, so that list must hold at
                // least one entry whenever a matching problem is found. Its text is updated only
                // when its IEN matches.
                if (pvm.ProviderInfo.InUnitCarePlans[0].IEN == plD.PlanningInstruction.IEN)
                                pvm.ProviderInfo.InUnitCarePlans[0].Texts.Value = pl.Texts.Value;

                pvm.RePopulateCVGs();
            }
            callback();
        }


        void UpdateGoalNote(PlanninInstructionDTO glD, Action callback)
        {
            // Goal notes are written through the same AddCarePlan call as care plans. The
            // snapshot's InstructionType.GoalNote is what tells them apart.
            if (glD.PlanningInstruction.Texts.Value.Length == 0) return;
            if (glD.PlanningInstruction.Texts.Value.Contains("\r\n"))
                glD.PlanningInstruction.Texts.Value = glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            OperationResult opRes  = ProblemRepos.AddCarePlan(glD.PlanningInstruction);
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            PlanningInstruction pl = glD.PlanningInstruction;
            pl.Texts.Value = glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // As with care plans, line breaks are stripped from the previous text rather than
            // turned into spaces.
            string previousText = glD.PreviousText.Replace("\r\n", "");
            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == glD.PlanningInstruction.ProblemIEN);
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               pl,
                                                               RPCAction.Update,
                                                               "Changed a goal note.",
                                                               "Rolling back will restore the previous instruction--> " + (previousText == "" ? "<empty string>" : previousText),
                                                               IPLType.PlanningInstruction,
                                                               IPLType.InstructionText,
                                                               InstructionType.GoalNote,
                                                               previousText, glD.PlanningInstruction.IEN);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                PlanningInstruction cpInstruction = pvm.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == glD.PlanningInstruction.IEN);

                if (cpInstruction != null) cpInstruction.Texts.Value = pl.Texts.Value;

                // This reads the first ProviderInfo goal note directly, so that list must not be
                // empty when a matching problem exists.
                if (pvm.ProviderInfo.InUnitGoalNotes[0].IEN == glD.PlanningInstruction.IEN)
                    pvm.ProviderInfo.InUnitGoalNotes[0].Texts.Value = pl.Texts.Value;

                pvm.RePopulateCVGs();
            }
            callback();
        }

        void UpdateInstructions(Action callback)
        {
            // The order is goal notes, then care plans, then at most one visit instruction, then
            // at most one OB note. The change manager decides what counts as changed for the
            // dialog's problems.
            IEnumerable<PlanninInstructionDTO> changedGoalInstructions = ChangeManager.GetChangedGoalInstructions(ProblemViewModels.ToList());
            foreach (PlanninInstructionDTO goalInstruction in changedGoalInstructions)
            {
                // Each problem is queued for update before its write is attempted, so it is queued
                // even when the text is empty or the write fails.
                MainViewModel.AppendToUpdateDictionary(goalInstruction.PlanningInstruction.ProblemIEN);
                UpdateGoalNote(goalInstruction,callback);
            }
            IEnumerable<PlanninInstructionDTO> changedCPInstructions = ChangeManager.GetChangedCarePlanInstructions(ProblemViewModels.ToList());
            foreach (PlanninInstructionDTO carePlanInstruction in changedCPInstructions)
            {
                MainViewModel.AppendToUpdateDictionary(carePlanInstruction.PlanningInstruction.ProblemIEN);
                UpdateCarePlanInstruction(carePlanInstruction, callback);
            }
            // Only one visit instruction is handled per call; the change manager returns a single
            // changed or inserted one, or null.
            VisitInstructionDTO changedVisitInstruction = ChangeManager.GetChangedOrInsertedVisitInstruction(ProblemViewModels.ToList());
            if (changedVisitInstruction != null)
            {
                MainViewModel.AppendToUpdateDictionary(changedVisitInstruction.VisitInstruction.ProblemIEN);
                UpdateOrAddVisitInstruction(changedVisitInstruction, callback);
            }
            VisitInstructionDTO changedOBInstruction = ChangeManager.GetChangedOrInsertedOBNote(ProblemViewModels.ToList());
            if(changedOBInstruction != null)
            {
                MainViewModel.AppendToUpdateDictionary(changedOBInstruction.VisitInstruction.ProblemIEN);
                UpdateOrAddOBNote(changedOBInstruction, callback);
            }
        }

        void UpdateOrAddVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            // An IEN of 0 marks an instruction that has never been saved, so it is added and gets
            // a new IEN; any other IEN is updated in place.
            if (viD.VisitInstruction.IEN == 0)
                AddVisitInstruction(viD, callback);
            else
                UpdateVisitInstruction(viD, callback);
        }

        void UpdateOrAddOBNote(VisitInstructionDTO obD, Action callback)
        {
            // OB notes follow the same rule: IEN 0 means add, and any other IEN means update.
            if (obD.VisitInstruction.IEN == 0)
                AddOBNote(obD, callback);
            else
                UpdateOBNote(obD, callback);
        }

        void UpdateVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            if (viD.VisitInstruction.Texts.Value.Length == 0) return;
            if (viD.VisitInstruction.Texts.Value.Contains("\r\n"))
                viD.VisitInstruction.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Updates go through the same AddVisitInstruction call as additions. The existing IEN
            // is kept, and the result code is not read.
            OperationResult opRes = ProblemRepos.AddVisitInstruction(viD.VisitInstruction);
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            VisitInstruction vi = viD.VisitInstruction;
            vi.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // The previous text loses its line breaks and is stored in an Update snapshot, so
            // rolling back restores it under the same IEN.
            string previousText = viD.PreviousText.Replace("\r\n", "");
            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               vi,
                                                               RPCAction.Update,
                                                               "Changed a visit instruction text.",
                                                               "Rolling back will restore the previous instruction--> " + (previousText == "" ? "<empty string>" : previousText),
                                                               IPLType.VisitInstruction,
                                                               IPLType.InstructionText,
                                                               InstructionType.VisitIns,
                                                               previousText, viD.VisitInstruction.IEN);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                VisitInstruction vInstruction =
                    pvm.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == viD.VisitInstruction.IEN);

                if (vInstruction != null) vInstruction.Texts.Value = vi.Texts.Value;

                // The first ProviderInfo visit instruction is indexed directly, so that list must
                // not be empty whenever the problem is found.
                if (pvm.ProviderInfo.InUnitVisitInstructions[0].IEN == viD.VisitInstruction.IEN)
                    pvm.ProviderInfo.InUnitVisitInstructions[0].Texts.Value = vi.Texts.Value;

                pvm.RePopulateCVGs();
            }
            callback();
        }


        void AddOBNote(VisitInstructionDTO obD, Action callback)
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0) return;
            if (obD.VisitInstruction.Texts.Value.Contains("\r\n"))
                obD.VisitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Written through AddOBNote. As with visit instructions, a null or false status stops
            // here with nothing registered.
            OperationResult opRes = ProblemRepos.AddOBNote(obD.VisitInstruction);
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            VisitInstruction obSync = obD.VisitInstruction;
            // The result code becomes the note's IEN and is also passed to the Add snapshot, so
            // rolling back can delete the note.
            obSync.IEN = opRes.Code;
            obSync.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               obSync,
                                                               RPCAction.Add,
                                                               "Created a OB Note.",
                                                               "Rolling back will delete the following OB Note--> " + obD.VisitInstruction.Texts.Value,
                                                               IPLType.OBNote,
                                                               IPLType.InstructionText,
                                                               InstructionType.OBNote,
                                                               "",
                                                               opRes.Code);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                pvm.LoginProviderLatestInfo.InUnitOBNotes.Add(obSync);
                // When the problem showed no OB note under ProviderInfo, the first entry of the
                // login provider's list is copied there so that the new note appears.
                if (pvm.ProviderInfo.InUnitOBNotes.Count == 0)
                    pvm.ProviderInfo.InUnitOBNotes.Add(pvm.LoginProviderLatestInfo.InUnitOBNotes[0]);
                pvm.RePopulateCVGs();
            }
            callback();
        }

        void UpdateOBNote(VisitInstructionDTO obD, Action callback)
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0) return;
            if (obD.VisitInstruction.Texts.Value.Contains("\r\n"))
                obD.VisitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Updates reuse AddOBNote with the note's existing IEN, and the old text is stored in
            // an Update snapshot for rollback.
            OperationResult opRes = ProblemRepos.AddOBNote(obD.VisitInstruction);
            if (opRes.StatusOk != true || !opRes.StatusOk.Value) return;
            VisitInstruction ob = obD.VisitInstruction;
            ob.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            string previousText = obD.PreviousText.Replace("\r\n", "");
            ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);
            RPCActionSnapShot snapshop = new RPCActionSnapShot(pvm,
                                                               callback,
                                                               ob,
                                                               RPCAction.Update,
                                                               "Changed a OB Note text.",
                                                               "Rolling back will restore the previous OB Note--> " + (previousText == "" ? "<empty string>" : previousText),
                                                               IPLType.OBNote,
                                                               IPLType.InstructionText,
                                                               InstructionType.OBNote,
                                                               previousText, obD.VisitInstruction.IEN);
            ChangeManager.RegisterRPCAction(snapshop);

            if (pvm != null)
            {
                VisitInstruction ObInstruction =
                    pvm.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == obD.VisitInstruction.IEN);

                if (ObInstruction != null) ObInstruction.Texts.Value = ob.Texts.Value;

                // The first ProviderInfo OB note is indexed directly, so that list must hold an
                // entry whenever the problem is found.
                if (pvm.ProviderInfo.InUnitOBNotes[0].IEN == obD.VisitInstruction.IEN)
                    pvm.ProviderInfo.InUnitOBNotes[0].Texts.Value = ob.Texts.Value;

                pvm.RePopulateCVGs();
            }
            // As in the other helpers, the callback runs only after a successful write.
            callback();
        }

    }
}
