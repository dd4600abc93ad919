// The server stand-in's answers to NORVOTRO's care plans, goal notes, visit instructions and OB
// notes (NORVOTRO's ProblemRepos), computed from the data file's records
//   [instruction] ien, type (C care plan, G goal note, V visit instruction, O OB note), patient,
//                 problem, visit, event (FM date), author, status (A active, E entered in error,
//                 R replaced, or as set), signed (1), signer, reason, comment, text (one a line)
// A signed instruction can no longer be changed or deleted, only replaced or marked in error; set
// again with its text unchanged and another status it takes that status (a care plan set active
// again).
using System;
using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        /// <summary>Saves an instruction of the type: a new one for an empty IEN (or 0), else the one named; with the status if one is given.</summary>
        private List<string> SetInstruction(string type, string ien, string patient, string problem, string visit, string eventDate,
                                            string author, List<string> text, string replaces = "", string status = "")
        {
            if (Find("problem", problem) == null) return Fail("Problem not found");
            var r = Instruction(type, ien == "0" ? "" : ien);
            if (r == null && ien.Length > 0 && ien != "0") return Fail("Instruction not found");
            if (r != null && r["signed"] == "1" && (!r.All("text").SequenceEqual(text) || status.Length == 0 || status == r["status"]))
                return Fail("A signed instruction cannot be changed");
            if (r == null)
            {
                r = New("instruction");
                r["type"] = type;
                r["status"] = "A";
            }
            if (status.Length > 0) r["status"] = status;
            r["patient"] = patient;
            r["problem"] = problem;
            r["visit"] = visit;
            r["event"] = eventDate.Length > 0 ? eventDate : DateFunctions.DateToFMDateStr(DateTime.Now);
            r["author"] = author.Length > 0 ? author : Context("user");
            r["text"] = null;
            foreach (var line in text) r.Add("text", line);
            var old = Instruction(type, replaces);
            if (old != null) old["status"] = "R";
            return Reply(r["ien"]);
        }

        /// <summary>The instruction of the IEN if it is of one of the types.</summary>
        private Record Instruction(string types, string ien)
        {
            var r = Find("instruction", ien);
            return r != null && types.Contains(r["type"]) ? r : null;
        }

        [Rpc("BGOVVI SET")]
        private List<string> SetVisitInstruction(object[] a) { return SetVisitNote("V", a); }

        [Rpc("BGOVOB SET")]
        private List<string> SetOBNote(object[] a) { return SetVisitNote("O", a); }

        /// <summary>"IEN^visit^problem^patient^^" and the text.</summary>
        private List<string> SetVisitNote(string type, object[] a)
        {
            var row = Arg(a, 0);
            return SetInstruction(type, P(row, 1), P(row, 4), P(row, 3), P(row, 2), "", "", Rows(a, 1));
        }

        /// <summary>(patient, problem, "type^IEN^FM event^author", "^status^user^FM event[^replaced IEN]", text).</summary>
        [Rpc("BGOCPLAN SET")]
        private List<string> SetCarePlan(object[] a)
        {
            string head = Arg(a, 2), more = Arg(a, 3);
            if (P(head, 1) != "C" && P(head, 1) != "G") return Fail("Unknown care plan type " + P(head, 1));
            return SetInstruction(P(head, 1), P(head, 2), Arg(a, 0), Arg(a, 1), "", P(head, 3), P(head, 4), Rows(a, 4), P(more, 5), P(more, 2));
        }

        private List<string> Sign(string types, object[] a)
        {
            var r = Instruction(types, Arg(a, 0));
            if (r == null) return Fail("Instruction not found");
            if (r["signed"] == "1") return Fail("The instruction is signed already");
            r["signed"] = "1";
            r["signer"] = Arg(a, 1);
            return Reply(r["ien"]);
        }

        [Rpc("BGOVVI SIGN")]
        private List<string> SignVisitInstruction(object[] a) { return Sign("V", a); }

        [Rpc("BGOVOB SIGN")]
        private List<string> SignOBNote(object[] a) { return Sign("O", a); }

        [Rpc("BGOCPLAN SIGN")]
        private List<string> SignCarePlan(object[] a) { return Sign("CG", a); }

        private List<string> DeleteInstruction(string types, object[] a)
        {
            var r = Instruction(types, Arg(a, 0));
            if (r == null) return Fail("Instruction not found");
            if (r["signed"] == "1") return Fail("A signed instruction cannot be deleted");
            Data.Remove(r);
            return Reply(r["ien"]);
        }

        [Rpc("BGOVVI DEL")]
        private List<string> DeleteVisitInstruction(object[] a) { return DeleteInstruction("V", a); }

        [Rpc("BGOVOB DEL")]
        private List<string> DeleteOBNote(object[] a) { return DeleteInstruction("O", a); }

        [Rpc("BGOCPLAN DEL")]
        private List<string> DeleteCarePlan(object[] a) { return DeleteInstruction("CG", a); }

        /// <summary>"IEN^reason^other reason": marks the instruction entered in error.</summary>
        private List<string> EnteredInError(string types, object[] a)
        {
            var r = Instruction(types, P(Arg(a, 0), 1));
            if (r == null) return Fail("Instruction not found");
            r["status"] = "E";
            r["reason"] = P(Arg(a, 0), 2).Length > 0 ? P(Arg(a, 0), 2) : P(Arg(a, 0), 3);
            return Reply(r["ien"]);
        }

        [Rpc("BGOVVI EIE")]
        private List<string> VisitInstructionInError(object[] a) { return EnteredInError("V", a); }

        [Rpc("BGOVOB EIE")]
        private List<string> OBNoteInError(object[] a) { return EnteredInError("O", a); }

        [Rpc("BGOCPLAN EIE")]
        private List<string> CarePlanInError(object[] a) { return EnteredInError("CG", a); }

        /// <summary>1 when the provider wrote the instruction and it is not signed.</summary>
        private List<string> OkToDelete(string types, object[] a)
        {
            var r = Instruction(types, Arg(a, 0));
            return Reply(r != null && r["signed"] != "1" && r["author"] == Arg(a, 1) ? "1" : "0");
        }

        [Rpc("BGOVVI OKDEL")]
        private List<string> OkToDeleteVisitInstruction(object[] a) { return OkToDelete("V", a); }

        [Rpc("BGOCPLAN OKDEL")]
        private List<string> OkToDeleteCarePlan(object[] a) { return OkToDelete("CG", a); }

        /// <summary>(IEN, problem, status, comment).</summary>
        [Rpc("BGOCPLAN UPSTAT")]
        private List<string> CarePlanStatus(object[] a)
        {
            var r = Instruction("CG", Arg(a, 0));
            if (r == null || r["problem"] != Arg(a, 1)) return Fail("Care plan not found");
            r["status"] = Arg(a, 2);
            r["comment"] = Arg(a, 3);
            return Reply(r["ien"]);
        }

        /// <summary>
        /// The problem's instructions of the types, newest first and at most the number given of
        /// each type: a row "type^IEN^FM event^author^status^signed (1)^visit", then "~" and a text
        /// line for each line.
        /// </summary>
        private List<string> ProblemData(string types, object[] a)
        {
            int max = int.Parse(Arg(a, 1));
            return types.SelectMany(type => Data.Of("instruction").Where(r => r["type"] == type.ToString() && r["problem"] == Arg(a, 0))
                                                .Reverse().Take(max))
                        .SelectMany(r => new[] { Row(r["type"], r["ien"], r["event"], r["author"], r["status"], r["signed"], r["visit"]) }
                                         .Concat(r.All("text").Select(line => "~" + line)))
                        .ToList();
        }

        [Rpc("BGOVVI PROBDATA")]
        private List<string> VisitInstructionData(object[] a) { return ProblemData("CGV", a); }

        [Rpc("BGOVOB PROBDATA")]
        private List<string> OBNoteData(object[] a) { return ProblemData("CGVO", a); }
    }
}
