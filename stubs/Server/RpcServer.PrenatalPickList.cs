// Stand-in for the back-end server's prenatal pick-list RPCs (BJPN ...), which
// PrenatalPickListComponent sends through the broker's table requests. The data it answers from:
//   [patient]    can edit (0-6, default 0), view only reason, definitive edd, prlist edd (yyyy-MM-dd)
//   [visit]      locked = 1 when another user has the visit open
//   [pick list]  ien, name, entry (one line per pick-list entry ien)
//   [pick entry] ien, conceptid, term, full name, frequency, disabled = Y
//   [problem]    the patient's problem list, as in RpcServer.ProblemList.cs (ien, patient, id, text,
//                conceptid, status, visit); on the PIP: pip = A (active) or I (inactive), with the
//                pick list it was added from; care data = Y when care planning or visit data rest on
//                it (it may not be deleted). A soft delete leaves status = D, delete reason (D/E/O)
//                and other reason.
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        [Rpc("BJPN CAN EDIT PIP")]
        private DataTable BjpnCanEditPip(string p)
        {
            Record patient = Existing("patient", p, "Patient");
            string canEdit = patient["can edit"] == "" ? "0" : patient["can edit"];
            return MakeTable(new[] { "CAN_EDIT", "VIEW_ONLY_REASON" }, new[] { new object[] { canEdit, patient["view only reason"] } });
        }

        [Rpc("BJPN VISIT LOCK CHK")]
        private DataTable BjpnVisitLockChk(string p)
        {
            Record visit = Existing("visit", p, "Visit");
            return MakeTable(new[] { "VISIT_LOCKED" }, new[] { new object[] { visit["locked"] == "1" ? "1" : "0" } });
        }

        /// <summary>The patient's definitive and pick-list EDDs, typed DateTime (DBNull when not set).</summary>
        [Rpc("BJPN GET PRLIST HDR")]
        private DataTable BjpnGetPrlistHdr(string p)
        {
            Record patient = Existing("patient", p, "Patient");
            var t = new DataTable();
            t.Columns.Add("DEFINITIVE_EDD", typeof(DateTime));
            t.Columns.Add("PRLIST_EDD", typeof(DateTime));
            t.Rows.Add(Edd(patient["definitive edd"]), Edd(patient["prlist edd"]));
            return t;
        }

        [Rpc("BJPN GET PICK LISTS")]
        private DataTable BjpnGetPickLists(string p)
        {
            return MakeTable(new[] { "PICK_LISTS", "HIDDEN_PLIEN" },
                Data.Of("pick list").Select(l => new object[] { l["name"], l["ien"] }));
        }

        /// <summary>"plIen^patIen": the entries of the pick list (all entries when plIen is empty), each with PIP = Y when on the patient's PIP.</summary>
        [Rpc("BJPN GET PICK LIST")]
        private DataTable BjpnGetPickList(string p)
        {
            string[] a = p.Split('^');
            var entries = a[0] == "" ? Data.Of("pick entry")
                : Existing("pick list", a[0], "Pick list").All("entry").Select(ien => Find("pick entry", ien)).Where(e => e != null);
            var t = MakeTable(new[] { "HIDDEN_PKIEN", "SNOMED_TERM", "PIP", "DISABLE", "FULL_NAME" }, new object[0][]);
            t.Columns.Add("FREQ", typeof(int));
            foreach (Record e in entries)
            {
                int freq;
                int.TryParse(e["frequency"], out freq);
                t.Rows.Add(e["ien"], e["term"], PipProblem(a[1], e) != null ? "Y" : "N", e["disabled"] == "Y" ? "Y" : "N", e["full name"], freq);
            }
            return t;
        }

        /// <summary>"patIen^^visitIen^pkIen": RESULT 2 when the entry's concept is on the patient's PIP, 1 when on the problem list, else 0.</summary>
        [Rpc("BJPN CHECK FOR PROBLEM")]
        private DataTable BjpnCheckForProblem(string p)
        {
            string[] a = p.Split('^');
            Record entry = Existing("pick entry", a[3], "Pick list entry");
            Record problem = PipProblem(a[0], entry) ?? Problems(a[0], entry).FirstOrDefault();
            string result = problem == null ? "0" : problem["pip"] != "" ? "2" : "1";
            return MakeTable(new[] { "RESULT", "PRBIEN", "DESC_TERM" },
                new[] { new object[] { result, problem == null ? "" : problem["ien"], problem == null ? "" : problem["text"] } });
        }

        /// <summary>"visitIen^pkIen^prbIen^plIen": puts the problem (a new one when prbIen is empty) on the visit's patient's PIP.</summary>
        [Rpc("BJPN SET PROB TO PIP")]
        private DataTable BjpnSetProbToPip(string p)
        {
            string[] a = p.Split('^');
            string error;
            Record visit = EditableVisit(a[0], out error);
            if (visit == null)
                return PipResult(error);
            Record entry = Existing("pick entry", a[1], "Pick list entry");
            Record problem = a[2] == "" ? null : Problems(visit["patient"], entry).FirstOrDefault(r => r["ien"] == a[2]);
            if (a[2] != "" && problem == null)
                return PipResult("Problem " + a[2] + " is not on the patient's problem list.");
            if (problem == null)
            {
                problem = New("problem");
                problem["patient"] = visit["patient"];
                problem["id"] = NextProblemId(new object[] { visit["patient"] })[0];
                problem["text"] = entry["term"];
                problem["conceptid"] = entry["conceptid"];
                problem["status"] = "A";
            }
            problem["pip"] = "A";
            problem["visit"] = visit["ien"];
            problem["pick list"] = a[3];
            return PipResult("");
        }

        /// <summary>"pkIen^patIen": whether the entry's PIP problem may be deleted, and its PIP status; no row when it is not on the PIP.</summary>
        [Rpc("BJPN CAN DELETE")]
        private DataTable BjpnCanDelete(string p)
        {
            string[] a = p.Split('^');
            Record problem = PipProblem(a[1], Existing("pick entry", a[0], "Pick list entry"));
            var rows = problem == null ? new object[0][]
                : new[] { new object[] { problem["care data"] == "Y" ? "N" : "Y", problem["pip"] } };
            return MakeTable(new[] { "CAN_DELETE", "PIP_STATUS" }, rows);
        }

        /// <summary>"visitIen^pkIen^reason^otherReason^soft": deletes the entry's problem from the problem list and the PIP, kept marked when soft ("1").</summary>
        [Rpc("BJPN PICK LIST PRB DELETE")]
        private DataTable BjpnPickListPrbDelete(string p)
        {
            string[] a = p.Split('^');
            string error;
            Record visit = EditableVisit(a[0], out error);
            if (visit == null)
                return PipResult(error);
            Record problem = PipProblem(visit["patient"], Existing("pick entry", a[1], "Pick list entry"));
            if (problem == null)
                return PipResult("The problem is not on the PIP.");
            if (problem["care data"] == "Y")
                return PipResult("The problem has care planning or visit data and may not be deleted.");
            if (a[4] == "1")
            {
                problem["pip"] = null;
                problem["status"] = "D";
                problem["delete reason"] = a[2];
                problem["other reason"] = a[3];
            }
            else
                Data.Remove(problem);
            return PipResult("");
        }

        /// <summary>"pkIen^patIen": makes the entry's PIP problem inactive, or active again.</summary>
        [Rpc("BJPN PICK LIST TOGGLE STATUS")]
        private DataTable BjpnPickListToggleStatus(string p)
        {
            string[] a = p.Split('^');
            Record problem = PipProblem(a[1], Existing("pick entry", a[0], "Pick list entry"));
            if (problem == null)
                return PipResult("The problem is not on the PIP.");
            problem["pip"] = problem["pip"] == "A" ? "I" : "A";
            return PipResult("");
        }

        /// <summary>The record of the kind and IEN; the call fails ("&lt;what&gt; &lt;IEN&gt; not found.") when there is none.</summary>
        private Record Existing(string kind, string ien, string what)
        {
            Record record = Find(kind, ien);
            if (record == null)
                throw new Exception(what + " " + ien + " not found.");
            return record;
        }

        /// <summary>The patient's problems (not deleted) with the entry's concept.</summary>
        private IEnumerable<Record> Problems(string patient, Record entry)
        {
            return Data.Of("problem").Where(r => r["patient"] == patient && r["status"] != "D" && r["conceptid"] == entry["conceptid"]);
        }

        /// <summary>The patient's problem on the PIP (active or inactive) for the entry's concept, or null.</summary>
        private Record PipProblem(string patient, Record entry)
        {
            return Problems(patient, entry).FirstOrDefault(r => r["pip"] != "");
        }

        /// <summary>The visit, when it exists and no other user has it locked; else null and why.</summary>
        private Record EditableVisit(string ien, out string error)
        {
            Record visit = Find("visit", ien);
            error = visit == null ? "Visit " + ien + " not found."
                : visit["locked"] == "1" ? "The visit is locked by another user." : null;
            return error == null ? visit : null;
        }

        /// <summary>The one-row RESULT reply: 1, or -1 with the error message.</summary>
        private static DataTable PipResult(string error)
        {
            return MakeTable(new[] { "RESULT", "ERROR_MESSAGE" }, new[] { new object[] { error == "" ? "1" : "-1", error } });
        }

        private static object Edd(string date)
        {
            if (date == "")
                return DBNull.Value;
            return Day(date);
        }
    }
}
