#region Usings

using System;

#endregion

namespace Lanletec.Core.Internal.Tasks
{
    /// <summary>
    /// Base for background tasks; a failure is kept in Exception, so IsSuccessful is false only
    /// after an uncaught error.
    /// </summary>
    public abstract class TaskBase
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is canceled.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        ///     Gets a value indicating whether this instance is successful.
        /// </summary>
        public bool IsSuccessful => Exception == null;

        #endregion

        #region Public methods

        /// <summary>
        /// Scheduling hooks: by default a task neither waits for nor cancels any other running
        /// task.
        /// </summary>
        public virtual bool ShouldWaitForTask(TaskBase task)
        {
            return false;
        }

        public virtual bool ShouldCancelTask(TaskBase task)
        {
            return false;
        }

        public void Execute()
        {
            try
            {
                // A task cancelled before it starts never runs and stays successful.
                if (!IsCanceled)
                {
                    ExecuteImlp();
                }
            }
            catch (Exception ex)
            {
                // An exception raised after cancellation is treated as a side effect of cancelling
                // and swallowed, so it is not recorded.
                if (IsCanceled)
                {
                    return;
                }
                // Record the failure before rethrowing so the caller can see the result and the
                // task also keeps it.
                Exception = ex;
                throw;
            }
        }

        public void Cancel()
        {
            // Set the flag first so that an exception thrown by CancelImpl or the running body is
            // read as cancellation.
            IsCanceled = true;
            CancelImpl();
        }

        protected abstract void ExecuteImlp();

        protected virtual void CancelImpl()
        {
        }
        #endregion
    }
}
