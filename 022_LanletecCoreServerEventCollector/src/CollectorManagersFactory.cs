using System;
using System.Linq;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.IoC;

namespace Lanletec.Core.Server.EventCollectors
{
    /// <summary>
    /// Builds the collector manager from the plug-in assembly that matches the collector's name.
    /// </summary>
    public static class CollectorManagersFactory
    {
        public static IEventCollectorManager Create(long eventSourceId, long collectorId)
        {
            var databaseManager = IoC.Get<IDatabaseManager>();
            var eventSource = databaseManager.GetEventSource(eventSourceId);
            // Single throws when the collector id is missing from this event source or appears
            // more than once.
            var eventCollector = eventSource.Collectors.Single(x => x.Id == collectorId);
            var assemblyInfo = eventSource.CollectorAssemblies.Values.Single(x => x.Name == eventCollector.Name);
            var assemblyManager = IoC.Resolve<IAssemblyManager>(assemblyInfo.Name);
            // The type name is the namespace of the collector object's runtime type plus
            // ".EventCollectorManager", so the plug-in must put that class in the same namespace.
            var collectorType = assemblyManager.GetType(eventCollector.GetType().Namespace + ".EventCollectorManager");
            if (collectorType == null) throw new Exception(string.Format("No event collector class found for collector id='{0}', assembly='{1}'", eventCollector.Id, assemblyInfo.Name));
            // Only a public (long, long) constructor is found; arguments are passed as
            // (eventSourceId, collectorId).
            var constructor = collectorType.GetConstructor(new[] {typeof (long), typeof (long)});
            if (constructor == null) throw new Exception(string.Format("Class '{0}' in assembly '{1}' must have a contructor with parameters (long eventSourceId, long collectorId)", collectorType, assemblyInfo.Name));
            return (IEventCollectorManager) constructor.Invoke(new object[] {eventSourceId, collectorId});
        }
    }
}
