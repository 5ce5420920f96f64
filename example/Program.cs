/*
 * Runs a computed string on a StaThread and prints its result, then queues two deferred actions
 * under the same "save" key through a LateWorker. Main waits for the second action to signal. It
 * then writes a text entry into a new zip in the temp folder, reads it back through a second
 * instance and deletes the file.
 */
using System;
using System.IO;
using System.Threading;
using com.sap.nw.nwbc.uiutil.api;
using com.sap.nw.nwbc.uiutil.implementation;

namespace Example
{
    /// <summary>
    /// Uses the library as a caller would: a task on a StaThread, deferred work through a
    /// LateWorker, and a zip package written and read back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var thread = new StaThread("Example STA");
            var state = thread.BeginRun((TaskWithFutureResult)((s, args) => "6 * 7 = " + 6 * 7));
            Console.WriteLine("StaThread result: " + state.Result);

            var worker = thread.GetLateWorker("example", 200);
            // Only the second deferred action sets this; WaitOne gives up after 5000 ms, and Main
            // goes on either way.
            var done = new ManualResetEvent(false);
            thread.Run((s, args) =>
            {
                worker.DoLater((st, a) => Console.WriteLine("LateWorker ran: first"), "save");
                worker.DoLater((st, a) => { Console.WriteLine("LateWorker ran: second"); done.Set(); }, "save");
            });
            done.WaitOne(5000);

            // The "N" format gives the Guid as 32 hex digits without hyphens, so each run writes a
            // fresh file.
            var zipName = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new ZipFile(zipName))
            {
                zip.AddContent("Hello from the package", "hello.txt", "docs", true);
            }
            // The writing instance has been disposed by now, and a new one opens the same file to
            // read it back.
            using (var zip = new ZipFile(zipName))
            {
                Console.WriteLine("ZipFile content: " + zip.GetContentFromPackage("hello.txt"));
            }
            File.Delete(zipName);
        }
    }
}
