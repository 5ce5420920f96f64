namespace com.sap.nw.nwbc.uiutil.api {
	public interface ILateWorker
	{
        void DoLater(Task task, string taskId);
    }

    /// <summary>
    /// DoLater takes this delegate, not System.Threading.Tasks.Task.
    /// </summary>
    public delegate void Task(TaskState state, params object[] args);
    public delegate object TaskWithFutureResult(TaskState state, params object[] args);
}
