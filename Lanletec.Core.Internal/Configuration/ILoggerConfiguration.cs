namespace Lanletec.Core.Internal.Configuration
{
    #region Usings

    #endregion

    /// <summary>
    ///     The ILogger configuration interface.
    /// </summary>
    public interface ILoggerConfiguration
    {
        /// <summary>
        ///     Gets or sets a value indicating whether use diagnostic logging.
        /// </summary>
        bool UseDiagnosticLogging { get; set; }
    }
}
