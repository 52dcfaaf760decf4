/*
 * Base for behaviours that answer messages with sounds; each helper forwards to the injected
 * AudioController and does nothing while none is injected.
 */
using Larva;
using UnityEngine;

namespace DragonPop {

public class AudioResponder : MessageBehaviour {
  [Inject]
  public AudioController AudioController { get; set; }

  protected void PlaySound(string name) {
    if (AudioController != null) AudioController.PlaySound(name);
  }

  protected void PlaySound(string name, Vector3 position) {
    if (AudioController != null) AudioController.PlaySound(name, position);
  }

  protected void PlaySound(string name, Transform transform) {
    if (AudioController != null) AudioController.PlaySound(name, transform);
  }
}

}
