/*
 * Empty base type for configuration change messages; subclasses carry any details.
 */
namespace Lanletec.Core.Interchange.Messages
{
    public class ConfigurationChangedMessage
    {
    }
}
