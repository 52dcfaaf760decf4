/*
 * Sends named analytics events, optionally with string key-value attributes.
 */
using System.Collections.Generic;

namespace DragonPop.Analytics {
public interface IAnalyticsProvider {
  void SendEvent(string name);
  void SendEvent(string name, Dictionary<string, string> attributes);
}

}
