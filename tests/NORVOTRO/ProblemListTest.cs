using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;
using NORVOTRO.ViewModel;
using Stubs.Server;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// Each test starts the server stand-in on tests/data/problems.txt (patient 101 at visit 5001,
    /// user 1), or on the data file it names, and answers the shell's messages: they are kept in
    /// Shown and answered with Answer.
    /// </summary>
    public abstract class ProblemListTest
    {
        protected readonly List<string> Shown = new List<string>();
        protected InteractionResult Answer = InteractionResult.Yes;

        protected ProblemListTest(string dataFile = "problems.txt")
        {
            RpcServer.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", dataFile));
            MessageService.Responder = (text, caption) => { Shown.Add(caption + ": " + text); return Answer; };
        }

        protected static DataFile Data { get { return RpcServer.Current.Data; } }

        protected static List<string> Log { get { return RpcServer.Current.Log; } }

        /// <summary>The parameters of the last call of the RPC, as the server logged them.</summary>
        protected static string LastCall(string rpc)
        {
            return Log.Last(l => l.StartsWith(rpc + "^")).Substring(rpc.Length + 1);
        }

        /// <summary>What the host does: the main view model, all problems selected, the POV dialog's view model.</summary>
        protected static POVViewModel OpenPOV()
        {
            var mvm = new MainViewModel();
            mvm.SelectedProblemViewModels = mvm.AllProblems.ToList();
            return new POVViewModel(mvm, new VisitContext { Visit = new Visit { IEN = Context.Encounter.Handle } })
            {
                ProblemViewModels = new ObservableCollection<ProblemViewModel>(mvm.SelectedProblemViewModels)
            };
        }

        /// <summary>The POV dialog's Cancel: every write ticked, then rolled back.</summary>
        protected static void Rollback(POVViewModel pov)
        {
            foreach (var action in pov.ChangeManager.RescindableActions) action.IsSelected = true;
            pov.RollbackCommand.Execute("True");
        }
    }
}
