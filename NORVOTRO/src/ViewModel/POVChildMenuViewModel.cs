using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The context menu of a cell of the POV grid, for the problem of the row: CellName is the
    /// column's tag (Goal, CarePlan, Treatment, Visit, ProviderText or OBNote), Left and Top where a
    /// dialog it opens goes. Each command first runs the Action it is given, which commits the grid's
    /// edit. Add opens the treatment dialog, the provider text dialog or the care plan dialog
    /// (CVGView); Replace, Sign, Inactivate and Delete act on the instruction of the cell (the row's
    /// Selected* one) or on the problem's provider text. Every write is registered with the POV
    /// dialog's change manager, so that its Cancel can undo it. The problem entry dialog's grids
    /// (ProblemView) use the same menu, CellName Goal, CarePlan or Visit.
    /// </summary>
    public class POVChildMenuViewModel : BaseViewModel
    {
        /// <summary>Per instruction column: its type, the care plan dialog's note group and the e-signature item type.</summary>
        private static readonly Dictionary<string, (InstructionType Type, string Group, int SignatureType)> Cells = new Dictionary<string, (InstructionType, string, int)>
        {
            { "Goal", (InstructionType.GoalNote, "GN", 836) },
            { "CarePlan", (InstructionType.CarePlan, "CP", 837) },
            { "Visit", (InstructionType.VisitIns, "VI", 835) },
            { "OBNote", (InstructionType.OBNote, "OB", 838) }
        };

        private readonly POVViewModel _povViewModel;
        private readonly ProblemViewModel _problemViewModel;

        public POVChildMenuViewModel(POVViewModel povViewModel, ProblemViewModel problemViewModel)
        {
            _povViewModel = povViewModel;
            _problemViewModel = problemViewModel;
            // The care plan dialog registers its writes with the row's change manager.
            _problemViewModel.ChangeManager = povViewModel.ChangeManager;
        }

        /// <summary>The menu of a grid of the problem entry dialog, whose writes go to the problem's change manager.</summary>
        public POVChildMenuViewModel(ProblemViewModel problemViewModel)
        {
            _problemViewModel = problemViewModel;
        }

        public string CellName { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }

        /// <summary>The care plan dialog's note group (GN, CP, VI or OB) of a column; "" for the others.</summary>
        internal static string NoteGroup(string cellName)
        {
            (InstructionType Type, string Group, int SignatureType) cell;
            return Cells.TryGetValue(cellName ?? "", out cell) ? cell.Group : "";
        }

        /// <summary>The column of a note group (GN, CP, VI or OB).</summary>
        internal static string CellOf(string group)
        {
            return Cells.First(cell => cell.Value.Group == group).Key;
        }

        /// <summary>The text of the care plan dialog's note of the group.</summary>
        internal static WordProcessingField Texts(CVGViewModel cvg, string group)
        {
            switch (group)
            {
                case "GN": return cvg.GN.Texts;
                case "CP": return cvg.CP.Texts;
                case "VI": return cvg.VI.Texts;
                default: return cvg.OB.Texts;
            }
        }

        /// <summary>The instruction of the cell: a goal note or care plan (PlanningInstruction), a visit instruction or OB note (VisitInstruction).</summary>
        private object Target
        {
            get
            {
                switch (CellName)
                {
                    case "Goal": return _problemViewModel.SelectedGoalNote;
                    case "CarePlan": return _problemViewModel.SelectedCarePlan;
                    case "Visit": return _problemViewModel.SelectedVisitInstruction;
                    case "OBNote": return _problemViewModel.SelectedOBNote;
                }
                return null;
            }
        }

        private InstructionType Type { get { return Cells[CellName].Type; } }
        private long TargetIEN { get { var plan = Target as PlanningInstruction; return plan != null ? plan.IEN : ((VisitInstruction)Target).IEN; } }
        private WordProcessingField TargetTexts { get { var plan = Target as PlanningInstruction; return plan != null ? plan.Texts : ((VisitInstruction)Target).Texts; } }

        /// <summary>How the undo list names an instruction of the column.</summary>
        private string Name
        {
            get
            {
                switch (Type)
                {
                    case InstructionType.GoalNote: return "goal note";
                    case InstructionType.CarePlan: return "care planning instruction";
                    case InstructionType.VisitIns: return "visit instruction";
                    default: return "OB Note";
                }
            }
        }

        public ICommand ExecuteOpenAddWindowCommand
        {
            get
            {
                return GetCommand("ExecuteOpenAddWindowCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    if (CellName == "Treatment")
                    {
                        _povViewModel.SelectedProblemViewModel = _problemViewModel;
                        _povViewModel.AddTreatmentCommand.Execute(null);
                    }
                    else if (CellName == "ProviderText")
                    {
                        var vm = new AddProviderTextViewModel { Title = "Add Provider Text", Left = Left, Top = Top };
                        var dlg = new AddProviderTextView { Context = vm };
                        vm.CloseCallback = text =>
                        {
                            dlg.Close();
                            if (text != null)
                                SetProviderText(text, string.IsNullOrEmpty(_problemViewModel.ProviderText) ? RPCAction.Add : RPCAction.Replace);
                        };
                        dlg.ShowDialog();
                    }
                    else
                    {
                        var cvg = new CVGViewModel(_problemViewModel)
                        {
                            Title = "Care Plan, Goal, Visit Instruction: " + _problemViewModel.SNOMEDDesc,
                            Problem = _problemViewModel.Problem,
                            SelectedColumn = NoteGroup(CellName)
                        };
                        var dlg = new CVGView { Context = cvg };
                        cvg.CloseCallback = problem => dlg.Close();
                        int written = _problemViewModel.ChangeManager.RescindableActions.Count;
                        dlg.ShowDialog();
                        Added(cvg, written);
                    }
                }, _ => true);
            }
        }

        public ICommand ExecuteShowReplaceWindowCommand
        {
            get
            {
                return GetCommand("ExecuteShowReplaceWindowCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    if (CellName == "ProviderText")
                    {
                        var vm = new ReplaceProviderTextViewModel { Title = "Replace Provider Text", OldText = _problemViewModel.ProviderText ?? "" };
                        vm.ProviderText = vm.OldText;
                        var dlg = new ReplaceProviderTextView { Context = vm };
                        vm.CloseCallback = text =>
                        {
                            dlg.Close();
                            if (text != null) SetProviderText(text, RPCAction.Replace);
                        };
                        dlg.ShowDialog();
                    }
                    else
                    {
                        var vm = new ReplaceInstructionViewModel { Title = "Replace the " + Name, PVM = _problemViewModel, CellName = CellName, OldText = TargetTexts.Value };
                        var dlg = new ReplaceInstructionView { Context = vm };
                        vm.CloseCallback = text =>
                        {
                            dlg.Close();
                            if (text != null) Replace(text);
                        };
                        dlg.ShowDialog();
                    }
                }, _ => CellName == "ProviderText" ? !string.IsNullOrEmpty(_problemViewModel.ProviderText) : Target != null);
            }
        }

        public ICommand ExecuteSignCommand
        {
            get
            {
                return GetCommand("ExecuteSignCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    Sign();
                }, _ => Target != null);
            }
        }

        public ICommand ExecuteInactivateCommand
        {
            get
            {
                return GetCommand("ExecuteInactivateCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    string comment;
                    if (ConfirmMessage("Inactivate", TargetTexts.Value, "Inactivate this " + Name + "?", out comment, true))
                        Inactivate(comment ?? "");
                }, _ => Target is PlanningInstruction);
            }
        }

        public ICommand ExecuteDeleteCommand
        {
            get
            {
                return GetCommand("ExecuteDeleteCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    // The author may delete an instruction not yet signed; any other is marked
                    // entered in error, for a reason.
                    var vm = new CarePlanDeleteViewModel
                    {
                        Title = "Delete",
                        ItemText = TargetTexts.Value,
                        LogicalDelete = !ProblemRepos.ProviderCanDelete(Type, TargetIEN, Context.User.Handle)
                    };
                    vm.QueryText += "the " + Name;
                    var dlg = new CarePlanDeleteView { Context = vm };
                    vm.CloseCallback = result =>
                    {
                        dlg.Close();
                        if (result != null) Delete(vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    };
                    dlg.ShowDialog();
                }, _ => Target != null);
            }
        }

        public ICommand DeleteProviderTextCommand
        {
            get
            {
                return GetCommand("DeleteProviderTextCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    SetProviderText("", RPCAction.Delete);
                }, _ => !string.IsNullOrEmpty(_problemViewModel.ProviderText));
            }
        }

        private static void CommitEdit(object commitEdit)
        {
            var action = commitEdit as Action;
            if (action != null) action();
        }

        /// <summary>
        /// Saves the new text of the cell's instruction through the care plan dialog's save: a care
        /// plan or goal note that is signed is replaced by a new one, any other is changed.
        /// </summary>
        private void Replace(string text)
        {
            var cvg = new CVGViewModel(_problemViewModel) { Problem = _problemViewModel.Problem };
            string group = NoteGroup(CellName);
            long ien = TargetIEN;
            int written = _problemViewModel.ChangeManager.RescindableActions.Count;
            // Set first with the old text, which the undo restores.
            var plan = Target as PlanningInstruction;
            var note = Target as VisitInstruction;
            if (group == "GN") cvg.GN = plan.Clone();
            else if (group == "CP") cvg.CP = plan.Clone();
            else if (group == "VI") cvg.VI = note.Clone();
            else cvg.OB = note.Clone();
            Texts(cvg, group).Value = text;
            if (group == "GN") cvg.SaveGN();
            else if (group == "CP") cvg.SaveCP();
            else if (group == "VI") cvg.SaveVI();
            else cvg.SaveOB();
            // The cell shows the new text only when the server took it.
            if (_problemViewModel.ChangeManager.RescindableActions.Count > written) Show(cvg, group, ien);
            _problemViewModel.RePopulateCVGs();
        }

        /// <summary>After the care plan dialog: when it wrote anything (written is the count of writes before), the row shows the notes it saved.</summary>
        private void Added(CVGViewModel cvg, int written)
        {
            if (_problemViewModel.ChangeManager.RescindableActions.Count == written) return;
            foreach (var cell in Cells.Values)
                Show(cvg, cell.Group, 0);
            _problemViewModel.RePopulateCVGs();
        }

        /// <summary>
        /// Puts the care plan dialog's saved note of the group in place of the instruction of the
        /// IEN in the row's lists of the user's instructions (at their top when it is not there), so
        /// that the row shows it and the grid's edits of it are compared with what was saved.
        /// </summary>
        private void Show(CVGViewModel cvg, string group, long ien)
        {
            if (Texts(cvg, group).Value.Length == 0) return;
            ForLists(group, plans => Put(plans, p => p.IEN, ien, group == "GN" ? cvg.GN : cvg.CP),
                            notes => Put(notes, v => v.IEN, ien, group == "VI" ? cvg.VI : cvg.OB));
        }

        private static void Put<T>(IList<T> list, Func<T, long> ienOf, long ien, T saved)
        {
            if (ienOf(saved) == 0) return;
            int i = list.TakeWhile(x => ienOf(x) != ien).Count();
            if (ien == 0 || i == list.Count) list.Insert(0, saved);
            else list[i] = saved;
        }

        /// <summary>
        /// Runs plans or notes on the row's two lists of the user's instructions of the group: those
        /// the user wrote (LoginProviderLatestInfo) and those the row shows (ProviderInfo).
        /// </summary>
        private void ForLists(string group, Action<IList<PlanningInstruction>> plans, Action<IList<VisitInstruction>> notes)
        {
            foreach (var info in new[] { _problemViewModel.LoginProviderLatestInfo, _problemViewModel.ProviderInfo })
                switch (group)
                {
                    case "GN": plans(info.InUnitGoalNotes); break;
                    case "CP": plans(info.InUnitCarePlans); break;
                    case "VI": notes(info.InUnitVisitInstructions); break;
                    default: notes(info.InUnitOBNotes); break;
                }
        }

        /// <summary>Queues the cell's instruction for e-signature and, when the user signs it, signs it on the server.</summary>
        private void Sign()
        {
            var item = (ISignable)Target;
            Signing.Enqueue(item, Cells[CellName].SignatureType);
            if (!Signing.Sign(item)) return;
            OperationResult result = Type == InstructionType.OBNote ? ProblemRepos.SignOBNote(TargetIEN) : ProblemRepos.SignInstruction(Type, TargetIEN);
            if (!result.StatusOk.GetValueOrDefault())
            {
                ShowMessage(result.Message + " Code: " + result.Code, "Sign error");
                return;
            }
            _problemViewModel.RePopulateCVGs();
        }

        /// <summary>Sets the cell's care plan or goal note inactive, with the user's comment.</summary>
        private void Inactivate(string comment)
        {
            var plan = (PlanningInstruction)Target;
            OperationResult result = ProblemRepos.ChangeCarePlanStatus(plan, "I", comment);
            if (!result.StatusOk.GetValueOrDefault())
            {
                ShowMessage(result.Message + " Code: " + result.Code, "Inactivate error");
                return;
            }
            Register(new RPCActionSnapShot(_problemViewModel, null, plan.Clone(), RPCAction.Inactivate,
                "Inactivated a " + Name + ".", "Rolling back will reactivate the " + Name + "--> " + plan.Texts.Value,
                IPLType.PlanningInstruction, IPLType.InstructionText, Type, plan.Texts.Value, 0) { OldIEN = plan.IEN });
        }

        /// <summary>
        /// Deletes the cell's instruction, or with logicalDelete marks it entered in error for the
        /// reason (D duplicate, E entered in error, O other, with otherReason), and takes it out of
        /// the row's lists of the user's instructions.
        /// </summary>
        private void Delete(bool logicalDelete, string deleteType, string otherReason)
        {
            var plan = Target as PlanningInstruction;
            var note = Target as VisitInstruction;
            long ien = TargetIEN;
            OperationResult result;
            if (plan != null)
                result = logicalDelete ? ProblemRepos.SetCarePlanEnteredInError(plan, deleteType, otherReason) : ProblemRepos.DeleteInstruction(Type, ien);
            else if (Type == InstructionType.VisitIns)
                result = logicalDelete ? ProblemRepos.SetVisitInstructionEnteredInError(note, deleteType, otherReason) : ProblemRepos.DeleteInstruction(Type, ien);
            else
                result = logicalDelete ? ProblemRepos.SetOBNoteEnteredInError(note, deleteType, otherReason) : ProblemRepos.DeleteOBNote(note);
            if (!result.StatusOk.GetValueOrDefault())
            {
                ShowMessage(result.Message + " Code: " + result.Code, "Delete error");
                return;
            }
            // A deleted care plan or goal note is added back as a new one; one marked in error is set active again.
            object copy = plan != null ? (object)plan.Clone() : note.Clone();
            if (plan != null && !logicalDelete) ((PlanningInstruction)copy).IEN = 0;
            var snapshot = new RPCActionSnapShot(_problemViewModel, null, copy, logicalDelete ? RPCAction.LogicalDelete : RPCAction.Delete,
                (logicalDelete ? "Marked in error a " : "Deleted a ") + Name + ".", "Rolling back will restore the " + Name + "--> " + TargetTexts.Value,
                plan != null ? IPLType.PlanningInstruction : Type == InstructionType.OBNote ? IPLType.OBNote : IPLType.VisitInstruction,
                IPLType.InstructionText, Type, TargetTexts.Value, 0) { OldIEN = ien, OldPlanningInstruction = plan == null ? null : plan.Clone() };
            ForLists(NoteGroup(CellName), plans => { foreach (var p in plans.Where(p => p.IEN == ien).ToList()) plans.Remove(p); },
                                          notes => { foreach (var v in notes.Where(v => v.IEN == ien).ToList()) notes.Remove(v); });
            Register(snapshot);
        }

        /// <summary>Sets the problem's provider text (and the POV's, which the cell shows); the undo writes the text it had back.</summary>
        private void SetProviderText(string text, RPCAction action)
        {
            string previous = _problemViewModel.ProviderText ?? "";
            _problemViewModel.ProviderText = text;
            OperationResult result = ProblemRepos.UpdateProblem(_problemViewModel.Problem);
            if (!result.StatusOk.GetValueOrDefault())
            {
                _problemViewModel.ProviderText = previous;
                ShowMessage(result.Message + " Code: " + result.Code, "Provider text error");
                return;
            }
            _problemViewModel.POVProviderText = text;
            Register(new RPCActionSnapShot(_problemViewModel, null, _problemViewModel.Problem, action,
                (action == RPCAction.Add ? "Added" : action == RPCAction.Replace ? "Replaced" : "Deleted") + " the provider text.",
                "Rolling back will restore the provider text--> " + (previous == "" ? "<empty string>" : previous),
                IPLType.InstructionText, IPLType.InstructionText, InstructionType.ProviderText, previous, 0));
        }

        private void Register(RPCActionSnapShot snapshot)
        {
            snapshot.IsSelected = true;
            MainViewModel.AppendToUpdateDictionary(_problemViewModel.Problem.IEN);
            _problemViewModel.ChangeManager.RegisterRPCAction(snapshot);
            _problemViewModel.RePopulateCVGs();
        }
    }
}
