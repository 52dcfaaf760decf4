using UnityEngine;

using Larva;

namespace DragonPop {
  /// <summary>
  /// Common base of the game's views; it declares nothing beyond MessageContext.
  /// </summary>
  public class View : MessageContext {
  }

}
