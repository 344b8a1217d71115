/*
 * Configuration change message carrying a setting name and value as strings.
 */
namespace Lanletec.Core.Interchange.Messages
{
    public class SettingsConfigurationChangedMessage : ConfigurationChangedMessage
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
