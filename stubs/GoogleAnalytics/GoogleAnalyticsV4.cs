// Stand-in for Google Analytics for Unity (GoogleAnalyticsV4 and its hit builders): keeps the hits it is given in a list;
// sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public enum DebugMode { ERROR, WARNING, INFO, VERBOSE }

    public string androidTrackingCode = "", IOSTrackingCode = "", otherTrackingCode = "";
    public string bundleVersion = "";
    public DebugMode logLevel = DebugMode.WARNING;

    static GoogleAnalyticsV4 current;
    /// <summary>The tracker of the scene; one is made when there is none.</summary>
    public static GoogleAnalyticsV4 instance
    {
        get
        {
            // This stub finds a tracker in the scene on first read, or makes one and keeps it
            // across scene loads; in the Google Analytics plugin instance is a static field set
            // when a tracker wakes, and it stays null when the scene has no tracker.
            if (current == null) current = FindObjectOfType<GoogleAnalyticsV4>();
            if (current == null) { var go = new GameObject("GAv4"); current = go.AddComponent<GoogleAnalyticsV4>(); DontDestroyOnLoad(go); }
            return current;
        }
    }

    /// <summary>Stand-in only: the hits logged so far, in order (one record a Log call).</summary>
    public readonly List<object> Hits = new List<object>();
    public string UserIdOverride { get; private set; }

    /// <summary>
    /// Awake here only records the first tracker; the plugin's Awake also sets up the platform
    /// tracker and keeps its object across scene loads.
    /// </summary>
    protected virtual void Awake() { if (current == null) current = this; }

    void Keep(object hit) { lock (Hits) Hits.Add(hit); }
    public void SetUserIDOverride(string userId) => UserIdOverride = userId;
    public void LogScreen(AppViewHitBuilder builder) => Keep(builder);
    public void LogEvent(EventHitBuilder builder) => Keep(builder);
    public void LogTransaction(TransactionHitBuilder builder) => Keep(builder);
    public void LogItem(ItemHitBuilder builder) => Keep(builder);
    public void LogTiming(TimingHitBuilder builder) => Keep(builder);
}

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    public readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
    public T SetCustomDimension(int index, string value) { customDimensions[index] = value; return (T)this; }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
    public string screenName = "";
    public AppViewHitBuilder SetScreenName(string name) { screenName = name; return this; }
    public override string ToString() => "screen " + screenName;
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public string eventCategory = "", eventAction = "", eventLabel = "";
    public long eventValue;
    public EventHitBuilder SetEventCategory(string v) { eventCategory = v; return this; }
    public EventHitBuilder SetEventAction(string v) { eventAction = v; return this; }
    public EventHitBuilder SetEventLabel(string v) { eventLabel = v; return this; }
    public EventHitBuilder SetEventValue(long v) { eventValue = v; return this; }
    public override string ToString() => "event " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + eventValue;
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    public string transactionID = "", affiliation = "";
    public double revenue, tax, shipping;
    public TransactionHitBuilder SetTransactionID(string v) { transactionID = v; return this; }
    public TransactionHitBuilder SetAffiliation(string v) { affiliation = v; return this; }
    public TransactionHitBuilder SetRevenue(double v) { revenue = v; return this; }
    public TransactionHitBuilder SetTax(double v) { tax = v; return this; }
    public TransactionHitBuilder SetShipping(double v) { shipping = v; return this; }
    public override string ToString() => "transaction " + transactionID + " " + revenue;
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    public string transactionID = "", name = "", SKU = "", category = "";
    public double price;
    public long quantity;
    public ItemHitBuilder SetTransactionID(string v) { transactionID = v; return this; }
    public ItemHitBuilder SetName(string v) { name = v; return this; }
    public ItemHitBuilder SetSKU(string v) { SKU = v; return this; }
    public ItemHitBuilder SetPrice(double v) { price = v; return this; }
    public ItemHitBuilder SetQuantity(long v) { quantity = v; return this; }
    public override string ToString() => "item " + transactionID + " " + name + " " + price + "x" + quantity;
}

public class TimingHitBuilder : HitBuilder<TimingHitBuilder>
{
    public string timingCategory = "", timingName = "", timingLabel = "";
    public long timingInterval;
    public TimingHitBuilder SetTimingCategory(string v) { timingCategory = v; return this; }
    public TimingHitBuilder SetTimingInterval(long v) { timingInterval = v; return this; }
    public TimingHitBuilder SetTimingName(string v) { timingName = v; return this; }
    public TimingHitBuilder SetTimingLabel(string v) { timingLabel = v; return this; }
    public override string ToString() => "timing " + timingCategory + "/" + timingName + "/" + timingLabel + " " + timingInterval;
}
