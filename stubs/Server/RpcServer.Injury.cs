// The server stand-in's answer to the injury cause search of NORVOTRO's problem entry dialog
// (NORVOTRO's ProblemRepos.RetrieveInjuryCauses), computed from the data file's records
//   [injurycause] ien, code (the ICD code of the external cause), desc, sex (M or F: a cause of
//                 that sex only; empty for both)
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        /// <summary>
        /// "term^lexicon^FM date^sex^E code mode^display text mode": the causes whose text holds every
        /// word of the term, for the sex; rows "code^IEN^text^code".
        /// </summary>
        [Rpc("BGOICDLK ICDLKUP")]
        private List<string> InjuryCauses(object[] a)
        {
            var words = P(Arg(a, 0), 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string sex = P(Arg(a, 0), 4);
            return Data.Of("injurycause")
                       .Where(c => words.All(w => c["desc"].IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) && (c["sex"].Length == 0 || c["sex"] == sex))
                       .Select(c => Row(c["code"], c["ien"], c["desc"], c["code"])).ToList();
        }
    }
}
