namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// What the Task Scheduler starts the program with: the schedule whose time slot began.
    /// </summary>
    public class SchedulerArguments
    {
        public string SchedulerId { get; set; }

        public string Serialize()
        {
            return SchedulerId;
        }

        public void Deserialize(string serializedArguments)
        {
            SchedulerId = serializedArguments;
        }
    }
}
