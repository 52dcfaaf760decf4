using System.Collections.Generic;

namespace DragonPop {
  /// <summary>
  /// Player save data grouped into audio, purchases, lives and per-level progress. A fresh instance
  /// starts with both volumes at 1, 50 gems, 5 lives and no level entries.
  /// </summary>
  public class Userdata {

    public class Audio {
      public float musicVolume = 1.0f;
      public float soundVolume = 1.0f;
    }

    public class Purchases {
      public int gems = 50;
    }

    public class Lives {
      public long lastTimestamp;
      public int lives = 5;
    }

    public class Level {
      public int stars;
      public int score;
    }

    public class Levels {
      /// <summary>
      /// Progress keyed by level name; a level that has never been played has no entry.
      /// </summary>
      public Dictionary<string, Level> levels = new Dictionary<string, Level>();
    }

    public Audio audio = new Audio();
    public Purchases purchases = new Purchases();
    public Lives lives = new Lives();
    public Levels levels = new Levels();

  }

}
