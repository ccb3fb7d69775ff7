using System;
using System.Threading;
using CommonLib;
using Xunit;

namespace Tests.Common
{
    public class StatusPipeTests
    {
        // Under Mono neither end can open its pipe (README); the reader's failure must still reach
        // the owner at Dispose instead of vanishing with the reader task.
        [Fact]
        public void ReaderFailuresSurfaceAtDispose()
        {
            var server = new StatusPipeServer();
            var client = new StatusPipeClient();
            // Lets both tasks start, so Dispose does not cancel them before they run.
            Thread.Sleep(300);
            Assert.Null(client.Status);
            Assert.IsType<NotImplementedException>(Assert.Throws<AggregateException>(server.Dispose).InnerException);
            Assert.IsType<PlatformNotSupportedException>(Assert.Throws<AggregateException>(client.Dispose).InnerException);
        }
    }
}
