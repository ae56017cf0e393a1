/*
 * A packet that writes itself to a string and reads itself back from one; PacketType names its
 * kind.
 */
namespace Onboard.UI.Pipes.Packets
{
    internal interface IPacket
    {
        PacketType PacketType { get; }

        string Serialize();
        void Deserialize(string serializedString);
    }

    internal enum PacketType
    {
        ShowWindow,
        SchedulerArg
    }
}
