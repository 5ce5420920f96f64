/*
 * Collects tasks by id and runs them as one batch on an StaThread once no task has been enqueued
 * for the idle time. DoLater hands work to the STA thread, so the dictionary and the last-enqueue
 * time are only changed there, and the batch runs on that same thread. A single pending check,
 * guarded by _checking, reschedules itself each idle period until the quiet time has passed, then
 * clears the flag and runs the batch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.uiutil.api
{
    public class LateWorker : ILateWorker
    {
        private readonly string _name;
        private readonly int _minimumIdleTime;
        private readonly StaThread _staThread;
        /// <summary>
        /// A later DoLater with the same id overwrites the pending task, so only the last task per
        /// id runs.
        /// </summary>
        private Dictionary<string, Task> _tasks = new Dictionary<string, Task>();
        private DateTime _lastEnqueue = DateTime.Now;
        /// <summary>
        /// 0 while no check is pending and 1 while one is scheduled; changed only through
        /// Interlocked.
        /// </summary>
        private int _checking;

        internal LateWorker(string name, int minimumIdleTime, StaThread staThread)
        {
            using(new Footprint(null, "lateWorker=", name, " idle=", minimumIdleTime, "ms"))
            {
                _name = name;
                _minimumIdleTime = minimumIdleTime;
                _staThread = staThread;
            }
        }

        internal bool IsOrphaned
        {
            get
            {
                // Allows one second beyond the idle time: with 500 ms idle, a worker with no
                // enqueue for more than 1.5 s counts as orphaned, and StaThread may drop it.
                return DateTime.Now > _lastEnqueue.AddMilliseconds(_minimumIdleTime + 1000);
            }
        }

        public void DoLater(Task task, string taskId)
        {
            using(new Footprint(null, "task=", taskId, " lateWorker=", _name))
            {
                if(task == null)
                {
                    throw new ArgumentNullException("task");
                }
                if(!taskId.IsSet())
                {
                    throw new ArgumentNullException("taskId");
                }

                _staThread.RunOrBeginRun( delegate {

                    _tasks[taskId] = task;
                    _lastEnqueue = DateTime.Now;
                   
                    StartChecking();

                });
            }
        }

        internal void StartChecking()
        {
            // Only the caller that flips 0 to 1 schedules a check, so a burst of DoLater calls
            // shares one pending check.
            var startChecking = Interlocked.CompareExchange(ref _checking, 1, 0) == 0;
            if(startChecking)
            {
                using(new Footprint())
                {
                    CheckLater();
                }
            }
        }

        internal void CheckingStopped()
        {
            Interlocked.Exchange(ref _checking, 0);
        }

        private void CheckLater()
        {
            using(new Footprint(null, "lateWorker=", _name))
            {
                _staThread.BeginRun( delegate {
                        // Example with 500 ms idle: a check started at t=0 and a task enqueued at
                        // t=300 give under 500 ms of quiet at t≈500, so another check is
                        // scheduled.
                        var isIdle = DateTime.Now > _lastEnqueue.AddMilliseconds(_minimumIdleTime);
                        if(isIdle)
                        {
                            // Cleared before the tasks run, so a task that calls DoLater
                            // starts a new check.
                            CheckingStopped();
                            PerformTasks();
                        }
                        else
                        {
                            CheckLater();
                        }

                }, _minimumIdleTime, "LateWorker(" + _name + "): Check for idle" );
            }
        }

        private void PerformTasks()
        {
            using(new Footprint(null, "lateWorker=", _name))
            {
                // Copying and clearing first means a running task that calls DoLater starts a new
                // batch instead of changing the dictionary while it is being iterated.
                var tasks = new Task[_tasks.Count];
                _tasks.Values.CopyTo(tasks, 0);
                _tasks.Clear();

                foreach(var task in tasks)
                {
                    var taskState = new TaskState(Dispatcher.CurrentDispatcher, _name);
                    try
                    {
                        task(taskState);
                    }
                    catch(Exception ex)
                    {
                        // A failing task is logged, and the rest of the batch still runs.
                        Log.LogException(ex, "LateWorker(" + _name + "): task failed");
                    }
                }
            }
        }
    }
}
