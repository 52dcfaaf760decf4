/*
 * CompareTo orders versions field by field, and Equals, the operators and the hash all rest on it,
 * so versions with the same three numbers are interchangeable. JSON deserialization goes through
 * the three-argument constructor.
 */
using System;
using Newtonsoft.Json;

namespace DragonPop {
  /// <summary>
  /// A client version, major.minor.patch, compared and hashed by value. It is saved with the
  /// userdata so that older data can be migrated.
  /// </summary>
  public class Version : IEquatable<Version>, IComparable<Version> {

    private static readonly Version clientVersion = new Version(0, 0, 1);

    public static Version ClientVersion {
      get { return clientVersion; }
    }

    public readonly int major;
    public readonly int minor;
    public readonly int patch;

    [JsonConstructor]
    public Version(int major, int minor, int patch) {
      this.major = major;
      this.minor = minor;
      this.patch = patch;
    }

    public Version(Version version) : this(version.major, version.minor, version.patch) {
    }

    public int CompareTo(Version other) {
      // Any version sorts after null, so null comes first in an ordering.
      if (other == null) {
        return 1;
      }
      if (major != other.major) {
        return major.CompareTo(other.major);
      }
      if (minor != other.minor) {
        return minor.CompareTo(other.minor);
      }
      return patch.CompareTo(other.patch);
    }

    public bool Equals(Version other) {
      return CompareTo(other) == 0;
    }

    public override bool Equals(object other) {
      return Equals(other as Version);
    }

    public override int GetHashCode() {
      // Multiplying by 397 keeps the fields apart: 1.2.3 hashes to (1*397+2)*397+3 = 158406, while
      // 3.2.1 hashes to 473622.
      return (major * 397 + minor) * 397 + patch;
    }

    public static bool operator <(Version a, Version b) {
      // CompareTo is called on the left operand, so it must not be null; a null right operand
      // counts as smaller.
      return a.CompareTo(b) < 0;
    }

    public static bool operator >(Version a, Version b) {
      return a.CompareTo(b) > 0;
    }

    public static bool operator ==(Version a, Version b) {
      // Both sides are checked by reference so this operator does not call itself; a null on the
      // left equals only null.
      return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
    }

    public static bool operator !=(Version a, Version b) {
      return !(a == b);
    }

    public override string ToString() {
      return string.Format("{0}.{1}.{2}", major, minor, patch);
    }
  }

}
