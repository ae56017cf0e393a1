/*
 * Sends one packet to the pipe served by PacketReceiver as a single line in
 * PacketSerializationHelper's format. Failures are logged, not passed to the caller. Connect has
 * no timeout, so the call blocks until a server is listening.
 */
using Onboard.UI.Pipes.Packets;
using MeldaRix.Sync.MigrationEngine;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace Onboard.UI.Pipes
{
    internal static class PacketSender
    {
        public static void SendPacketOverPipe(IPacket packet)
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "sfmt-packets-pipe", PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
                {
                    pipeClient.Connect();

                    StreamWriter sw = new StreamWriter(pipeClient);
                    sw.AutoFlush = true;
                    sw.WriteLine(PacketSerializationHelper.Serialize(packet));
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog("Some error in sending message over pipe: " + ex);
            }
        }
    }
}
