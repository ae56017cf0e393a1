/*
 * Packet with no body: it serializes to an empty string and ignores any text given to Deserialize,
 * so only its type matters.
 */
namespace Onboard.UI.Pipes.Packets
{
    internal class ShowWindowPacket : IPacket
    {
        public PacketType PacketType
        {
            get { return PacketType.ShowWindow; }
        }

        public void Deserialize(string serializedString)
        {
        }

        public string Serialize()
        {
            return string.Empty;
        }
    }
}
