// Stand-in for the analytics client library: the model of one tracked event. The program's own
// PendoAnalyticsServiceStub is the analytics service it hands events to.
using System.Collections.Generic;

namespace MeldaRix.Pendo.Client.Models
{
    public class TrackEvent
    {
        public string EventName { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
