using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Usuals
{
    /// <summary>
    /// Runs the tasks of an initialization object, starting at most MaxParallelTasksCount at once.
    /// Each finished task starts the next pending one.
    /// </summary>
    public class AsyncInitializer<TOBJECT, TTASKID> : IAsyncInitializer<TOBJECT, TTASKID> where TOBJECT : class where TTASKID : class
    {
        private ConcurrentDictionary<TTASKID, Task<TTASKID>> mPendingTasks;
        private int mTasksInProgressCount;

        public AsyncInitializer() : this(2)    
        {            
        }

        /// <summary>
        /// The limit is stored as given and not validated. With zero or less, InitializeAsync
        /// starts nothing and no continuation ever launches a further task.
        /// </summary>
        public AsyncInitializer(int _max_parallel_tasks)
        {
            MaxParallelTasksCount = _max_parallel_tasks;
        }

        #region Events
        public event EventHandler AllTasksFinished;
        public event EventHandler<TTASKID> TaskFinished;        
        #endregion Events

        #region Interface IAsyncInitialize
        public IAsyncInitialization<TOBJECT, TTASKID> InitializationObject
        {
            get { return AsyncInitializationObject; }
        }

        /// <summary>
        /// Clearing PendingTasks before cancelling means no continuation can pick up another task.
        /// Tasks already running are not stopped.
        /// </summary>
        public async Task CancelAsync()
        {
            await Task.Factory.StartNew(() =>
                {
                    PendingTasks.Clear();

                    CancellationTokenSource.Cancel();
                });
        }

        /// <summary>
        /// Looks the id up in the full task set, not only the pending ones, so it also finds
        /// started and finished tasks. Returns null for an unknown id.
        /// </summary>
        public Task<TTASKID> GetTask(TTASKID _taskID)
        {
            Task<TTASKID> task;
            InitializationTasks.TryGetValue(_taskID, out task);
            return task;
        }

        public async Task InitializeAsync()
        {
            // The token is captured before the work is queued, so a cancel requested before the
            // delegate runs also stops the launch loop.
            var cancelation_token = CancellationTokenSource.Token;

            await Task.Factory.StartNew(() =>
            {
                lock (this)
                {
                    // Run only MAX number of tasks
                    for (int i = 0, count = Math.Min(PendingTasks.Count, MaxParallelTasksCount); i < count; i++)
                    {
                        if (cancelation_token.IsCancellationRequested)
                        {
                            return;
                        }
                        
                        // A finished task's continuation may have taken the last pending task already.
                        var next_task = GetNextTask();
                        if (next_task != null)
                        {
                            RunTask(next_task, cancelation_token);
                        }
                    }
                }
            }, cancelation_token);
        }

        /// <summary>
        /// The task is removed from PendingTasks before it is started. A task that is no longer
        /// pending yields null, and nothing runs.
        /// </summary>
        public void Prioritize(TTASKID _taskID)
        {
            lock (this)
            {
                var task = TakePendingTask(_taskID);
                if (task != null)
                {
                    RunTask(task, CancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Starts the task only while it is still in PendingTasks, through its id. A task that has
        /// already been taken or started, or an unknown one, changes nothing.
        /// </summary>
        public void Prioritize(Task<TTASKID> _task)
        {
            lock (this)
            {
                // NOTE: A task could be temporary erased from PendingTasks while another task was finishing. Taking it
                //       from there by its id decides who starts it, so a task never starts twice.
                Prioritize(PendingTasks.FirstOrDefault(pending_task => pending_task.Value == _task).Key);
            }
        }

        public void PrioritizeNoLonger(TTASKID _taskID)
        {
        }

        /// <summary>
        /// Must be called before InitializeAsync, because PendingTasks and InitializationTasks are
        /// null until then. PendingTasks is a copy, so taking tasks from it never shrinks
        /// InitializationTasks.
        /// </summary>
        public void SetInitializationObject(IAsyncInitialization<TOBJECT, TTASKID> _initialization_object)
        {
            AsyncInitializationObject = _initialization_object;

            // Initialization object should give all tasks it contains
            InitializationTasks = AsyncInitializationObject.GetInitializationTasks();

            // Creates a new ConcurrentDictionary form the source dictionary            
            PendingTasks = new ConcurrentDictionary<TTASKID, Task<TTASKID>>(InitializationTasks);    
        }        
       
        #endregion Interface IAsyncInitialize

        private IAsyncInitialization<TOBJECT, TTASKID> AsyncInitializationObject { get; set; }
        private IDictionary<TTASKID, Task<TTASKID>> InitializationTasks { get; set; }
        private int MaxParallelTasksCount { get; }

        private ConcurrentDictionary<TTASKID, Task<TTASKID>> PendingTasks
        {
            get { return mPendingTasks; }
            set { mPendingTasks = value; }
        }

        private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        private bool AreAllTasksCompleted()
        {
            return InitializationTasks.Values.All(task => task.IsCompleted);
        }

        private bool CanLaunchNextTask()
        {
            return mTasksInProgressCount < MaxParallelTasksCount;
        }

        private int DecrementTasksInProgress()
        {
            return Interlocked.Decrement(ref mTasksInProgressCount);
        }

        private Task<TTASKID> GetNextTask()
        {
            if (PendingTasks.Count == 0)
            {
                return null;
            }

            return TakeFirstTask();
        }

        private int IncrementTasksInProgress()
        {
            return Interlocked.Increment(ref mTasksInProgressCount);
        }

        /// <summary>
        /// Starts the task and, when it finishes, launches the next pending task if allowed.
        /// </summary>
        /// <param name="_task">Task to be started</param>
        /// <param name="_cancelation_token">No further tasks are launched when cancellation is requested</param>
        private void RunTask(Task<TTASKID> _task, CancellationToken _cancelation_token)
        {
            _task.Start();
            IncrementTasksInProgress();

            // Task when continued should decrease number of tasks in progress, fire TaskFinished event and if it
            // let launch new Task
            _task.ContinueWith(finished_task =>
            {
                // Result would rethrow for a faulted or cancelled task, so TaskFinished is raised
                // only for one that ran to completion. Either way its slot is freed and the next
                // task launched; the fault stays on the task that GetTask returns.
                if (finished_task.Status == TaskStatus.RanToCompletion)
                {
                    TaskFinished?.Invoke(this, finished_task.Result);
                }

                // The counter is lowered before the launch check, so the slot this task held is
                // free for the next pending task. Only the continuation that lowers it to zero
                // checks for the end, so AllTasksFinished comes once, after every TaskFinished.
                if (DecrementTasksInProgress() == 0)
                {
                    SignalizeIfTasksAreCompleted();
                }

                if (CanLaunchNextTask() && !_cancelation_token.IsCancellationRequested)
                {
                    var next_task = GetNextTask();
                    if (next_task != null)
                    {
                        RunTask(next_task, _cancelation_token);
                    }
                }
            });
        }

        /// <summary>
        /// Checks if all task are completed
        /// </summary>
        private void SignalizeIfTasksAreCompleted()
        {
            if (AreAllTasksCompleted())
            {
                // The args are built from the initialized object, and the invoke goes through the
                // plain EventHandler signature.
                AllTasksFinished?.Invoke(this, new EventTools.AddedEventArgs<TOBJECT>(InitializationObject.GetInitializedObject()));
            }
        }

        private Task<TTASKID> TakePendingTask(TTASKID _task_id)
        {
            if (_task_id == null)
            {
                return null;
            }

            Task<TTASKID> task;
            if (PendingTasks.TryRemove(_task_id, out task))
            {
                return task;
            }

            // Task doesn't exist             
            return null;
        }

        /// <summary>
        /// The loop retries while another thread removes the first entry between FirstOrDefault and
        /// TryRemove. Returns null once PendingTasks is empty.
        /// </summary>
        private Task<TTASKID> TakeFirstTask()
        {
            KeyValuePair<TTASKID, Task<TTASKID>> next_task_key_value_pair;
            Task<TTASKID> next_task = null;
            while ((PendingTasks.Count > 0) && (next_task == null))
            {
                next_task_key_value_pair = PendingTasks.FirstOrDefault();
                PendingTasks.TryRemove(next_task_key_value_pair.Key, out next_task);
            }

            return next_task;
        }
    }
}
