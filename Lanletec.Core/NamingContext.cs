/*
 * Holds a default and a configuration naming-context string, lowercased and fixed at construction,
 * and formats both for display.
 */
namespace Lanletec.Core
{
    public class NamingContext
    {
        public NamingContext(string @default, string configuration)
        {
            // ToLower throws on a null argument, so both names must be supplied.
            Default = @default.ToLower();
            Configuration = configuration.ToLower();
        }

        public string Default { get; private set; }
        public string Configuration { get; private set; }

        public override string ToString()
        {
            return string.Format("Default: '{0}', Configuration: '{1}'", Default, Configuration);
        }
    }
}
