/*
 * Runs each IRunnable on its own low-priority background thread and keeps a list of Result records
 * (group, thread, runnable) under a lock on the manager, so callers can find, interrupt or poll
 * tasks. The thread calls resume, raises OnRunnableStarted, calls next until it returns false,
 * raises OnRunnableCompleted, calls dispose and finally removes its own record. Both events run on
 * the worker thread, not the caller's. Groups and runnables are matched by reference.
 */
using System.Collections.Generic;
using System.Threading;

namespace cyroVel.TaskManaging
{
    public class AsyncTaskManager
    {
        public delegate void OnRunnableCompletedDelegate(IRunnable runnable);
        public event OnRunnableCompletedDelegate OnRunnableCompleted;

        public delegate void OnRunnableStartedDelegate(IRunnable runnable);
        public event OnRunnableStartedDelegate OnRunnableStarted;

        private List<Result> tasks = new List<Result>();

        public  AsyncTaskManager()
        {

        }

        /// <summary>
        /// Reference match on the runnable; false once the finished thread has removed its record.
        /// </summary>
        public bool containsTask(IRunnable task)
        {
            lock (this)
            {
                foreach (Result tsk in tasks)
                    if (tsk.CurrentTask == task)
                        return true;
            }
            return false;
        }

        public Result getTask(IRunnable task)
        {
            lock (this)
            {
                foreach (Result tsk in tasks)
                    if (tsk.CurrentTask == task)
                        return tsk;
            }
            return null;
        }

        /// <summary>
        /// Starts the thread at once and returns its record; group is any object used later to
        /// interrupt or poll the set of tasks together.
        /// </summary>
        public Result append(object group, IRunnable runnable)
        {
            lock (this)
            {
                Thread t = new Thread(new ThreadStart(
                       delegate()
                       {
                           runnable.resume();
                           if (OnRunnableStarted != null)
                               OnRunnableStarted(runnable);

                           // The runnable does its work in steps; each next call is one step and
                           // false ends the loop.
                           while (runnable.next())
                               Thread.Sleep(0); // помогает тк ставит этот поток в конец очереди?

                           if (OnRunnableCompleted != null)
                               OnRunnableCompleted(runnable);

                           runnable.dispose();
                           // Removes its own record, so finished tasks vanish from containsTask,
                           // getTask and group checks.
                           remove(runnable);
                       }));
                t.IsBackground = true;
                t.Priority =  ThreadPriority.Lowest;
                t.Start();

                Result result = new Result(group, t, runnable);
                tasks.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Removes only the first record whose runnable matches; an unknown runnable leaves the
        /// list unchanged.
        /// </summary>
        public void remove(IRunnable runnable)
        {
            lock (this)
            {
                foreach (Result task in tasks.ToArray())
                    if (task.CurrentTask == runnable)
                    {
                        tasks.Remove(task);
                        return;
                    }
            }
        }

        /// <summary>
        /// Only asks each runnable in the group to stop; the threads themselves are not touched and
        /// run until next returns false.
        /// </summary>
        public void interrupt(object group)
        {
            lock (this)
            {
                foreach (Result task in tasks)
                    if (task.Group == group)
                    {
                        task.CurrentTask.interrupt();
                    }
            }
        }

        /// <summary>
        /// False while any thread of the group is alive; a group with no records, whether unknown
        /// or fully finished, counts as completed.
        /// </summary>
        public bool isCompleted(object group)
        {
            lock (this)
            {
                foreach (Result task in tasks)
                    if ((task.Group == group) && task.CurrentThread.IsAlive)
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Immutable record tying a runnable to its group and the thread that runs it.
        /// </summary>
        public class Result
        {
            private object _group;
            public object Group
            {
                get
                {
                    return _group;
                }
            }

            private Thread _currentThread;
            public Thread CurrentThread
            {
                get
                {
                    return _currentThread;
                }
            }

            private IRunnable _currentTask;
            public IRunnable CurrentTask
            {
                get
                {
                    return _currentTask;
                }
            }

            internal Result(object group, Thread currentThread, IRunnable currentTask)
            {
                _group = group;
                _currentThread = currentThread;
                _currentTask = currentTask;
            }
        }

        /// <summary>
        /// Lifecycle driven by the worker thread: resume once, next repeatedly, dispose once;
        /// interrupt may come from any thread.
        /// </summary>
        public interface IRunnable
        {
            void resume();
            bool next();
            void dispose();
            void interrupt();
        }
    }
}
