/*
 * Wraps a WPF Dispatcher on an STA thread, either one it starts or an existing one, and runs
 * delegates on it synchronously or after a delay. Every BeginRun overload ends in the
 * TaskWithFutureResult one, which schedules a one-shot DispatcherTimer and stores the result or
 * exception in a TaskState. Task overloads are wrapped to return null. Run executes inline on the
 * dispatcher thread and otherwise schedules through BeginRun and blocks on TaskState.Result. Task
 * names come from the caller's stack frame plus thread info, and LateWorkers are handed out by id
 * while orphaned ones are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.config;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.uiutil.api
{
    public class StaThread
    {
        /// <summary>
        /// When on, each BeginRun records the caller's stack, time and thread and logs them before
        /// the task runs; a failing task logs them even when it is off.
        /// </summary>
        private static readonly ConfigSetting __showOriginatingStacktraces = ConfigManager.Instance.AddConfigSetting("TraceOriginatingStacks", false, "");

        /// <summary>
        /// Read and changed by GetLateWorker and its orphan cleanup.
        /// </summary>
        private Dictionary<string, LateWorker> _lateWorkers = new Dictionary<string, LateWorker> { };

        private Dispatcher _dispatcher;

        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }

        public const int IMMEDIATE = 0;
        /// <summary>
        /// Floor for every scheduled delay; smaller values, IMMEDIATE included, are raised to this
        /// in BeginRun.
        /// </summary>
        public const int MINIMUM_DELAY = 10;

        private const bool SYNCHRONOUS = false;
        private const bool ASYNCHRONOUS = true;

        /// <summary>
        /// Returned by wrapped Task delegates, so the TaskState of a Task yields null from Result
        /// unless the task threw.
        /// </summary>
        private const object DUMMY_RESULT = null;

        public override string ToString()
        {
            return _dispatcher.Thread.Name;
        }

        /// <summary>
        /// The stack-frame counts passed to Scope.Current here and in the methods below rely on
        /// these frames not being inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StaThread(string threadname)
        {
            using (new Footprint())
            {
                if (!threadname.IsSet())
                {
                    threadname = Scope.Current(1);
                }

                // Set by the new thread once its dispatcher exists, so the constructor can safely
                // look that dispatcher up.
                var threadInitialized = new AutoResetEvent(false);

                var thread = new Thread(() => {

                    using(new Footprint("Starting background thread: ", threadname))
                    {
                        // Reading CurrentDispatcher on the new thread creates that thread's
                        // dispatcher.
                        var dispatcher = Dispatcher.CurrentDispatcher;
                        AddExceptionListeners(dispatcher);
                    }

                    threadInitialized.Set();

                    try
                    {
                        // Runs the message loop until shutdown; the thread stays in this call for
                        // its whole life.
                        Dispatcher.Run();
                    }
                    catch(Exception ex)
                    {
                        Log.LogException(ex, "Unhandled exception occured in '" + threadname + "' thread");
                        // Rethrown after logging, so the exception still leaves the thread.
                        throw;
                    }
                });

                // A background thread does not keep the process alive when it exits.
                thread.IsBackground = true;
                thread.Name = threadname;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // Wait until dispatcher in separate thread is up and running.
                threadInitialized.WaitOne();

                // Only valid after the wait above; before it the thread may have no dispatcher
                // yet, and FromThread would return null.
                _dispatcher = Dispatcher.FromThread(thread);
            }
        }

        public void InvokeShutdown()
        {
            // The shutdown is scheduled as a task on the dispatcher thread itself rather than
            // invoked from the calling thread.
            this.BeginRun(delegate
            {
                _dispatcher.InvokeShutdown();
            });
        }

        /// <summary>
        /// When using external threads, you have to explicitly set the state via StaThread.InvokeShutdown()!!!
        /// </summary>
        internal StaThread(Dispatcher dispatcher)
        {
            if(dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            AddExceptionListeners(dispatcher);

            if(dispatcher.Thread.GetApartmentState() != ApartmentState.STA)
            {
                dispatcher.Thread.SetApartmentState(ApartmentState.STA);
            }

            _dispatcher = dispatcher;
        }

        private void AddExceptionListeners(Dispatcher dispatcher)
        {
            // Both handlers only log and leave Handled unset, so the dispatcher's default handling
            // still applies.
            dispatcher.UnhandledExceptionFilter += delegate(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
            {
                Log.LogException(e.Exception, "UnhandledExceptionFilter in '" + LogInfrastructure.GetThreadName() + "' thread");
            };

            dispatcher.UnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                Log.LogException(e.Exception, "UnhandledException in '" + LogInfrastructure.GetThreadName() + "' thread");
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GenerateTaskname(int stackFramesToSkip, bool isAsynchronous)
        {
            // The +1 skips this method's own frame, so stackFramesToSkip counts from
            // GenerateTaskname's caller.
            var taskname = Scope.Current(stackFramesToSkip + 1);

            AppendThreadInfo(ref taskname, isAsynchronous);
            return taskname;
        }

        /// <returns>handle to check if task is finished</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskState BeginRun(TaskWithFutureResult task, params object[] args)
        {
            // Stackframes: GenerateTaskname <- BeginRun <- caller
            var taskname = GenerateTaskname(1, ASYNCHRONOUS);

            // IMMEDIATE is still raised to MINIMUM_DELAY in the scheduling overload.
            return BeginRun(task, IMMEDIATE, taskname, args);
        }

        /// <returns>handle to check if task is finished</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskState BeginRun(Task task, params object[] args)
        {
            // Stackframes: GenerateTaskname <- BeginRun <- caller
            var taskname = GenerateTaskname(1, ASYNCHRONOUS);

            return BeginRun(WrapInDummyResultTask(task), IMMEDIATE, taskname, args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunOrBeginRun(Task task, params object[] args)
        {
            // On the dispatcher thread the task runs inline before this returns; from any other
            // thread it is only queued, and the call does not wait.
            var isAsynchronous = ! IsSameThread();

            var taskname = GenerateTaskname(1, isAsynchronous);

            if(isAsynchronous)
            {
                BeginRun(WrapInDummyResultTask(task), IMMEDIATE, taskname, args);
            }
            else
            {
                Run(WrapInDummyResultTask(task), taskname, args);
            }
        }

        /// <returns>true if calling thread is the same ss this dispatcher thread</returns>
        public bool IsSameThread()
        {
            // True only when called on the dispatcher's own thread.
            return Thread.CurrentThread == _dispatcher.Thread;
        }

        /// <returns>handle to check if task is finished</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskState BeginRun(TaskWithFutureResult task, int millisToDelay, string taskname, params object[] optionalArgs)
        {
            if(taskname == null)
            {
                // Stackframes: GenerateTaskname <- BeginRun <- caller
                taskname = GenerateTaskname(1, ASYNCHRONOUS);
            }

            // Captured here on the calling thread, because inside the timer callback only the
            // dispatcher thread's stack would be visible.
            var callerStack = new StackTrace(1, true);
            var callTime = DateTime.Now;
            var callerThread = LogInfrastructure.GetThreadName();

            var originatingStack = GetOriginatingStack(false, callTime, callerThread, callerStack);

            var taskState = new TaskState(_dispatcher, taskname);

            // Runs on the dispatcher thread when the timer ticks; stopping the timer first keeps
            // it from ticking again.
            EventHandler callback = delegate(object sender, EventArgs args)
            {
                if(!(sender is DispatcherTimer))
                {
                    Log.Warn("sender is not DispatcherTimer: " + sender);
                    return;
                }

                var item = sender as DispatcherTimer;

                // A tick from a timer that is already disabled is ignored without running the
                // task.
                if(item.IsEnabled)
                {
                    item.Stop();

                    if(item.IsEnabled)
                    {
                        Log.Warn("Unexpected: timer should be disabled after stop");
                    }
                }
                else
                {
                    Log.Warn("timer is not enabled");
                    return;
                }

                using(new Footprint(taskname))
                // optional, only required for tracing
                {

                    // The Tag goes from CREATED to RUNNING, so a second tick cannot run the task
                    // again.
                    if(item.Tag != "CREATED")
                    {
                        Log.Warn("Skipping execution. Task already executed");
                        return;
                    }

                    // mark execution
                    item.Tag = "RUNNING";

                    try
                    {
                        if(originatingStack != null)
                        {
                            Log.Verbose("-- Task was initiated by:", Environment.NewLine, originatingStack);
                        }

                        // at this point the execution of the task will start
                        taskState.Result = task(taskState, optionalArgs);
                    }
                    catch(TaskInterruptedException ie)
                    {
                        // An interruption is stored like any failure, so Result rethrows it, but
                        // it is logged only at debug level.
                        Log.Debug("Task was interrupted.");
                        taskState.Exception = ie;
                    }
                    catch(Exception ex)
                    {
                        Log.LogException(ex, "Exception occurred when asynchronously executing task: " + ex + Environment.NewLine
                                           + "--> Initiated by:  " + GetOriginatingStack(true, callTime, callerThread, callerStack));

                        // Setting Exception marks the state finished, which releases a caller
                        // blocked on Result and makes it rethrow this exception.
                        taskState.Exception = ex;
                    }
                }
            };

            // Example: a delay of 0 or 5 becomes 10, while 250 stays 250.
            if(millisToDelay < MINIMUM_DELAY)
            {
                millisToDelay = MINIMUM_DELAY;
            }

            // Bound to the target dispatcher, so it ticks on that thread whichever thread calls
            // BeginRun.
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(millisToDelay), DispatcherPriority.Normal, callback, _dispatcher);
            timer.Tag = "CREATED";
            timer.Start();

            return taskState;
        }

        private string GetOriginatingStack(bool forced, DateTime callTime, string callerThread, StackTrace callerStack)
        {
            // Null unless forced or the trace setting is on; the failure path forces it so the
            // origin always reaches the log.
            if(!forced && !__showOriginatingStacktraces.GetValue<bool>())
            {
                return null;
            }
            return LogInfrastructure.FormatTime(callTime) + " [" + callerThread + "]" + Environment.NewLine + callerStack;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskState BeginRun(Task task, int millisToDelay, string taskname, params object[] optionalArgs)
        {
            if(taskname == null)
            {
                // Stackframes: GenerateTaskname <- BeginRun <- caller
                taskname = GenerateTaskname(1, ASYNCHRONOUS);
            }
            return BeginRun(WrapInDummyResultTask(task), millisToDelay, taskname, optionalArgs);
        }

        /// <returns>return value of task</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Run(TaskWithFutureResult task, params object[] optionalArgs)
        {
            // Stackframes: GenerateTaskname <- Run <- caller
            var taskname = GenerateTaskname(1, SYNCHRONOUS);

            return Run(task, taskname, optionalArgs);
        }

        /// <returns>return value of task</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Run(TaskWithFutureResult task, string taskname, params object[] optionalArgs)
        {
            if(taskname == null)
            {
                // Stackframes: GenerateTaskname <- Run <- caller
                taskname = GenerateTaskname(1, SYNCHRONOUS);
            }

            // On the dispatcher thread the task runs directly, with no timer and no wait.
            if(IsSameThread())
            {
                using(new Footprint(taskname))
                {
                    var state = new TaskState(_dispatcher, taskname);

                    return task(state, optionalArgs);
                }
            }
            else
            {
                var state = BeginRun(task, IMMEDIATE, taskname, optionalArgs);

                // Make this a blocking call by waiting for the task to be completed.
                // And then return the result.
                return state.Result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run(Task task, params object[] optionalArgs)
        {
            // Stackframes: GenerateTaskname <- Run <- caller
            var taskname = GenerateTaskname(1, SYNCHRONOUS);

            this.Run(WrapInDummyResultTask(task), taskname, optionalArgs);
        }

        private void AppendThreadInfo(ref string taskname, bool isAsynchronous)
        {
            // Append the thread name, if task is executed in another thread.
            // So identification of the thread is easier.
            if (isAsynchronous || Thread.CurrentThread != _dispatcher.Thread) 
            {
                // Falls back to a placeholder when the dispatcher has no thread.
                var finalThreadname = (_dispatcher.Thread == null) ? "<no thread!>" : _dispatcher.Thread.Name;

                // Example: a caller thread named Main queuing to Worker gives "name
                // [Main->Worker]", and a synchronous call from Main gives "name [Main<=>Worker]".
                taskname = taskname + " [" + LogInfrastructure.GetThreadName() + (isAsynchronous ? "->" : "<=>") + finalThreadname + "]";
            }
            else
            {
                // A synchronous call on the dispatcher's own thread only gets a marker.
                taskname = taskname + " <=>";
            }
        }

        private static TaskWithFutureResult WrapInDummyResultTask(Task task)
        {
            // Adapts a Task to the result-returning signature, so one scheduling path serves both
            // delegate types.
            return delegate(TaskState taskState, object[] optionalArgs)
                    {
                        // Execute the given task, ...
                        task(taskState, optionalArgs);
                        // ... and return a dummy result.
                        return DUMMY_RESULT;
                    };
        }

        public ILateWorker GetLateWorker(string id, int minimumIdleTime)
        {
            if(!id.IsSet())
            {
                throw new ArgumentNullException("id");
            }
            // Idle times below 100 ms are rejected.
            if(minimumIdleTime < 100)
            {
                throw new ArgumentException("minimumIdleTime (" + minimumIdleTime + ") must be greater than 100ms");
            }

            LateWorker lateWorker;
            // An existing worker for the id is returned as it is, even when asked for with a
            // different idle time.
            if(!_lateWorkers.TryGetValue(id, out lateWorker))
            {
                lateWorker = new LateWorker(id, minimumIdleTime, this);
                _lateWorkers[id] = lateWorker;
            }

            // Each lookup also drops other workers that count as orphaned; the worker being
            // returned is exempt even if it is idle itself.
            GarbageCollectOrphanedLateWorkers(lateWorker);

            return lateWorker;
        }

        private void GarbageCollectOrphanedLateWorkers(LateWorker workerInUse)
        {
            var toBeRemoved = new List<string>();
            foreach(var entry in _lateWorkers)
            {
                var lateWorker = entry.Value;
                // Keys are gathered first because removing from a Dictionary while enumerating it
                // throws.
                if(lateWorker != workerInUse && lateWorker.IsOrphaned)
                {
                    toBeRemoved.Add(entry.Key);
                }
            }

            foreach(var id in toBeRemoved)
            {
                Log.Debug("GC orphaned LateWorker: ", id);
                _lateWorkers.Remove(id);
            }
        }
    }
}
