/*
 * Adapts the FlurryAndroid calls to IAnalyticsProvider; the session starts when the provider is
 * constructed, before any event can be logged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DragonPop.Analytics {
public class FlurryAndroidProvider : IAnalyticsProvider {
  public FlurryAndroidProvider(string apiKey) {
    FlurryAndroid.onStartSession(apiKey, false, false);
  }

  public void SendEvent(string name) {
    FlurryAndroid.logEvent(name);
  }

  public void SendEvent(string name, Dictionary<string, string> attributes) {
    FlurryAndroid.logEvent(name, attributes);
  }

}

}
