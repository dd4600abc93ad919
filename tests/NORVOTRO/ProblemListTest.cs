using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MSC.VC.Common.Service.Message;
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

        /// <summary>The parameters of the last call of the RPC, as the server logged them.</summary>
        protected static string LastCall(string rpc)
        {
            return RpcServer.Current.Log.Last(l => l.StartsWith(rpc + "^")).Substring(rpc.Length + 1);
        }
    }
}
