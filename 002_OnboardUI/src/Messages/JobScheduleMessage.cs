/*
 * Carries no data of its own: its type alone is the signal.
 */
namespace Onboard.UI.Messages
{
    public class JobScheduleMessage: BaseMessage
    {
    }
}
