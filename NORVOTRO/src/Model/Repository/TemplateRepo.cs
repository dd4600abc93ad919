/*
 * Gateway to server remote procedures for templates and template fields, written as static methods
 * over one RPC client made in the static constructor. Each method passes its arguments to a named
 * remote procedure and shapes the reply. Lists are copied into List<string>, numbers are parsed
 * with a default, and flags are true only for a reply of "1". Several calls add the current user,
 * patient and encounter taken from Context. GetTemplateText and TestBoilerplate catch errors,
 * report them and return null; the other methods let exceptions from the client reach the caller.
 */
using System.Collections.Generic;
using System.Linq;

using MSC.VC.Common;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Templates;
using NORVOTRO.Util;

namespace NORVOTRO.Model.Repository
{
    public class TemplateRepo
    {
        /// <summary>
        /// The only instance, returned by Get; the private constructor prevents any other.
        /// </summary>
        private static readonly TemplateRepo Instance;
        /// <summary>
        /// One client shared by every method, created once in the static constructor before any
        /// member is used.
        /// </summary>
        private static readonly Interface.Rpc.IRpcClient RPCClient;

        static TemplateRepo()
        {
            Instance = new TemplateRepo();
            RPCClient = new VueCentric.Rpc.RpcClient();
        }

        private TemplateRepo()
        {
        }

        public static TemplateRepo Get()
        {
            return Instance;
        }

        /// <summary>
        /// Sends the entry number and the file number together and returns the reply text
        /// unchanged.
        /// </summary>
        public static string ExternalName(long ien, double fileNumber)
        {
            return RPCClient.CallString("ORWU EXTNAME", new object[] { ien, fileNumber });
        }

        public static List<string> GetTemplateBoilerplate(string id)
        {
            IList<string> retList = RPCClient.CallList("TIU TEMPLATE GETBOIL", new object[] { id });
            // ToList copies the client's list into a new List, so callers may change the result
            // freely.
            return retList.ToList();
        }

        public static string GetLinkedTemplateData(string aLink)
        {
            return RPCClient.CallString("TIU TEMPLATE GETLINK", new object[] { aLink });
        }

        public static TemplateAccess GetTemplateAccess(string id)
        {
            // With user handle 0 the server is not asked and full access is returned.
            if (Context.User.Handle == 0)
                return TemplateAccess.TaAll;
            string retVal = RPCClient.CallString("TIU TEMPLATE ACCESS LEVEL", new object[] { id, Context.User.Handle, Context.Patient.Handle, Context.Encounter.Location });
            // The reply is parsed as an integer defaulting to 0 and cast without a range check. A
            // non-numeric reply gives TaAll, "2" gives TaNone, and a number outside 0 to 3 becomes
            // an unnamed enum value.
            return (TemplateAccess)retVal.ToIntDef(0);
        }

        public static List<string> GetTemplateChildren(string id)
        {
            IList<string> retList = RPCClient.CallList("TIU TEMPLATE GETITEMS", new object[] { id });
            return retList.ToList();
        }

        public static List<string> GetTemplateRoots(int userIEN)
        {
            IList<string> retList = RPCClient.CallList("TIU TEMPLATE GETROOTS", new object[] { userIEN });
            return retList.ToList();
        }

        public static List<string> GetTemplateText(IEnumerable<string> boilerplate)
        {
            // The boilerplate lines are copied into a WPList so they travel as one list parameter.
            // It follows the patient handle and the visit string joined to the visit ID with ';'.
            WPList wpList = new WPList();
            foreach (var boilerplateString in boilerplate)
            {
                wpList.Add(boilerplateString);
            }
            List<string> retList;
            try
            {
                IList<string> results = RPCClient.CallList("TIU TEMPLATE GETTEXT", new object[]
                {
                    Context.Patient.Handle.ToString(), Context.Encounter.VisitStr + ";" + Context.Encounter.VisitID, wpList.GetAsParamList()
                });
                retList = new List<string>();
                // Starting at 1 drops the reply's first line. A four-line reply gives three lines,
                // and a one-line or empty reply gives an empty list.
                for (int i = 1; i < results.Count; i++)
                {
                    retList.Add(results[i]);
                }
            }
            catch (System.Exception ex)
            {
                // The error is shown to the user and null is returned, so callers must handle null
                // as well as an empty list.
                Utility.ShowError(ex.Message, "GetTemplateText");
                retList = null;
            }
            return retList;
        }

        /// <summary>
        /// Costs one roots call plus one children call per root, and returns the first matching
        /// child line. Root lines themselves are never matched, and "" means nothing matched.
        /// </summary>
        public static string TemplateIDInfo(string id)
        {
            // look up the ID info in the templates
            var  allTemplateInfo = GetTemplateRoots(Context.User.Handle);
            
            // go through the list of templates and test each id/nam to see if it
            // starts with id;  if so return that string to the caller, else return an empty string
            foreach(string itemInfo in allTemplateInfo)
            {
                // Piece 1 of the root line is the ID whose children are fetched.
                string rootItem = StringExtensions.Piece(itemInfo, "^", 1);

                var children = GetTemplateChildren(rootItem);
                foreach (var child in children)
                {
                    string childId = StringExtensions.Piece(child, "^", 1);
                    // The prefix test takes the id with its "^", so id "12" does not return a line
                    // starting "123^".
                    if (child.StartsWith(id + "^")) return child;
                    if (childId == id) return child;
                }
            }
            return "";
        }

        public static bool IsUserTemplateEditor(string id, int userID)
        {
            // IDs that parse to 0 or less, or fail to parse, return false without a server call;
            // "abc" and "0" both give false.
            if (StringExtensions.ToIntDef(id, 0) > 0)
            {
                string outStr = RPCClient.CallString("TIU TEMPLATE ISEDITOR", new object[] { id, userID });
                // Only piece 1 of the reply is checked, so a reply beginning "1^" counts as an
                // editor.
                return StringExtensions.Piece(outStr, "^", 1) == "1";
            }
            return false;
        }

        public static string UpdateTemplate(string id, TMultList fields)
        {
            return RPCClient.CallString("TIU TEMPLATE CREATE/MODIFY", new object[] {id, fields});
        }

        public static IList<string> UpdateChildren(string id, List<string> children)
        {
            return RPCClient.CallList("TIU TEMPLATE SET ITEMS", new object[] {id, children});
        }

        public static void  DeleteTemplates(List<string> deleted)
        {
            // An empty list sends nothing. Otherwise the whole list goes in one call and the reply
            // is ignored.
            if (deleted.Count > 0)
                RPCClient.CallString("TIU TEMPLATE DELETE", new object[] { deleted});
        }

        /// <summary>
        /// Runs any named procedure with a single integer argument, so the caller chooses which
        /// procedure to run.
        /// </summary>
        public static string CallRPCStr(string rpcName, int templateIEN)
        {
            return RPCClient.CallString(rpcName, new object[] { templateIEN });
        }

        public static string LoadTemplateDescription(string templateIEN)
        {
            return RPCClient.CallString("TIU TEMPLATE GET DESCRIPTION", new object[] {templateIEN});
        }

        public static bool LockTemplateField(string id)
        {
            // True only for a reply of exactly "1"; any other text, including "1" followed by more
            // pieces, gives false.
            return RPCClient.CallString("TIU FIELD LOCK", new object[] {id}) == "1";
        }

        public static List<string> LoadTemplateField(string dlgField)
        {
            IList<string> retList = RPCClient.CallList("TIU FIELD LOAD", new object[] { dlgField});
            return retList.ToList();
        }

        public static List<string> LoadTemplateFieldByIEN(string dlgField)
        {
            IList<string> retList = RPCClient.CallList("TIU FIELD LOAD BY IEN", new object[] { dlgField});
            return retList.ToList();
        }

        public static bool IsTemplateFieldNameUnique(string fldName, string ien)
        {
            return RPCClient.CallString("TIU FIELD NAME IS UNIQUE", new object[] { fldName, ien}) == "1";
        }

        public static void UnlockTemplateField(string id)
        {
            // The reply is discarded, so a refused unlock is not reported here.
            RPCClient.CallString("TIU FIELD UNLOCK", new object[] {id});
        }

        public static string UpdateTemplateField(string aid, TMultList fields)
        {
            return RPCClient.CallString("TIU FIELD SAVE", new object[] { aid, fields });
        }

        public static List<string> GetObjectList()
        {
            IList<string> retVal = RPCClient.CallList("TIU GET LIST OF OBJECTS", new object[] { });
            return retVal.ToList();
        }

        public static int DisplayGroupByName(string consults)
        {
            string retStr = RPCClient.CallString("ORWDX DGNM", new object[] { consults });
            // A non-numeric reply gives 0.
            return retStr.ToIntDef(0);
        }

        public static List<string> GetAllowedPersonalObjects()
        {
            IList<string> retVal = RPCClient.CallList("TIU TEMPLATE PERSONAL OBJECTS", new object[] { });
            return retVal.ToList();
        }

        public static int IsRemDlgAllowed(string reminderDialogIEN)
        {
            string retVal = RPCClient.CallString("TIU REM DLG OK AS TEMPLATE", new object[] { reminderDialogIEN });
            // Defaults to -1 rather than 0, so a reply that is not a number is kept apart from a
            // numeric 0.
            return retVal.ToIntDef(-1);
        }

        public static string GetCOMObjectDetails(int ien)
        {
            return RPCClient.CallString("ORWCOM DETAILS", new object[] { ien });
        }

        public static List<string> TestBoilerplate(List<string> boilerPlate)
        {
            TMultList linesToBeTested = new TMultList();
            try
            {
                // Each line is keyed by three subscripts: "2", its 1-based position, and "0".
                // Three lines give the keys 2,1,0 then 2,2,0 then 2,3,0.
                for (int printLoc = 0; printLoc < boilerPlate.Count; printLoc++)
                    linesToBeTested.Add(new[] { "2", (printLoc + 1).ToString(), "0" }, boilerPlate[printLoc]);
                IList<string> retVal = RPCClient.CallList("TIU TEMPLATE CHECK BOILERPLATE", new object[] { linesToBeTested });
                return retVal.ToList();
            }
            catch (System.Exception ex)
            {
                // The error is reported through the message service, and the method then falls
                // through to return null.
                MSC.VC.Common.Service.Message.MessageService.ErrorMessage(ex, "TestBoilerplate()");
                
            }
            return null;
        }
        
    }
}
