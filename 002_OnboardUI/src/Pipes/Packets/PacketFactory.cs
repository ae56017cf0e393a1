/*
 * Maps a packet type to a new, empty packet of the matching class, ready for Deserialize to fill.
 * Any other type value throws ArgumentException, which PacketReceiver's loop logs.
 */
using System;

namespace Onboard.UI.Pipes.Packets
{
    internal static class PacketFactory
    {
        public static IPacket CreatePacket(PacketType packetType)
        {
            switch (packetType)
            {
                case PacketType.ShowWindow:
                    return new ShowWindowPacket();

                case PacketType.SchedulerArg:
                    return new SchedulerArgumentsPacket();

                default:
                    throw new ArgumentException("Invalid PacketType passed");
            }
        }
    }
}
