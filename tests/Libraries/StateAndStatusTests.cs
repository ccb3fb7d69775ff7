using System.Collections.Generic;
using System.Diagnostics;
using CommonLib;
using Xunit;

namespace Tests.Libraries
{
    public class StateAndStatusTests
    {
        /// <summary>
        /// Exposes the protected OnStateChanged so the test can raise any state directly.
        /// </summary>
        private class Job : TaskAction
        {
            public void Raise(ActionState state, string message, int progress = -1) => OnStateChanged(state, message, progress);
        }

        [Fact]
        public void LogStateChangedLogsEachStateAtItsLevel()
        {
            var logged = new List<(string, EventLogEntryType)>();
            var job = new Job { LogEvent = (m, l) => logged.Add((m, l)) };
            job.StateChanged += job.LogStateChanged;

            // Reset is expected to produce no log entry.
            job.Raise(TaskAction.ActionState.Reset, "not logged");
            job.Raise(TaskAction.ActionState.Working, "step", 40);
            job.Raise(TaskAction.ActionState.Finished, "done");
            // Progress 50 on Failed still gives no "[n% progress]" text in the expected lines, so
            // the percentage appears only for Working.
            job.Raise(TaskAction.ActionState.Failed, "broken", 50);

            Assert.Equal(new[]
            {
                ("Silent action in state Working: step [40% progress]", EventLogEntryType.Information),
                ("Silent action in state Finished: done", EventLogEntryType.Warning),
                ("Silent action in state Failed: broken", EventLogEntryType.Error),
            }, logged);
        }

        [Fact]
        public void StatusMessageRoundTripsThroughJson()
        {
            var message = new StatusMessage(ConnectionState.Connected) { Certificate = "CN=Board", Warnings = { "not authenticated" } };
            var json = message.ToJson();
            // The JSON names the state "Status" and writes the enum as its name, not as a number.
            Assert.Contains("\"Status\":\"Connected\"", System.Text.Encoding.UTF8.GetString(json));

            // FromJson reads a slice given by offset and length; here the slice is the whole
            // buffer.
            var read = StatusMessage.FromJson(json, 0, json.Length);
            Assert.Equal(ConnectionState.Connected, read.SecureBoardState);
            Assert.Equal("CN=Board", read.Certificate);
            Assert.Equal(new[] { "not authenticated" }, read.Warnings);
        }

        [Fact]
        public void StatusMessagesWithTheSameWarningsAreEqual()
        {
            StatusMessage a = new StatusMessage { Warnings = { "expired" } }, b = new StatusMessage { Warnings = { "expired" } };
            // Equality compares contents, including the Warnings list, so two separate instances
            // are equal and must hash alike.
            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
        }
    }
}
