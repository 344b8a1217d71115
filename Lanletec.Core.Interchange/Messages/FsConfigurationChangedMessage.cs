/*
 * Configuration change message with no data; its type alone marks the change.
 */
namespace Lanletec.Core.Interchange.Messages
{
    public class FsConfigurationChangedMessage : ConfigurationChangedMessage
    {
    }
}
