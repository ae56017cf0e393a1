/*
 * Runs a background thread that serves a local named pipe. It reads one line per client
 * connection, turns the line into a packet and publishes it as a PacketReceivedMessage through the
 * messaging service. Start and Stop share the _signalled flag. Stop sets the flag, then connects
 * once with a dummy line so a thread blocked in WaitForConnection wakes, sees the flag and leaves
 * the loop. Stop works on the thread that Start created, aborts and joins it, then clears the
 * field, so it expects a prior Start.
 */
using Onboard.UI.Messages;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using MeldaRix.Sync.MigrationEngine;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using Unity;

namespace Onboard.UI.Pipes
{
    internal class PacketReceiver
    {
        private Thread _receiverThread;
        private MessagingService _messagingService;
        /// <summary>
        /// Set by Start and Stop on the caller's thread, and polled by the receiver thread before
        /// each wait and after each read.
        /// </summary>
        private bool _signalled;

        public PacketReceiver()
        {
            this._messagingService = UnityContainerProvider.Current.UnityContainer.Resolve<MessagingService>();
        }

        public void Start()
        {
            this._signalled = false;
            this._receiverThread = new Thread(ThreadMethod);
            this._receiverThread.Start();
        }

        public void Stop()
        {
            this._signalled = true;
            SendDummyDataToPipeToStopWaiting();
            // Join waits for the thread to end, so the field is cleared only once the thread has
            // finished.
            this._receiverThread.Abort();
            this._receiverThread.Join();
            this._receiverThread = null;
        }

        private void ThreadMethod()
        {
            while (true)
            {
                if (this._signalled)
                {
                    break;
                }

                try
                {
                    // One server instance at a time: each pass opens a new stream, serves one
                    // client and disposes the stream.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream("sfmt-packets-pipe", PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();

                        StreamReader sr = new StreamReader(pipe);
                        // Only the first line from each connection is read; anything after it is
                        // dropped when the stream is disposed.
                        var line = sr.ReadLine();

                        // This check sits after the read so the dummy "stop" line written by Stop
                        // is never parsed as a packet.
                        if (this._signalled)
                        {
                            break;
                        }

                        // A line without a numeric type prefix throws here, and the catch logs and
                        // drops it before waiting again.
                        var packet = PacketSerializationHelper.Deserialize(line);
                        this._messagingService.SendMessage(new PacketReceivedMessage { Packet = packet });
                    }
                }
                catch (Exception ex)
                {
                    // Logged, and a second's wait keeps a pipe that cannot be made from spinning
                    // the loop.
                    Logger.WriteAppLog("[PacketReceiver] Error: " + ex);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Connects as a client to the same pipe name and writes "stop", only to release the
        /// receiver's WaitForConnection. Any error is logged.
        /// </summary>
        private void SendDummyDataToPipeToStopWaiting()
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "sfmt-packets-pipe", PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
                {
                    // Bounded: a loop that saw the flag at its top has already ended and opens no pipe to connect to.
                    pipeClient.Connect(1000);

                    StreamWriter sw = new StreamWriter(pipeClient);
                    sw.AutoFlush = true;
                    sw.WriteLine("stop");
                    pipeClient.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog("Error: " + ex);
            }
        }
    }
}
