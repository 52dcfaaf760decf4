using UnityEngine;

namespace DragonPop {
using Larva;

/// <summary>
/// Context that creates one Coroutines component in MapBindings and binds it, so the objects it
/// holds can have it injected.
/// </summary>
public class Background : MessageContext {
  public Coroutines Coroutines { get; set; }

  public override void MapBindings() {
    base.MapBindings();
    Coroutines = gameObject.AddComponent<Coroutines>();
    Bind<Coroutines>(Coroutines);
  }
}

}
