/*
 * Exercises the packet hand-over through the named pipe. The constructor registers with the
 * MvvmLight messenger, so each PacketReceivedMessage puts its packet into a blocking queue, and
 * then starts a PacketReceiver. Dispose stops the receiver and unregisters. Tests send with
 * PacketSender or write straight to the pipe with a NamedPipeClientStream, then take the next
 * packet with a bounded wait.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Pipes;
using Onboard.UI.Pipes.Packets;
using Onboard.UI.Messages;
using Onboard.UI.Scheduler;
using Xunit;

namespace Onboard.Tests
{
    /// <summary>
    /// The hand-over between two copies of the program: packets over the real named pipe to a started PacketReceiver.
    /// </summary>
    public class PipeTests : IDisposable
    {
        /// <summary>
        /// Upper bound on waiting for a packet or for Stop, so a broken receiver fails a test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A thread-safe queue that NextPacket can wait on while the messenger callback adds to it.
        /// </summary>
        private readonly BlockingCollection<IPacket> _received = new BlockingCollection<IPacket>();
        /// <summary>
        /// Not readonly: StopEndsTheReceiver stops it itself and sets it to null, so Dispose does
        /// not stop it again.
        /// </summary>
        private PacketReceiver _receiver = new PacketReceiver();

        public PipeTests()
        {
            // The handler is registered before Start, so no packet can arrive before there is
            // somewhere to put it.
            Messenger.Default.Register<PacketReceivedMessage>(this, message => _received.Add(message.Packet));
            _receiver.Start();
        }

        public void Dispose()
        {
            _receiver?.Stop();
            Messenger.Default.Unregister(this);
        }

        [Fact]
        public void SchedulerArgumentsPacketArrivesWithItsScheduleId()
        {
            // The packet crosses the pipe and arrives as the same type, still carrying its
            // schedule id.
            PacketSender.SendPacketOverPipe(new SchedulerArgumentsPacket { SchedulerArguments = new SchedulerArguments { SchedulerId = "schedule-7" } });

            var packet = Assert.IsType<SchedulerArgumentsPacket>(NextPacket());
            Assert.Equal("schedule-7", packet.SchedulerArguments.SchedulerId);
        }

        [Fact]
        public void ShowWindowPacketArrivesAsItself()
        {
            PacketSender.SendPacketOverPipe(new ShowWindowPacket());

            Assert.IsType<ShowWindowPacket>(NextPacket());
        }

        [Fact]
        public void LineThatIsNoPacketIsDroppedAndTheReceiverGoesOn()
        {
            // The pipe name has to match the one the receiver listens on, and "." is the local
            // machine.
            using (var client = new NamedPipeClientStream(".", "sfmt-packets-pipe", PipeDirection.InOut))
            {
                client.Connect();
                // AutoFlush sends the line of plain text at once, without waiting for the writer
                // to be closed.
                new StreamWriter(client) { AutoFlush = true }.WriteLine("not a packet");
                // Waits until the receiver has dropped the line, hung up and let go of this pipe: Mono's pipe takes a
                // connection made before that into the backlog of this one and loses it.
                Assert.Equal(-1, client.ReadByte());
            }
            // Gives the receiver a moment to be listening again before PacketSender connects.
            Thread.Sleep(500);
            PacketSender.SendPacketOverPipe(new ShowWindowPacket());

            Assert.IsType<ShowWindowPacket>(NextPacket());
            // After the one good packet the queue is empty, so the bad line produced no packet.
            Assert.Empty(_received);
        }

        [Fact]
        public void StopEndsTheReceiver()
        {
            // Stop runs on its own thread so that Join can bound how long it takes. A false result
            // from Join would mean Stop never returned.
            var stopping = new Thread(_receiver.Stop);
            stopping.Start();
            Assert.True(stopping.Join(MaxWait));
            _receiver = null;

            using (var client = new NamedPipeClientStream(".", "sfmt-packets-pipe", PipeDirection.InOut))
            {
                // With nothing listening any more, a connect with a 500 ms timeout throws
                // TimeoutException.
                Assert.Throws<TimeoutException>(() => client.Connect(500));
            }
        }

        private IPacket NextPacket()
        {
            IPacket packet;
            // TryTake gives up after MaxWait, and the assert then fails the test rather than
            // handing back null.
            Assert.True(_received.TryTake(out packet, MaxWait));
            return packet;
        }
    }
}
