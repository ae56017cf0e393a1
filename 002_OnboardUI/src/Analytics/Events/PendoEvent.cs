/*
 * Base for the event builders. CreateEvent puts SFMT/ in front of a name and copies optional
 * properties as strings, and CreateFullName puts a subclass's BaseName in front of a name.
 */
using Onboard.UI.Extensions;
using MeldaRix.Pendo.Client.Models;
using System.Collections.Generic;

namespace Onboard.UI.Analytics.Events
{
    public abstract class PendoEvent
    {
        protected const string AppPrefix = "SFMT"; // MeldaRix Migration Tool 

        protected TrackEvent CreateEvent(string name, Dictionary<object, object> properties = null)
        {
            var newEvent = new TrackEvent() { EventName = AppPrefix + '/' + name };
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    // Keys and values become strings, so a bool true gives "True" and a null value
                    // stays null; when Properties is null, the entries are dropped.
                    newEvent.Properties?.TryAdd(property.Key.ToString(), property.Value?.ToString());
                }
            }
            return newEvent;
        }

        protected virtual string BaseName { get { return null; } }

        protected string CreateFullName(string name)
        {
            return BaseName.IsNullOrEmpty() ? name : $"{BaseName}/{name}";
        }
    }
}
