/*
 * Adapts the LocalyticsAndroid calls to IAnalyticsProvider and starts a session in the
 * constructor, passing the custom dimensions as an array when a list is given.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DragonPop.Analytics {
public class LocalyticsAndroidProvider : IAnalyticsProvider {
  public LocalyticsAndroidProvider(string apiKey, List<string> customDimensions = null) {
    if (customDimensions != null) {
      LocalyticsAndroid.startSession(apiKey, customDimensions.ToArray());
    }
    else {
      LocalyticsAndroid.startSession(apiKey);
    }
  }

  public void SendEvent(string name) {
    LocalyticsAndroid.tagEvent(name);
  }

  public void SendEvent(string name, Dictionary<string, string> attributes) {
    // With null attributes, no event is tagged.
    if (attributes != null) LocalyticsAndroid.tagEventWithAttributes(name, attributes);
  }

}

}
