using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.uiutil.api
{
    /// <summary>
    /// Handle for one task. It holds the result or exception and lets callers wait or subscribe.
    /// Setting either one marks the task finished.
    /// </summary>
    public sealed class TaskState
    {
        public delegate bool HasFinished();

        private readonly AutoResetEvent _finishedEvent = new AutoResetEvent(false);
        private volatile bool _finished;
        private volatile Exception _exception;
        private volatile bool _isInterupted;

        private volatile object _result;
        private readonly Dispatcher _dispatcher;
        private readonly string _name;
        /// <summary>
        /// Numbers states for log names, for example "{3} Save".
        /// </summary>
        private static int __instanceCount;

        private EventHandler _finishedHandlers;

        private int _checkForFinishCount;

        internal TaskState(Dispatcher dispatcher, string name)
        {
            if(dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            _dispatcher = dispatcher;

            _name = "{" + (++__instanceCount) + "} " + name;
        }

        public bool IsInterupted
        {
            get
            {
                return _isInterupted;
            }
            set
            {
                _isInterupted = value;
            }
        }

        /// <remarks>
        /// Event will be raised on the RealWork::DispatcherThread.
        /// I.e. dont't call it from the RealWork::DispatcherThread directly, this will lead to a deadlock.
        /// </remarks>
        public event EventHandler Finished
        {
            // If the task has already finished, the handler runs at once instead of being
            // registered, so NotifyFinished cannot run it a second time. The lock on this
            // instance keeps this from interleaving with NotifyFinished.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                using (new Footprint())
                {
                    if (IsFinished)
                    {
                        using (new Footprint("NotifyFinished.ImmediatlyCallingHandlers"))
                        {
                            value(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        _finishedHandlers += value;
                    }
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _finishedHandlers -= value;
            }
        }

        /// <summary>
        /// Handlers run on the thread that sets the result, while holding this instance's lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void NotifyFinished()
        {
            Log.Verbose("NotifyFinished");
            if(_finishedHandlers != null)
            {
                using(new Footprint("NotifyFinished.CallingHandlers"))
                {
                    _finishedHandlers(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The event is set before the flag, so a waiter that wakes may still see unfinished. The
        /// loop in Result then polls again.
        /// </summary>
        private void SetFinished()
        {
            _finishedEvent.Set();
            _finished = true;
            NotifyFinished();
        }

        public bool IsFinished
        {
            get
            {
                return _finished;
            }
        }

        internal Exception Exception
        {
            set
            {
                _exception = value;
                SetFinished();
            }
        }

        /// <remarks>
        /// Will block from call.
        /// If called from the RealWork::DispatcherThread, additional the DispatcherPriority.Send is used for further invoke calls.
        /// This leads to the behaviours that the worked is done *before* the invoke call at the RealWork::DispatcherThread gets returned. 
        /// DANGERS: Overriding typed property by set method only!
        /// </remarks>
        public object Result
        {
            get
            {
                // On the dispatcher thread this pumps until done. Elsewhere the loop below does
                // the blocking, re-reading the flag at least every 100 ms.
                WaitUntilFinished();

                // Wait until the result is returned (SetResult() has been called or the information is already available).
                while(!IsFinished) {
                    // Wait 100ms or when signal is set.
                    _finishedEvent.WaitOne(100, true);
                }

                if(_exception is TaskInterruptedException)
                {
                    Log.Verbose(_name, ": No result. Task was interrupted.");
                }
                else
                {
                    Log.Verbose(_name, ": Result available: " + (_exception ?? _result));
                }

                // A stored exception, including TaskInterruptedException, is rethrown to every
                // reader.
                if(_exception != null)
                {
                    throw _exception;
                }

                return _result;
            }
            internal set
            {
                Log.Verbose(_name, ": set_Result: " + value);
                _result = value;
                SetFinished();
            }
        }

        /// <summary>
        /// Waits only on the dispatcher thread, by pumping a nested frame, because the task needs
        /// that thread to run. Other threads return at once.
        /// </summary>
        public void WaitUntilFinished()
        {
            if(!IsFinished)
            {
                Log.Verbose(_name, ": Waiting for result...");
                if(Thread.CurrentThread == _dispatcher.Thread)
                {
                    // we are in Dispatcher thread there must be no wait else deadlock
                    Log.Debug(_name, ": Deadlock prevention: idle wait.");
                    IdleWaitUntilFinished(_dispatcher, () => IsFinished);
                }
            }
        }

        /// <summary>
        /// Checks at Send priority every 50 ms. Every tenth check is logged, about once per 500 ms.
        /// The counter is shared by all waits on this state.
        /// </summary>
        private void IdleWaitUntilFinished(Dispatcher dispatcher, HasFinished hasFinished)
        {
            // Frame must NOT exit until work-is-done
            var frame = new DispatcherFrame();

            var timer = new DispatcherTimer(DispatcherPriority.Send, dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(50);

            // weak cross thread event hookup to TimerTick
            timer.Tick += delegate(object sender, EventArgs e)
            {
                bool isFinished = hasFinished();
                if (isFinished || (++_checkForFinishCount % 10 == 0))
                {
                    Log.Verbose(_name, ": Checking for finished: " + isFinished);
                }

                if(isFinished)
                {              
                    // work-is-done, terminate the timer
                    timer.Stop();
                    // exit the nested frame, work-is-done
                    frame.Continue = false;
                }
            };

            timer.Start();

            // Frame is used to wait for workload
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Pumps the calling thread's dispatcher while the timer ticks on this state's dispatcher,
        /// so call it from that thread.
        /// </summary>
        public void IdleWaitUntilFinished(HasFinished hasFinished)
        {
            IdleWaitUntilFinished(_dispatcher, hasFinished);
        }
    }
}
