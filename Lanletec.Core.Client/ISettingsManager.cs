/*
 * Declares the client's settings: read-only server connection and event paging values, plus a
 * writable welcome-screen flag.
 */
using System;

namespace Lanletec.Core.Client
{
    public interface ISettingsManager
    {
        String ServerAddress { get; }
        Int32 ServerPort { get; }
        Int32 EventsPageSize { get; }
        Boolean ShowWelcomeScreen { get; set; }
    }
}
