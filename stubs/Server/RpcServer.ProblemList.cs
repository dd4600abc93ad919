// The server stand-in's answers to the problem list (NORVOTRO's repositories): the
// SNOMED lookup lists, the patient's problems and their comments, the visit's purposes of visit
// (POVs), patient education, E&M levels and the visit's CPT code, security keys, parameters, and
// the duplicate and laterality checks. Each reply is computed from the data file's records:
//   [snomed] subset, term, descid, conceptid          [treatment] desc, descid, conceptid, icd, status, group
//   [problem] ien, patient, id, text, conceptid, descid, icd, icd2, status (letter), personal (1),
//             laterality, asthma, finding, visit, qualifier = type|term|conceptid|by|date (repeated),
//             desc (the SNOMED description)
//   [mapping] conceptid, icd (the ICD a concept maps to)
//   [comment] ien, problem, facility, text            [visittreatment] ien, patient, visit, problem, conceptid, provider
//   [pov] ien, visit, patient, problem, icd, text, descid, conceptid, primary, asthma, inpatient,
//         episodicity, finding, healing, injassoc, injcode, injplace, injepisodicity, injdate
//   [education] ien, visit, patient, problem, descid, topic, mnemonic, comprehension, minutes,
//               readiness, provider, date               [edtopic] ien, topic, mnemonic
//   [dic] file, ien, name (a FileMan file's entries)    [emservice] ien, name, code, type
//   [emlevel] service, name, code, description, cpt, ien    [vcpt] ien, visit, patient, category, code
//   [user] key (repeated: the user's security keys)     [parameter] name, entity, instance, value (repeated)
// Writes answer "IEN" or "-1^reason"; a data change raises the event the shell passes on
// ("PCC.<patient>.PRB", ".POV", ".PED" and "VISIT.<visit>.POV", with the stub "IEN^^operation").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MSC.VC.Common;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        /// <summary>A data change: the event's type and stub, for the shell to pass on to its subscribers.</summary>
        public static event Action<string, string> EventRaised;

        private const int Added = 0, Edited = 1, Deleted = 2;

        private static void Raise(string type, string ien, int operation)
        {
            EventRaised?.Invoke(type, ien + "^^" + operation);
        }

        private static string Arg(object[] args, int i)
        {
            return args != null && i < args.Length ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : "";
        }

        /// <summary>The rows of a list parameter.</summary>
        private static List<string> Rows(object[] args, int i)
        {
            var list = args != null && i < args.Length ? args[i] as IEnumerable : null;
            return list == null || list is string ? new List<string>() : list.Cast<object>().Select(Convert.ToString).ToList();
        }

        private static string P(string text, int n)
        {
            return MFunctions.Piece(text, "^", n);
        }

        /// <summary>A record as M writes it: the pieces joined by "^", with no empty pieces at the end.</summary>
        private static string Row(params object[] pieces)
        {
            return string.Join("^", pieces).TrimEnd('^');
        }

        private static List<string> Reply(params string[] lines)
        {
            return lines.ToList();
        }

        private static List<string> Fail(string reason)
        {
            return Reply("-1^" + reason);
        }

        private Record Find(string kind, string ien)
        {
            return ien.Length == 0 ? null : Data.Find(kind, "ien", ien);
        }

        private Record New(string kind)
        {
            var r = Data.Add(kind);
            r["ien"] = Data.NextId(kind).ToString();
            return r;
        }

        /// <summary>Sets a field from a sent value: "" leaves it, "@" clears it.</summary>
        private static void Set(Record r, string key, string value)
        {
            if (value == "@") r[key] = null;
            else if (value.Length > 0) r[key] = value;
        }

        private string UserName(string ien)
        {
            var user = Find("user", ien);
            return user == null ? "" : user["name"];
        }

        // --- lookup lists ---

        [Rpc("BGOSNLK SUBSET")]
        private List<string> SnomedSubset(object[] a)
        {
            return Data.Of("snomed").Where(r => r["subset"] == Arg(a, 0)).Select(r => Row(r["term"], r["descid"], r["conceptid"])).ToList();
        }

        [Rpc("BGOSNLK TREAT")]
        private List<string> Treatments(object[] a)
        {
            return Data.Of("treatment").Where(r => r["desc"].IndexOf(Arg(a, 0), StringComparison.OrdinalIgnoreCase) >= 0)
                       .Select(r => Row(r["desc"], r["descid"], r["conceptid"], r["icd"], r["status"], r["group"])).ToList();
        }

        [Rpc("BGOVTR SET")]
        private List<string> SetVisitTreatment(object[] a)
        {
            var row = Rows(a, 1).FirstOrDefault() ?? "";
            if (Find("problem", P(row, 4)) == null) return Fail("Problem not found");
            var tr = Find("visittreatment", P(row, 1)) ?? New("visittreatment");
            tr["patient"] = Arg(a, 0);
            tr["conceptid"] = P(row, 2);
            tr["visit"] = P(row, 3);
            tr["problem"] = P(row, 4);
            tr["provider"] = P(row, 7);
            return Reply(tr["ien"]);
        }

        [Rpc("BGOVTR DEL")]
        private List<string> DeleteVisitTreatment(object[] a)
        {
            return Delete("visittreatment", Arg(a, 0), "Treatment");
        }

        private List<string> Delete(string kind, string ien, string what)
        {
            var r = Find(kind, ien);
            if (r == null) return Fail(what + " not found");
            Data.Remove(r);
            return Reply(ien);
        }

        [Rpc("BGOUTL DICLKUP")]
        private List<string> FileLookup(object[] a)
        {
            return Data.Of("dic").Where(r => r["file"] == P(Arg(a, 0), 1)).Select(r => Row(r["ien"], r["name"])).ToList();
        }

        // --- problems and their comments ---

        /// <summary>The status letter the client sees: P for personal history.</summary>
        private static string StatusOf(Record p)
        {
            return p["personal"] == "1" ? "P" : p["status"];
        }

        /// <summary>The problem's row, its qualifiers' rows, the rows of the treatments given for it and its comments' rows.</summary>
        private IEnumerable<string> ProblemRows(Record p)
        {
            yield return Row("P", p["ien"], p["id"], p["text"], p["conceptid"], p["descid"], p["icd"], p["icd2"], StatusOf(p),
                             p["personal"], p["laterality"], p["asthma"], p["finding"], p["visit"], p["desc"]);
            foreach (var q in p.All("qualifier"))
                yield return Row("Q", q.Replace('|', '^'), "0");
            foreach (var t in Data.Of("visittreatment").Where(t => t["problem"] == p["ien"]))
            {
                var treatment = Data.Find("treatment", "conceptid", t["conceptid"]) ?? new Record("treatment");
                yield return Row("T", t["ien"], treatment["desc"], treatment["descid"], t["conceptid"], t["visit"]);
            }
            foreach (var c in Data.Of("comment").Where(c => c["problem"] == p["ien"]))
                yield return Row("N", c["problem"], c["facility"], c["ien"], c["text"]);
        }

        [Rpc("BGOPROB GET")]
        private List<string> GetProblems(object[] a)
        {
            if (Find("patient", Arg(a, 0)) == null) throw new Exception("Unknown patient " + Arg(a, 0));
            var types = Arg(a, 1).Split(',').Select(t => t.Trim()).ToList();
            return Data.Of("problem").Where(p => p["patient"] == Arg(a, 0) && types.Contains(StatusOf(p)))
                       .Take(int.Parse(Arg(a, 3))).SelectMany(ProblemRows).ToList();
        }

        [Rpc("BGOPROB1 GETONE")]
        private List<string> GetProblem(object[] a)
        {
            var p = Find("problem", Arg(a, 0));
            return p == null ? new List<string>() : ProblemRows(p).ToList();
        }

        [Rpc("BGOPROB NEXTID")]
        private List<string> NextProblemId(object[] a)
        {
            int n;
            var ids = Data.Of("problem").Where(p => p["patient"] == Arg(a, 0)).Select(p => int.TryParse(p["id"], out n) ? n : 0);
            return Reply((ids.DefaultIfEmpty(0).Max() + 1).ToString());
        }

        /// <summary>
        /// Stores a problem's row and its qualifier rows; a blank ICD is mapped from the concept, and
        /// the description is the concept's term or synonym of the description ID.
        /// </summary>
        private void SaveProblem(Record p, List<string> rows, string visit)
        {
            var row = rows.FirstOrDefault(r => P(r, 1) == "P") ?? "";
            var keys = new[] { "id", "text", "conceptid", "descid", "icd", "icd2", "status", "personal", "laterality", "asthma", "finding" };
            for (int i = 0; i < keys.Length; i++) p[keys[i]] = P(row, i + 3);
            if (visit.Length > 0) p["visit"] = visit;
            var mapping = Data.Find("mapping", "conceptid", p["conceptid"]);
            if (p["icd"].Length == 0) p["icd"] = mapping == null ? ".9999" : mapping["icd"];
            var concept = Data.Find("concept", "id", p["conceptid"]);
            var term = concept == null ? null : Terms(concept).FirstOrDefault(t => t[0] == p["descid"]);
            if (term != null) p["desc"] = term[1];
            p["qualifier"] = null;
            foreach (var q in rows.Where(r => P(r, 1) == "Q" && P(r, 7) != "1"))
                p.Add("qualifier", string.Join("|", P(q, 2), P(q, 3), P(q, 4), P(q, 5), P(q, 6)));
        }

        [Rpc("BGOPROB SET")]
        private List<string> AddProblem(object[] a)
        {
            var rows = Rows(a, 3);
            var row = rows.FirstOrDefault() ?? "";
            if (Find("patient", Arg(a, 0)) == null) return Fail("Patient not found");
            if (P(row, 4).Length == 0 && P(row, 5).Length == 0) return Fail("A problem needs a provider text or a SNOMED concept");
            var p = Find("problem", Arg(a, 1)) ?? New("problem");
            bool added = p["patient"].Length == 0;
            p["patient"] = Arg(a, 0);
            SaveProblem(p, rows, Arg(a, 2));
            if (p["id"].Length == 0) p["id"] = NextProblemId(a)[0];
            Raise("PCC." + p["patient"] + ".PRB", p["ien"], added ? Added : Edited);
            return Reply(p["ien"]);
        }

        [Rpc("BGOPROB1 EDIT")]
        private List<string> EditProblem(object[] a)
        {
            var p = Find("problem", Arg(a, 1));
            if (p == null || p["patient"] != Arg(a, 0)) return Fail("Problem not found");
            SaveProblem(p, Rows(a, 3), Arg(a, 2));
            Raise("PCC." + p["patient"] + ".PRB", p["ien"], Edited);
            return Reply(p["ien"]);
        }

        [Rpc("BGOPROB DEL")]
        private List<string> DeleteProblem(object[] a)
        {
            var p = Find("problem", P(Arg(a, 0), 1));
            if (p == null) return Fail("Problem not found");
            foreach (var c in Data.Of("comment").Where(c => c["problem"] == p["ien"])) Data.Remove(c);
            Data.Remove(p);
            Raise("PCC." + p["patient"] + ".PRB", p["ien"], Deleted);
            return Reply(p["ien"]);
        }

        [Rpc("BGOPRDD DETAIL")]
        private List<string> ProblemDetail(object[] a)
        {
            var p = Find("problem", Arg(a, 0));
            if (p == null || p["patient"] != Arg(a, 1)) return new List<string>();
            var lines = Reply("Problem: " + p["desc"], "Provider text: " + p["text"], "Status: " + StatusOf(p), "ICD: " + p["icd"]);
            lines.AddRange(Data.Of("comment").Where(c => c["problem"] == p["ien"]).Select(c => "Comment: " + c["text"]));
            return lines;
        }

        [Rpc("BGOPRBN SET")]
        private List<string> SetComment(object[] a)
        {
            var row = Arg(a, 0);
            var p = Find("problem", P(row, 2));
            if (p == null) return Fail("Problem not found");
            var c = Find("comment", P(row, 4)) ?? New("comment");
            c["problem"] = p["ien"];
            c["facility"] = P(row, 3);
            c["text"] = MFunctions.Piece(row, "^", 5, int.MaxValue);
            Raise("PCC." + p["patient"] + ".PRB", p["ien"], Edited);
            return Reply(Row(c["problem"], c["facility"], c["ien"], c["text"]));
        }

        [Rpc("BGOPRBN DEL")]
        private List<string> DeleteComment(object[] a)
        {
            var c = Find("comment", P(Arg(a, 0), 3));
            if (c == null || c["problem"] != P(Arg(a, 0), 1)) return Fail("Comment not found");
            Data.Remove(c);
            Raise("PCC." + Find("problem", c["problem"])["patient"] + ".PRB", c["problem"], Edited);
            return Reply(c["ien"]);
        }

        // --- purposes of visit ---

        private static string PovRow(Record v)
        {
            var pieces = new string[30];
            var values = new[] { v["ien"], v["icd"], v["text"], v["descid"], v["conceptid"], v["primary"], v["asthma"], v["visit"], v["inpatient"],
                                 v["episodicity"], v["injepisodicity"] == "First" ? "FIRST VISIT" : v["injepisodicity"].ToUpper(),
                                 v["injassoc"], v["injdate"], "", v["injplace"] + "~", v["finding"] };
            values.CopyTo(pieces, 0);
            pieces[23] = v["problem"];
            pieces[24] = v["injcode"];
            pieces[29] = v["healing"].Length == 0 ? "" : "|" + v["healing"];
            return Row(pieces);
        }

        /// <summary>
        /// Applies a POV row (piece 5 provider text, 6 description ID, 7 concept ID, 8 ICD, 9
        /// "Primary", 11 asthma control, 14 healing concept), the episodicity qualifier row, the
        /// injury row ("@" in piece 5 removes the injury) and the finding concept ID.
        /// </summary>
        private void ApplyPov(Record v, string povRow, string qual, string injury, string finding)
        {
            v["text"] = P(povRow, 5);
            v["descid"] = P(povRow, 6);
            v["conceptid"] = P(povRow, 7);
            Set(v, "icd", P(povRow, 8));
            v["asthma"] = P(povRow, 11);
            v["healing"] = P(povRow, 14);
            if (P(povRow, 9) == "Primary")
                foreach (var other in Data.Of("pov").Where(o => o["visit"] == v["visit"])) other["primary"] = null;
            v["primary"] = P(povRow, 9) == "Primary" ? "1" : null;
            if (qual.Length > 0) v["episodicity"] = P(qual, 7) == "1" ? null : P(qual, 3);
            var injuryKeys = new[] { "injassoc", "injcode", "injplace", "injepisodicity" };
            if (P(injury, 5) == "@")
                foreach (var key in injuryKeys.Concat(new[] { "injdate" })) v[key] = null;
            else if (injury.Length > 0)
            {
                for (int i = 0; i < injuryKeys.Length; i++) Set(v, injuryKeys[i], P(injury, i + 1));
                Set(v, "injdate", P(injury, 6));
            }
            Set(v, "finding", finding);
        }

        private void RaisePov(Record v, int operation)
        {
            Raise("PCC." + v["patient"] + ".POV", v["ien"], operation);
            Raise("VISIT." + v["visit"] + ".POV", v["ien"], operation);
        }

        /// <summary>The visit's POVs, or with "visit^POV IEN" that one.</summary>
        [Rpc("BGOVPOV GET")]
        private List<string> GetPovs(object[] a)
        {
            var arg = Arg(a, 0);
            return Data.Of("pov").Where(v => v["visit"] == P(arg, 1) && (P(arg, 2).Length == 0 || v["ien"] == P(arg, 2)))
                       .Select(PovRow).ToList();
        }

        [Rpc("BGOVPOV SET")]
        private List<string> SetPov(object[] a)
        {
            var povRow = Arg(a, 0);
            var problem = Find("problem", P(povRow, 3));
            if (problem == null) return Fail("Problem not found");
            var v = Find("pov", P(povRow, 1) == "0" ? "" : P(povRow, 1));
            if (v == null && P(povRow, 1).Length > 0 && P(povRow, 1) != "0") return Fail("POV not found");
            bool added = v == null;
            if (added)
            {
                v = New("pov");
                v["visit"] = P(povRow, 2);
                v["patient"] = P(povRow, 4);
                v["problem"] = problem["ien"];
                v["icd"] = problem["icd"];
            }
            ApplyPov(v, povRow, Arg(a, 1), Arg(a, 2), Arg(a, 3));
            RaisePov(v, added ? Added : Edited);
            return Reply(v["ien"]);
        }

        [Rpc("BGOVPOV3 EDIT")]
        private List<string> EditPovs(object[] a)
        {
            var povs = Rows(a, 1).Select(ien => Find("pov", ien)).ToList();
            if (povs.Count == 0 || povs.Contains(null)) return Fail("POV not found");
            foreach (var v in povs)
            {
                ApplyPov(v, Arg(a, 0), Arg(a, 2), Arg(a, 3), Arg(a, 4));
                RaisePov(v, Edited);
            }
            return Reply(povs.Count.ToString());
        }

        [Rpc("BGOVPOV DEL")]
        private List<string> DeletePov(object[] a)
        {
            var v = Find("pov", Arg(a, 0));
            if (v == null || v["problem"] != Arg(a, 1)) return Fail("POV not found");
            Data.Remove(v);
            RaisePov(v, Deleted);
            return Reply(v["ien"]);
        }

        /// <summary>Marks the problem's POV at the visit as used for the inpatient stay; with a third parameter 1 unmarks it.</summary>
        [Rpc("BGOHOS HOSP")]
        private List<string> UsedForInpatient(object[] a)
        {
            var v = Data.Of("pov").FirstOrDefault(o => o["problem"] == Arg(a, 0) && o["visit"] == Arg(a, 1));
            if (v == null) return Fail("The problem is no purpose of this visit");
            v["inpatient"] = Arg(a, 2) == "1" ? null : "1";
            return Reply(v["ien"]);
        }

        // --- patient education ---

        [Rpc("BGOVPED2 GETPVED")]
        private List<string> GetVisitEducations(object[] a)
        {
            return Data.Of("education").Where(e => e["visit"] == Arg(a, 0))
                       .Select(e => Row(e["problem"], e["topic"], DateFunctions.FMDateStrToDateTime(e["date"]).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                                        e["provider"], UserName(e["provider"]), e["ien"], "", e["topic"], e["comprehension"], e["minutes"],
                                        e["readiness"], e["descid"] + "-" + e["mnemonic"])).ToList();
        }

        [Rpc("BGOVPED2 TOPIC")]
        private List<string> EducationTopics(object[] a)
        {
            return Data.Of("edtopic").Select(t => Row(t["ien"], t["topic"], t["mnemonic"])).ToList();
        }

        /// <summary>
        /// Saves the educations of the rows "problem^description ID^topic^topic IEN", one per topic
        /// of a problem at the visit, sharing out the total minutes; "@" sends no value.
        /// </summary>
        [Rpc("BGOVPED2 PROBEDU")]
        private List<string> AddEducations(object[] a)
        {
            string patient = P(Arg(a, 0), 1), visit = P(Arg(a, 0), 2), values = Arg(a, 1);
            if (Find("visit", visit) == null) return Fail("Visit not found");
            var rows = Rows(a, 2);
            int minutes;
            int.TryParse(P(values, 2), out minutes);
            foreach (var row in rows)
            {
                var topic = Data.Find("edtopic", "topic", P(row, 3)) ?? Find("edtopic", P(row, 4));
                if (topic == null) return Fail("Unknown education topic " + P(row, 3));
                var e = Data.Of("education").FirstOrDefault(o => o["visit"] == visit && o["problem"] == P(row, 1) && o["topic"] == topic["topic"]);
                bool added = e == null;
                if (added) e = New("education");
                e["visit"] = visit;
                e["patient"] = patient;
                e["problem"] = P(row, 1);
                e["descid"] = P(row, 2);
                e["topic"] = topic["topic"];
                e["mnemonic"] = topic["mnemonic"];
                e["comprehension"] = P(values, 1) == "@" ? null : P(values, 1);
                e["minutes"] = minutes == 0 ? null : (minutes / rows.Count).ToString();
                e["readiness"] = P(values, 3) == "@" ? null : P(values, 3);
                e["provider"] = Context("user");
                e["date"] = DateFunctions.DateToFMDateStr(DateTime.Now);
                Raise("PCC." + patient + ".PED", e["ien"], added ? Added : Edited);
            }
            return Reply(rows.Count.ToString());
        }

        [Rpc("BGOVPED DEL")]
        private List<string> DeleteEducation(object[] a)
        {
            var e = Find("education", Arg(a, 0));
            var reply = Delete("education", Arg(a, 0), "Education");
            if (e != null) Raise("PCC." + e["patient"] + ".PED", e["ien"], Deleted);
            return reply;
        }

        /// <summary>A value of the session: the caller's user, patient, visit or location.</summary>
        internal string Context(string key)
        {
            var session = Data.First("session");
            return session == null ? "" : session[key];
        }

        // --- E&M levels and the visit's CPT code ---

        [Rpc("BGOUTL FIRVIS")]
        private List<string> FirstVisit(object[] a)
        {
            return Reply(Data.Of("visit").Count(v => v["patient"] == Arg(a, 0)) <= 1 ? "1" : "0");
        }

        [Rpc("BGOVEM GETSL")]
        private List<string> EMServiceLevels(object[] a)
        {
            return Data.Of("emservice").Where(s => s["type"] == Arg(a, 0)).Select(s => Row(s["ien"], s["name"], s["code"])).ToList();
        }

        /// <summary>The levels of a service type ("type IEN;level code"), after a line with their count.</summary>
        [Rpc("BGOVEM GETDATA")]
        private List<string> EMLevels(object[] a)
        {
            var levels = Data.Of("emlevel").Where(l => l["service"] == Arg(a, 0).Split(';')[0])
                             .Select(l => Row(l["name"], l["code"], "", l["description"], l["cpt"], "", l["ien"])).ToList();
            levels.Insert(0, levels.Count.ToString());
            return levels;
        }

        /// <summary>The visit's CPT entries of a category ("patient^^visit^category"): piece 4 the entry's IEN, piece 11 the code.</summary>
        [Rpc("BGOVCPT GET")]
        private List<string> GetVisitCpts(object[] a)
        {
            var arg = Arg(a, 0);
            if (Find("visit", P(arg, 3)) == null) return Fail("Visit not found");
            return Data.Of("vcpt").Where(c => c["visit"] == P(arg, 3) && c["category"] == P(arg, 4))
                       .Select(c => Row(c["visit"], c["patient"], c["category"], c["ien"], "", "", "", "", "", "", c["code"])).ToList();
        }

        [Rpc("BGOVCPT SET")]
        private List<string> SetVisitCpt(object[] a)
        {
            var arg = Arg(a, 0);
            if (Find("visit", P(arg, 1)) == null) return Fail("Visit not found");
            var c = New("vcpt");
            c["visit"] = P(arg, 1);
            c["code"] = P(arg, 2);
            c["patient"] = P(arg, 3);
            c["category"] = "MEDICAL";
            return Reply(c["ien"]);
        }

        [Rpc("BGOVCPT DEL")]
        private List<string> DeleteVisitCpt(object[] a)
        {
            return Delete("vcpt", Arg(a, 0), "CPT entry");
        }

        // --- security keys and parameters ---

        /// <summary>
        /// "key|key|...^parameter": for each key 1 when the user holds it, then the parameter's
        /// user value (1 or 0) and its user-class value.
        /// </summary>
        [Rpc("BGOUTL CHKSEC")]
        private List<string> CheckSecurity(object[] a)
        {
            var user = Find("user", Context("user"));
            var held = user == null ? new List<string>() : user.All("key");
            var keys = string.Join("|", P(Arg(a, 0), 1).Split('|').Select(k => k.Length > 0 && held.Contains(k) ? "1" : "0"));
            var param = P(Arg(a, 0), 2);
            var disabled = param.Length == 0 ? "" : (Parameter(param, "USR", "") == "1" ? "1" : "0") + "~" + Parameter(param, "CLS", "");
            return Reply(Row(keys, disabled));
        }

        /// <summary>
        /// The parameter's record for the entity ("" or ALL: the user's value first, then any other)
        /// and the instance ("" is 1).
        /// </summary>
        private Record ParameterRecord(string name, string entity, string instance)
        {
            instance = instance.Length == 0 ? "1" : instance;
            var found = Data.Of("parameter").Where(r => r["name"] == name && (r["instance"].Length == 0 ? "1" : r["instance"]) == instance).ToList();
            if (entity.Length == 0 || entity == "ALL")
                return found.FirstOrDefault(r => r["entity"] == "USR") ?? found.FirstOrDefault();
            return found.FirstOrDefault(r => r["entity"] == entity);
        }

        private string Parameter(string name, string entity, string instance)
        {
            var r = ParameterRecord(name, entity, instance);
            return r == null ? "" : r["value"];
        }

        [Rpc("CIAVMRPC GETPAR")]
        private List<string> GetParameter(object[] a)
        {
            return Reply(Parameter(Arg(a, 0), Arg(a, 1), Arg(a, 2)));
        }

        [Rpc("CIAVMRPC GETPARLI")]
        private List<string> GetParameterList(object[] a)
        {
            var r = ParameterRecord(Arg(a, 0), Arg(a, 1), "");
            return r == null ? new List<string>() : r.All("value").ToList();
        }

        /// <summary>Sets the value of (parameter, value, entity, instance).</summary>
        [Rpc("CIAVMRPC SETPAR")]
        private List<string> SetParameter(object[] a)
        {
            var entity = Arg(a, 2);
            if (entity.Length == 0) return Fail("No entity given");
            var r = ParameterRecord(Arg(a, 0), entity, Arg(a, 3));
            if (r == null)
            {
                r = Data.Add("parameter");
                r["name"] = Arg(a, 0);
                r["entity"] = entity;
                r["instance"] = Arg(a, 3);
            }
            r["value"] = Arg(a, 1);
            return Reply("1");
        }

        // --- duplicate and laterality checks ---

        /// <summary>The patient's other problems of the concept ("patient^concept^problem") with another laterality.</summary>
        [Rpc("BGOVPOV1 LATCHK")]
        private List<string> LateralityCheck(object[] a)
        {
            var arg = Arg(a, 0);
            var problem = Find("problem", P(arg, 3));
            var laterality = problem == null ? "" : problem["laterality"];
            return Data.Of("problem").Where(p => p["patient"] == P(arg, 1) && p["conceptid"] == P(arg, 2) && p["ien"] != P(arg, 3)
                                                 && p["laterality"].Length > 0 && p["laterality"] != laterality)
                       .Select(p => Row("Select/Edit", p["text"], "1")).ToList();
        }

        /// <summary>
        /// For a new problem ("patient^concept^laterality^exact match IEN"): when the patient has
        /// the concept, an "Add" row for it, then a "Select/Edit" row for each problem of the
        /// concept it may duplicate (no laterality, or the same).
        /// </summary>
        [Rpc("BGOPROB2 DUPCHK")]
        private List<string> DuplicateCheck(object[] a)
        {
            var arg = Arg(a, 0);
            string laterality = P(arg, 3);
            var same = Data.Of("problem").Where(p => p["patient"] == P(arg, 1) && p["conceptid"] == P(arg, 2)).ToList();
            if (same.Count == 0) return new List<string>();
            var desc = (same.FirstOrDefault(p => p["laterality"].Length == 0) ?? same[0])["text"];
            var rows = Reply(Row("Add", laterality.Length == 0 ? desc : desc + ", " + laterality.ToLower(), laterality.Length == 0 ? "0" : "1"));
            rows.AddRange(same.Where(p => p["ien"] != P(arg, 4) && (p["laterality"].Length == 0 || p["laterality"] == laterality))
                              .Select(p => Row("Select/Edit", p["text"], p["laterality"].Length == 0 ? "0" : "1")));
            return rows;
        }
    }
}
