/*
 * Calls ProblemRepos and EMRepository directly against problems.txt. Each test checks what they
 * return and what reached the server, through the base class's Data rows, its Log of RPC calls
 * read with LastCall, and the messages in Shown. Some repository state is static and outlives a
 * test: the HasDuplicate flags, the EM level cache and cached parameter reads. Tests that depend
 * on that state clear it first or assert on the first read. Reflection reaches the private cache
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Repository;
using NORVOTRO.ViewModel;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>The problem list's jobs through ProblemRepos and EMRepository against the server stand-in.</summary>
    public class ProblemReposTests : ProblemListTest
    {
        [Fact]
        public void QualifierListsKeepTheFirstOfADuplicateTermAndFlagIt()
        {
            // The flags are static and may be left set by earlier tests, so they are cleared
            // before the loads that should raise them.
            ProblemRepos.HasDuplicateEpisodicities = ProblemRepos.HasDuplicateSeverities = ProblemRepos.HasDuplicateFindingSites = false;
            var episodicities = ProblemRepos.GetStaticEpisodicities();
            // A repeated term is dropped, keeping the first, so New keeps the concept ID checked
            // next.
            Assert.Equal(new[] { "New", "Follow-up" }, episodicities.Select(q => q.Term));
            Assert.Equal("255407002", episodicities[0].SNOMEDConceptID);
            // Every loaded episodicity is typed E and has Delete "0".
            Assert.All(episodicities, q => Assert.Equal(("E", "0"), (q.Type, q.Delete)));
            Assert.True(ProblemRepos.HasDuplicateEpisodicities);
            Assert.Equal(new[] { "Mild", "Severe" }, ProblemRepos.GetSeverities().Select(q => q.Term));
            Assert.False(ProblemRepos.HasDuplicateSeverities);
            // Terms keep the case they are stored with, so "chronic" stays lower case.
            Assert.Equal(new[] { "Acute", "Subacute", "chronic" }, ProblemRepos.GetClinicalCourses().Select(q => q.Term));
            // Finding sites are typed F, and the duplicate Knee row collapses into one.
            Assert.Equal(new[] { "Knee|F" }, ProblemRepos.GetFindingSites().Select(q => q.Term + "|" + q.Type));
            Assert.True(ProblemRepos.HasDuplicateFindingSites);
        }

        [Fact]
        public void TreatmentsAreListedAndAVisitTreatmentIsAddedAndDeleted()
        {
            var treatments = ProblemRepos.GetTreatments();
            // The ICD column is empty for the procedure, and loading the list raises
            // HasDuplicateTreatments.
            Assert.Equal(new[] { "Inhaled steroid|J45.909|MED", "Physical therapy||PROC" }, treatments.Select(t => t.SNOMEDDesc + "|" + t.ICD + "|" + t.Group));
            Assert.True(ProblemRepos.HasDuplicateTreatments);
            var tr = treatments[0];
            // AddTreatment needs the visit, problem, patient and provider numbers, taken here from
            // the data file's visit 5001, patient 101 and user 1.
            tr.VisitIEN = 5001; tr.ProblemIEN = 1; tr.PatientIEN = 101; tr.ProviderIEN = 1;
            var added = ProblemRepos.AddTreatment(tr);
            Assert.True(added.StatusOk.Value);
            // added.Code holds the new visittreatment row's ien, and that row stores the
            // treatment's concept ID.
            Assert.Equal("304566005", Data.Find("visittreatment", "ien", added.Code.ToString())["conceptid"]);
            tr.IEN = added.Code;
            // The second delete finds no row and reports StatusOk false instead of throwing.
            Assert.True(ProblemRepos.DeleteTreatment(tr).StatusOk.Value);
            Assert.False(ProblemRepos.DeleteTreatment(tr).StatusOk.Value);
        }

        [Fact]
        public void TheActiveAndTheInactiveProblemsAreReadWithTheirQualifiers()
        {
            var active = ProblemRepos.GetProblemRecords(false);
            // Problem 4 is the only inactive one. Problem 5 is personal history and is still read
            // with the active problems.
            Assert.Equal(new long[] { 1, 2, 3, 5 }, active.Select(p => p.IEN));
            Assert.Equal(("Asthma", "J45.909", ProblemStatus.Active, 5001), (active[0].ProviderText, active[0].ICD, active[0].Status, active[0].Visit.IEN));
            Assert.Equal("New|255407002", active[0].Qualifiers.Select(q => q.Term + "|" + q.SNOMEDConceptID).Single());
            Assert.Equal((ProblemStatus.PersonalHx, true), (active[3].Status, active[3].IsPersonalHistory));
            Assert.Equal(new long[] { 4 }, ProblemRepos.GetInactiveProblemRecords(false).Select(p => p.IEN));
        }

        [Fact]
        public void ProblemsLoadAsynchronouslyAndAFailedLoadStillCallsBack()
        {
            var done = new ManualResetEventSlim();
            IList<string> rows = null;
            int called = 0;
            // The callback receives the handle the call returned, and the raw rows, which
            // FromRecords turns into the same list as the synchronous read.
            int handle = ProblemRepos.GetProblemRecordsAsync((h, data) => { called = h; rows = data; done.Set(); }, false);
            // The five-second limit makes a lost callback fail the test instead of hanging it.
            Assert.True(done.Wait(5000));
            Assert.Equal(handle, called);
            Assert.Equal(new long[] { 1, 2, 3, 5 }, ProblemRecord.FromRecords(rows.ToList()).Select(p => p.IEN));
            // Cancelling a call that has already finished returns false.
            Assert.False(ProblemRepos.CancelAsyncCall(handle));

            // a patient the server does not know: the call fails
            Data.First("session")["patient"] = "999";
            // With the session's patient set to 999 the synchronous read throws, while the async
            // read below still calls back, with null rows.
            Assert.ThrowsAny<Exception>(() => ProblemRepos.GetProblemRecords(false));
            // The event is reset so that Wait blocks until the second callback arrives.
            done.Reset();
            ProblemRepos.GetProblemRecordsAsync((h, data) => { rows = data; done.Set(); }, false);
            Assert.True(done.Wait(5000));
            Assert.Null(rows);
        }

        /// <summary>A status with no name here (C, chronic) is written back as it was read; personal history is sent as inactive.</summary>
        [Fact]
        public void AProblemsStatusIsWrittenBackAsItWasRead()
        {
            // Problem 2 is stored with status C, which has no named ProblemStatus, so the read
            // after the update is compared against the cast (ProblemStatus)'C'.
            var knee = ProblemRepos.GetProblemRecord(2);
            knee.ProviderText = "Knee pain, both";
            Assert.True(ProblemRepos.UpdateProblem(knee).StatusOk.Value);
            Assert.Equal(("Knee pain, both", (ProblemStatus)'C'), (ProblemRepos.GetProblemRecord(2).ProviderText, ProblemRepos.GetProblemRecord(2).Status));
            // After the update the in-memory record shows Inactive, while reading it back gives
            // PersonalHx.
            knee.Status = ProblemStatus.PersonalHx;
            knee.IsPersonalHistory = true;
            Assert.True(ProblemRepos.UpdateProblem(knee).StatusOk.Value);
            Assert.Equal((ProblemStatus.Inactive, ProblemStatus.PersonalHx), (knee.Status, ProblemRepos.GetProblemRecord(2).Status));
        }

        /// <summary>
        /// An episodicity qualifier entered by user 1 and not deleted. The date is a
        /// seven-character string in the form the server stores.
        /// </summary>
        private static QualifierRecord Episodicity(string term)
        {
            return new QualifierRecord { Type = "E", Term = term, EnteredByIEN = 1, EnteredDate = "3261214", Delete = "0" };
        }

        /// <summary>A POV's injury and fracture healing are read back onto the problem; an edit of the saved POV sends its new episodicity.</summary>
        [Fact]
        public void APOVsInjuryAndHealingAreReadBackAndItsEpisodicityEdited()
        {
            // Knee pain gets an episodicity, an injury and a ticked fracture healing, and is set
            // as a new POV for visit 5001 with no existing POVs passed.
            var knee = ProblemRepos.GetProblemRecord(2);
            knee.Qualifiers.Add(Episodicity("Follow-up"));
            knee.Injury = new InjuryRecord { AssociatedWith = "SPORTS", Code = "W01", Place = "HOME", Episodicity = "FIRST VISIT", Onset = IPDate.ToIPDate("3261213") };
            knee.FractureHealings.Add(new HealingRecord("Routine healing|371085004") { IsSelected = true });
            var pvm = new ProblemViewModel { Problem = knee, ActivePOV = new POVRecord("") };
            Assert.True(ProblemRepos.SetAsPOV(pvm, new List<POVRecord>()).StatusOk.Value);
            var pov = ProblemRepos.GetPOVs(5001).Single(p => p.ProblemIEN == 2);

            // A new record carrying only IEN 2 shows that the injury is read from the saved POV
            // rather than left over from the knee record.
            var read = new ProblemRecord { IEN = 2 };
            var readVm = new ProblemViewModel { Problem = read, ActivePOV = pov };
            // The record is passed by ref and gets Injury filled in. The view model's
            // SelectedFractureHealing is set from the POV.
            ProblemRepos.GetInjuryForProblem(ref read, 5001, readVm);
            Assert.Equal(("SPORTS", "W01", "HOME", "FIRST VISIT", new DateTime(2026, 12, 13)),
                         (read.Injury.AssociatedWith, read.Injury.Code, read.Injury.Place, read.Injury.Episodicity, read.Injury.Date));
            Assert.Equal("371085004", readVm.SelectedFractureHealing.SNOMEDConceptID);

            // Replacing the first qualifier and calling SetAsPOVSpecial with the saved POV edits
            // that POV. GetPOV by its POVIEN then reads the new episodicity.
            knee.Qualifiers[0] = Episodicity("New");
            Assert.True(ProblemRepos.SetAsPOVSpecial(pvm, new[] { pov }).StatusOk.Value);
            Assert.Equal("New", ProblemRepos.GetPOV(5001, pov.POVIEN).EpisodicityTerm);
        }

        /// <summary>The injury is removed whole only when every field is cleared ("@"), its cause too.</summary>
        [Theory]
        [InlineData("FALL", "0^@^@^@^@^^^", "3261213")]
        [InlineData("@", "0^@^@^@^@^@^^", "")]
        public void AnInjuryIsRemovedWholeOnlyWhenAllItsFieldsAreCleared(string cause, string sentInjury, string onsetLeft)
        {
            var asthma = ProblemRepos.GetProblemRecord(1);
            // Visit 5001 has one POV, problem 1's, stored as pov row 1, which is checked at the
            // end.
            var pov = ProblemRepos.GetPOVs(5001).Single();
            var pvm = new ProblemViewModel { Problem = asthma, ActivePOV = pov };
            asthma.Injury = new InjuryRecord { AssociatedWith = "SPORTS", Code = "W01", Place = "HOME", Episodicity = "REVISIT", Onset = IPDate.ToIPDate("3261213") };
            ProblemRepos.SetAsPOV(pvm, new[] { pov });
            // The full injury is saved first and then every field but the cause is cleared with
            // "@". While FALL stays, the sent cause piece is empty and the stored onset remains.
            // When the cause is "@" too, that piece carries "@" and the onset is removed.
            asthma.Injury = new InjuryRecord { AssociatedWith = "@", Code = "@", Place = "@", Episodicity = "@", Cause = cause };
            ProblemRepos.SetAsPOV(pvm, new[] { pov });
            Assert.EndsWith(sentInjury, LastCall("BGOVPOV SET"));
            Assert.Equal(onsetLeft, Data.Find("pov", "ien", "1")["injdate"]);
        }

        [Fact]
        public void EMLevelsAreTheOfficeVisitsAndARowWithFewerThanSevenPiecesFailsThem()
        {
            // the levels are kept for the life of the process: other tests may have read them already
            typeof(EMRepository).GetField("_emCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            var limited = Data.Of("emlevel").ElementAt(1);
            // Nulling the second row's ien is how this test shortens it. The read then throws, and
            // restoring "22" lets it succeed.
            limited["ien"] = null;
            Assert.Throws<InvalidOperationException>(() => EMRepository.GetEMOptions());
            limited["ien"] = "22";
            var options = EMRepository.GetEMOptions();
            Assert.Equal(new[] { "99201", "99213" }, options.Select(o => o.CPTCode));
            // options[1] is the restored row, so its ien, code, description and name are checked
            // together.
            Assert.Equal(("22", "E3", "Established patient, limited", "LIMITED"), (options[1].IEN, options[1].Code, options[1].Description, options[1].Name));
            Assert.True(EMRepository.IsNewPatient());
        }

        /// <summary>The user holds PROVIDER and BGOZ CAC; BGO IPL DISABLE is set for the user and the class.</summary>
        [Theory]
        [InlineData("", "", true, true, false)]
        [InlineData("BGO IPL DISABLE", "BGOZ VIEW ONLY", false, true, true)]
        [InlineData("BGO IPL OTHER", "PROVIDER", true, false, false)]
        public void SecurityKeysAndTheDisableParameterAreChecked(string disableParam, string functionKey, bool enabled, bool disabledForUser, bool disabledForClass)
        {
            // The key flags are the same in every row, and the row decides only IsEnabled and the
            // two disabled flags. For example, BGO IPL DISABLE with BGOZ VIEW ONLY comes out not
            // enabled and disabled for both user and class, while BGO IPL OTHER with PROVIDER
            // stays enabled.
            var keys = ProblemRepos.CheckSecurity(disableParam, functionKey);
            Assert.Equal((true, true, false), (keys.IsProvider, keys.IsCAC, keys.IsViewOnly));
            Assert.Equal((enabled, disabledForUser, disabledForClass), (keys.IsEnabled, keys.DisabledForUser, keys.DisabledForClass));
        }

        [Fact]
        public void LateralityEquivalentsAndDuplicatesOfAProblemAreFound()
        {
            // Problem 2 is Knee pain with no side, and the patient's left knee pain is its
            // laterality equivalent. A right knee pain check offers to add it or to replace the
            // one with no side. A check with no side offers to add or to edit the existing one.
            // The common cold concept finds nothing.
            Assert.Equal(new[] { "Select/Edit Knee pain, left True" },
                         ProblemRepos.GetLateralityEquivalents(ProblemRepos.GetProblemRecord(2)).Select(d => d.Action + " " + d.Desc + " " + d.Lateralized));
            Assert.Equal(new[] { "Add: Knee pain, right", "Select/Replace: Knee pain with Knee pain, right" },
                         ProblemRepos.CheckForDuplication(new ProblemRecord { SNOMEDConceptID = "30989003", Laterality = "Right" }).Select(d => d.Action + ": " + d.Desc));
            Assert.Equal(new[] { "Add: Knee pain", "Select/Edit: Knee pain" },
                         ProblemRepos.CheckForDuplication(new ProblemRecord { SNOMEDConceptID = "30989003", Laterality = "" }).Select(d => d.Action + ": " + d.Desc));
            Assert.Empty(ProblemRepos.CheckForDuplication(new ProblemRecord { SNOMEDConceptID = "54150009" }));
        }

        [Fact]
        public void ParametersAndSettingsAreSavedAndReadAndCachedReadsKeepTheirFirstValue()
        {
            Assert.False(ProblemRepos.GetIncludeEyeRelated());
            // Set with "1" and read back as true.
            ProblemRepos.SetIncludeEyeRelated("1");
            Assert.True(ProblemRepos.GetIncludeEyeRelated());
            Assert.Equal("POV^CVG", ProblemRepos.GetCoreTabSettings());
            ProblemRepos.SetCoreTabSettings("CVG");
            Assert.Equal("CVG", ProblemRepos.GetCoreTabSettings());
            ProblemRepos.SetAppSettings("ZOOM", "POVCVG", "120");
            Assert.Equal("120", ProblemRepos.GetAppSettings("ZOOM", "POVCVG"));
            // Finding headers and templates come back as the raw ^-separated rows.
            Assert.Equal(new[] { "1^260385009^Normal", "2^263654008^Abnormal" }, ProblemRepos.GetFindingHeaders());
            Assert.Equal(new[] { "17^ASTHMA CARE PLAN" }, ProblemRepos.GetTemplates("CARE"));

            Assert.Equal("0", ProblemRepos.GetParam("BGO IPL EYE DX", "SYS"));
            // The first GetParam cached "0", so changing the data row leaves the cached read
            // unchanged. Only returnCached: false reads the new value.
            Data.Find("parameter", "name", "BGO IPL EYE DX")["value"] = "1";
            Assert.Equal("0", ProblemRepos.GetParam("BGO IPL EYE DX", "SYS"));
            Assert.Equal("1", ProblemRepos.GetParam("BGO IPL EYE DX", "SYS", returnCached: false));
        }

        [Fact]
        public void ARefusalReadsAsAFailureWithItsReasonAndAnEmptyReplyAsNothing()
        {
            var update = ProblemRepos.UpdateProblem(new ProblemRecord { IEN = 99 });
            // A refusal carries code -1 and the server's text as Message, with StatusOk false.
            Assert.Equal((false, -1, "Problem not found"), (update.StatusOk.Value, update.Code, update.Message));
            Assert.False(ProblemRepos.DeletePOV(new POVRecord("99")).StatusOk.Value);
            // The failed comment add returns a zero CommentIEN and shows the server's reply as a
            // message rather than throwing. EMGetCPTCode likewise returns null and shows its
            // error.
            Assert.Equal(0, ProblemRepos.AddCommentRecord(new CommentRecord { ProblemIEN = 99, Narrative = "x" }).CommentIEN);
            Assert.Contains("Error adding Comment: -1^Problem not found", Shown);
            Assert.Null(ProblemRepos.EMGetCPTCode(7777, 101));
            Assert.Contains("EMGetCPTCode error: EMGetCPTCode error: -1  Message: Visit not found", Shown);
            // A blank problem with no POVs gives StatusOk false instead of an exception.
            Assert.False(ProblemRepos.SetAsPOVSpecial(new ProblemViewModel { Problem = new ProblemRecord() }, new POVRecord[0]).StatusOk.Value);

            // an unknown RPC fails the call; the caller reports it and goes on
            var visit = new Visit { IEN = 7, VisitStr = "11;3261214;A", Provider = new StringId("1", "PROVIDER,PAT") };
            // The same Visit object comes back with IEN still 7, and the failure only shows up as
            // a message.
            Assert.Same(visit, ProblemRepos.GetVisitIEN(visit, 101));
            Assert.Equal(7, visit.IEN);
            Assert.Contains(Shown, s => s.StartsWith("Error: CreateVisit failed"));

            // Missing rows read as null or empty rather than throwing.
            Assert.Null(ProblemRepos.GetPOV(5001, 99));
            Assert.Null(ProblemRepos.GetProblemRecord(99));
            Assert.Empty(ProblemRepos.GetLateralityEquivalents(new ProblemRecord { SNOMEDConceptID = "1" }));
        }
    }
}
