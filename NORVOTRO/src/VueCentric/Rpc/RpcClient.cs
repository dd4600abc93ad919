using System;
using System.Collections.Generic;
using NORVOTRO.Interface.Rpc;
using NORVOTRO.Util;
using Shell = MSC.VC.Common.VueCentric;

namespace NORVOTRO.VueCentric.Rpc
{
    /// <summary>
    /// Calls go through the shell's broker. An asynchronous call completes through an
    /// RpcAsyncResult, the session-events sink that the shell calls back with the reply.
    /// </summary>
    public class RpcClient : IRpcClient
    {
        public IList<string> CallList(string rpcName, params object[] args)
        {
            return Shell.RpcClient.CallList(rpcName, args);
        }

        public string CallString(string rpcName, params object[] args)
        {
            return Shell.RpcClient.CallString(rpcName, args);
        }

        public int CallListAsync(Action<int, IList<string>> handler, string rpcName, params object[] args)
        {
            int handle = 0;
            var started = new object();
            var result = new RpcAsyncResult<IList<string>>(ar =>
                {
                    // The shell may call back before CallAsync has returned the handle.
                    lock (started) { }
                    handler(handle, ((RpcAsyncResult<IList<string>>)ar).Data);
                }, null, ToList);
            lock (started) handle = Shell.RpcClient.CallAsync(result, rpcName, args);
            return handle;
        }

        public bool CancelAsyncCall(int handle)
        {
            return Shell.RpcClient.CancelAsync(handle);
        }

        /// <summary>The reply's lines.</summary>
        private static IList<string> ToList(string data)
        {
            return data.Length == 0 ? new List<string>() : StringExtensions.ToList(data);
        }
    }
}
