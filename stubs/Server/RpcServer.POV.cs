// The server stand-in's answers to what NORVOTRO's purpose-of-visit dialog asks of the terminology
// (NORVOTRO's ProblemRepos): whether a code is an asthma code, a concept's fracture healings,
// whether a description takes a qualifier, a CPT code's long name. Each reply is computed from the
// data file's records
//   [asthma] icd, descid (either names an asthma code)
//   [fracture] conceptid, summary, healing = description|concept ID (repeated)
//   [qualifier] descid, type (the description takes qualifiers of the type)
//   [cpt] code, name (the long name)
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        [Rpc("BGOASLK CHKASM")]
        private List<string> IsAsthmaCode(object[] a)
        {
            bool asthma = Data.Of("asthma").Any(r => (r["icd"].Length > 0 && r["icd"] == Arg(a, 0)) || (r["descid"].Length > 0 && r["descid"] == Arg(a, 1)));
            return Reply(asthma ? "1" : "0");
        }

        /// <summary>"summary^healing;healing;..." for the concept, "^" when it has none.</summary>
        [Rpc("BGOVPOV1 FRAC")]
        private List<string> FractureHealings(object[] a)
        {
            var r = Data.Find("fracture", "conceptid", Arg(a, 0));
            return Reply(r == null ? "^" : r["summary"] + "^" + string.Join(";", r.All("healing")));
        }

        [Rpc("BGOVPOV1 QUALLK")]
        private List<string> TakesQualifier(object[] a)
        {
            return Reply(Data.Of("qualifier").Any(r => r["descid"] == Arg(a, 0) && r["type"] == Arg(a, 1)) ? "1" : "0");
        }

        [Rpc("BGOCPTPR GETLNAME")]
        private List<string> CptLongName(object[] a)
        {
            var r = Data.Find("cpt", "code", Arg(a, 0));
            return Reply(r == null ? "" : r["name"]);
        }
    }
}
