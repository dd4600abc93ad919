using System;
using System.Linq;
using System.Reactive.Linq;
//A rx implementation not referencing Microsoft.Practices.Prism.Events.*;
using NORVOTRO.Interface.Util;

namespace NORVOTRO.Util
{
    //allow to observe events as sequences of objects arriving at different points in time
    public class TimerReturnOnDispatcher : ITimer
    {
        private bool _isEnabled;
        private Action _action;
        private IDisposable _timerSub;

        //not using the dependency injection here
        public void Start(TimeSpan interval, Action action)
        {
            // The flag is set before subscribing so an immediate tick is not ignored.
            _isEnabled = true;
            _action = action;

            // Timer fires once, not repeatedly; a new Start disposes any earlier subscription
            // before replacing it.
            if (_timerSub != null) _timerSub.Dispose();
            _timerSub = Observable
                 //Allows to create an IObservable<T> that reports a message after the specified interval.
                 .Timer(interval) 
                 .ObserveOnDispatcher() //utilities for coordinating them so that the timer callback only ends up in the UI thread.
                 .Subscribe(TimerCallback);
        }

        public void Stop()
        {
            if (_isEnabled)
            {
                // Start must have run before this; Stop without Start is a no-op because the flag
                // is false.
                _timerSub.Dispose(); //dispose the connection from observable to timer callback
                _isEnabled = false;
            }
        }

        private void TimerCallback(long l)
        {
            // A tick already queued on the dispatcher when Stop runs is dropped by this check.
            if (_isEnabled)
            {
                _action();
            }
        }
    }
}
