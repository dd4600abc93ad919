// Stand-in for the RPC broker client library (GalvoZa.BMXNet): a remote session sends each
// request to the back-end server's stand-in (Stubs.Server.RpcServer) in this process.
using System.Data;
using System.IO;
using Stubs.Server;

namespace GalvoZa.BMXNet
{
    public class RemoteSession
    {
        private RpcServer _server;

        /// <summary>A session on the current server stand-in.</summary>
        public RemoteSession() { _server = RpcServer.Current; }

        /// <summary>Ends the session: later requests fail as on a broken connection.</summary>
        public void Close() { _server = null; }

        /// <summary>Sends "RPC NAME^parameters" and returns the reply table.</summary>
        public DataTable TableFromCommand(string command)
        {
            if (_server == null)
                throw new IOException("The connection to the server is closed.");
            return _server.Table(command);
        }

        /// <summary>The same, run in the named application context (it only names the caller's RPC set).</summary>
        public DataTable TableFromCommand(string command, string appContext)
        {
            return TableFromCommand(command);
        }
    }
}
