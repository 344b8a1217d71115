using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Internal.Tasks;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    /// <summary>
    /// Starts the service as the README does (mono-service on a copy of the server's build output
    /// with a fresh database, its trial marks in a registry of its own), configures the console's
    /// kernel once as AppBootstrapper does, and has dc1's logons and fs1's file accesses collected.
    /// </summary>
    public class ServiceFixture : IDisposable, IHandler<TaskFinishedMessage>
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        private readonly List<TaskBase> _finished = new List<TaskBase>();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lanletec-client-tests-" + Guid.NewGuid().ToString("N"));
        public readonly ITaskManager Tasks;
        public readonly IServerManager Server;

        public ServiceFixture()
        {
            var output = Path.Combine(Root, "build/Lanletec.Core.Server/bin/Debug/net48");
            foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Folder, file.Substring(output.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Copy(Path.Combine(Root, "Lanletec.Core.Server/Lanletec.db"), Path.Combine(Folder, "Lanletec.db"), true);

            IoC.Configure(new Configurator.Configurator());
            IoC.Get<IEventAggregator>().Subscribe(this);
            Tasks = IoC.Get<ITaskManager>();
            Server = IoC.Get<IServerManager>();
            Start();

            Run(new AddUpdateEventSourceTask(Server, "dc1", new[] { "dclogonscollector" }, EventSourceType.Computer));
            Run(new AddUpdateEventSourceTask(Server, "fs1", new[] { "objectaccesscollector" }, EventSourceType.Computer));
            WaitFor(() => Server.GetDcLogonEventsCount(new LogonEventsFilter()) > 0 && Server.GetObjectAccessEventsCount(new AccessEventsFilter()) > 0, "events collected");
        }

        private string Lock => Path.Combine(Folder, "service.lock");

        public void Handle(TaskFinishedMessage message)
        {
            lock (_finished)
            {
                _finished.Add(message.Task);
            }
        }

        /// <summary>
        /// Runs the task through the console's task manager and returns it once it has finished.
        /// </summary>
        public T Run<T>(T task) where T : TaskBase
        {
            return Finished<T>(() => Tasks.RunTask(task), x => x == task);
        }

        /// <summary>
        /// Calls start and returns the first task of type T to finish after it, also one the task
        /// manager created itself.
        /// </summary>
        public T Finished<T>(Action start, Func<T, bool> which = null) where T : TaskBase
        {
            int before;
            lock (_finished)
            {
                before = _finished.Count;
            }
            start();
            T found = null;
            WaitFor(() =>
            {
                lock (_finished)
                {
                    found = _finished.Skip(before).OfType<T>().FirstOrDefault(which ?? (x => true));
                }
                return found != null;
            }, typeof(T).Name);
            return found;
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(120); !condition(); Thread.Sleep(200))
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
            }
        }

        /// <summary>
        /// Restarts the service with the File System Auditor trial marked as begun the given days
        /// ago (Mono keeps a key's values in its values.xml under MONO_REGISTRY_PATH).
        /// </summary>
        public void RestartWithTrialBegun(int daysAgo)
        {
            Stop();
            var key = Path.Combine(Folder, "registry/ClassesRoot/clsid/{c959c46b-0605-4537-9556-bfebd2e93bee}");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"#id\" type=\"qword\">" + DateTime.Now.AddDays(-daysAgo).Ticks + "</value></values>");
            Start();
        }

        private void Start()
        {
            Assert.False(Answers(), "Something already answers on the service's port");
            var service = new ProcessStartInfo("mono-service", "-l:" + Lock + " -d:" + Folder + " Lanletec.Core.Server.exe") { UseShellExecute = false };
            service.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            Process.Start(service).WaitForExit();
            WaitFor(Answers, "the service to answer");
        }

        private void Stop()
        {
            Process.Start("sh", "-c \"kill -TERM " + File.ReadAllText(Lock).Trim() + "\"").WaitForExit();
            // mono-service deletes its lock file once the service has stopped.
            WaitFor(() => !File.Exists(Lock), "the service to stop");
        }

        private bool Answers()
        {
            try
            {
                Server.GetLicenses();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
