/*
 * Declares a deferred-work interface and two callback delegates that take a TaskState and variable
 * arguments.
 */
using System;
using System.Threading.Tasks;

namespace com.sap.nw.nwbc.uiutil.api
{
    public interface ILateWorker
    {
        void DoLater(Task task, String taskId);
    }
    public delegate void Task(TaskState state, params Object[] args);
    public delegate Object TaskWithFutureResult(TaskState state, params Object[] args);
}
