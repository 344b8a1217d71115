using System;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// Runs the given work each time the task executes; used with periodic runs.
    /// </summary>
    public class RepeatTask : TaskBase
    {
        private readonly Action _work;

        public RepeatTask(Action work)
        {
            _work = work;
        }

        protected override void ExecuteImlp()
        {
            _work();
        }
    }
}
