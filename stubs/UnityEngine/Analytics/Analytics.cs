// Stand-in for UnityEngine.Analytics (Unity Analytics), written from the callers in src/.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    // Nothing is sent: what the game reports is kept in the public static lists below for tests.
    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        public static string userId { get; private set; }
        public static readonly List<(string productId, decimal amount, string currency)> transactions = new List<(string, decimal, string)>();
        public static readonly List<(string name, Dictionary<string, object> data)> customEvents = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult SetUserId(string userId)
        {
            Analytics.userId = userId;
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            transactions.Add((productId, amount, currency));
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            // Unity checks an event's parameter count and size and can answer TooManyItems or
            // SizeLimitReached; this stub records any event and answers Ok unless disabled.
            customEvents.Add((customEventName, eventData == null ? null : new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }
}
