/*
 * Runs tasks on the thread pool and keeps two shared lists, guarded by one lock: tasks submitted
 * and not yet finished, and periodic registrations with their cancellation sources. Start records
 * a task and its not-yet-started run under the lock, applies the task's cancel and wait rules
 * against the other recorded tasks, then starts the run. A continuation removes the entry and
 * publishes the finish. RunPeriodicTask loops over Start and a delay. CancelTask removes the
 * periodic registrations of a task and cancels both those registrations and the task itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Internal.UiManager;
using Task = System.Threading.Tasks.Task;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// Runs tasks in the background. Before a task starts, each running task that it should
    /// cancel is cancelled and each that it should wait for is awaited. Start and finish are
    /// published through the aggregator on the thread that created the manager (the interface
    /// thread in the console); a failure stays in the task's Exception, is logged and, where a
    /// UI manager exists, shown to the user.
    /// </summary>
    public class TaskManager : ITaskManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator _eventAggregator;
        private readonly IUiManager _uiManager;
        /// <summary>
        /// Captured once, so the constructor must run on the thread that should receive the
        /// messages.
        /// </summary>
        private readonly SynchronizationContext _context;
        /// <summary>
        /// Guards both _running and _periodic; every read and change of either list is made under
        /// it.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Tasks from their submission until they finish, with the run that completes then.
        /// </summary>
        private readonly List<KeyValuePair<TaskBase, Task>> _running = new List<KeyValuePair<TaskBase, Task>>();
        /// <summary>
        /// One entry per RunPeriodicTask call, so a task registered twice has two entries and
        /// CancelTask cancels both.
        /// </summary>
        private readonly List<KeyValuePair<TaskBase, CancellationTokenSource>> _periodic = new List<KeyValuePair<TaskBase, CancellationTokenSource>>();

        public TaskManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _context = SynchronizationContext.Current;
        }

        public TaskManager(IEventAggregator eventAggregator, IUiManager uiManager)
            : this(eventAggregator)
        {
            _uiManager = uiManager;
        }

        public void RunTask(TaskBase task)
        {
            Start(task);
        }

        public void RunTask<T>() where T : TaskBase
        {
            RunTask(IoC.Get<T>());
        }

        /// <summary>
        /// Runs the task at once and then again each interval after a run ends, until it is
        /// cancelled.
        /// </summary>
        public void RunPeriodicTask(TaskBase task, TimeSpan interval)
        {
            var cancellation = new CancellationTokenSource();
            lock (_syncRoot)
            {
                _periodic.Add(new KeyValuePair<TaskBase, CancellationTokenSource>(task, cancellation));
            }
            Task.Run(async () =>
            {
                while (!cancellation.IsCancellationRequested && !task.IsCanceled)
                {
                    // Each run reports its own result.
                    task.Exception = null;
                    // The delay begins only after the run completes, so the interval counts from
                    // the end of a run. With a 5-minute interval and a 2-minute run, runs start 7
                    // minutes apart.
                    await Start(task);
                    try
                    {
                        // Cancelling the source ends the delay early; the exception is swallowed,
                        // and the loop condition then stops the loop without waiting out the
                        // interval.
                        await Task.Delay(interval, cancellation.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
                Logger.Trace("Periodic task '{0}' stopped", task.GetType().Name);
            });
        }

        public void RunPeriodicTask<T>(TimeSpan interval) where T : TaskBase
        {
            RunPeriodicTask(IoC.Get<T>(), interval);
        }

        public bool IsTaskRunning<T>() where T : TaskBase
        {
            return IsTaskRunning<T>(x => true);
        }

        public bool IsTaskRunning<T>(Func<T, bool> predicate) where T : TaskBase
        {
            lock (_syncRoot)
            {
                // OfType also matches subclasses of T. A periodic task between two runs is not in
                // _running, so it does not count as running here.
                return _running.Select(x => x.Key).OfType<T>().Any(predicate);
            }
        }

        public void CancelTask(TaskBase task)
        {
            Logger.Trace("Cancelling task '{0}'", task.GetType().Name);
            List<CancellationTokenSource> periodic;
            lock (_syncRoot)
            {
                // The sources are only collected under the lock. Cancel runs token callbacks
                // synchronously, so it is called after the lock is released.
                periodic = _periodic.Where(x => x.Key == task).Select(x => x.Value).ToList();
                _periodic.RemoveAll(x => x.Key == task);
            }
            periodic.ForEach(x => x.Cancel());
            task.Cancel();
        }

        public void CancelTask<T>()
        {
            List<TaskBase> tasks;
            lock (_syncRoot)
            {
                // Distinct is needed because a periodic task that is running appears in both
                // lists.
                tasks = _running.Select(x => x.Key).Concat(_periodic.Select(x => x.Key)).Where(x => x is T).Distinct().ToList();
            }
            tasks.ForEach(CancelTask);
        }

        private Task Start(TaskBase task)
        {
            List<Task> waitFor;
            Task run;
            lock (_syncRoot)
            {
                // The task is skipped when it meets itself, for example when the same instance is
                // submitted while a run of it is still in progress, so it never cancels or waits
                // for itself.
                foreach (var running in _running.Where(x => x.Key != task && task.ShouldCancelTask(x.Key)).ToList())
                {
                    Logger.Debug("Task '{0}' cancels '{1}'", task.GetType().Name, running.Key.GetType().Name);
                    running.Key.Cancel();
                }
                // Collected after the cancellations, so a task that was just cancelled is still
                // awaited when ShouldWaitForTask asks for it.
                waitFor = _running.Where(x => x.Key != task && task.ShouldWaitForTask(x.Key)).Select(x => x.Value).ToList();
                run = new Task(() => Execute(task, waitFor));
                // Recorded before the run starts, so IsTaskRunning sees the task immediately and a
                // later Start can wait for it.
                _running.Add(new KeyValuePair<TaskBase, Task>(task, run));
            }
            run.ContinueWith(x =>
            {
                lock (_syncRoot)
                {
                    // Removal matches the run, not the task, so an entry from another Start of the
                    // same instance stays.
                    _running.RemoveAll(r => r.Value == run);
                }
                // Published after the removal, so handlers of the finish message no longer find
                // this run in _running.
                Publish(new TaskFinishedMessage { Task = task });
            });
            run.Start();
            return run;
        }

        private void Execute(TaskBase task, List<Task> waitFor)
        {
            if (waitFor.Any())
            {
                Logger.Trace("Task '{0}' waits for {1} running task(s)", task.GetType().Name, waitFor.Count);
                // Blocks this pool thread until the other runs end; the started message is held
                // back until then.
                Task.WaitAll(waitFor.ToArray());
            }
            Publish(new TaskStartedMessage { Task = task });
            try
            {
                Logger.Trace("Running task '{0}'", task.GetType().Name);
                task.Execute();
            }
            catch (Exception ex)
            {
                // Execute has kept the exception in the task; the manager goes on.
                Logger.Error(ex, "Task '{0}' failed\n", task.GetType().Name);
                // A UI manager is set only by the two-argument constructor.
                if (_uiManager != null)
                {
                    _uiManager.ShowError(ex.Message);
                }
            }
        }

        private void Publish(TaskMessage message)
        {
            // Without a context, handlers are called on the pool thread that publishes.
            if (_context == null)
            {
                _eventAggregator.Publish(message);
                return;
            }
            // Send blocks until the context's thread has run each action the aggregator hands
            // over.
            _eventAggregator.Publish(message, action => _context.Send(x => action(), null));
        }
    }
}
