/*
 * Enums and shared base for the directory object reports. The base holds run state, error message,
 * attribute names, layout Type, object kind and a Badge count that the subclasses compute. The
 * constructor creates an empty AttributeNames list before any subclass constructor runs.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.Reports
{
    public enum ObjectsType
    {
        Users,
        Groups,
        // Names the callers use for the same types.
        User = Users,
        Group = Groups
    }

    public enum State
    {
        None,

        Ready,

        InProgress,

        Error,

        // Names the callers use for the same states.
        Running = InProgress,
        Failed = Error
    }

    /// <summary>
    /// Inside this namespace, Type resolves to this enum ahead of the System.Type imported above.
    /// </summary>
    public enum Type
    {
        Flat,

        Categorized
    }

    public class AdObjectsReport : ReportBase
    {
        public AdObjectsReport()
        {
            AttributeNames = new List<String>();
        }

        public State State { get; set; }
        public string ErrorMessage { get; set; }
        public ICollection<string> AttributeNames { get; set; }

        public virtual Type Type { get; set; }

        public virtual ObjectsType ObjectsType { get; set; }
        
        /// <summary>
        /// Virtual so subclasses can derive it; here it is a plain stored value.
        /// </summary>
        public virtual int Badge { get; set; }

        /// <summary>
        /// Besides GenerateTime, only State and ErrorMessage are reset; AttributeNames,
        /// ObjectsType, Id and Name keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            State = State.None;
            ErrorMessage = null;
        }
    }
}
