using System;
using System.Collections.Generic;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// A named weekly schedule: the hours of each day in which its jobs may run.
    /// </summary>
    [Serializable]
    public class ScheduleInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<DayOfWeek, List<DayAccessInfo>> AllTimeSlots { get; set; } = new Dictionary<DayOfWeek, List<DayAccessInfo>>();
    }
}
