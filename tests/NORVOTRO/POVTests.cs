using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Model;
using NORVOTRO.ViewModel;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The POV dialog's jobs through MainViewModel and POVViewModel against the server stand-in on
    /// tests/data/pov.txt: asthma (with a POV at the visit), knee pain (needs a finding; a goal note,
    /// a visit instruction and a treatment) and a wrist fracture (has fracture healings). Save,
    /// Cancel and Add Treatment open WPF windows in the same methods, which therefore do not load
    /// under Mono: the private methods they write through are called (by reflection) as they call them.
    /// </summary>
    public class POVTests : ProblemListTest
    {
        public POVTests() : base("pov.txt") { }

        /// <summary>Save's writes when every problem stays ticked (the dialog's Save runs SaveCommand's loop, then these).</summary>
        private static void Save(POVViewModel vm)
        {
            foreach (var p in vm.ProblemViewModels) p.IsPOV = p.LocalIsPOV;
            Ui.Call(vm, "EMSaveCPTCode");
            Ui.Call(vm, "SavePOVs");
        }

        private static Stubs.Server.Record Pov(string problem)
        {
            return Data.Find("pov", "problem", problem);
        }

        [Fact]
        public void TheVisitsEAndMLevelIsShownItsLongNameToldAndAnotherLevelReplacesIt()
        {
            var vm = OpenPOV();
            Assert.Equal(("99213", EMPatientType.EstablishedPatient, true), (vm.SelectedEMLevel.CPTCode, vm.SelectedPatientType, vm.EMEnabled));

            vm.SelectedPatientType = EMPatientType.NewPatient;
            vm.HighlightedEMLevel = vm.EMLevelOfServiceListFiltered.Single();
            vm.EMShowCPTLongNameCommand.Execute(null);
            Assert.Equal("CPT Long Name: 99201: Office or other outpatient visit, new patient, brief", Shown.Last());
            vm.HighlightedEMLevel.IsSelected = true;
            Save(vm);
            Assert.Equal(new[] { "99201" }, Data.Of("vcpt").Select(c => c["code"]));
        }

        [Fact]
        public void TickedProblemsAreSavedAsPOVsWithPrimaryEpisodicityInjuryFindingAndHealing()
        {
            var vm = OpenPOV();
            var asthma = vm.ProblemViewModels[0];
            var knee = vm.ProblemViewModels[1];
            var wrist = vm.ProblemViewModels[2];
            // the visit's POVs give the primary and the episodicity
            Assert.Equal((asthma, "New", "WELL CONTROLLED"), (vm.PrimaryPOVProblemViewModel, asthma.EpisodicityResolution.ResolvedEpisodicity.Term, vm.AsthmaControl));
            Assert.Equal((true, false, true), (vm.HasAnyAsthmaRelated, vm.SaveCommand.CanExecute(null), vm.HasAnyFractureHealings));

            knee.FindingAbnormal = true;
            knee.EpisodicityResolution.ResolvedEpisodicity = knee.EpisodicityResolution.EREpisodicities.Single(e => e.Term == "Follow-up");
            knee.POVProviderText = "Sore left knee";
            knee.Problem.Injury = new InjuryRecord { AssociatedWith = "SPORTS", Code = "W01", Place = "HOME", Episodicity = "FIRST VISIT", Onset = IPDate.ToIPDate("3261213") };
            wrist.SelectedFractureHealing = wrist.Problem.FractureHealings[1];
            vm.PrimaryPOVProblemViewModel = knee;
            Assert.True(vm.SaveCommand.CanExecute(null));
            Save(vm);

            Assert.Equal(("", "New", "WELL CONTROLLED"), (Pov("1")["primary"], Pov("1")["episodicity"], Pov("1")["asthma"]));
            var saved = Pov("2");
            Assert.Equal(("1", "Follow-up", "263654008", "Sore left knee", "M25.569"), (saved["primary"], saved["episodicity"], saved["finding"], saved["text"], saved["icd"]));
            Assert.Equal(("SPORTS", "W01", "HOME", "First", "3261213"), (saved["injassoc"], saved["injcode"], saved["injplace"], saved["injepisodicity"], saved["injdate"]));
            Assert.Equal(("371086003", "Fracture of wrist"), (Pov("3")["healing"], wrist.SNOMEDDesc));
            Assert.Equal(new long[] { 1, 2, 3 }, vm.MVM.ExistingPOVs.Select(p => p.ProblemIEN));

            // the visit opened again reads the knee's POV back with its finding and provider text
            var again = OpenPOV();
            Assert.Equal(3, again.ExistingPOVs.Count);
            Assert.Equal((true, "Sore left knee"), (again.ProblemViewModels[1].FindingAbnormal, again.ProblemViewModels[1].POVProviderText));
        }

        /// <summary>With apply-to-all the selected problem's comprehension, readiness and minutes go to every ticked education, once the user agrees.</summary>
        [Theory]
        [InlineData(InteractionResult.Yes, "DP|FAIR|10|EAGER TO LEARN,M|FAIR|10|EAGER TO LEARN")]
        [InlineData(InteractionResult.No, "DP|GOOD|10|EAGER TO LEARN")]
        public void TickedEducationIsSavedForEveryProblemOnceTheUserAgrees(InteractionResult answer, string saved)
        {
            var vm = OpenPOV();
            Assert.Equal((true, true, 10), (vm.ApplyToAllEducations, vm.HasAnyEducation, vm.SelectedProblemViewModel.EducationDuration));
            vm.ProblemViewModels[1].UpdateEducationsByMnemonic("M", true);
            vm.SelectedProblemViewModel.ComprehensionLevel = "FAIR";
            vm.SelectedProblemViewModel.EducationDuration = 20;
            Answer = answer;
            Save(vm);
            Assert.Contains("The Comprehension and Readiness will be applied to all 2 checked educations.", Shown.Last());
            Assert.Equal(saved, string.Join(",", Data.Of("education").Select(e => string.Join("|", e["mnemonic"], e["comprehension"], e["minutes"], e["readiness"]))));
        }

        /// <summary>An unticked problem loses its POV; at an inpatient stay the ticked ones are marked used for it, and an unticked one unmarked.</summary>
        [Theory]
        [InlineData(false, "", null)]
        [InlineData(true, "1", "")]
        public void UntickedProblemsLoseTheirPOVOrTheirInpatientUse(bool inpatient, string usedWhileTicked, string usedUnticked)
        {
            Data.Find("visit", "ien", "5001")["inpatient"] = inpatient ? "1" : null;
            var vm = OpenPOV();
            Save(vm);
            Assert.Equal(usedWhileTicked, Pov("1")["inpatient"]);
            var asthma = vm.ProblemViewModels[0];
            asthma.LocalIsPOV = false;
            Ui.Call(vm, "TryToDeletePOVs", (object)new[] { asthma });
            Assert.Equal(usedUnticked, Pov("1")?["inpatient"]);
        }

        /// <summary>With no visit in the dialog's context yet there are no POVs at it, and the ticked problems are saved.</summary>
        [Fact]
        public void TickedProblemsAreSavedBeforeTheVisitIsKnown()
        {
            var vm = OpenPOV();
            vm.VisitContext = new VisitContext();
            Save(vm);
            Assert.Equal(new long[] { 1, 2, 3 }, vm.MVM.ExistingPOVs.Select(p => p.ProblemIEN));
        }

        /// <summary>Two change managers of the knee: equal when nothing changed, different once its goal note's text is.</summary>
        [Fact]
        public void AGoalNoteChangedSinceIsSeenAsAChange()
        {
            var before = OpenPOV().ChangeManager;
            Assert.False(RPCChangeManager.ProblemInstructionHasChanged(2, before, OpenPOV().ChangeManager));
            Data.Find("instruction", "ien", "1")["text"] = "Walk twice daily";
            Assert.True(RPCChangeManager.ProblemInstructionHasChanged(2, before, OpenPOV().ChangeManager));
        }

        [Fact]
        public void TickedTreatmentsAreAddedAndUntickedOnesRemoved()
        {
            var vm = OpenPOV();
            var dialog = new TreatmentSelectViewModel { Problem = vm.ProblemViewModels[1].Problem };
            Assert.Equal(new[] { "Inhaled steroid False", "Physical therapy True" }, dialog.Treatments.Select(t => t.SNOMEDDesc + " " + t.IsSelected));
            dialog.Treatments[0].IsSelected = true;
            dialog.Treatments[1].IsSelected = false;
            List<TreatmentRecord> chosen = null;
            dialog.CloseCallback = list => chosen = list;
            dialog.SaveCommand.Execute(null);

            // as the POV dialog's callback does: ticked ones to add, unticked stored ones to delete
            var post = chosen.Where(t => t.IsSelected || t.IEN != 0).ToList();
            foreach (var t in post) { t.ProblemIEN = 2; t.VisitIEN = 5001; t.Delete = !t.IsSelected; }
            Ui.Call(vm, "ProcessTreatments", post);
            Assert.Equal(new[] { "304566005" }, Data.Of("visittreatment").Select(t => t["conceptid"]));
        }

        [Fact]
        public void EditedInstructionsAreWrittenAndRolledBackWithTheirSpaces()
        {
            var vm = OpenPOV();
            var knee = vm.ProblemViewModels[1];
            int committed = 0;
            knee.ProviderInfo.InUnitGoalNotes[0].Texts.Value = "Walk twice daily";
            knee.ProviderInfo.InUnitVisitInstructions[0].Texts.Value = "Ice the knee\r\nand rest it";
            vm.UpdateInstructionsCommand.Execute(new System.Action(() => committed++));
            Assert.Equal((2, 2, false), (committed, vm.ChangeManager.RescindableActions.Count, vm.RollbackHasBeenCompleted));
            Assert.Equal(new[] { "Walk twice daily", "Ice the knee and rest it" }, Data.Of("instruction").Select(i => string.Join("/", i.All("text"))));

            // none ticked: both are kept, in their order
            var written = vm.ChangeManager.RescindableActions.ToArray();
            vm.ChangeManager.Rollback();
            Assert.Equal(written, vm.ChangeManager.RescindableActions);
            Rollback(vm);
            Assert.Equal(new[] { "Walk daily", "Ice the knee" }, Data.Of("instruction").Select(i => string.Join("/", i.All("text"))));
            Assert.Equal((0, true, "Walk daily"), (vm.ChangeManager.RescindableActions.Count, vm.RollbackHasBeenCompleted, knee.ProviderInfo.InUnitGoalNotes[0].Texts.Value));
        }
    }
}
