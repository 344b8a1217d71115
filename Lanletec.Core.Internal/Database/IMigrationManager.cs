namespace Lanletec.Core.Internal.Database
{
    #region Usings

    #endregion

    /// <summary>
    ///     The MigrationManager interface.
    /// </summary>
    public interface IMigrationManager
    {
        /// <summary>
        ///     The initialize.
        /// </summary>
        void Initialize();
    }
}
