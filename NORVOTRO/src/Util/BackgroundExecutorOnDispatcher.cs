using System;
using System.Reactive.Linq;
using NORVOTRO.Interface.Util;
//-- Signal changes upon values instead of callbacks
//Using IObservable<T> interface
//Operators in .NET for querying and projecting, allowing all standard LINQ operations
namespace NORVOTRO.Util
{
    public class BackgroundExecutorOnDispatcher : IBackgroundExecutor
    {
        public void ExecuteAsync<TResult>(Func<TResult> func, Action<TResult> callback, Action<Exception> onError)
        {
            //FromAsyncPattern method converts the Begin/End asynchronous pattern to IObservable<T> 

            var subject = Observable.FromAsyncPattern<TResult>(func.BeginInvoke, func.EndInvoke);

            //ObserveOnDispatcher delivers the result and any error on the UI dispatcher
            subject()
                .ObserveOnDispatcher()
                .Subscribe(callback, onError);
        }
    }
}
