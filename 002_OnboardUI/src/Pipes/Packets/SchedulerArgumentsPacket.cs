/*
 * Packet whose body is a SchedulerArguments in that class's own serialized form. Deserialize
 * replaces any held arguments with a fresh instance, and Serialize needs SchedulerArguments set
 * first.
 */
using Onboard.UI.Scheduler;

namespace Onboard.UI.Pipes.Packets
{
    internal class SchedulerArgumentsPacket : IPacket
    {
        public SchedulerArguments SchedulerArguments { get; set; }

        public PacketType PacketType
        {
            get { return PacketType.SchedulerArg; }
        }

        public void Deserialize(string serializedString)
        {
            this.SchedulerArguments = new SchedulerArguments();
            this.SchedulerArguments.Deserialize(serializedString);
        }

        public string Serialize()
        {
            return this.SchedulerArguments.Serialize();
        }
    }
}
