/*
 * Fans each analytics event out to every registered provider, so callers send an event once and
 * each backend gets a copy.
 */
using System.Collections.Generic;

namespace DragonPop.Analytics {

public class Analytics {
  /// <summary>
  /// A set, so adding the same provider twice still sends each event to it only once.
  /// </summary>
  private HashSet<IAnalyticsProvider> providers = new HashSet<IAnalyticsProvider>();

  public Analytics() {
  }

  public void Add(IAnalyticsProvider provider) {
    if (provider != null) providers.Add(provider);
  }

  public void Remove(IAnalyticsProvider provider) {
    if (provider != null) providers.Remove(provider);
  }

  public void SendEvent(string name) {
    foreach (var provider in providers) provider.SendEvent(name);
  }

  public void SendEvent(string name, Dictionary<string, string> attributes) {
    foreach (var provider in providers) provider.SendEvent(name, attributes);
  }
}

}
