// The server stand-in's answers to the pick lists (NORVOTRO's PickListRepos and the pick
// list search's lookups). Each reply is computed from the data file's records:
//   [problem pick list] ien, name, pov (1: its items may be set as POVs), owner (the user who
//                       manages it), location and user (repeated: the locations and users it is for)
//   [problem pick item] ien, list, desc, conceptid, descid, icd, group, freq (times picked),
//                       laterality (1: the item needs a laterality)
//   the entries of the files looked up: [location] ien, name (file 44); [user] ien, name, key =
//   PROVIDER (file 200, the providers); [dic] file, ien, name (other files: 40.7 clinic stops,
//   7 provider classes)
// The requests and their replies:
//   BGOSNOP GETLISTS (location, user, mode, showAll, owner, updateNuxtab): "IEN^name^pov" by name;
//     the owner's lists when owner is not 0, else every list when showAll is 1, else the lists of
//     the location or the user. mode (0) and updateNuxtab (1 after the quick pick manager closed)
//     change nothing here: the stand-in's lists are always current.
//   BGOSNOP GETITEMS (list IEN, securityKeyRequired (0)): "IEN^description^concept ID^description
//     ID^ICD^group^frequency^laterality" by group and description.
//   BGOUTL DICPAGE (file, from text, direction (1: after it), max rows): "IEN^name" by name, the
//     first max rows whose name sorts after the text ("" from the start).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        [Rpc("BGOSNOP GETLISTS")]
        private List<string> PickLists(object[] a)
        {
            string location = Arg(a, 0), user = Arg(a, 1), owner = Arg(a, 4);
            var lists = Data.Of("problem pick list");
            if (owner != "0")
                lists = lists.Where(r => r["owner"] == owner);
            else if (Arg(a, 3) != "1")
                lists = lists.Where(r => r.All("location").Contains(location) || r.All("user").Contains(user));
            return lists.OrderBy(r => r["name"], StringComparer.OrdinalIgnoreCase).Select(r => Row(r["ien"], r["name"], r["pov"])).ToList();
        }

        [Rpc("BGOSNOP GETITEMS")]
        private List<string> PickListItems(object[] a)
        {
            return Data.Of("problem pick item").Where(r => r["list"] == Arg(a, 0))
                       .OrderBy(r => r["group"], StringComparer.OrdinalIgnoreCase).ThenBy(r => r["desc"], StringComparer.OrdinalIgnoreCase)
                       .Select(r => Row(r["ien"], r["desc"], r["conceptid"], r["descid"], r["icd"], r["group"], r["freq"], r["laterality"])).ToList();
        }

        [Rpc("BGOUTL DICPAGE")]
        private List<string> FilePage(object[] a)
        {
            string file = Arg(a, 0), from = Arg(a, 1);
            var entries = file == "44" ? Data.Of("location")
                        : file == "200" ? Data.Of("user").Where(r => r.All("key").Contains("PROVIDER"))
                        : Data.Of("dic").Where(r => r["file"] == file);
            return entries.Where(r => StringComparer.OrdinalIgnoreCase.Compare(r["name"], from) > 0)
                          .OrderBy(r => r["name"], StringComparer.OrdinalIgnoreCase)
                          .Take(int.Parse(Arg(a, 3))).Select(r => Row(r["ien"], r["name"])).ToList();
        }
    }
}
