/*
 * Exercises a task manager's scheduling rules with tasks whose execution the test thread can hold
 * open and observe. A blocking task keeps running until its Release event is set or it is
 * cancelled. This lets a follower task declare, through its Wait or Cancel delegate, whether it
 * must queue behind the running task or cancel it. Other tests check that a periodic task keeps
 * invalidating a counter until cancelled. They also check that a throwing task keeps its
 * exception, publishes started and finished messages, and leaves the manager able to run more
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Internal.Tasks;
using Xunit;

namespace Lanletec.Core.Tests
{
    public class TaskManagerTests
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so every test has its own aggregator and
        /// manager wired to it.
        /// </summary>
        private readonly EventAggregator _aggregator = new EventAggregator();
        private readonly TaskManager _manager;

        public TaskManagerTests()
        {
            _manager = new TaskManager(_aggregator);
        }

        private class BlockingTask : TaskBase
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public DateTime Finished;

            protected override void ExecuteImlp()
            {
                Started.Set();
                // The wait is bounded so a test cannot hang if Release is never set; ten seconds
                // exceeds every assertion timeout below.
                Release.Wait(TimeSpan.FromSeconds(10));
                Finished = DateTime.UtcNow;
            }

            protected override void CancelImpl()
            {
                // When the manager cancels this task, setting Release ends the wait above, so
                // ExecuteImlp returns.
                Release.Set();
            }
        }

        private class FollowerTask : TaskBase
        {
            /// <summary>
            /// Both delegates default to false, so a follower neither waits for nor cancels other
            /// tasks unless a test sets them.
            /// </summary>
            public Func<TaskBase, bool> Wait = x => false;
            public Func<TaskBase, bool> Cancel = x => false;
            public DateTime Started;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public override bool ShouldWaitForTask(TaskBase task) => Wait(task);
            public override bool ShouldCancelTask(TaskBase task) => Cancel(task);

            protected override void ExecuteImlp()
            {
                Started = DateTime.UtcNow;
                Done.Set();
            }
        }

        private class Counter : IInvalidate
        {
            public int Count;
            /// <summary>
            /// Interlocked, because invalidations may run off the test thread while the test reads
            /// Count.
            /// </summary>
            public void Invalidate() => Interlocked.Increment(ref Count);
        }

        private class FinishedHandler : Internal.EventAggregator.IHandler<TaskMessage>
        {
            public readonly List<TaskMessage> Messages = new List<TaskMessage>();
            /// <summary>
            /// Each WaitOne on an AutoResetEvent consumes one finished signal, so the second wait
            /// below needs a second finished task.
            /// </summary>
            public readonly AutoResetEvent Received = new AutoResetEvent(false);

            public void Handle(TaskMessage message)
            {
                lock (Messages) Messages.Add(message);
                if (message is TaskFinishedMessage) Received.Set();
            }
        }

        [Fact]
        public void TaskThatShouldWaitStartsAfterTheRunningOneEnds()
        {
            var running = new BlockingTask();
            _manager.RunTask(running);
            Assert.True(running.Started.Wait(5000));
            var follower = new FollowerTask { Wait = x => x is BlockingTask };
            _manager.RunTask(follower);

            // Not completing within 200 ms shows the follower is held back while the blocking task
            // still runs.
            Assert.False(follower.Done.Wait(200));
            Assert.True(_manager.IsTaskRunning<BlockingTask>());
            running.Release.Set();
            Assert.True(follower.Done.Wait(5000));
            Assert.True(follower.Started >= running.Finished);
        }

        [Fact]
        public void TaskThatShouldCancelCancelsTheRunningOne()
        {
            var running = new BlockingTask();
            _manager.RunTask(running);
            Assert.True(running.Started.Wait(5000));

            var follower = new FollowerTask { Cancel = x => x is BlockingTask };
            _manager.RunTask(follower);

            Assert.True(follower.Done.Wait(5000));
            Assert.True(running.IsCanceled);
        }

        [Fact]
        public void PeriodicTaskRepeatsUntilCancelled()
        {
            var counter = new Counter();
            var task = new InvalidateTask(counter);
            _manager.RunPeriodicTask(task, TimeSpan.FromMilliseconds(20));
            // With a 20 ms period, three runs take roughly 60 ms; the 5 s limit only bounds a
            // stalled case.
            SpinWait.SpinUntil(() => counter.Count >= 3, 5000);
            Assert.True(counter.Count >= 3);

            _manager.CancelTask(task);
            // The pause lets a run already under way finish before the count is sampled.
            Thread.Sleep(100);
            var afterCancel = counter.Count;
            Thread.Sleep(200);
            Assert.Equal(afterCancel, counter.Count);
        }

        [Fact]
        public void FailingTaskKeepsItsExceptionAndTheManagerGoesOn()
        {
            var handler = new FinishedHandler();
            _aggregator.Subscribe(handler);
            var failing = new RepeatTask(() => throw new InvalidOperationException("broken"));
            _manager.RunTask(failing);
            Assert.True(handler.Received.WaitOne(5000));

            Assert.False(failing.IsSuccessful);
            Assert.Equal("broken", failing.Exception.Message);
            var next = new FollowerTask();
            _manager.RunTask(next);
            Assert.True(next.Done.Wait(5000));
            Assert.True(handler.Received.WaitOne(5000));
            lock (handler.Messages)
            {
                // The failing task also had its started message published.
                Assert.Contains(handler.Messages, x => x is TaskStartedMessage && x.Task == failing);
            }
        }
    }
}
