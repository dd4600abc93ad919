/*
 * Keeps a snapshot of one action already sent to the server for a problem (a care plan or goal
 * note, a visit instruction, the provider text or an OB note) and builds a command that undoes it.
 * The caller fills the snapshot through the constructor and, for some cases,
 * OldPlanningInstruction, then calls SetUpRollbackOperation, which picks a setup routine by
 * InstructionType and then by ActionPerformed. That routine stores a CVGCommandParameter in
 * RollbackParameter and a delegate command in RollbackCommand; Rollback later runs that command
 * with that parameter. Most commands call ProblemRepos to reverse the change on the server and
 * patch the in-memory lists held by PVM (LoginProviderLatestInfo, ProviderInfo and the displayed
 * collections). They then reload PVM.Problem through PVM.MVM.LoadProblem, call RePopulateCVGs and
 * invoke Callback. Nothing happens on Rollback unless SetUpRollbackOperation ran first with a
 * handled type and action.
 */
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Base;
using MSC.VC.Common.VueCentric;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{ 
    /// <summary>
    /// Holds the data for undoing one action and the rollback command built from it. GetCommand
    /// comes from BaseViewModel; every setup routine requests it under the same name,
    /// "RollbackCommand", with a can-execute delegate that returns true.
    /// </summary>
    public class RPCActionSnapShot : BaseViewModel
    {
        /// <summary>
        /// Defaults to None. SetUpRollbackOperation has no case for None, so a snapshot left at
        /// None never gets a rollback command.
        /// </summary>
        private InstructionType _instructionType = InstructionType.None;

        /// <summary>
        /// Problem view model whose lists and Problem the rollback commands change. Several
        /// commands use it without a null test: care plan add and delete, visit instruction and OB
        /// note add and delete, and both provider text commands. It must be set before those
        /// commands run.
        /// </summary>
        public ProblemViewModel PVM { get; set; }
        public long OldIEN { get; set; }
        /// <summary>
        /// IEN of the replacement record that a Replace created. The care plan replace rollback
        /// deletes that record and removes it from the lists by this value.
        /// </summary>
        public long NewIEN { get; set; }
        /// <summary>
        /// Text before the action. The update and inactivate rollbacks restore it, and the provider
        /// text delete and replace rollbacks write it back.
        /// </summary>
        public string PreviousText { get; set; }
        public RPCAction ActionPerformed { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Copy of the object the action changed. The setup routines cast it to PlanningInstruction
        /// for care plans and goal notes, and to VisitInstruction for visit instructions and OB
        /// notes, so a mismatched object throws InvalidCastException at setup time.
        /// </summary>
        public object ClonedTarget { get; set; }
        public IPLType TargetType { get; set; }
        public IPLType TargetPropertyType { get; set; }
        /// <summary>
        /// Earlier version of a care plan or goal note. The LogicalDelete and Replace care plan
        /// rollbacks read this instead of ClonedTarget, so it must be set before
        /// SetUpRollbackOperation for those actions. Setup overwrites its IType in place.
        /// </summary>
        public PlanningInstruction OldPlanningInstruction { get; set; }
        public VisitInstruction OldVisitInstruction { get; set; }
        public VisitInstruction OldOBNote { get; set; }
        /// <summary>
        /// Chooses the family of rollback in SetUpRollbackOperation. Inside the care plan commands
        /// it also decides whether the goal note lists or the care plan lists are patched.
        /// </summary>
        public InstructionType InstructionType
        {
            get { return _instructionType; }
            set { _instructionType = value; }
        }
        public string ActionExplanation { get; set; }
        public string RollbackExplanation { get; set; }
        /// <summary>
        /// Run at the end of a successful rollback. In the care plan, visit instruction and OB note
        /// update rollbacks, and in the care plan replace rollback, whether it is null also decides
        /// which in-memory refresh path runs.
        /// </summary>
        public Action Callback { get; set; }
        /// <summary>
        /// Stays null until SetUpRollbackOperation assigns it. Rollback tests it for null first.
        /// </summary>
        public ICommand RollbackCommand { get; set; }
        /// <summary>
        /// Each command casts its argument back to CVGCommandParameter and returns without doing
        /// anything if the cast fails. The provider text commands ignore their argument.
        /// </summary>
        public CVGCommandParameter RollbackParameter { get; set; }

        /// <summary>
        /// Only stores the values. It neither builds the rollback command nor sets
        /// OldPlanningInstruction, OldIEN or the Old visit instruction and OB note fields, so
        /// SetUpRollbackOperation must be called after any extra fields are assigned.
        /// </summary>
        public RPCActionSnapShot(ProblemViewModel pvm, Action callback, object clonedObject, RPCAction action, string explanation, string rollbackExplanation, IPLType target, IPLType propertyType, InstructionType instType, string previousText, long newIEN)
        {
            PVM = pvm;
            Callback = callback;
            ClonedTarget = clonedObject;
            ActionPerformed = action;
            ActionExplanation = explanation;
            RollbackExplanation = rollbackExplanation;
            TargetType = target;
            TargetPropertyType = propertyType;
            InstructionType = instType;
            NewIEN = newIEN;
            PreviousText = previousText;
        }

        /// <summary>
        /// Runs the prepared command with the stored parameter. If setup never assigned a command,
        /// this does nothing.
        /// </summary>
        public void Rollback()
        {
            if (RollbackCommand != null)
                RollbackCommand.Execute(RollbackParameter);
        }

        /// <summary>
        /// GoalNote and CarePlan share one path because both use PlanningInstruction data and the
        /// same repository calls. Any other InstructionType value leaves RollbackCommand unset.
        /// </summary>
        public void SetUpRollbackOperation()
        {
            switch (InstructionType)
            {
                case InstructionType.GoalNote:
                case InstructionType.CarePlan:
                    SetupCPRollback();
                    break;
                case InstructionType.VisitIns:
                    SetupVIRollback();
                    break;
                case InstructionType.ProviderText:
                    SetupPTRollback();
                    break;
                case InstructionType.OBNote:
                    SetupOBRollback();
                    break;
            }
        }

        /// <summary>
        /// Chooses the care plan routine by the action that was performed. An action with no case
        /// here leaves RollbackCommand null.
        /// </summary>
        private void SetupCPRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Delete:
                    SetupCPDeleteRollback();
                    break;
                case RPCAction.Update:
                    SetupCPUpdateRollback();
                    break;
                case RPCAction.Replace:
                    SetupCPReplaceRollback();
                    break;
                case RPCAction.Add:
                    SetupCPAddRollback();
                    break;
                case RPCAction.Inactivate:
                    SetupCPInactivateRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupCPLogicalDeleteRollback();
                    break;
            }

            
        }

        /// <summary>
        /// Undoes a logical delete by restoring OldPlanningInstruction on the server. This object
        /// is used directly, not cloned, so changing its IType also changes the caller's copy. The
        /// restored item is appended to the end of the latest-info list. If ProviderInfo's list is
        /// empty, it is seeded with element 0 of the latest list, which is the restored item only
        /// when that list was empty before. For example, latest [A] becomes [A, R], and an empty
        /// ProviderInfo list gets A.
        /// </summary>
        private void SetupCPLogicalDeleteRollback()
        {
            var param = new CVGCommandParameter();
            var pi = this.OldPlanningInstruction;
            // Some of the activity per instructions might not have correct Instruction type because the provider might have performed both goalnote and careplan.
            pi.IType = this.InstructionType;
            param.TargetPI = pi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;

                NORVOTRO.Model.Repository.ProblemRepos.LogicalDeleteRestorePlan(rallbackParam.TargetPI);

                // The server call above runs even when PVM is null; only the in-memory update and
                // the Callback are skipped.
                if (this.PVM != null)
                {
                    if (this.InstructionType == InstructionType.GoalNote)
                    {
                        this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(rallbackParam.TargetPI);
                        if (this.PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                            this.PVM.ProviderInfo.InUnitGoalNotes.Add(this.PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    else
                    {
                        this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(rallbackParam.TargetPI);
                        if (this.PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                            this.PVM.ProviderInfo.InUnitCarePlans.Add(this.PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    }

                    this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                    this.PVM.RePopulateCVGs();
                    if (this.Callback != null)
                        this.Callback();
                }
            }, parameter => true);
        }

        /// <summary>
        /// Undoes an inactivation by reactivating a clone of ClonedTarget whose text is reset to
        /// PreviousText, so the snapshot object itself stays unchanged. Unlike the update
        /// rollbacks, this one turns line breaks into spaces instead of removing them.
        /// </summary>
        private void SetupCPInactivateRollback()
        {
            var param = new CVGCommandParameter();
            var pi = ((PlanningInstruction)this.ClonedTarget).Clone();
            // Line breaks become spaces and the text is trimmed. For example, "Take daily\r\nwith
            // food " becomes "Take daily with food".
            pi.Texts.Value = this.PreviousText.Replace("\r\n", " ").Trim();
            pi.IType = this.InstructionType;
            param.TargetPI = pi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                // The text is applied again when the command runs, so the server gets PreviousText
                // even if the parameter's text was changed after setup.
                rallbackParam.TargetPI.Texts.Value = this.PreviousText.Replace("\r\n", " ").Trim();

                NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(rallbackParam.TargetPI);

                if (this.PVM != null)
                {
                    switch (this.InstructionType)
                    {
                        case InstructionType.GoalNote:
                            // Only the first ProviderInfo entry, if any, is swapped, and only when
                            // its IEN matches the restored one. Other positions stay untouched
                            // until the reload below.
                            if (this.PVM.ProviderInfo.InUnitGoalNotes.Count > 0 && this.PVM.ProviderInfo.InUnitGoalNotes[0].IEN == rallbackParam.TargetPI.IEN)
                                this.PVM.ProviderInfo.InUnitGoalNotes[0] = rallbackParam.TargetPI;
                            break;
                        case InstructionType.CarePlan:
                            // Same rule as for goal notes: only ProviderInfo's first care plan is
                            // swapped, and only when its IEN matches.
                            if (this.PVM.ProviderInfo.InUnitCarePlans.Count > 0 && this.PVM.ProviderInfo.InUnitCarePlans[0].IEN == rallbackParam.TargetPI.IEN)
                                this.PVM.ProviderInfo.InUnitCarePlans[0] = rallbackParam.TargetPI;
                            break;
                    }

                    // The reload and repopulate run for any InstructionType, even if neither case
                    // above matched.
                    this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                    this.PVM.RePopulateCVGs();
                    if (this.Callback != null)
                        this.Callback();
                }
            }, parameter => true);
        }

        /// <summary>
        /// Undoes a hard delete by adding ClonedTarget back as a new care plan. The clone is passed
        /// as is, not copied, so its IEN is overwritten with the server's new code. IType is not
        /// reset here: the server call uses the clone's own IType, while the choice of list uses
        /// this.InstructionType.
        /// </summary>
        private void SetupCPDeleteRollback()
        {
            var param = new CVGCommandParameter();
            var pi = (PlanningInstruction)this.ClonedTarget;
            param.TargetPI = pi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                OperationResult result = NORVOTRO.Model.Repository.ProblemRepos.AddCarePlan(rallbackParam.TargetPI);
                // StatusOk is nullable, so both null and false count as failure. In that case no
                // list changes, no reload and no Callback happen.
                if (result.StatusOk.HasValue && result.StatusOk.Value)
                {
                    // The new server code becomes the item's IEN, so later lookups by IEN find the
                    // re-added record.
                    rallbackParam.TargetPI.IEN = result.Code;
                    if (this.InstructionType == InstructionType.GoalNote)
                    {
                        // Appended to the end. As in the logical delete rollback, an empty
                        // ProviderInfo list takes element 0 of the latest list, which may be an
                        // older entry rather than the re-added one.
                        this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(rallbackParam.TargetPI);
                        if (this.PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                            this.PVM.ProviderInfo.InUnitGoalNotes.Add(this.PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    else
                    {
                        this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(rallbackParam.TargetPI);
                        if (this.PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                            this.PVM.ProviderInfo.InUnitCarePlans.Add(this.PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    }

                    this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                    this.PVM.RePopulateCVGs();
                    if (this.Callback != null)
                        this.Callback();
                }
            }, parameter => true);
        }

        /// <summary>
        /// Undoes an add by deleting the added instruction on the server, using the clone's IType
        /// and IEN, and then removing every in-memory copy with that IEN. The delete result is not
        /// examined before the lists change.
        /// </summary>
        private void SetupCPAddRollback()
        {
            var param = new CVGCommandParameter();
            var pi = (PlanningInstruction)this.ClonedTarget;
            param.TargetPI = pi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(rallbackParam.TargetPI.IType, rallbackParam.TargetPI.IEN);

                if (this.InstructionType == InstructionType.GoalNote)
                {
                    var pigoalnote = this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetPI.IEN);
                    if (pigoalnote != null)
                        this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(pigoalnote);
                    var piucgoalnote = this.PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetPI.IEN);
                    if (piucgoalnote != null)
                        this.PVM.ProviderInfo.InUnitGoalNotes.Remove(piucgoalnote);
                    // Refills ProviderInfo's list if the removal emptied it. For example, latest
                    // [N, A] and ProviderInfo [N] become [A] and [], and ProviderInfo then takes
                    // A. If the latest list is also empty, ProviderInfo stays empty.
                    if (this.PVM.ProviderInfo.InUnitGoalNotes.Count == 0 && this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                        this.PVM.ProviderInfo.InUnitGoalNotes.Add(this.PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    // The item is also removed from the displayed GoalNotes collection so it
                    // disappears before the reload.
                    var pigoalnote1 = this.PVM.GoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetPI.IEN);
                    if (pigoalnote1 != null)
                        this.PVM.GoalNotes.Remove(pigoalnote1);
                }
                else
                {
                    // Care plan counterpart of the goal note branch: remove from the latest list
                    // and from ProviderInfo, refill ProviderInfo from the latest list if it
                    // emptied, then remove from CarePlans.
                    var picp = this.PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == rallbackParam.TargetPI.IEN);
                    if (picp != null)
                        this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(picp);
                    var piuccp = this.PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == rallbackParam.TargetPI.IEN);
                    if (piuccp != null)
                        this.PVM.ProviderInfo.InUnitCarePlans.Remove(piuccp);
                    if (this.PVM.ProviderInfo.InUnitCarePlans.Count == 0 && this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                        this.PVM.ProviderInfo.InUnitCarePlans.Add(this.PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    var picp1 = this.PVM.CarePlans.FirstOrDefault(c => c.IEN == rallbackParam.TargetPI.IEN);
                    if (picp1 != null)
                        this.PVM.CarePlans.Remove(picp1);
                }

                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Undoes an update by saving a clone of ClonedTarget that carries PreviousText back
        /// through AddCarePlan, whose result is ignored. Line breaks are removed with no space in
        /// their place, so "Take daily\r\nwith food " becomes "Take dailywith food".
        /// </summary>
        private void SetupCPUpdateRollback()
        {
            var param = new CVGCommandParameter();
            var pi = ((PlanningInstruction)this.ClonedTarget).Clone();
            pi.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
            pi.IType = this.InstructionType;
            param.TargetPI = pi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                rallbackParam.TargetPI.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
                NORVOTRO.Model.Repository.ProblemRepos.AddCarePlan(rallbackParam.TargetPI);
                // The Callback test chooses between two follow-up paths. With a callback, the
                // record named by the parameter's GoalNoteIEN or CarePlanIEN (chosen by the
                // restored IType) is deleted and ProviderInfo's first entry is swapped if its IEN
                // matches. Without one, the latest-info entry with the same IEN is moved to the
                // front.
                if (this.Callback != null)
                {
                    if (rallbackParam.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, rallbackParam.GoalNoteIEN);
                    else if (rallbackParam.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, rallbackParam.CarePlanIEN);

                    if (this.PVM != null)
                    {
                        switch (this.InstructionType)
                        {
                            case InstructionType.GoalNote:
                                // Only position 0 of ProviderInfo is checked, so a matching entry
                                // further down keeps its old text until the reload.
                                if (this.PVM.ProviderInfo.InUnitGoalNotes.Count > 0 && this.PVM.ProviderInfo.InUnitGoalNotes[0].IEN == rallbackParam.TargetPI.IEN)
                                    this.PVM.ProviderInfo.InUnitGoalNotes[0] = rallbackParam.TargetPI;
                                break;
                            case InstructionType.CarePlan:
                                if (this.PVM.ProviderInfo.InUnitCarePlans.Count > 0 && this.PVM.ProviderInfo.InUnitCarePlans[0].IEN == rallbackParam.TargetPI.IEN)
                                    this.PVM.ProviderInfo.InUnitCarePlans[0] = rallbackParam.TargetPI;
                                break;
                        }

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
                else
                {
                    if (this.PVM != null)
                    {
                        switch (this.InstructionType)
                        {
                            case InstructionType.GoalNote:
                                // Remove and Insert(0) replace the stale entry and also move the
                                // restored item to position 0, the position other rollbacks read
                                // when they seed ProviderInfo. If no entry matches, nothing is
                                // inserted.
                                var pigoalnote = this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetPI.IEN);
                                if (pigoalnote != null)
                                {
                                    this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(pigoalnote);
                                    this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, rallbackParam.TargetPI);
                                }
                                break;
                            case InstructionType.CarePlan:
                                var picp = this.PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == rallbackParam.TargetPI.IEN);
                                if (picp != null)
                                {
                                    this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(picp);
                                    this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, rallbackParam.TargetPI);
                                }
                                break;
                        }

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
            }, parameter => true);
        }

        /// <summary>
        /// Undoes a replace by reactivating the replaced instruction and deleting the replacement.
        /// The replacement's IEN goes into CarePlanIEN or GoalNoteIEN so that the command can find
        /// it. Both branches below make the same server calls and differ only in how the in-memory
        /// lists are patched.
        /// </summary>
        private void SetupCPReplaceRollback()
        {
            var param = new CVGCommandParameter();
            var pi = this.OldPlanningInstruction;
            // Some of the activity per instructions might not have correct Instruction type because the provider might have performed both goalnote and careplan.
            pi.IType = this.InstructionType;
            param.TargetPI = pi;
            // If InstructionType is neither CarePlan nor GoalNote, neither IEN is set here.
            if (pi.IType == InstructionType.CarePlan)
                param.CarePlanIEN = this.NewIEN;
            else if (pi.IType == InstructionType.GoalNote)
                param.GoalNoteIEN = this.NewIEN;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;

                // With a callback, the restored item is appended to the latest list and the
                // replacement is removed from both lists. For example, latest [New, X] becomes
                // [New, X, Old] and then [X, Old]; ProviderInfo [New] becomes empty and then takes
                // X.
                if (this.Callback != null)
                {
                    NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(rallbackParam.TargetPI);
                    if (rallbackParam.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, rallbackParam.GoalNoteIEN);
                    else if (rallbackParam.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, rallbackParam.CarePlanIEN);

                    if (this.PVM != null)
                    {
                        switch (this.InstructionType)
                        {
                            case InstructionType.GoalNote:
                                this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(rallbackParam.TargetPI);
                                var piuigoalnote = this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.GoalNoteIEN);
                                if (piuigoalnote != null)
                                    this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(piuigoalnote);
                                var piucruigoalnote = this.PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == rallbackParam.GoalNoteIEN);
                                if (piucruigoalnote != null)
                                    this.PVM.ProviderInfo.InUnitGoalNotes.Remove(piucruigoalnote);
                                // Element 0 of the latest list is read with no count test. The Add
                                // above keeps that list non-empty.
                                if (this.PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                                    this.PVM.ProviderInfo.InUnitGoalNotes.Add(this.PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                                break;
                            case InstructionType.CarePlan:
                                this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(rallbackParam.TargetPI);
                                var picpuig = this.PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == rallbackParam.CarePlanIEN);
                                if (picpuig != null)
                                    this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(picpuig);
                                var picpic = this.PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == rallbackParam.CarePlanIEN);
                                if (picpic != null)
                                    this.PVM.ProviderInfo.InUnitCarePlans.Remove(picpic);
                                if (this.PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                                    this.PVM.ProviderInfo.InUnitCarePlans.Add(this.PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                                break;
                        }

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
                else
                {
                    // Without a callback, ProviderInfo is left alone. Only the latest-info list
                    // swaps the replacement for the restored item.
                    NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(rallbackParam.TargetPI);
                    if (rallbackParam.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, rallbackParam.GoalNoteIEN);
                    else if (rallbackParam.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, rallbackParam.CarePlanIEN);

                    if (this.PVM != null)
                    {
                        switch (this.InstructionType)
                        {
                            case InstructionType.GoalNote:
                                var pigoalnote = this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == this.NewIEN);
                                if (pigoalnote != null)
                                    this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(pigoalnote);
                                // The restored item's SignedDate is set to the session's host time
                                // before it is appended, so the in-memory copy shows the time of
                                // the rollback.
                                rallbackParam.TargetPI.SignedDate = Context.Session.HostDateTime;
                                this.PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(rallbackParam.TargetPI);
                                break;
                            case InstructionType.CarePlan:
                                var picp = this.PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == this.NewIEN);
                                if (picp != null)
                                    this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(picp);
                                rallbackParam.TargetPI.SignedDate = Context.Session.HostDateTime;
                                this.PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(rallbackParam.TargetPI);
                                break;
                        }

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
            }, parameter => true);
        }

        /// <summary>
        /// Delete and LogicalDelete share one routine that re-adds the visit instruction. Replace
        /// and Inactivate have no case and leave RollbackCommand null.
        /// </summary>
        private void SetupVIRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Update:
                    SetupVIUpdateRollback();
                    break;
                case RPCAction.Add:
                    SetupVIAddRollback();
                    break;
                case RPCAction.Delete:
                    SetupVIDeleteRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupVIDeleteRollback();
                    break;
            }
        }

        /// <summary>
        /// Undoes an add by deleting the visit instruction on the server by IEN and then removing
        /// the matching entry from the latest list, from ProviderInfo and from the displayed
        /// VisitInstructions.
        /// </summary>
        private void SetupVIAddRollback()
        {
            var param = new CVGCommandParameter();
            var vi = (VisitInstruction)this.ClonedTarget;
            param.TargetVI = vi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.VisitIns, rallbackParam.TargetVI.IEN);
                var piuivi = this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == rallbackParam.TargetVI.IEN);
                if (piuivi != null)
                    this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(piuivi);
                var pidpvi = this.PVM.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == rallbackParam.TargetVI.IEN);
                if (pidpvi != null)
                    this.PVM.ProviderInfo.InUnitVisitInstructions.Remove(pidpvi);
                var pivi = this.PVM.VisitInstructions.FirstOrDefault(g => g.IEN == rallbackParam.TargetVI.IEN);
                if (pivi != null)
                    this.PVM.VisitInstructions.Remove(pivi);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                // This test reads VisitInstructions after the first reload and repopulate.
                // ProviderInfo is refilled only with a first entry whose ProviderIEN equals the
                // current encounter's provider, and the second reload and repopulate then take
                // that entry into account.
                if (this.PVM.ProviderInfo.InUnitVisitInstructions.Count == 0 && this.PVM.VisitInstructions.Count > 0 && this.PVM.VisitInstructions[0].ProviderIEN == Context.Encounter.Provider)
                    this.PVM.ProviderInfo.InUnitVisitInstructions.Add(this.PVM.VisitInstructions[0]);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Shared by Delete and LogicalDelete. It re-adds the saved copy of the visit instruction
        /// and puts it at the front of all three lists. The parameter holds ClonedTarget itself, so
        /// its IEN is changed in place.
        /// </summary>
        private void SetupVIDeleteRollback()
        {
            var param = new CVGCommandParameter();
            var vi = (VisitInstruction)this.ClonedTarget;
            param.TargetVI = vi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                var newvi = rallbackParam.TargetVI;
                // The old IEN is cleared to 0 before the add and replaced with result.Code
                // afterwards, so the in-memory item carries the IEN returned by the add. No
                // StatusOk test gates this, unlike the care plan delete rollback.
                newvi.IEN = 0;
                var result = NORVOTRO.Model.Repository.ProblemRepos.AddVisitInstruction(newvi);
                newvi.IEN = result.Code;
                this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, newvi);
                this.PVM.ProviderInfo.InUnitVisitInstructions.Insert(0, newvi);
                this.PVM.VisitInstructions.Insert(0, newvi);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Undoes an update by saving a clone that carries PreviousText, with line breaks removed,
        /// through AddVisitInstruction. The result is ignored. All in-memory work is skipped when
        /// PVM is null.
        /// </summary>
        private void SetupVIUpdateRollback()
        {
            var clonedVI = ((VisitInstruction)ClonedTarget).Clone();
            clonedVI.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
            var param = new CVGCommandParameter() { TargetVI = clonedVI };
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                rallbackParam.TargetVI.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
                var result = NORVOTRO.Model.Repository.ProblemRepos.AddVisitInstruction(rallbackParam.TargetVI);
                if (this.PVM != null)
                {
                    // The Callback test splits the refresh as in the care plan update: with a
                    // callback, ProviderInfo's first entry is swapped if its IEN matches; without
                    // one, the matching latest-info entry is moved to position 0.
                    if (this.Callback != null)
                    {
                        if (this.PVM.ProviderInfo.InUnitVisitInstructions.Count > 0 && this.PVM.ProviderInfo.InUnitVisitInstructions[0].IEN == rallbackParam.TargetVI.IEN)
                            this.PVM.ProviderInfo.InUnitVisitInstructions[0] = rallbackParam.TargetVI;

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                    else
                    {
                        var pivi = this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == rallbackParam.TargetVI.IEN);
                        if (pivi != null)
                        {
                            this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(pivi);
                            this.PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, rallbackParam.TargetVI);
                        }
                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
            }, parameter => true);
        }
        
        /// <summary>
        /// Delete and Replace both write the previous provider text back. Add clears it. Other
        /// actions leave RollbackCommand unset.
        /// </summary>
        private void SetupPTRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Add:
                    SetupPTAddRollback();
                    break;
                case RPCAction.Delete:
                    SetupPTDelete();
                    break;
                case RPCAction.Replace:
                    SetupPTDelete();
                    break;
            }
        }

        /// <summary>
        /// Undoes adding provider text by setting PVM.ProviderText to an empty string and sending
        /// PVM.Problem to UpdateProblem. The parameter is ignored, and unlike the instruction
        /// rollbacks, RePopulateCVGs is not called after the reload.
        /// </summary>
        private void SetupPTAddRollback()
        {
            var param = new CVGCommandParameter();
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                PVM.ProviderText = "";
                NORVOTRO.Model.Repository.ProblemRepos.UpdateProblem(PVM.Problem);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Writes PreviousText back into PVM.ProviderText, saves PVM.Problem with UpdateProblem and
        /// reloads it. It ignores its parameter and does not call RePopulateCVGs.
        /// </summary>
        private void SetupPTDelete()
        {
            var param = new CVGCommandParameter();
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
                {
                    PVM.ProviderText = PreviousText;
                    NORVOTRO.Model.Repository.ProblemRepos.UpdateProblem(PVM.Problem);
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    if (this.Callback != null)
                        this.Callback();
                }, parameter => true);
        }
        
        /// <summary>
        /// Same dispatch as for visit instructions: Delete and LogicalDelete share the re-add
        /// routine, and actions with no case leave RollbackCommand null.
        /// </summary>
        private void SetupOBRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Update:
                    SetupOBUpdateRollback();
                    break;
                case RPCAction.Add:
                    SetupOBAddRollback();
                    break;
                case RPCAction.Delete:
                    SetupOBDeleteRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupOBDeleteRollback();
                    break;
            }
        }

        /// <summary>
        /// Undoes an add of an OB note. Unlike the visit instruction path, DeleteOBNote receives
        /// the whole note, not a type and an IEN. Matching entries are then removed from the latest
        /// list, from ProviderInfo and from OBNotes.
        /// </summary>
        private void SetupOBAddRollback()
        {
            var param = new CVGCommandParameter();
            var vi = (VisitInstruction)this.ClonedTarget;
            param.TargetOB = vi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                NORVOTRO.Model.Repository.ProblemRepos.DeleteOBNote(rallbackParam.TargetOB);

                var piuiob = this.PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == rallbackParam.TargetOB.IEN);
                if (piuiob != null)
                    this.PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(piuiob);
                var pidpob = this.PVM.ProviderInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetOB.IEN);
                if (pidpob != null)
                    this.PVM.ProviderInfo.InUnitOBNotes.Remove(pidpob);
                var piob = this.PVM.OBNotes.FirstOrDefault(g => g.IEN == rallbackParam.TargetOB.IEN);
                if (piob != null)
                    this.PVM.OBNotes.Remove(piob);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                // As with visit instructions, ProviderInfo is refilled only from the first OB note
                // after the reload, and only if it belongs to the current encounter's provider.
                // The second reload and repopulate then take that entry into account.
                if (this.PVM.ProviderInfo.InUnitOBNotes.Count == 0 && this.PVM.OBNotes.Count > 0 && this.PVM.OBNotes[0].ProviderIEN == Context.Encounter.Provider)
                    this.PVM.ProviderInfo.InUnitOBNotes.Add(this.PVM.OBNotes[0]);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Re-adds the saved OB note, which the parameter holds by reference. Its IEN is cleared to
        /// 0 before AddOBNote and set to result.Code afterwards. The note is then inserted at
        /// position 0 of the latest list, of ProviderInfo and of OBNotes.
        /// </summary>
        private void SetupOBDeleteRollback()
        {
            var param = new CVGCommandParameter();
            var vi = (VisitInstruction)this.ClonedTarget;
            param.TargetOB = vi;
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                var newvi = rallbackParam.TargetOB;
                newvi.IEN = 0;
                var result = NORVOTRO.Model.Repository.ProblemRepos.AddOBNote(newvi);
                newvi.IEN = result.Code;
                this.PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, newvi);
                this.PVM.ProviderInfo.InUnitOBNotes.Insert(0, newvi);
                this.PVM.OBNotes.Insert(0, newvi);
                this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                this.PVM.RePopulateCVGs();
                if (this.Callback != null)
                    this.Callback();
            }, parameter => true);
        }

        /// <summary>
        /// Undoes an OB note update by saving a clone that carries PreviousText, with line breaks
        /// removed, through AddOBNote, whose result is ignored. The refresh then splits on Callback
        /// as the visit instruction update does, and all of it is skipped when PVM is null.
        /// </summary>
        private void SetupOBUpdateRollback()
        {
            var clonedVI = ((VisitInstruction)ClonedTarget).Clone();
            clonedVI.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
            var param = new CVGCommandParameter() { TargetOB = clonedVI };
            this.RollbackParameter = param;
            this.RollbackCommand = this.GetCommand("RollbackCommand", rollbackParameter =>
            {
                var rallbackParam = rollbackParameter as CVGCommandParameter;
                if (rallbackParam == null)
                    return;
                rallbackParam.TargetOB.Texts.Value = this.PreviousText.Replace("\r\n", "").Trim();
                var result = NORVOTRO.Model.Repository.ProblemRepos.AddOBNote(rallbackParam.TargetOB);
                if (this.PVM != null)
                {
                    
                    if (this.Callback != null)
                    {
                        if (this.PVM.ProviderInfo.InUnitOBNotes.Count > 0 && this.PVM.ProviderInfo.InUnitOBNotes[0].IEN == rallbackParam.TargetOB.IEN)
                            this.PVM.ProviderInfo.InUnitOBNotes[0] = rallbackParam.TargetOB;

                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                    else
                    {
                        // Without a callback, the latest-info entry with the same IEN is replaced
                        // and moved to position 0. If none matches, the list is left unchanged.
                        var piob = this.PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == rallbackParam.TargetOB.IEN);
                        if (piob != null)
                        {
                            this.PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(piob);
                            this.PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, rallbackParam.TargetOB);
                        }
                        this.PVM.Problem = this.PVM.MVM.LoadProblem(this.PVM.Problem);
                        this.PVM.RePopulateCVGs();
                        if (this.Callback != null)
                            this.Callback();
                    }
                }
            }, parameter => true);
        }
    }
}
