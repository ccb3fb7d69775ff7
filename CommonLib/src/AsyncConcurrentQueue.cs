using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLib
{
    /// <summary>
    /// Thread-safe first-in first-out queue whose readers wait asynchronously for the next item.
    /// Null items are allowed. Once <see cref="Exception"/> is set, a dequeue that finds the queue
    /// empty fails with it, and so do the readers already waiting.
    /// </summary>
    public class AsyncConcurrentQueue<T>
    {
        private readonly Queue<T> items = new Queue<T>();
        private readonly LinkedList<TaskCompletionSource<T>> waiters = new LinkedList<TaskCompletionSource<T>>();
        private Exception exception;

        public Exception Exception
        {
            get { lock (items) return exception; }
            set
            {
                TaskCompletionSource<T>[] failed;
                lock (items)
                {
                    exception = value;
                    if (value == null)
                        return;
                    failed = new TaskCompletionSource<T>[waiters.Count];
                    waiters.CopyTo(failed, 0);
                    waiters.Clear();
                }

                foreach (var waiter in failed)
                    waiter.TrySetException(value);
            }
        }

        public void Enqueue(T item)
        {
            while (true)
            {
                TaskCompletionSource<T> waiter;
                lock (items)
                {
                    if (waiters.Count == 0)
                    {
                        items.Enqueue(item);
                        return;
                    }

                    waiter = waiters.First.Value;
                    waiters.RemoveFirst();
                }

                // A waiter cancelled meanwhile takes nothing; the item goes to the next one.
                if (waiter.TrySetResult(item))
                    return;
            }
        }

        public Task<T> DequeueAsync(CancellationToken token = default)
        {
            TaskCompletionSource<T> waiter;
            LinkedListNode<TaskCompletionSource<T>> node;
            lock (items)
            {
                if (items.Count > 0)
                    return Task.FromResult(items.Dequeue());
                if (exception != null)
                    return Task.FromException<T>(exception);
                if (token.IsCancellationRequested)
                    return Task.FromCanceled<T>(token);

                waiter = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                node = waiters.AddLast(waiter);
            }

            if (token.CanBeCanceled)
            {
                var registration = token.Register(() =>
                {
                    lock (items)
                    {
                        if (node.List != null)
                            waiters.Remove(node);
                    }

                    waiter.TrySetCanceled(token);
                });
                waiter.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }

            return waiter.Task;
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
        }
    }
}
