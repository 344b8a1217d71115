using System;

namespace Lanletec.Core.Interchange.EventSources
{
    /// <summary>
    /// Reachability of a monitored source. Unknown is the default until a check runs.
    /// </summary>
    public enum EventSourceState
    {
        Unknown,

        Available,

        Unavailable,

        Disabled
    }

    public enum EventSourceType
    {
        Computer,

        Service,

        // Names the callers use for the same types: the console lists computers and, apart from
        // them, file system sources, which its storage keeps as services.
        WindowsServer = Computer,
        FileSystem = Service
    }

    /// <summary>
    /// Roles can be combined with bitwise OR. None is 0, Workstation is 1 and DomainController is
    /// 2, so a value of 3 means both roles.
    /// </summary>
    [Flags]
    public enum EventSourceRoles
    {
        None,

        Workstation,

        DomainController,

        // Names the callers use for the same roles.
        Unknown = None,
        Computer = Workstation,
        AuthenticationServer = DomainController
    }

    /// <summary>
    /// A monitored computer or service, with its roles and state.
    /// </summary>
    public class EventSourceDescription
    {
        public EventSourceDescription()
        {
        }

        /// <summary>
        /// Roles is left at None.
        /// </summary>
        public EventSourceDescription(string name, EventSourceType type)
        {
            Name = name;
            Type = type;
        }

        public EventSourceDescription(string name, EventSourceType type, EventSourceRoles roles)
        {
            Name = name;
            Type = type;
            Roles = roles;
        }

        /// <summary>
        /// Not normalised, unlike collector names; matching is case-sensitive unless callers
        /// lower-case the name.
        /// </summary>
        public string Name { get; set; }
        public EventSourceType Type { get; set; }
        public EventSourceRoles Roles { get; set; }
        public EventSourceState State { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return string.Format("[Name: '{0}', Type: '{1}', State: '{2}', ErrorMessage: '{3}']", 
                Name, Type, State, ErrorMessage);
        }
    }
}
