/*
 * Tracks one asynchronous RPC call. The session calls RPCCallback on success or RPCCallbackError
 * on failure; either one stores the result or error, marks the call complete, signals the wait
 * handle and then runs the optional callback. Event notifications are ignored.
 */
using System;
using System.Threading;

using CIA_CSS;

namespace NORVOTRO.VueCentric.Rpc
{
	public class RpcAsyncResult<TResult> : IRpcAsyncResult<TResult>, IAsyncResult, ICSS_SessionEvents
	{
		private readonly ManualResetEvent _manualReset;
		private readonly Func<String, TResult> _converter;

		public RpcAsyncResult(AsyncCallback callback, Object asyncState, Func<String, TResult> converter)
		{
			AsyncState = asyncState;
			_manualReset = new ManualResetEvent(false);
			AsyncWaitHandle = _manualReset;
			CompletedSynchronously = false;
			IsCompleted = false;
			Callback = callback;

			_converter = converter;
		}

		#region IAsyncResult implementation

		public Object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get; private set; }
		public Boolean CompletedSynchronously { get; internal set; }
		public Boolean IsCompleted { get; internal set; }

		#endregion

		#region Callback

		public AsyncCallback Callback { get; private set; }

		#endregion

		#region Eventing

		public void EventCallback(String eventType, String eventStub)
		{
		}

		#endregion

		#region RPC

		public void RPCCallback(Int32 handle, String data)
		{
			// If the converter throws, IsCompleted stays false and the wait handle is not set.
			Data = _converter(data);
			IsCompleted = true;

			// The handle is signalled before the callback runs, so a callback that waits on it
			// returns at once.
			_manualReset.Set();
			Callback?.Invoke(this);
		}

		public void RPCCallbackError(Int32 handle, Int32 errorCode, String errorText)
		{
			// Data is left at its default value on this path.
			ErrorCode = errorCode;
			ErrorText = errorText;
			IsCompleted = true;

			_manualReset.Set();
			Callback?.Invoke(this);
		}
		public TResult Data { get; private set; }
		public Int32 ErrorCode { get; private set; }
		public String ErrorText { get; private set; }

		#endregion

	}
}
