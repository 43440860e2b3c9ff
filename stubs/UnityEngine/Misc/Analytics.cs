// Stand-in for Unity's UnityEngine.Analytics: events are recorded (Engine.Recorded) and printed, not sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>
        /// Always Ok, nothing sent; Unity uploads and can report failures.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? string.Empty : string.Join(",", eventData.Select(p => p.Key + "=" + p.Value));
            Engine.Record("[Analytics] " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
