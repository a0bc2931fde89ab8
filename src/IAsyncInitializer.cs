using System;
using System.Threading.Tasks;

namespace Usuals
{
    public interface IAsyncInitializer<TOBJECT, TTASKID> where TOBJECT : class where TTASKID: class
    {
        IAsyncInitialization<TOBJECT, TTASKID>  InitializationObject { get; }

        void SetInitializationObject(IAsyncInitialization<TOBJECT, TTASKID> _initializationObject);

        // INITIALIZE & CANCEL methods
        /// <summary>
        /// Launches the first pending tasks, up to the maximum number of tasks running in parallel.
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Stops further tasks from launching. Tasks already started keep running.
        /// </summary>
        Task CancelAsync();

        // TASK PRIORITIZING methods
        Task<TTASKID> GetTask(TTASKID _taskID);

        /// <summary>
        /// Starts a pending task immediately, ahead of the regular order.
        /// NOTE: Nothing happens if the task is no longer pending.
        /// </summary>
        void Prioritize(TTASKID _taskID);

        /// <summary>
        /// Starts the given task immediately while it is still pending.
        /// NOTE: Nothing happens if the task is no longer pending.
        /// </summary>
        void Prioritize(Task<TTASKID> _task);

        /// <summary>
        /// The shown implementation does nothing.
        /// </summary>
        void PrioritizeNoLonger(TTASKID _taskID);

        event EventHandler<TTASKID> TaskFinished;
        event EventHandler AllTasksFinished;
    }
}
