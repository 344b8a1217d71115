/*
 * Entry point that runs one Service under the Windows service controller.
 */
using System;
using System.IO;
using System.ServiceProcess;

namespace Lanletec.Core.Server
{
    internal static class Program
    {
        private static void Main()
        {
            // Services start elsewhere, so relative paths like the logging config resolve beside
            // the executable.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
