using NLog;

namespace Lanletec.Core.Internal.Tasks
{
    /// <summary>
    /// Runs one Invalidate call as a background task; any failure is logged, so the task itself
    /// always reports success.
    /// </summary>
    public class InvalidateTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IInvalidate _invalidate;

        public InvalidateTask(IInvalidate invalidate)
        {
            _invalidate = invalidate;
        }

        protected override void ExecuteImlp()
        {
            // Also checks here because Cancel may run between Execute's check and this point. The
            // target is read before the check, as Cancel sets the flag before it drops the target.
            var invalidate = _invalidate;
            if (IsCanceled) return;
            try
            {
                Logger.Debug("Trying to invalidate '{0}'", invalidate.GetType());
                invalidate.Invalidate();
                Logger.Debug("'{0}' invalidated", invalidate.GetType());
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Can't invalidate licenses\n");
            }
        }

        protected override void CancelImpl()
        {
            base.CancelImpl();
            // Dropping the reference lets the target be collected; once cancelled, the task must
            // not run again.
            _invalidate = null;
        }
    }
}
