using System;
using Newtonsoft.Json.Linq;

namespace DragonPop {

  /// <summary>
  /// Saved form of the userdata: the client version that wrote it, plus the userdata kept as raw
  /// JSON text. UserdataMigrator works on a JObject together with that version.
  /// </summary>
  public class StoredUserdata {

    public Version ClientVersion {
      get;
      set;
    }

    public JRaw Userdata {
      get;
      set;
    }

  }

}
