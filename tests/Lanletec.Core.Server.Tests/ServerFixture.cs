using System;
using System.IO;
using Lanletec.Core.Server;
using Xunit;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// Starts the server once for the whole collection, as Service.OnStart does, on a fresh copy
    /// of the shipped version 1.0 database, and stops it at the end.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly SystemManager System = new SystemManager();

        public ServerFixture()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lanletec-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lanletec.db"), Path.Combine(dataDirectory, "Lanletec.db"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            System.Start();
        }

        public void Dispose()
        {
            System.Finish();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
