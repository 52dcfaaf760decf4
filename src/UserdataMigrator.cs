using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace DragonPop {
  public class UserdataMigrationException : Exception {

    public UserdataMigrationException(string message) : base(message) {
    }

  }

  /// <summary>
  /// Brings saved userdata JSON up to Version.ClientVersion by chaining steps, each keyed by the
  /// version it starts from. A step may edit the JObject in place and returns the version it
  /// produces, which picks the next step.
  /// </summary>
  public class UserdataMigrator {

    private Dictionary<Version, Func<JObject, Version>> migrations = new Dictionary<Version, Func<JObject, Version>>();

    public UserdataMigrator() {
      PopulateMigrations();
    }

    private void PopulateMigrations() {
      // The only registered step takes 0.0.0 to 0.0.1 and leaves the data as it is.
      EmptyMigration(new Version(0, 0, 0), new Version(0, 0, 1));
    }

    private void EmptyMigration(Version oldVersion, Version newVersion) {
      // Dictionary.Add throws if two steps share a starting version.
      migrations.Add(oldVersion, (userdata) => (newVersion));
    }

    public void Migrate(JObject userdata, Version version) {
      Version migratedVersion = version;
      // Each step must return a higher version for the loop to advance. Example: stored 0.0.0 with
      // client 0.0.1 runs one step; with client 0.0.2 the loop reaches 0.0.1, finds no step and
      // throws. Data already at or above the client version is left alone.
      while (migratedVersion < Version.ClientVersion) {
        if (migrations.ContainsKey(migratedVersion)) {
          migratedVersion = migrations[migratedVersion](userdata);
        }
        else {
          throw new UserdataMigrationException(string.Format("Missing userdata migration for client version '{0}'!", migratedVersion));
        }
      }
    }

  }

}
