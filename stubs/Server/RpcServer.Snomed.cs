// Stand-in for the back-end server's SNOMED CT terminology calls, as the SNOMED CT search and the
// ICD-9 to SNOMED CT lookup dialogs (SNOMEDCTSearch) send them. Each reply is computed
// from these records of the data file:
//
//   [subset]   name = <subset name>
//              display = <the text the subset list shows>
//   [concept]  id = <concept id>
//              term = <description id>|<preferred term>
//              fsn = <fully specified name>
//              synonym = <description id>|<synonym>          (repeated)
//              icd = <mapped ICD code>                        (repeated)
//              parent = <concept id>|<description id>|<term>  (repeated: the concepts it "is a")
//              subset = <subset name>                         (repeated)
//              status = <default status, e.g. Chronic>
//              laterality = 1                                 (the caller prompts for laterality)
//              episodicity = 1                                (episodicity is required)
//              from = yyyy-mm-dd, until = yyyy-mm-dd          (optional: active from, retired on)
//   [icd9]     code = <ICD-9 code>
//              concept = <concept id>                         (repeated: the concepts it maps to)
//
// In a reply, a value that holds several entries separates them with \x1C, and the fields of one
// entry with \x1D.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        private const string Entries = "\x1C";
        private const string Fields = "\x1D";

        private static readonly string[] SearchColumns =
        {
            "CONCID", "PRB_DSC", "PRB_TRM", "ISA", "MAPPED_ICD", "PREF_DSC", "PREF_TRM", "FSN_TRM",
            "ISA_SYN_HDR", "SYNONYMS", "SUBSETS", "PROMPT_LATERALITY", "DEFAULT_STATUS", "REQUIRE_EPISODICITY"
        };

        /// <summary>
        /// "&lt;namespace&gt;|&lt;flag&gt;||&lt;flag&gt;": the subsets, SUBSET (name) and DISPLAY_SUBSETS.
        /// The flags ask for the site's own choice of list; the stand-in lists every subset.
        /// </summary>
        [Rpc("BSTS GET SUBSET LIST")]
        private DataTable SubsetList(string parameters)
        {
            return MakeTable(new[] { "SUBSET", "DISPLAY_SUBSETS" },
                Data.Of("subset").Select(s => new object[] { s["name"], s["display"] }));
        }

        /// <summary>
        /// "&lt;text&gt;|&lt;F or S&gt;|&lt;namespace&gt;|&lt;ALL, or subset names joined by ~&gt;|&lt;date&gt;|&lt;maximum hits&gt;":
        /// the concepts active on the date, in one of the subsets (any with ALL or none named), with a
        /// term holding every word of the text at the start of one of its words. F gives a row per
        /// concept, showing its fully specified name with its terms as synonyms; S gives a row per
        /// matching term (the preferred term or a synonym).
        /// </summary>
        [Rpc("BSTS SNOMED SEARCH")]
        private DataTable SnomedSearch(string parameters)
        {
            string[] p = parameters.Split('|');
            string[] words = Words(p[0]);
            string[] subsets = p[3] == "ALL" || p[3] == "" ? null : p[3].Split('~');
            int max = int.Parse(p[5]);
            var rows = new List<object[]>();
            foreach (var c in ActiveConcepts(p[4]))
            {
                if (subsets != null && !c.All("subset").Intersect(subsets, StringComparer.OrdinalIgnoreCase).Any())
                    continue;
                var terms = Terms(c);
                if (p[1] == "S")
                {
                    foreach (var t in terms.Where(t => Matches(t[1], words)))
                        rows.Add(SearchRow(c, terms, t[0], t[1], t == terms[0] ? "P" : "S"));
                }
                else if (Matches(c["fsn"], words) || terms.Any(t => Matches(t[1], words)))
                {
                    rows.Add(SearchRow(c, terms, "", c["fsn"], ""));
                }
            }
            return MakeTable(SearchColumns, rows.Take(max));
        }

        /// <summary>
        /// "&lt;ICD-9 code or its start&gt;||&lt;date&gt;": the concepts active on the date that the
        /// matching ICD-9 codes map to, each with its parents (P) and children (C) as RELATIONS.
        /// </summary>
        [Rpc("BSTS ICD9 TO SNOMED")]
        private DataTable Icd9ToSnomed(string parameters)
        {
            string[] p = parameters.Split('|');
            var active = ActiveConcepts(p[2]).ToList();
            var ids = Data.Of("icd9").Where(r => r["code"].StartsWith(p[0].Trim(), StringComparison.OrdinalIgnoreCase))
                .SelectMany(r => r.All("concept")).Distinct();
            var rows = new List<object[]>();
            foreach (var c in ids.Select(id => active.FirstOrDefault(a => a["id"] == id)).Where(c => c != null))
            {
                var relations = c.All("parent").Select(parent => parent.Split('|'))
                    .Select(f => string.Join(Fields, "P", f[0], f[1], f[2], Icd9Codes(f[0], "\x1A")))
                    .Concat(active.Where(child => child.All("parent").Any(parent => parent.Split('|')[0] == c["id"]))
                        .Select(child => string.Join(Fields, "C", child["id"], Terms(child)[0][0], Terms(child)[0][1], Icd9Codes(child["id"], "\x1A"))));
                rows.Add(new object[] { c["id"], Terms(c)[0][0], Terms(c)[0][1], Icd9Codes(c["id"], Entries),
                    string.Join(Entries, relations), string.Join(Entries, c.All("subset")) });
            }
            return MakeTable(new[] { "CONCID", "DESC_ID", "PREF_TRM", "ICD9", "RELATIONS", "SUBSETS" }, rows);
        }

        /// <summary>
        /// A search row showing the text (PRB_TRM, with its description id PRB_DSC: none for a fully
        /// specified name). ISA holds the parents as id, description id, term; SYNONYMS the terms as
        /// description id, text, place (1 = the preferred term); ISA_SYN_HDR is S for a synonym's row.
        /// </summary>
        private object[] SearchRow(Record c, List<string[]> terms, string descId, string text, string header)
        {
            var synonyms = terms.Select((t, i) => string.Join(Fields, t[0], t[1], (i + 1).ToString()));
            return new object[]
            {
                c["id"], descId, text,
                string.Join(Entries, c.All("parent").Select(parent => parent.Replace("|", Fields))),
                string.Join(Entries, c.All("icd")),
                terms[0][0], terms[0][1], c["fsn"], header, string.Join(Entries, synonyms),
                string.Join(Entries, c.All("subset")), c["laterality"], c["status"], c["episodicity"]
            };
        }

        /// <summary>The concept's terms as { description id, text }: its preferred term first, then its synonyms.</summary>
        private static List<string[]> Terms(Record c)
        {
            return new[] { c["term"] }.Concat(c.All("synonym")).Select(t => t.Split(new[] { '|' }, 2)).ToList();
        }

        /// <summary>The concepts active on the date, which comes as the client's short date.</summary>
        private IEnumerable<Record> ActiveConcepts(string date)
        {
            DateTime day = DateTime.Parse(date, CultureInfo.CurrentCulture);
            return Data.Of("concept").Where(c => (c["from"] == "" || Day(c["from"]) <= day) && (c["until"] == "" || day < Day(c["until"])));
        }

        private string Icd9Codes(string conceptId, string separator)
        {
            return string.Join(separator, Data.Of("icd9").Where(r => r.All("concept").Contains(conceptId)).Select(r => r["code"]));
        }

        private static DateTime Day(string value)
        {
            return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string[] Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w != "").ToArray();
        }

        /// <summary>Whether every search word starts one of the term's words.</summary>
        private static bool Matches(string term, string[] words)
        {
            string[] termWords = Words(term);
            return words.All(w => termWords.Any(t => t.StartsWith(w, StringComparison.Ordinal)));
        }
    }
}
