/*
 * Runs StaThread tests on the one instance in Shared, so tasks from all tests queue on the same
 * thread named "Test STA". BeginRun hands back a state whose Result rethrows the task's exception,
 * Run waits for the result, and RunOrBeginRun runs inline on the thread itself. GetLateWorker
 * gives per-id workers whose DoLater keeps only the last task of an id and runs it after the idle
 * time. Values written by tasks are read back through Run, on the thread that wrote them.
 */
using System;
using System.Threading;
using com.sap.nw.nwbc.uiutil.api;
using Xunit;

namespace UiUtil.Tests
{
    public class StaThreadTests
    {
        private readonly StaThread _thread = Shared.Thread;

        [Fact]
        public void BeginRunRunsTheTaskOnItsOwnThreadAndHandsBackTheResult()
        {
            // The cast picks the overload for a task with a result; 7 reaches the task as a[0],
            // giving "Test STA:7".
            var state = _thread.BeginRun((TaskWithFutureResult)((s, a) => Thread.CurrentThread.Name + ":" + a[0]), 7);

            // Result is read before IsFinished, so the test relies on Result waiting for the task.
            Assert.Equal("Test STA:7", state.Result);
            Assert.True(state.IsFinished);
        }

        [Fact]
        public void RunFromAnotherThreadBlocksForTheResult()
        {
            Assert.Equal(ApartmentState.STA, _thread.Run((TaskWithFutureResult)((s, a) => Thread.CurrentThread.GetApartmentState())));
        }

        [Fact]
        public void RunOrBeginRunOnItsOwnThreadRunsInline()
        {
            var order = _thread.Run((TaskWithFutureResult)((s, a) =>
            {
                var steps = "";
                // On its own thread RunOrBeginRun runs at once, giving "inner;after"; queued, the
                // result would have been "after" alone.
                _thread.RunOrBeginRun((state, args) => steps += "inner;");
                return steps + "after";
            }));

            Assert.Equal("inner;after", order);
        }

        [Fact]
        public void AnExceptionOfTheTaskComesBackFromResult()
        {
            var failed = _thread.BeginRun((TaskWithFutureResult)((s, a) => throw new InvalidOperationException("boom")));
            var interrupted = _thread.BeginRun((TaskWithFutureResult)((s, a) => throw new TaskInterruptedException()));

            // The task's own exception type and message come back, TaskInterruptedException
            // included.
            Assert.Equal("boom", Assert.Throws<InvalidOperationException>(() => failed.Result).Message);
            Assert.Throws<TaskInterruptedException>(() => interrupted.Result);
        }

        [Fact]
        public void FinishedIsRaisedAlsoForAHandlerAddedAfterTheTaskFinished()
        {
            var raised = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            // The gate holds the task until the first handler is attached, so finishing raises
            // that handler.
            var state = _thread.BeginRun((TaskWithFutureResult)((s, a) => { gate.Wait(); return 1; }));
            state.Finished += (sender, e) => raised.Set();
            gate.Set();
            Assert.True(raised.Wait(5000));

            var late = false;
            // Added after the task finished, this handler is called before += returns.
            state.Finished += (sender, e) => late = true;

            Assert.True(late);
        }

        [Fact]
        public void GetLateWorkerRefusesBadArgumentsAndSharesWorkersById()
        {
            Assert.Throws<ArgumentNullException>(() => _thread.GetLateWorker("", 200));
            // Idle time 99 is refused while 100 is accepted, and a second call with the same id
            // returns the first worker despite another idle time.
            Assert.Throws<ArgumentException>(() => _thread.GetLateWorker("w", 99));

            Assert.Same(_thread.GetLateWorker("w", 200), _thread.GetLateWorker("w", 300));
        }

        [Fact]
        public void DoLaterRefusesANullTaskAndAnEmptyId()
        {
            var worker = _thread.GetLateWorker("refuse", 100);

            Assert.Throws<ArgumentNullException>(() => worker.DoLater(null, "id"));
            Assert.Throws<ArgumentNullException>(() => worker.DoLater((s, a) => { }, ""));
        }

        [Fact]
        public void DoLaterRunsOnlyTheLaterTaskOfOneIdOnceAfterTheIdleTime()
        {
            var worker = _thread.GetLateWorker("later", 200);
            var runs = "";
            var start = DateTime.Now;
            var ranAt = DateTime.MinValue;

            // Both calls are made on the StaThread, where they run inline and in order.
            _thread.Run((s, a) =>
            {
                worker.DoLater((st, ar) => runs += "first;", "same");
                // With the same id the second call replaces the first, which never runs, and it
                // runs at least the 200 ms idle time later.
                worker.DoLater((st, ar) => { runs += "second;"; ranAt = DateTime.Now; }, "same");
            });
            Thread.Sleep(1000);

            Assert.Equal("second;", _thread.Run((TaskWithFutureResult)((s, a) => runs)));
            Assert.True(ranAt - start >= TimeSpan.FromMilliseconds(200));
        }

        [Fact]
        public void DoLaterGoesOnAfterATaskThrowsOrQueuesAnotherOnTheSameWorker()
        {
            var worker = _thread.GetLateWorker("goes on", 100);
            var runs = "";

            _thread.Run((s, a) =>
            {
                // The ids differ, so both tasks run; the throw does not stop the worker, and a
                // task may queue another on it.
                worker.DoLater((st, ar) => throw new InvalidOperationException("boom"), "throws");
                worker.DoLater((st, ar) =>
                {
                    runs += "after a throw;";
                    worker.DoLater((t, r) => runs += "queued by a task;", "queued");
                }, "queues");
            });
            Thread.Sleep(1000);
            Assert.Equal("after a throw;queued by a task;", _thread.Run((TaskWithFutureResult)((s, a) => runs)));

            // Queued from the test thread, not the StaThread, and still run.
            worker.DoLater((st, ar) => runs += "later;", "later");
            Thread.Sleep(1000);
            Assert.Equal("after a throw;queued by a task;later;", _thread.Run((TaskWithFutureResult)((s, a) => runs)));
        }
    }
}
