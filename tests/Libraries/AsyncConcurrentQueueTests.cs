using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommonLib;
using Xunit;

namespace Tests.Libraries
{
    public class AsyncConcurrentQueueTests
    {
        [Fact]
        public async Task ItemsComeOutInOrderIncludingNullAndToWaitingReaders()
        {
            var queue = new AsyncConcurrentQueue<string>();
            queue.Enqueue("a");
            queue.Enqueue(null);
            // Readers take queued items in enqueue order. Null is an ordinary item, not an end
            // marker.
            var waiting = queue.DequeueAsync();
            var later = queue.DequeueAsync();
            Assert.Equal("a", await waiting);
            Assert.Null(await later);

            var pending = queue.DequeueAsync();
            Assert.False(pending.IsCompleted);
            queue.Enqueue("b");
            Assert.Equal("b", await pending);

            queue.Enqueue("dropped");
            // Clear drops queued items, so the next reader sees only what is enqueued afterwards.
            queue.Clear();
            var next = queue.DequeueAsync();
            queue.Enqueue("c");
            Assert.Equal("c", await next);
        }

        [Fact]
        public async Task CancellationAndStoredExceptionEndTheWait()
        {
            var queue = new AsyncConcurrentQueue<int>();
            using (var cts = new CancellationTokenSource())
            {
                var cancelled = queue.DequeueAsync(cts.Token);
                cts.Cancel();
                // ThrowsAny, since the wait may end with a TaskCanceledException, which derives
                // from OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            }

            queue.Enqueue(1);
            var waiting = queue.DequeueAsync();
            Assert.Equal(1, await waiting);
            var failing = queue.DequeueAsync();
            // The stored exception fails the waiting reader and a later read on the empty queue.
            queue.Exception = new IOException("gone");
            await Assert.ThrowsAsync<IOException>(() => failing);
            await Assert.ThrowsAsync<IOException>(() => queue.DequeueAsync());
            // An item enqueued after the exception is still handed out.
            queue.Enqueue(2);
            Assert.Equal(2, await queue.DequeueAsync());
        }
    }
}
