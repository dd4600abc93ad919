using System;
using System.Collections.Generic;

namespace NORVOTRO.Interface.Rpc
{
    /// <summary>
    /// Remote procedure calls to the server. A lone array argument is sent as one parameter per
    /// element; an array among other arguments is sent as one list parameter.
    /// </summary>
    public interface IRpcClient
    {
        IList<string> CallList(string rpcName, params object[] args);
        string CallString(string rpcName, params object[] args);
        /// <summary>
        /// Starts the call and returns its handle; the handler later gets the handle and the reply
        /// (null when the call failed).
        /// </summary>
        int CallListAsync(Action<int, IList<string>> handler, string rpcName, params object[] args);
        bool CancelAsyncCall(int handle);
    }
}
