/*
 * Broadcasts status messages from one process to any number of readers over a local named pipe in
 * message mode, one JSON document per message. The server's listener task creates a new pipe
 * instance per connection, writes it the latest message, and adds it to a shared list.
 * SendStatusMessage writes to every connected pipe in that list. The client's background task
 * connects, reassembles each message, parses it into Status and raises StatusChangedEvent, then
 * reconnects after the pipe closes. Both sides guard shared state with lock(this), and Dispose
 * cancels the background task and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLib
{
    /// <summary>
    /// Connection states.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    /// <summary>
    /// <see cref="StatusPipeClient"/> reads <see cref="StatusMessage"/> from status pipe.
    /// </summary>
    public class StatusPipeClient : IDisposable
    {
        /// <summary>
        /// Raised on the background reader thread, with null event args, on every Status
        /// assignment. This includes the reset to null before each connection attempt, so UI
        /// handlers must marshal to their own thread.
        /// </summary>
        public event EventHandler StatusChangedEvent;

        public StatusPipeClient()
        {
            // LongRunning because the task blocks on pipe waits for the object's whole lifetime.
            // It starts in the constructor, so connecting begins at once.
            inputTask = new Task(() => { InputTaskFunc(cancellationToken.Token); },
                cancellationToken.Token, TaskCreationOptions.LongRunning);
            inputTask.Start();
        }

        public StatusMessage Status
        {
            get
            {
                lock (this)
                {
                    return status;
                }
            }

            private set
            {
                lock (this)
                {
                    status = value;
                }
                // The event is raised after the lock is released, so a slow handler does not block
                // other threads reading Status.
                StatusChangedEvent?.Invoke(this, null);
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            // Cancelling first ends the blocked ConnectAsync or ReadAsync wait, so Wait can
            // return. If the task faulted, Wait throws an AggregateException.
            cancellationToken.Cancel();
            inputTask.Wait();
            inputTask.Dispose();
        }

        private void InputTaskFunc(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Null means no server is connected. It lasts until the first message on the
                    // new connection, and the server sends its latest message right after
                    // accepting.
                    Status = null;

                    using (var input = new NamedPipeClientStream(".", StatusPipeServer.Name,
                        PipeAccessRights.ReadData | PipeAccessRights.WriteAttributes,
                        PipeOptions.None, TokenImpersonationLevel.None, HandleInheritability.None))
                    {
                        using (var readTask = input.ConnectAsync(token))
                        {
                            // Waits with no timeout until a server instance is available.
                            // Cancellation arrives as an AggregateException wrapping
                            // TaskCanceledException, which is caught below.
                            readTask.Wait();
                        }
                        // Message mode makes IsMessageComplete mark the end of each JSON document.
                        // Switching the read mode is why WriteAttributes access is requested
                        // above.
                        input.ReadMode = PipeTransmissionMode.Message;

                        var buffer = new byte[1024];
                        int count = 0;
                        while (input.IsConnected)
                        {
                            // Each read appends at offset count, so a message longer than the
                            // buffer is gathered across several reads.
                            using (var readTask = input.ReadAsync(buffer, count, buffer.Length - count, token))
                            {
                                readTask.Wait();
                                count += readTask.Result;
                            }

                            // Example: a 1500-byte message first fills 1024 bytes while
                            // incomplete, so the buffer grows to 2048. The next read adds 476
                            // bytes, completing the message, and the 1500 bytes are parsed. A
                            // zero-byte read leaves count unchanged and parses nothing.
                            if (input.IsMessageComplete && count > 0)
                            {
                                Status = StatusMessage.FromJson(buffer, 0, count);
                                count = 0;
                            }
                            else if (count == buffer.Length)
                            {
                                Array.Resize(ref buffer, buffer.Length + 1024);
                            }
                        }
                    }
                }
            }
            catch (AggregateException exc) when (exc.InnerException is TaskCanceledException)
            { }
            catch (AggregateException exc)
            {
                // Any other failure is rethrown unwrapped, which faults the task; Dispose's Wait
                // then reports it.
                throw exc.InnerException;
            }
        }

        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();
        private readonly Task inputTask;
        private bool disposed;
        private StatusMessage status;
    }

    /// <summary>
    /// <see cref="StatusPipeServer"/> sends <see cref="StatusMessage"/>s over the pipe.
    /// </summary>
    public class StatusPipeServer : IDisposable
    {
        public StatusPipeServer()
        {
            // The listener starts at construction, so clients can connect at once and first
            // receive lastMessage.
            listenerTask = new Task(() => { ListenerTaskFunc(cancellationToken.Token); },
                cancellationToken.Token, TaskCreationOptions.LongRunning);
            listenerTask.Start();
        }

        /// <summary>
        /// Both classes use this name. The client connects to it on the local machine only.
        /// </summary>
        public static string Name => "CherrySecureBoardStatus";

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            // The listener is stopped before the pipes are disposed, so it cannot add a pipe to
            // the list while the list is being disposed.
            cancellationToken.Cancel();
            listenerTask.Wait();
            listenerTask.Dispose();

            foreach (var pipe in pipes)
            {
                pipe.Dispose();
            }
        }

        public void SendStatusMessage(StatusMessage msg)
        {
            lock (this)
            {
                // Drops and disposes disconnected clients before writing, so a closed reader does
                // not fail the broadcast.
                pipes.RemoveAll(pipe => { if (pipe.IsConnected) return false; pipe.Dispose(); return true; });
                // Value comparison: a message equal to the last one sent is not sent again.
                if (msg != lastMessage)
                {
                    // The message is serialized once and the same bytes are written to every
                    // client.
                    var buffer = msg.ToJson();
                    foreach (var pipe in pipes)
                    {
                        // Runs under the lock, so a slow reader blocks other senders and listener
                        // registrations. A client that has closed its end since the last send fails
                        // here without keeping the others from the update; it is dropped next time.
                        try
                        {
                            pipe.Write(buffer, 0, buffer.Length);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                // The message is stored even when unchanged, so later clients receive the latest
                // status.
                lastMessage = msg;
            }
        }

        private void ListenerTaskFunc(CancellationToken token)
        {
            NamedPipeServerStream pipe = null;
            // The second rule grants the WriteAttributes right the client needs to set its read
            // mode.
            var security = new PipeSecurity();

            // Allow the current user full access.
            // ReSharper disable once AssignNullToNotNullAttribute
            security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Owner,
                PipeAccessRights.FullControl, AccessControlType.Allow));

            // Allow the Authenticated Users group read access.
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(
                WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes
                | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.ReadPermissions,
                AccessControlType.Allow));

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // A new instance is created for each connection, and MaxAllowedServerInstances
                    // lets many exist at once. The instance is write-only; each connected one is
                    // then owned by the pipes list.
                    pipe = new NamedPipeServerStream(Name, PipeDirection.Out,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Message, PipeOptions.Asynchronous,
                        4069, 4096, security);
                    using (var listenTask = pipe.WaitForConnectionAsync(token))
                    {
                        // Cancellation during this wait ends up in the catch below, which disposes
                        // the pipe that never connected.
                        listenTask.Wait();
                    }

                    try
                    {
                        byte[] buffer;
                        // The latest message is read, written and the pipe joins the list under the
                        // same lock as SendStatusMessage. A newcomer therefore does not miss an
                        // update sent between this snapshot and joining the list.
                        lock (this)
                        {
                            buffer = lastMessage.ToJson();
                            pipe.Write(buffer, 0, buffer.Length);
                            pipes.Add(pipe);
                        }
                    }
                    catch (IOException)
                    {
                        // A client that closed before the initial write is discarded, and the loop
                        // creates the next instance.
                        pipe.Dispose();
                    }
                }
            }
            catch (AggregateException exc) when (exc.InnerException is TaskCanceledException)
            {
                pipe?.Dispose();
            }
            catch (AggregateException exc)
            {
                throw exc.InnerException;
            }
        }

        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();
        private readonly Task listenerTask;
        /// <summary>
        /// Owned by the server and guarded by lock(this). Pipes are disposed when dropped for
        /// disconnection or in Dispose.
        /// </summary>
        private readonly List<PipeStream> pipes = new List<PipeStream>();
        private bool disposed;
        /// <summary>
        /// The initial Disconnected status is what the first clients receive before any
        /// SendStatusMessage call. It is also the first comparison baseline, so an equal
        /// Disconnected message is not re-sent.
        /// </summary>
        private StatusMessage lastMessage = new StatusMessage(ConnectionState.Disconnected);
    }
}
