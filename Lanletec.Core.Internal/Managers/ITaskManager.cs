using System;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Internal.Managers
{
    /// <summary>
    ///     The TaskManager interface.
    /// </summary>
    public interface ITaskManager
    {

        /// <summary>
        ///     Runs the task.
        /// </summary>
        /// <param name="task">
        ///     The task.
        /// </param>
        void RunTask(TaskBase task);

        /// <summary>
        ///     Runs the task.
        /// </summary>
        /// <typeparam name="T">
        ///     task
        /// </typeparam>
        void RunTask<T>()
            where T : TaskBase;

        /// <summary>
        ///     Runs the periodic task.
        /// </summary>
        /// <param name="task">
        ///     The task.
        /// </param>
        /// <param name="interval">
        ///     The interval.
        /// </param>
        void RunPeriodicTask(TaskBase task, TimeSpan interval);

        /// <summary>
        ///     Runs the periodic task.
        /// </summary>
        /// <param name="interval">
        ///     The interval.
        /// </param>
        /// <typeparam name="T">
        ///     task
        /// </typeparam>
        void RunPeriodicTask<T>(TimeSpan interval)
            where T : TaskBase;

        /// <summary>
        /// The predicate overload checks only running tasks of type T that match it.
        /// </summary>
        bool IsTaskRunning<T>()
            where T : TaskBase;

        bool IsTaskRunning<T>(Func<T, bool> predicate)
            where T : TaskBase;

        /// <summary>
        /// CancelTask&lt;T&gt; cancels by type, the other by instance.
        /// </summary>
        void CancelTask(TaskBase task);

        void CancelTask<T>();
    }
}
