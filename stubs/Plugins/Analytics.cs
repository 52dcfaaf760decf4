// Stand-in for the Flurry and Localytics Android plug-ins (analytics services): sessions and events
// are written to the console.
using System;
using System.Collections.Generic;

public static class FlurryAndroid
{
    /// <summary>
    /// Both flags are ignored and only the key is printed, where the real plug-in starts a session
    /// with the analytics service.
    /// </summary>
    public static void onStartSession(string apiKey, bool enableTestAds, bool enableLogging)
    {
        Console.WriteLine("[flurry] session " + apiKey);
    }

    public static void logEvent(string eventName)
    {
        Console.WriteLine("[flurry] event " + eventName);
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        Console.WriteLine("[flurry] event " + eventName + " " + Attributes.Format(parameters));
    }
}

public static class LocalyticsAndroid
{
    public static void startSession(string apiKey)
    {
        Console.WriteLine("[localytics] session " + apiKey);
    }

    public static void startSession(string apiKey, string[] customDimensions)
    {
        Console.WriteLine("[localytics] session " + apiKey + " [" + string.Join(", ", customDimensions ?? new string[0]) + "]");
    }

    public static void tagEvent(string eventName)
    {
        Console.WriteLine("[localytics] event " + eventName);
    }

    public static void tagEventWithAttributes(string eventName, Dictionary<string, string> attributes)
    {
        Console.WriteLine("[localytics] event " + eventName + " " + Attributes.Format(attributes));
    }
}

static class Attributes
{
    /// <summary>
    /// {a=1, b=2}, in the dictionary's order.
    /// </summary>
    internal static string Format(Dictionary<string, string> attributes)
    {
        var parts = new List<string>();
        if (attributes != null)
        {
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
        }
        return "{" + string.Join(", ", parts) + "}";
    }
}
