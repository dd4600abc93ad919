using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using MSC.VC.Common;

namespace NORVOTRO.Templates
{
  

    /// <summary>
    /// Wraps remote procedure calls (RPCs) so that only one call runs at a time
    /// and failures are reported together with the call's arguments.
    /// </summary>
    public class RPCs
    {
		/// <summary>
		/// Name of the last RPC that was called.
		/// </summary>
        public static string LastRPC;
	
		/// <summary>
		/// Arguments of the last RPC that was called.
		/// </summary>
		private static object[] _lastArgs;
        
        /// <summary>
        /// Set by TraceIn and cleared by TraceOut, so it is true only while a call is running or
        /// after one has failed.
        /// </summary>
        private static bool _callStart;

        private static bool _callStop;


		/// <summary>
		/// Lock object that serializes calls in CallRPCList and CallRPCStr.
		/// </summary>
		private static readonly object LockObj = new object();

		/// <summary>
		/// Records the RPC being called and its arguments so that they can be
		/// reported if an exception occurs.
		/// </summary>
		/// <param name="rpcName">name of the RPC called remotely</param>
		/// <param name="args">arguments used in the RPC call</param>
		private static void TraceIn(string rpcName, params object[] args)
		{
			LastRPC = rpcName;
			_lastArgs = args;
			_callStart = true;
			_callStop = false;
		}
	
		/// <summary>
		/// Marks the current remote procedure call (RPC) as finished.
		/// </summary>
		/// <param name="results">object returned from the remote procedure 
		/// call (RPC)</param>
		private static void TraceOut(object results)
		{
			_callStop = true;
			_callStart = false;
		}

        /// <summary>
        /// Builds a report of the failed call and shows it in a blocking warning box. The argument
        /// list is added only when a call started and never finished.
        /// </summary>
        public static void TraceException(string rpcName, Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Exception during RPC: " + rpcName + "." + "\r" +
                "  Message:    " + ex.Message + "\r" +
                "  StackTrace: " + ex.StackTrace + "\r" +
                "  callStart:  " + _callStart + "\r" +
                "  callStop:   " + _callStop
                );

            // After a successful call this is false, so arguments left over from that call are
            // never reported.
            if (_callStart && !_callStop)
			{
				builder.Append("\r  Call Arguments:");
				// Only string[] arguments are listed item by item; any other array prints through
				// its ToString.
				foreach (object arg in _lastArgs)
				{
					if (arg != null)
					{
						if (arg.GetType() == typeof(string[]))
						{
							builder.Append("\r    array");
							foreach (string s in (arg as string[]))
							{
								builder.Append("\r      " + s);
							}
						}
						else
						{
							builder.Append("\r    " + arg);
						}
					}
					else
					{
						builder.Append("\r    null");
					}
				}
			}

            // Runs on the calling thread while the caller still holds LockObj, so other RPC calls
            // wait until the box is closed.
            MessageBox.Show(builder.ToString(),
                    "Unexpected RPC Exception",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
        }


		/// <summary>
		/// This method calls a remote procedure call with a return type of
		/// an ArrayList.  The name of the RPC and any arguments that are 
		/// needed to execute the call are passed into this method.  If the RPC
		/// call is successful any values returned from the RPC are stored in the
		/// ArrayList that is returned in this method.  This method is 
		/// thread safed against multiple threads calling this method at the same 
		/// time.
		/// </summary>
		/// <param name="rpcName">name of the RPC called remotely</param>
		/// <param name="retList">ArrayList where all RPC return values are 
		/// stored (if any)</param>
		/// <param name="args">arguments used in the RPC call</param>
		public static void CallRPCList(string rpcName, out ArrayList retList, params object[] args)
		{
            // Taken before TraceIn, so the shared trace fields always describe the call running
            // under the lock.
            System.Threading.Monitor.Enter(LockObj);
			TraceIn(rpcName, args);
			ArrayList al = new ArrayList();
			try
			{
                MSC.VC.Common.VCInit.CallRPCList(rpcName, al, args);
				// retList is assigned only on success; on failure the exception is rethrown, so
				// the caller never reads an unset value.
				retList = al;
				TraceOut(al);
			}
			catch (Exception ex)
			{
				TraceException(rpcName, ex);
				// The original exception is rethrown after the report is shown, so the caller
				// still has to handle it.
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit(LockObj);
			}
		}
		
		/// <summary>
		/// This method calls a remote procedure call with a return type of
		/// string.  The name of the RPC and any arguments that are 
		/// needed to execute the call are passed into this method.  If the RPC
		/// call if successful any values returned from the RPC are stored in the
		/// string that is returned in this method.  This method is 
		/// thread safed against multiple threads calling this method at the same 
		/// time.
		/// </summary>
		/// <param name="rpcName">name of the RPC called remotely</param>
		/// <param name="args">arguments used in the RPC call</param>
		public static string CallRPCStr(string rpcName, params object[] args)
		{
            // Shares one lock with CallRPCList, so string calls and list calls never overlap.
            System.Threading.Monitor.Enter(LockObj);
			TraceIn(rpcName, args);
			string str;
			try
			{
				str = MSC.VC.Common.VCInit.CallRPCStr(rpcName, args);
				TraceOut(str);
			}
			catch (Exception ex)
			{
                TraceException(rpcName,ex);
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit(LockObj);
			}
			return str;
		}


    }
}
