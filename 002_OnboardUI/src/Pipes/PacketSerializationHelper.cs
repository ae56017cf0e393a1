/*
 * Frames a packet as its numeric type, a "+", then the packet's own text, and reverses this by
 * splitting at the first "+". For example, type value 2 with body "x+y" gives "2+x+y", which
 * splits back into 2 and "x+y".
 */
using Onboard.UI.Pipes.Packets;

namespace Onboard.UI.Pipes
{
    internal static class PacketSerializationHelper
    {
        private readonly static string Separator = "+";

        public static string Serialize(IPacket packet)
        {
            return ((int)packet.PacketType).ToString() + Separator + packet.Serialize();
        }

        public static IPacket Deserialize(string serializedPacket)
        {
            // With no "+", IndexOf returns -1 and the Substring call throws, so the line is
            // rejected here.
            int separatorIndex = serializedPacket.IndexOf(Separator);

            var packet = PacketFactory.CreatePacket(
                    (PacketType)(int.Parse(serializedPacket.Substring(0, separatorIndex))));

            packet.Deserialize(serializedPacket.Substring(separatorIndex + Separator.Length));

            return packet;
        }
    }
}
