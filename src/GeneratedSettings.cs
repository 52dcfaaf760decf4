/*
 * Settings read by Build through reflection; IsReleaseCandidate here is true.
 */
namespace DragonPop {
public class GeneratedSettings {
  public static bool IsReleaseCandidate {
    get { return true; }
  }
}

}
