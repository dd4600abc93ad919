using System.Collections.ObjectModel;
using NORVOTRO.Interface.Rpc;
using NORVOTRO.Util;

namespace NORVOTRO.Model.Repository
{
    /// <summary>
    /// The pick lists and their items, read from the server. HasCACKey is set by the pick list
    /// screen's security check.
    /// </summary>
    public class PickListRepos
    {
        private PickListRepos() { }

        private static readonly IRpcClient RPCClient = new VueCentric.Rpc.RpcClient();

        public static bool HasCACKey { get; set; }

        /// <summary>
        /// The pick lists owned by the user.
        /// </summary>
        public static ObservableCollection<PickListRecord> LoadPickLists(int owner)
        {
            return LoadPickLists(0, 0, 0, false, owner);
        }

        /// <summary>
        /// The pick lists used at the location or by the user, every list with showAll, or the lists
        /// of an owner. updateNuxtab tells the server that the lists were just managed. Each row is
        /// "IEN^name^1 when its items may be set as POVs".
        /// </summary>
        public static ObservableCollection<PickListRecord> LoadPickLists(int location, int user, int mode = 0, bool showAll = false, int owner = 0, bool updateNuxtab = false)
        {
            var pickLists = new ObservableCollection<PickListRecord>();
            var results = RPCClient.CallList("BGOSNOP GETLISTS", location, user, mode, showAll ? 1 : 0, owner, updateNuxtab ? 1 : 0);
            foreach (var result in results)
            {
                pickLists.Add(new PickListRecord
                                  {
                                      Record = new StringId(result.Piece("^", 1), result.Piece("^", 2)),
                                      CanUseAsPOV = result.Piece("^", 3) == "1"
                                  });
            }
            return pickLists;
        }

        /// <summary>
        /// The items of the pick list. Each row is "IEN^description^concept ID^description ID^ICD^
        /// group^frequency^1 when it needs a laterality".
        /// </summary>
        public static ObservableCollection<ItemRecord> LoadPickListItems(string sien, bool securityKeyRequired)
        {
            var items = new ObservableCollection<ItemRecord>();
            var results = RPCClient.CallList("BGOSNOP GETITEMS", sien, securityKeyRequired ? 1 : 0);
            foreach (var result in results)
            {
                items.Add(new ItemRecord
                              {
                                  IEN = result.Piece("^", 1).ToIntDef(0),
                                  SNOMEDDesc = result.Piece("^", 2),
                                  SNOMEDConceptID = result.Piece("^", 3),
                                  SNOMEDDescID = result.Piece("^", 4),
                                  MappedICD = result.Piece("^", 5),
                                  Group = result.Piece("^", 6),
                                  Freq = result.Piece("^", 7).ToIntDef(0),
                                  RequireLaterality = result.Piece("^", 8) == "1"
                              });
            }
            return items;
        }
    }
}
