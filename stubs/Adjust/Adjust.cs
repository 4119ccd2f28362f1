// Stand-in for the Adjust SDK (com.adjust.sdk: Adjust, AdjustEvent, AdjustConfig): keeps the events it is given in a list;
// sends nothing.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }
    public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        public readonly string appToken;
        public readonly AdjustEnvironment environment;
        public AdjustConfig(string appToken, AdjustEnvironment environment) { this.appToken = appToken; this.environment = environment; }
    }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;

        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
        public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
        public override string ToString() => eventToken + (revenue.HasValue ? " " + revenue + " " + currency : "");
    }

    public class Adjust
    {
        /// <summary>Stand-in only: the events tracked so far, in order.</summary>
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();
        public static AdjustConfig Config { get; private set; }
        public static bool Enabled { get; private set; } = true;
        public static void trackEvent(AdjustEvent adjustEvent) { if (adjustEvent != null && Enabled) lock (TrackedEvents) TrackedEvents.Add(adjustEvent); }
    }
}
