/*
 * Runs five report parts through an AsyncInitializer that starts at most two of them at a time,
 * and prints each finished part and then a final count. Report hands out unstarted tasks keyed by
 * part name, and each task appends its name to one shared list. Main subscribes to both events
 * before setting the object and starting. It then waits on InitializeAsync and also on a reset
 * event that only the AllTasksFinished handler sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Usuals;

namespace Example
{
    /// <summary>
    /// Loads a few parts of a report, each in its own task, into one list.
    /// </summary>
    class Report : IAsyncInitialization<List<string>, string>
    {
        private readonly List<string> mParts = new List<string>();

        public IDictionary<string, Task<string>> GetInitializationTasks()
        {
            // Each task is created but not started, so the initializer decides when it runs.
            return new[] { "header", "summary", "chart", "table", "footer" }
                .ToDictionary(part => part, part => new Task<string>(() => Load(part)));
        }

        public List<string> GetInitializedObject()
        {
            return mParts;
        }

        private string Load(string _part)
        {
            Thread.Sleep(100);
            // Up to two loads can run at once, and List<string> is not thread-safe, so every Add
            // takes this lock.
            lock (mParts)
            {
                mParts.Add(_part);
            }

            return _part;
        }
    }

    class Program
    {
        static void Main()
        {
            var all_finished = new ManualResetEventSlim();
            var initializer = new AsyncInitializer<List<string>, string>(2);
            initializer.TaskFinished += (sender, part) => Console.WriteLine("TaskFinished: " + part);
            initializer.AllTasksFinished += (sender, e) =>
            {
                // The event's arguments carry the finished object, which here is the same mParts
                // list that GetInitializedObject returns.
                var parts = ((EventTools.AddedEventArgs<List<string>>)e).ObjectAdded;
                Console.WriteLine("AllTasksFinished: " + parts.Count + " parts loaded");
                all_finished.Set();
            };

            initializer.SetInitializationObject(new Report());
            initializer.InitializeAsync().Wait();
            all_finished.Wait();
        }
    }
}
