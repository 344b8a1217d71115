/*
 * Messages that carry a task. The started and finished kinds add no fields, so the type of the
 * message alone tells which one it is.
 */
#region Usings

using Lanletec.Core.Internal.Tasks;

#endregion

namespace Lanletec.Core.Internal.Messages
{
    public abstract class TaskMessage
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the task.
        /// </summary>
        public TaskBase Task { get; set; }

        #endregion
    }

    public class TaskStartedMessage : TaskMessage
    {
    }

    public class TaskFinishedMessage : TaskMessage
    {
    }
}
