/*
 * Egg that hatches once the score reaches starsToHatch stars. On hatching it announces an EggHatch
 * scripted event with its transform, spawns a particle effect in its place that is destroyed after
 * explosionTime seconds, and destroys itself.
 */
using System.Collections;
using UnityEngine;
using Messages;

namespace DragonPop {
using Larva;

public class Egg : MessageBehaviour {
  public int starsToHatch;
  public GameObject particles;
  public float explosionTime = 4.0f;

  private bool hatched;

  [Inject]
  public Coroutines Coroutines { get; set; }

  [Message]
  public void OnScoringChanged(ScoringChangedMessage _message) {
    var message = new GetScoreStateMessage();
    SendMessage(message);

    // The hatched flag keeps a later score change from starting a second hatch.
    if (message.state.stars >= starsToHatch && !hatched) {
      Hatch();
    }
  }

  public void Hatch() {
    if (Coroutines != null) {
      Coroutines.Add(DoHatch());
    }
  }

  public IEnumerator DoHatch() {
    hatched = true;

    if (Messages != null) {
      Messages.SendMessage(new ScriptedEventMessage(ScriptedEvent.EggHatch, gameObject.transform));
    }

    if (particles != null) {
      var o = Instantiate(particles) as GameObject;

      // The effect is parented to the egg's parent, so it outlives the egg that is destroyed
      // below.
      o.transform.parent = transform.parent;
      o.transform.position = transform.position;
      Utility.SetLayerRecursivelyIfDefault(o, gameObject.layer);

      Destroy(o, explosionTime);
    }

    Destroy(gameObject);

    yield break;
  }
}

}
