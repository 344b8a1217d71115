using Microsoft.Win32;

namespace Lanletec.Core.Client
{
    /// <summary>
    /// The console's own per-user values, kept under HKEY_CURRENT_USER\Software\Lanletec\AdministrativeConsole.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyName = @"Software\Lanletec\AdministrativeConsole";

        /// <summary>
        /// The stored value, or defaultValue when the key or the value does not exist.
        /// </summary>
        public static string GetValue(string name, string defaultValue)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key == null ? defaultValue : (string)key.GetValue(name, defaultValue);
            }
        }

        public static void SetValue(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue(name, value);
            }
        }
    }
}
