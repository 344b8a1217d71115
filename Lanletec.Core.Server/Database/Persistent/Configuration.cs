/*
 * Name-value row; Manager reads the row named DbVersion to find the schema version.
 */
namespace Lanletec.Core.Server.Database.Persistent
{
    public class Configuration
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
