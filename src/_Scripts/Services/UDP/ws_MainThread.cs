/*
 * Queues work from any thread onto whichever thread calls UpdateEvents. Run wraps a delegate in a
 * MainThreadTask, appends it under the shared lock and polls every 10 ms until isReady is set.
 * UpdateEvents takes tasks in FIFO order and starts each one's Execute.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

// Если нужно выполнить код в основном потоке, добавь await ws_MainThread.Run(async ()=>{ <код> });

public class ws_MainThread
{
    private static readonly object mainTasksAccess = new object();

    static List<MainThreadTask> events = new List<MainThreadTask>();

    internal static int taskForMainThreadCount { get { lock (mainTasksAccess) { return events.Count; } } }

    public class MainThreadTask
    {
        public bool isReady = false;

        public System.Func<Task> callEvent;

        public async Task wait()
        {
            while (true)
            {
                lock (mainTasksAccess) { if (isReady) break; }
                await Task.Delay(10);
            }
        }

        public async Task Execute()
        {
            try
            {
                await callEvent();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            
            // isReady is set even when the delegate threw, so a failed task still releases the
            // caller waiting in Run.
            lock (mainTasksAccess) { isReady = true; }
        }
    }

    internal static async Task Run(System.Func<Task> callEvent)
    {
        MainThreadTask task = new MainThreadTask();
        task.callEvent = callEvent;

        lock (mainTasksAccess) { events.Add(task); }

        await task.wait();
    }

    internal static void UpdateEvents()
    {
        while (true)
        {
            MainThreadTask task = null;

            lock (mainTasksAccess)
            {
                if (events.Count > 0)
                {
                    task = events[0];
                    events.RemoveAt(0);
                }
            }

            if (task == null) break;

            // Execute is started without being awaited, so only the part of each delegate before
            // its first await runs inside this loop, and the remainder resumes after that await.
            task.Execute();
        }
    }
}
