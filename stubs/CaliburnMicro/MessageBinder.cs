// Stand-in for Caliburn.Micro's MessageBinder and ActionExecutionContext (special values that
// action messages can pass, e.g. "$text"). Only the members this program calls are here.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public static class MessageBinder
    {
        /// <summary>
        /// Special parameter values by name (case-insensitive), each computed from the context.
        /// </summary>
        public static readonly Dictionary<string, Func<ActionExecutionContext, object>> SpecialValues =
            new Dictionary<string, Func<ActionExecutionContext, object>>(StringComparer.OrdinalIgnoreCase);
    }

    public class ActionExecutionContext
    {
        /// <summary>
        /// The element the action was raised on (a FrameworkElement; typed object so this
        /// class loads without WPF).
        /// </summary>
        public object Source { get; set; }

        public object EventArgs { get; set; }
    }
}
