/*
 * Exposes build flags and fixed addresses. IsReleaseCandidate is read only once, in the static
 * constructor, from the GeneratedSettings type through reflection.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace DragonPop {
public static class Build {
  // Allows referencing generated project settings
  private static readonly Type  settings;

  private static readonly bool  isReleaseCandidate = false;

  static Build() {
    // Type.GetType with this unqualified name searches the calling assembly; if the type is
    // absent, settings stays null and every flag takes its default.
    settings = Type.GetType("DragonPop.GeneratedSettings");

    isReleaseCandidate = GetBoolean("IsReleaseCandidate", false);
 }

  private static PropertyInfo GetProperty(string name) {
    return settings == null ? null : settings.GetProperty(name);
  }

  private static bool GetBoolean(string name, bool defaultValue) {
    var property = GetProperty(name);
    var method = property == null ? null : property.GetGetMethod();
    // Only a static getter is invoked, and any value that is not a bool yields defaultValue.
    var value = (method == null || !method.IsStatic) ? null : method.Invoke(null, null);

    return value is bool ? (bool) value : defaultValue;
  }

  public static bool IsReleaseCandidate {
    get { return isReleaseCandidate; }
  }

  public static string PrivacyPolicyUrl {
    get { return "http://www.gamestudio.example/help/privacy-policy-3/"; }
  }

  public static string RatingsUrl {
    get { return "https://play.google.com/store/apps/details?id=com.example.bubblegame"; }
  }
}

}
