/*
 * Test doubles for the client's network connector, settings and task manager, so a test can see
 * what the client sent and run its tasks by hand. FakeConnector adds a Request for each call, in
 * call order, and answers typed calls from Replies, looked up by resource. FakeSettings returns
 * fixed values. RecordingTaskManager keeps tasks in Tasks instead of running them. A test fills
 * Replies before the code under test calls out, then reads Requests or Last and runs entries of
 * Tasks itself.
 */
using System;
using System.Collections.Generic;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Network;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.Tests
{
    /// <summary>
    /// One request the client sent: its method, base address, resource, body and arguments.
    /// </summary>
    public class Request
    {
        public string Method;
        public Uri Address;
        public string Resource;
        public object Body;
        public Dictionary<string, string> Parameters;
    }

    /// <summary>
    /// Records every request and answers with what Replies holds for its resource (else a new T).
    /// </summary>
    public class FakeConnector : INetworkConnector
    {
        public readonly List<Request> Requests = new List<Request>();
        public readonly Dictionary<string, object> Replies = new Dictionary<string, object>();

        /// <summary>
        /// Throws when nothing has been recorded yet, since Requests.Count - 1 is then -1.
        /// </summary>
        public Request Last => Requests[Requests.Count - 1];

        public void Delete(Uri addres, string resource, Dictionary<string, string> parameters = null) => Record("DELETE", addres, resource, null, parameters);

        public void Post(Uri addres, string resource, Dictionary<string, string> parameters = null) => Record("POST", addres, resource, null, parameters);

        public T Delete<T>(Uri addres, string resource, Dictionary<string, string> parameters = null) where T : new() => Reply<T>("DELETE", addres, resource, null, parameters);

        public T Get<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null) where T : new() => Reply<T>("GET", addres, resource, body, parameters);

        public T Post<T>(Uri addres, string resource, object body = null, Dictionary<string, string> parameters = null) where T : new() => Reply<T>("POST", addres, resource, body, parameters);

        private T Reply<T>(string method, Uri address, string resource, object body, Dictionary<string, string> parameters) where T : new()
        {
            Record(method, address, resource, body, parameters);
            object reply;
            // A reply stored under the resource is cast to T, so a stored value of another type
            // makes the call throw; with nothing stored, a fresh new T() is returned on each call.
            return Replies.TryGetValue(resource, out reply) ? (T)reply : new T();
        }

        private void Record(string method, Uri address, string resource, object body, Dictionary<string, string> parameters)
        {
            // The parameters dictionary is kept as passed, so later changes the caller makes to it
            // show in the record.
            Requests.Add(new Request { Method = method, Address = address, Resource = resource, Body = body, Parameters = parameters });
        }
    }

    public class FakeSettings : ISettingsManager
    {
        public string ServerAddress { get; set; } = "srv.corp.example";
        public int ServerPort { get; set; } = 8443;
        public int EventsPageSize { get; set; } = 2;
        public bool ShowWelcomeScreen { get; set; }
    }

    /// <summary>
    /// Keeps the tasks it is given instead of running them, so a test runs them itself; a new task
    /// cancels the kept ones it should cancel, as the task manager does with running ones.
    /// </summary>
    public class RecordingTaskManager : ITaskManager
    {
        public readonly List<TaskBase> Tasks = new List<TaskBase>();

        public void RunTask(TaskBase task)
        {
            // The new task's ShouldCancelTask picks which kept tasks to cancel; cancelled tasks
            // stay in Tasks, and the new task is added only afterwards, so it never cancels
            // itself.
            Tasks.FindAll(task.ShouldCancelTask).ForEach(x => x.Cancel());
            Tasks.Add(task);
        }

        /// <summary>
        /// Only instances can be handed in; the type-only overloads throw NotSupportedException.
        /// </summary>
        public void RunTask<T>() where T : TaskBase => throw new NotSupportedException();

        /// <summary>
        /// Periodic tasks skip the cancel check, and the interval is ignored.
        /// </summary>
        public void RunPeriodicTask(TaskBase task, TimeSpan interval) => Tasks.Add(task);

        public void RunPeriodicTask<T>(TimeSpan interval) where T : TaskBase => throw new NotSupportedException();

        public bool IsTaskRunning<T>() where T : TaskBase => false;

        public bool IsTaskRunning<T>(Func<T, bool> predicate) where T : TaskBase => false;

        public void CancelTask(TaskBase task)
        {
        }

        public void CancelTask<T>()
        {
        }
    }
}
