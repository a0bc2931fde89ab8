/*
 * Exercises AsyncInitializer with a test initialization whose unstarted tasks record how many of
 * them run at once and can be held at a gate. CreateInitializer wires both events into per-test
 * state: finished ids go into a queue, and the first AllTasksFinished completes a
 * TaskCompletionSource that AllFinishedWithin races against a timeout. Tests await InitializeAsync
 * and then wait separately for the event, because tasks can still be running when InitializeAsync
 * returns. The cases cover the parallel limit, a faulted task, a task that finishes during the
 * launch loop, cancelling, and prioritizing pending tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Usuals.Tests
{
    public class AsyncInitializerTests
    {
        /// <summary>
        /// Tasks that wait for the gate, record how many of them run at once and return their id.
        /// </summary>
        private class Initialization : IAsyncInitialization<List<string>, string>
        {
            private readonly List<string> mObject = new List<string>();
            private readonly IDictionary<string, Task<string>> mTasks;
            private int mRunning;

            public Initialization(params string[] _ids)
            {
                // The tasks are created unstarted, so their Status stays Created until the
                // initializer starts them, which the later tests rely on.
                mTasks = _ids.ToDictionary(id => id, id => new Task<string>(() => Run(id)));
            }

            /// <summary>
            /// The gate starts open, so tasks run straight through; a test that resets it holds
            /// every started task inside Run, which keeps the rest pending.
            /// </summary>
            public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim(true);
            public int MaxRunning { get; private set; }

            public IDictionary<string, Task<string>> GetInitializationTasks()
            {
                return mTasks;
            }

            public List<string> GetInitializedObject()
            {
                return mObject;
            }

            private string Run(string _id)
            {
                // Increment returns the new count, so running is the number of tasks inside Run at
                // this moment, this one included.
                var running = Interlocked.Increment(ref mRunning);
                lock (mObject)
                {
                    // Math.Max is a read-then-write, so it shares the list's lock to keep
                    // concurrent updates from being lost.
                    MaxRunning = Math.Max(MaxRunning, running);
                    mObject.Add(_id);
                }

                Gate.Wait();
                // The sleep keeps each task counted a little longer, so more tasks than the limit
                // running at once would show up in MaxRunning.
                Thread.Sleep(20);
                Interlocked.Decrement(ref mRunning);
                return _id;
            }
        }

        /// <summary>
        /// Runs each task on the thread that starts it, so a continuation can run before Start returns.
        /// </summary>
        private class InlineScheduler : TaskScheduler
        {
            protected override IEnumerable<Task> GetScheduledTasks()
            {
                return Enumerable.Empty<Task>();
            }

            /// <summary>
            /// Runs the task synchronously inside the queueing call, so nothing is ever left queued
            /// and GetScheduledTasks can return an empty list.
            /// </summary>
            protected override void QueueTask(Task _task)
            {
                TryExecuteTask(_task);
            }

            protected override bool TryExecuteTaskInline(Task _task, bool _task_was_previously_queued)
            {
                return TryExecuteTask(_task);
            }
        }

        /// <summary>
        /// TaskFinished can be raised from several task threads at once, hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<string> mFinished = new ConcurrentQueue<string>();
        /// <summary>
        /// TrySetResult returns false instead of throwing if the event is raised a second time.
        /// </summary>
        private readonly TaskCompletionSource<EventArgs> mAllFinished = new TaskCompletionSource<EventArgs>();
        /// <summary>
        /// Stays -1 until AllTasksFinished is raised; after that it holds how many TaskFinished
        /// events had arrived, which shows their order.
        /// </summary>
        private int mFinishedWhenAllFinished = -1;

        private AsyncInitializer<List<string>, string> CreateInitializer(Initialization _initialization, int _max_parallel_tasks)
        {
            var initializer = new AsyncInitializer<List<string>, string>(_max_parallel_tasks);
            initializer.TaskFinished += (sender, id) => mFinished.Enqueue(id);
            initializer.AllTasksFinished += (sender, e) =>
            {
                mFinishedWhenAllFinished = mFinished.Count;
                mAllFinished.TrySetResult(e);
            };
            initializer.SetInitializationObject(_initialization);
            return initializer;
        }

        private async Task<bool> AllFinishedWithin(int _milliseconds)
        {
            // WhenAny completes with whichever task ends first, so the comparison is true only
            // when the event came before the timeout.
            return await Task.WhenAny(mAllFinished.Task, Task.Delay(_milliseconds)) == mAllFinished.Task;
        }

        [Fact]
        public async Task RunsEveryTaskAtMostNAtOnceThenRaisesAllTasksFinished()
        {
            var initialization = new Initialization("a", "b", "c", "d", "e");
            var initializer = CreateInitializer(initialization, 2);

            await initializer.InitializeAsync();

            Assert.True(await AllFinishedWithin(10000));
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, mFinished.OrderBy(id => id));
            // 5 means all five TaskFinished events were raised before AllTasksFinished.
            Assert.Equal(5, mFinishedWhenAllFinished);
            // At least one task ran; more than 2 would break the limit passed to
            // CreateInitializer.
            Assert.InRange(initialization.MaxRunning, 1, 2);
            var args = Assert.IsType<EventTools.AddedEventArgs<List<string>>>(await mAllFinished.Task);
            Assert.Same(initialization.GetInitializedObject(), args.ObjectAdded);
            Assert.Same(initialization, initializer.InitializationObject);
            // GetTask looks a task up by id in the dictionary that the initialization handed over.
            Assert.Equal(TaskStatus.RanToCompletion, initializer.GetTask("c").Status);
        }

        [Fact]
        public async Task AFaultedTaskStopsNoOtherTask()
        {
            var initialization = new Initialization("a", "b", "c", "d");
            // GetInitializationTasks returns the very dictionary the initializer will read, so
            // this swaps b's task before the initializer is created.
            initialization.GetInitializationTasks()["b"] = new Task<string>(() => { throw new InvalidOperationException(); });
            var initializer = CreateInitializer(initialization, 1);

            await initializer.InitializeAsync();

            Assert.True(await AllFinishedWithin(10000));
            // The faulted b raises no TaskFinished, while a, c and d still do.
            Assert.Equal(new[] { "a", "c", "d" }, mFinished.OrderBy(id => id));
            Assert.True(initializer.GetTask("b").IsFaulted);
        }

        [Fact]
        public async Task ATaskThatFinishesBeforeTheLaunchLoopGoesOnStopsNoOtherTask()
        {
            // On an inline scheduler the first task's continuation takes the last pending task
            // before the launch loop comes back for it.
            var initializer = CreateInitializer(new Initialization("a", "b"), 2);

            // StartNew on the inline scheduler runs InitializeAsync on this thread; Unwrap gives
            // the task returned by InitializeAsync itself.
            await Task.Factory.StartNew(() => initializer.InitializeAsync(), CancellationToken.None, TaskCreationOptions.None, new InlineScheduler()).Unwrap();

            // The queue is read straight after the await, without waiting for the event, so both
            // tasks must already have finished by then.
            Assert.Equal(new[] { "a", "b" }, mFinished.OrderBy(id => id));
        }

        [Fact]
        public async Task CancelKeepsPendingTasksFromStarting()
        {
            var initialization = new Initialization("a", "b", "c");
            // With the gate closed and a limit of 1, the first task blocks in Run and the other
            // two stay unstarted while CancelAsync runs.
            initialization.Gate.Reset();
            var initializer = CreateInitializer(initialization, 1);

            await initializer.InitializeAsync();
            await initializer.CancelAsync();
            initialization.Gate.Set();

            // The SpinUntil result is ignored; Assert.Single below fails if the count never
            // reached one.
            SpinWait.SpinUntil(() => mFinished.Count == 1, 10000);
            // For 300 ms after cancelling, AllTasksFinished must not be raised.
            Assert.False(await AllFinishedWithin(300));
            Assert.Single(mFinished);
            // The count is checked rather than names, because the test does not fix which id
            // starts first.
            Assert.Equal(2, new[] { "a", "b", "c" }.Count(id => initializer.GetTask(id).Status == TaskStatus.Created));
        }

        [Fact]
        public async Task PrioritizeStartsAPendingTaskAtOnceByIdAndByTask()
        {
            var ids = new[] { "a", "b", "c", "d", "e", "f" };
            var initialization = new Initialization(ids);
            initialization.Gate.Reset();
            var initializer = CreateInitializer(initialization, 1);

            await initializer.InitializeAsync();
            // Six ids with a limit of 1 and the gate closed leave one task blocked and five still
            // Created.
            var pending = ids.Where(id => initializer.GetTask(id).Status == TaskStatus.Created).ToList();
            Assert.Equal(5, pending.Count);

            // Each call starts its task even though the one allowed slot is taken, as the status
            // checks right after show.
            initializer.Prioritize(pending[0]);
            initializer.Prioritize(initializer.GetTask(pending[1]));
            Assert.NotEqual(TaskStatus.Created, initializer.GetTask(pending[0]).Status);
            Assert.NotEqual(TaskStatus.Created, initializer.GetTask(pending[1]).Status);
            // Prioritizing two tasks releases no other task.
            Assert.Equal(TaskStatus.Created, initializer.GetTask(pending[2]).Status);

            // Unknown or already started tasks change nothing.
            initializer.Prioritize("unknown");
            initializer.Prioritize(pending[0]);
            initializer.Prioritize(initializer.GetTask(pending[1]));
            initializer.Prioritize(new Task<string>(() => "other"));

            // Opening the gate lets the blocked and prioritized tasks finish, and then the
            // remaining three.
            initialization.Gate.Set();
            Assert.True(await AllFinishedWithin(10000));
            Assert.Equal(ids, mFinished.OrderBy(id => id));
        }
    }
}
