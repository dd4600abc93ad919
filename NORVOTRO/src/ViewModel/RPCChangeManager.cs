/*
 * Tracks the text of four kinds of in-unit instructions for each problem: goal notes, care plans,
 * visit instructions and OB notes. This lets edits made in a window be detected, saved and undone.
 * The constructor fills paired active and original dictionaries, keyed first by problem IEN and
 * then by instruction IEN. RegisterRPCAction pushes each broker action onto a stack and applies it
 * to the active dictionaries, and Rollback later pops that stack to undo the selected actions. The
 * GetChanged methods compare the active texts with the view models' current instructions to build
 * DTOs. ProblemInstructionHasChanged compares the original snapshots of two managers.
 */
using NORVOTRO.Base;
using NORVOTRO.Model;
using MSC.VC.Common.VueCentric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Errors during construction and syncing are shown through ShowMessage instead of being
    /// thrown, so a manager can exist with partly filled dictionaries.
    /// </summary>
    public sealed class RPCChangeManager: BaseViewModel
    {
        /// <summary>
        /// Outer key is the problem IEN, inner key the instruction IEN, and the value is the
        /// instruction text. The constructor stores that text with line breaks turned into spaces
        /// and trimmed, while SyncInstruction stores it with line breaks removed. The active
        /// dictionaries start with the same entries as the originals and then follow each
        /// registered action.
        /// </summary>
        private readonly Dictionary<long, Dictionary<long, string>> _actvCPDic = new Dictionary<long, Dictionary<long, string>>(); //Active Care Plan
        private readonly Dictionary<long, Dictionary<long, string>> _actvGNDic = new Dictionary<long, Dictionary<long, string>>(); //Active Goal note
        private readonly Dictionary<long, Dictionary<long, string>> _actvVIDic = new Dictionary<long, Dictionary<long, string>>(); //Active Visit Inst
        private readonly Dictionary<long, Dictionary<long, string>> _actvOBDic = new Dictionary<long, Dictionary<long, string>>(); //Active OB Note
        /// <summary>
        /// Only the constructor adds to the original dictionaries. After construction they keep the
        /// snapshot taken from the view models and are read only by ProblemInstructionHasChanged.
        /// </summary>
        private readonly Dictionary<long, Dictionary<long, string>> _origCPDic = new Dictionary<long, Dictionary<long, string>>(); //Origenal Care Plan
        private readonly Dictionary<long, Dictionary<long, string>> _origGNDic = new Dictionary<long, Dictionary<long, string>>(); //Origenal Goal Note
        private readonly Dictionary<long, Dictionary<long, string>> _origVIDic = new Dictionary<long, Dictionary<long, string>>(); //Origenal Visit Instructions
        private readonly Dictionary<long, Dictionary<long, string>> _origOBDic = new Dictionary<long, Dictionary<long, string>>(); //Origenal OB Note
        /// <summary>
        /// The newest action sits on top, so Rollback meets actions in the reverse of their
        /// registration order.
        /// </summary>
        private readonly Stack<RPCActionSnapShot> _rescindableActions = new Stack<RPCActionSnapShot>();

        /// <summary>
        /// A list of records that are currently being edited in current window.
        /// </summary>
        private Dictionary<long, Dictionary<long, string>> ActvGNDic => _actvGNDic;
        private Dictionary<long, Dictionary<long, string>> ActvCPDic => _actvCPDic;
        private Dictionary<long, Dictionary<long, string>> ActvVIDic => _actvVIDic;
        private Dictionary<long, Dictionary<long, string>> ActvOBDic => _actvOBDic;

        /// <summary>
        /// A list of records which are origenal but changed.
        /// The goal list contains the origenal records that are currently being displayed and the CarePlan and VisitInstruction that were origenally entered via other screens, only useful for inUnit mode.
        /// </summary>
        private Dictionary<long, Dictionary<long, string>> OrigGNDic => _origGNDic;
        private Dictionary<long, Dictionary<long, string>> OrigCPDic => _origCPDic;
        private Dictionary<long, Dictionary<long, string>> OrigVIDic => _origVIDic;
        private Dictionary<long, Dictionary<long, string>> OrigOBDic => _origOBDic;

        /// <summary>
        /// What's the meaning of the whole thing?
        /// This is intended to facilitate rollback of the whole window so that all changed made via
        /// the RPC broker are reverted so that when user clicks on cancel or close button, the window will not
        /// destroy any data.
        /// </summary>
        public Stack<RPCActionSnapShot> RescindableActions => _rescindableActions;

        /// <summary>
        /// Problems with no problem object, with IEN 0 or without SNOMED are skipped and get no
        /// entries, so later lookups for them find no key. If the same problem IEN appears twice,
        /// the first view model's texts are kept and the later ones are dropped.
        /// </summary>
        public RPCChangeManager(IEnumerable<ProblemViewModel> pvms)
        {
            // Names the stage being built, so the error message below says where an exception was
            // thrown.
            string section = "";

            try
            {
                foreach (var pvm in pvms)
                    if (pvm.Problem != null && pvm.Problem.IEN != 0 && pvm.HasSNOMED)
                    {
                        section = "Goal Dictionary";
                        // Two separate dictionary instances get the same entries, so later edits
                        // to the active copy leave the original snapshot unchanged.
                        Dictionary<long, string> aGoalNote = new Dictionary<long, string>(); //Current Goal
                        Dictionary<long, string> oGoalNote = new Dictionary<long, string>(); //Orig Goal
                        foreach (PlanningInstruction ins in pvm.LoginProviderLatestInfo.InUnitGoalNotes)
                        {
                            // Line breaks become spaces before trimming, e.g. "Walk\r\ndaily " is
                            // stored as "Walk daily". Blank texts are not stored, and a repeated
                            // instruction IEN keeps its first text.
                            var item = ins.Texts.Value.Replace("\r\n", " ").Trim();
                            if (item.Length > 0 && !aGoalNote.ContainsKey(ins.IEN))
                            {
                                aGoalNote.Add(ins.IEN, item);
                                oGoalNote.Add(ins.IEN, item);
                            }
                        }
                        // Both dictionaries are added together, so after construction each problem
                        // key is in both the active and the original dictionary or in neither.
                        if (!ActvGNDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvGNDic.Add(pvm.Problem.IEN, aGoalNote);
                            OrigGNDic.Add(pvm.Problem.IEN, oGoalNote);
                        }
                        section = "Care Plan Dictionary";
                        Dictionary<long, string> aCarePlan = new Dictionary<long, string>(); //Current CarePlan
                        Dictionary<long, string> oCarePlan = new Dictionary<long, string>(); //Orig CarePlan
                        foreach (PlanningInstruction ins in pvm.LoginProviderLatestInfo.InUnitCarePlans)
                        {
                            var item = ins.Texts.Value.Replace("\r\n", " ").Trim();
                            if (item.Length > 0 && !aCarePlan.ContainsKey(ins.IEN))
                            {
                                aCarePlan.Add(ins.IEN, item);
                                oCarePlan.Add(ins.IEN, item);
                            }
                        }
                        if (!ActvCPDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvCPDic.Add(pvm.Problem.IEN, aCarePlan);
                            OrigCPDic.Add(pvm.Problem.IEN, oCarePlan);
                        }
                        section = "Visit Dictionary";
                        Dictionary<long, string> aVisitIns = new Dictionary<long, string>(); //Current VisitInst
                        Dictionary<long, string> oVisitIns = new Dictionary<long, string>(); //Orig VisitInst
                        // Visit instructions and OB notes are read from ProviderInfo, whereas goal
                        // notes and care plans are read from LoginProviderLatestInfo.
                        foreach (VisitInstruction ins in pvm.ProviderInfo.InUnitVisitInstructions)
                        {
                            var item = ins.Texts.Value.Replace("\r\n", " ").Trim();
                            if (item.Length > 0 && !aVisitIns.ContainsKey(ins.IEN))
                            {
                                aVisitIns.Add(ins.IEN, item);
                                oVisitIns.Add(ins.IEN, item);
                            }
                        }
                        if (!ActvVIDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvVIDic.Add(pvm.Problem.IEN, aVisitIns);
                            OrigVIDic.Add(pvm.Problem.IEN, oVisitIns);
                        }
                        section = "OB Note";
                        Dictionary<long, string> aOBNote = new Dictionary<long, string>(); //Current OBNote
                        Dictionary<long, string> oOBNote = new Dictionary<long, string>(); //Orig OBNote
                        foreach (VisitInstruction ins in pvm.ProviderInfo.InUnitOBNotes)
                        {
                            var item = ins.Texts.Value.Replace("\r\n", " ").Trim();
                            if (item.Length > 0 && !aOBNote.ContainsKey(ins.IEN))
                            {
                                aOBNote.Add(ins.IEN, item);
                                oOBNote.Add(ins.IEN, item);
                            }
                        }
                        if (!ActvOBDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvOBDic.Add(pvm.Problem.IEN, aOBNote);
                            OrigOBDic.Add(pvm.Problem.IEN, oOBNote);
                        }
                        section = "Education";
                        Dictionary<long, string> actvTeach = new Dictionary<long, string>(); //Current Education
                        Dictionary<long, string> origTeach = new Dictionary<long, string>(); //Orig Education
                        foreach (EducationRecord edu in pvm.Problem.Educations)
                        {
                            if (edu.IEN != 0 && !actvTeach.ContainsKey(edu.IEN))
                            {
                                actvTeach.Add(edu.IEN, edu.EdMneumonic);
                                origTeach.Add(edu.IEN, edu.EdMneumonic);
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                // The exception is not rethrown, and dictionaries filled before the failure stay
                // as they are.
                ShowMessage("RPCChangeManager Constructor: Section: " + section + " has an error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "RPCChangeManager Constructor");
            }
        }

        /// <summary>
        /// Register an rpc action so that it can be undone via the Rollback method later.
        /// </summary>
        /// <param name="rpcAction"></param>
        public void RegisterRPCAction(RPCActionSnapShot rpcAction)
        {
            // The action is pushed first. SyncInstruction then reads its ClonedTarget, OldIEN and
            // ActionPerformed to update the active dictionaries, all before SetUpRollbackOperation
            // is called.
            RescindableActions.Push(rpcAction);
            SyncInstruction (rpcAction);
            rpcAction.SetUpRollbackOperation();
        }

        /// <summary>
        /// Pops every action above rollbackToCount, calls Rollback on those marked IsSelected
        /// (newest first) and puts the rest back. For example, with A, B, C pushed in that order,
        /// rollbackToCount 1 and only C selected: C is rolled back, B is kept, and the stack ends
        /// as A, B. The active dictionaries are not changed here.
        /// </summary>
        public void Rollback(int rollbackToCount = 0)
        {
            List<RPCActionSnapShot> rescuedActions = new List<RPCActionSnapShot>();
            // A rollbackToCount at or above the current count skips the loop, and nothing changes.
            while (RescindableActions.Count > rollbackToCount)
            {
                RPCActionSnapShot action = RescindableActions.Pop();
                if (action.IsSelected) // Those actions that are selected will be rolled back.
                    action.Rollback();
                else
                    rescuedActions.Insert(0, action);
            }
            // The unselected actions are collected oldest first, so pushing them back keeps their
            // original stack order. Below rollbackToCount nothing is touched.
            foreach (RPCActionSnapShot action in rescuedActions)
                RescindableActions.Push(action);
        }

        #region "Get Changed Or Inserted ProblemInstruction"
        /// <summary>
        /// Get all Goal Notes changes.
        /// </summary>
        /// <param name="pvms"></param>
        public IEnumerable<PlanninInstructionDTO> GetChangedGoalInstructions(List<ProblemViewModel> pvms)
        {
            // Returns one DTO per changed goal note across all matching problems. If a problem
            // appears twice in pvms, its notes are added twice.
            List<PlanninInstructionDTO> rtnList = new List<PlanninInstructionDTO>();
            // Only problems that have a key in ActvGNDic are checked. For each one, the view model
            // with the same problem IEN supplies the current goal notes.
            foreach (KeyValuePair<long, Dictionary<long, string>> problemIEN in ActvGNDic)
                foreach (ProblemViewModel pvm in pvms)
                {
                    // Every view model's Problem is read here, so each pvm passed in must have a
                    // non-null Problem.
                    if (problemIEN.Key != pvm.Problem.IEN)
                        continue;
                    foreach (KeyValuePair<long, string> ins in problemIEN.Value)
                        foreach (PlanningInstruction item in pvm.LoginProviderLatestInfo.InUnitGoalNotes)
                        {
                            // Line breaks and all spaces are removed before comparing, so
                            // spacing-only edits do not count. For example, stored "Walk daily"
                            // and current "Walk  daily\r\n" both become "Walkdaily" and are
                            // skipped.
                            string newText = item.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            string oldText = ins.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            // A note qualifies only when its IEN matches a stored key, so notes
                            // whose IEN is not in the active dictionary are not returned. An IEN
                            // of 0 reaches the branch below only when key 0 was stored, e.g. by an
                            // Add action whose target had IEN 0.
                            if (item.IEN != ins.Key || newText == oldText)
                                continue;

                            // These assignments change the caller's instruction objects in place,
                            // stamping problem, patient, type and the session host time before the
                            // object goes into the DTO.
                            item.ProblemIEN = pvm.Problem.IEN;
                            item.PatientIEN = Context.Patient.Handle;
                            item.IType = InstructionType.GoalNote;
                            item.Event = Context.Session.HostDateTime;
                            // New notes get the encounter's provider and author and no
                            // PreviousText. Existing notes carry the stored active text as
                            // PreviousText.
                            if (item.IEN == 0) // If this is a new one
                            {
                                item.ProviderIEN = Context.Encounter.Provider;
                                item.Author = Context.Encounter.ProviderName;
                                rtnList.Add(new PlanninInstructionDTO { PlanningInstruction = item });
                            }
                            else
                                rtnList.Add(new PlanninInstructionDTO { PlanningInstruction = item, PreviousText = ins.Value });
                        }
                }
            return rtnList;
        }

        /// <summary>
        /// Get all Care Plan changes.
        /// </summary>
        /// <param name="pvms"></param>
        public IEnumerable<PlanninInstructionDTO> GetChangedCarePlanInstructions(List<ProblemViewModel> pvms)
        {
            // Uses the same matching as GetChangedGoalInstructions, but against ActvCPDic and the
            // care plans, with IType set to CarePlan.
            List<PlanninInstructionDTO> rtnList = new List<PlanninInstructionDTO>();
            foreach (KeyValuePair<long, Dictionary<long, string>> problemIEN in ActvCPDic)
                foreach (ProblemViewModel pvm in pvms)
                {
                    if (problemIEN.Key != pvm.Problem.IEN)
                        continue;
                    foreach (KeyValuePair<long, string> ins in problemIEN.Value)
                        foreach (PlanningInstruction item in pvm.LoginProviderLatestInfo.InUnitCarePlans)
                        {
                            // As for goal notes, differences only in spacing or line breaks are
                            // not treated as changes.
                            string newText = item.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            string oldText = ins.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            if (item.IEN != ins.Key || newText == oldText)
                                continue;

                            item.ProblemIEN = pvm.Problem.IEN;
                            item.PatientIEN = Context.Patient.Handle;
                            item.IType = InstructionType.CarePlan;
                            item.Event = Context.Session.HostDateTime;
                            if (item.IEN == 0) // If this is a new one
                            {
                                item.ProviderIEN = Context.Encounter.Provider;
                                item.Author = Context.Encounter.ProviderName;
                                rtnList.Add(new PlanninInstructionDTO { PlanningInstruction = item });
                            }
                            else
                                rtnList.Add(new PlanninInstructionDTO { PlanningInstruction = item, PreviousText = ins.Value });
                        }
                }
            return rtnList;
        }

        public VisitInstructionDTO GetChangedOrInsertedVisitInstruction(List<ProblemViewModel> pvms)
        {
            // Returns at most one DTO. Each match overwrites rtn, so when several visit
            // instructions changed, the last one found wins, and null means none changed.
            VisitInstructionDTO rtn = null;
            foreach (KeyValuePair<long, Dictionary<long, string>> problemIEN in ActvVIDic)
                foreach (ProblemViewModel pvm in pvms)
                {
                    if (problemIEN.Key != pvm.Problem.IEN)
                        continue;
                    foreach (KeyValuePair<long, string> ins in problemIEN.Value)
                        foreach (VisitInstruction item in pvm.ProviderInfo.InUnitVisitInstructions)
                        {
                            string newText = item.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            string oldText = ins.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            if (item.IEN != ins.Key || newText == oldText)
                                continue;

                            // Only new instructions get visit, problem, patient, provider and
                            // entry date stamped. Existing ones are returned with their fields
                            // untouched and the stored active text as PreviousText.
                            if (item.IEN == 0) // If this is a new one
                            {
                                item.VisitIEN = Context.Encounter.Handle;
                                item.ProblemIEN = pvm.Problem.IEN;
                                item.PatientIEN = Context.Patient.Handle;
                                item.ProviderIEN = Context.Encounter.Provider;
                                item.EnteredDate = Context.Session.HostDateTime;
                                rtn = new VisitInstructionDTO { VisitInstruction = item };
                            }
                            else
                                rtn = new VisitInstructionDTO { VisitInstruction = item, PreviousText = ins.Value };
                        }
                }
            return rtn;
        }

        public VisitInstructionDTO GetChangedOrInsertedOBNote(List<ProblemViewModel> pvms)
        {
            // Same as GetChangedOrInsertedVisitInstruction but over ActvOBDic and the OB notes,
            // with the same last-match-wins result and null when nothing changed.
            VisitInstructionDTO rtn = null;
            foreach (KeyValuePair<long, Dictionary<long, string>> problemIEN in ActvOBDic)
                foreach (ProblemViewModel pvm in pvms)
                {
                    if (problemIEN.Key != pvm.Problem.IEN)
                        continue;
                    foreach (KeyValuePair<long, string> ins in problemIEN.Value)
                        foreach (VisitInstruction item in pvm.ProviderInfo.InUnitOBNotes)
                        {
                            string newText = item.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            string oldText = ins.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                            if (item.IEN != ins.Key || newText == oldText)
                                continue;

                            if (item.IEN == 0) // If this is a new one
                            {
                                item.VisitIEN = Context.Encounter.Handle;
                                item.ProblemIEN = pvm.Problem.IEN;
                                item.PatientIEN = Context.Patient.Handle;
                                item.ProviderIEN = Context.Encounter.Provider;
                                item.EnteredDate = Context.Session.HostDateTime;
                                rtn = new VisitInstructionDTO { VisitInstruction = item };
                            }
                            else
                                rtn = new VisitInstructionDTO { VisitInstruction = item, PreviousText = ins.Value };
                        }
                }
            return rtn;
        }
        #endregion
        /// <summary>
        /// This is a UI Optimization function, check for any changes between 2 RPCChangeManagers to see if the corresponding composite tab needs to be refreshed or not.
        /// It also need to check additions
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="ien"></param>
        public static bool ProblemInstructionHasChanged(long ien, RPCChangeManager c1, RPCChangeManager c2)
        {
            // Returns false, meaning no refresh, when either manager lacks a snapshot for the
            // problem in any of the four original dictionaries. So a problem skipped by either
            // constructor is treated as unchanged.
            if (!c1.OrigGNDic.ContainsKey(ien) || !c2.OrigGNDic.ContainsKey(ien))
                return false;
            if (!c1.OrigCPDic.ContainsKey(ien) || !c2.OrigCPDic.ContainsKey(ien))
                return false;
            if (!c1.OrigVIDic.ContainsKey(ien) || !c2.OrigVIDic.ContainsKey(ien))
                return false;
            if (!c1.OrigOBDic.ContainsKey(ien) || !c2.OrigOBDic.ContainsKey(ien))
                return false;

            // A different number of stored texts of any kind counts as a change before any text is
            // compared.
            if (c1.OrigGNDic[ien].Count != c2.OrigGNDic[ien].Count)
                return true;
            if (c1.OrigCPDic[ien].Count != c2.OrigCPDic[ien].Count)
                return true;
            if (c1.OrigVIDic[ien].Count != c2.OrigVIDic[ien].Count)
                return true;
            if (c1.OrigOBDic[ien].Count != c2.OrigOBDic[ien].Count)
                return true;

            // Entries are sorted by text length and compared by position, ignoring instruction
            // IENs, so the same texts under different IENs count as unchanged. For example,
            // {1:"ab", 2:"xyz"} and {5:"xyz", 9:"ab"} both sort to "ab", "xyz" and match.
            List<KeyValuePair<long, string>> gn1 = c1.OrigGNDic[ien].ToList();
            gn1.Sort ((x, y) => x.Value.Length.CompareTo (y.Value.Length));
            List<KeyValuePair<long, string>> gn2 = c2.OrigGNDic[ien].ToList();
            gn2.Sort ((x, y) => x.Value.Length.CompareTo (y.Value.Length));
            for (int i = 0; i < gn1.Count; i++)
                if (gn1[i].Value.Trim() != gn2[i].Value.Trim())
                    return true;

            // count comes from c1, which equals c2's count after the checks above, so indexing cp2
            // stays in range.
            int count = c1.OrigCPDic[ien].Count;
            List<KeyValuePair<long, string>> cp1 = c1.OrigCPDic[ien].ToList();
            cp1.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            List<KeyValuePair<long, string>> cp2 = c2.OrigCPDic[ien].ToList();
            cp2.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            for (int i = 0; i < count; i++)
                if (cp1[i].Value.Trim() != cp2[i].Value.Trim())
                    return true;

            // Visit instructions are compared the same way, by length rank and trimmed text.
            count = c1.OrigVIDic[ien].Count;
            List<KeyValuePair<long, string>> vi1 = c1.OrigVIDic[ien].ToList();
            vi1.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            List<KeyValuePair<long, string>> vi2 = c2.OrigVIDic[ien].ToList();
            vi2.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            for (int i = 0; i < count; i++)
                if (vi1[i].Value.Trim() != vi2[i].Value.Trim())
                    return true;

            // OB notes are compared the same way, after goal notes, care plans and visit
            // instructions have all matched.
            count = c1.OrigOBDic[ien].Count;
            List<KeyValuePair<long, string>> ob1 = c1.OrigOBDic[ien].ToList();
            ob1.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            List<KeyValuePair<long, string>> ob2 = c2.OrigOBDic[ien].ToList();
            ob2.Sort((x, y) => x.Value.Length.CompareTo(y.Value.Length));
            for (int i = 0; i < count; i++)
                if (ob1[i].Value.Trim() != ob2[i].Value.Trim())
                    return true;

            // Reaching here means all four kinds have equal counts and matching trimmed texts for
            // this problem.
            return false;
        }

        /// <summary>
        /// Keeps the active dictionaries in step with a registered rpc action.
        /// </summary>
        /// <param name="rpcAction"></param>
        private void SyncInstruction(RPCActionSnapShot rpcAction)
        {
            // Starts as an empty placeholder, and each handled case points it at the matching
            // active dictionary.
            Dictionary<long, Dictionary<long, string>> dics = new Dictionary<long, Dictionary<long, string>>();
            long problemIen = 0, ien = 0;
            var actionType = rpcAction.ActionPerformed;
            var instructionText = string.Empty;
            PlanningInstruction newInst = null;
            string instructionTypeName = "";
            // Each case reads the problem IEN, instruction IEN and text from the action's
            // ClonedTarget. Line breaks are removed without adding a space, unlike in the
            // constructor; the GetChanged comparisons allow for this because they strip spaces
            // too.
            switch (rpcAction.InstructionType)
            {
                case InstructionType.GoalNote:
                    instructionTypeName = "GoalNote";
                    newInst = ((PlanningInstruction) rpcAction.ClonedTarget);
                    problemIen = newInst.ProblemIEN;
                    ien = newInst.IEN;
                    instructionText = newInst.Texts.Value.Replace("\r\n", "");
                    dics = ActvGNDic;
                    break;
                case InstructionType.CarePlan:
                    instructionTypeName = "CarePlan";
                    newInst = ((PlanningInstruction) rpcAction.ClonedTarget);
                    problemIen = newInst.ProblemIEN;
                    ien = newInst.IEN;
                    instructionText = newInst.Texts.Value.Replace("\r\n", "");
                    dics = ActvCPDic;
                    break;
                case InstructionType.VisitIns:
                    instructionTypeName = "VisitIns";
                    problemIen = ((VisitInstruction) rpcAction.ClonedTarget).ProblemIEN;
                    ien = ((VisitInstruction) rpcAction.ClonedTarget).IEN;
                    instructionText = ((VisitInstruction) rpcAction.ClonedTarget).Texts.Value.Replace("\r\n", "");
                    dics = ActvVIDic;
                    break;
                case InstructionType.OBNote:
                    instructionTypeName = "OBNote";
                    problemIen = ((VisitInstruction)rpcAction.ClonedTarget).ProblemIEN;
                    ien = ((VisitInstruction)rpcAction.ClonedTarget).IEN;
                    instructionText = ((VisitInstruction)rpcAction.ClonedTarget).Texts.Value.Replace("\r\n", "");
                    dics = ActvOBDic;
                    break;
                // ProviderText actions leave the dictionaries as they are.
                case InstructionType.ProviderText:
                    return; // Not applicable in this case.
            }

            // An instruction type not listed above also ends up here, since problemIen stays 0,
            // and the message then shows an empty type name.
            if (problemIen == 0)
            {
                ShowMessage("SyncInstruction ProblemIEN is empty.  InstructionType: " + instructionTypeName, "SyncInstruction");
                return;
            }
            try
            {
                // Removal uses OldIEN, not the target's IEN, and is skipped when the problem or
                // that instruction is not stored.
                if (actionType == Model.RPCAction.Delete || actionType == Model.RPCAction.Inactivate || actionType == Model.RPCAction.LogicalDelete)
                {
                    // Delete the oldInst, and that's it.
                    if (dics.ContainsKey(problemIen) && dics[problemIen].ContainsKey (rpcAction.OldIEN))
                        dics[problemIen].Remove (rpcAction.OldIEN);
                }
                else if (actionType == Model.RPCAction.Add || actionType == Model.RPCAction.Replace)
                {
                    // Insert the new Instruction or insert the new one then delete the old one
                    if (!dics.ContainsKey(problemIen))
                        dics.Add(problemIen, new Dictionary<long, string>());

                    // An existing entry with the same IEN keeps its old text. For Replace, the
                    // entry under OldIEN is removed after the add, and Dictionary.Remove on a
                    // missing key just returns false.
                    if (!dics[problemIen].ContainsKey(ien))
                        dics[problemIen].Add(ien, instructionText);
                    if (actionType == Model.RPCAction.Replace)
                        dics[problemIen].Remove(rpcAction.OldIEN);
                }
                else if (actionType == Model.RPCAction.Update)
                {
                    // Update the problem instruction
                    if (dics.ContainsKey(problemIen) && dics[problemIen].ContainsKey (ien))
                    {
                        // Updates to instructions that are not already stored are ignored rather
                        // than added.
                        dics[problemIen][ien] = instructionText;
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only reported. The action stays on the stack because
                // RegisterRPCAction pushed it first, and its rollback setup still runs afterwards.
                ShowMessage("SyncInstruction has an error: " + e.Message + "\r\n\r\nrpcAction.InstructionType " + instructionTypeName + "\r\n\r\nActionType " + actionType.ToString() + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "SyncInstruction");
            }
        }
    }
}
