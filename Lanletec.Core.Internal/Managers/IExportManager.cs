#region Usings

using System.Collections.Generic;

#endregion

namespace Lanletec.Core.Internal.Managers
{
    /// <summary>
    ///     The ExportManager interface.
    /// </summary>
    public interface IExportManager
    {
        /// <summary>
        ///     The export.
        /// </summary>
        /// <typeparam name="T">
        ///     export object type
        /// </typeparam>
        /// <param name="item">
        ///     item to export
        /// </param>
        /// <param name="addHeaders">
        ///     add headers
        /// </param>
        /// <param name="include">
        ///     The include.
        /// </param>
        /// <param name="exclude">
        ///     The exclude.
        /// </param>
        /// <returns>
        ///     The System.String.
        /// </returns>
        string Export<T>(T item, bool addHeaders = true, string[] include = null, params string[] exclude);

        /// <summary>
        ///     The export all.
        /// </summary>
        /// <typeparam name="T">
        ///     export object type
        /// </typeparam>
        /// <param name="items">
        ///     items to export
        /// </param>
        /// <param name="addHeaders">
        ///     add headers
        /// </param>
        /// <param name="include">
        ///     The include.
        /// </param>
        /// <param name="exclude">
        ///     The exclude.
        /// </param>
        /// <returns>
        ///     The System.String.
        /// </returns>
        string ExportAll<T>(
            IEnumerable<T> items,
            bool addHeaders = true,
            string[] include = null,
            params string[] exclude);

        /// <summary>
        ///     The export all to file.
        /// </summary>
        /// <param name="addHeaders">
        ///     add headers
        /// </param>
        /// <param name="exclude">
        ///     The exclude.
        /// </param>
        /// <param name="include">
        ///     The include.
        /// </param>
        /// <param name="items">
        ///     The items.
        /// </param>
        /// <param name="path">
        ///     The path.
        /// </param>
        /// <typeparam name="T">
        ///     export object type
        /// </typeparam>
        void ExportAllToFile<T>(
            IEnumerable<T> items,
            string path,
            bool addHeaders = true,
            string[] include = null,
            string[] exclude = null);
    }
}
