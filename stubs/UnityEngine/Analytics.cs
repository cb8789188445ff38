// Stand-in for UnityEngine.Analytics (Unity can't run here): only what the project calls. Events
// are printed to the Host's output and kept in Host.AnalyticsEvents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        /// <summary>
        /// Prints "Analytics: NAME (key: value, ...)" and keeps a copy of the parameters.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>());
            Host.AnalyticsEvents.Add((customEventName, data));
            string details = string.Join(", ", data.Select(p => p.Key + ": " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Host.Write("Analytics: " + customEventName + (data.Count == 0 ? "" : " (" + details + ")"));
            return AnalyticsResult.Ok;
        }
    }
}
