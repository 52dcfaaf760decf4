using UnityEngine;

namespace DragonPop {
using Larva;

/// <summary>
/// Base for animated characters; Trigger and SetInteger fetch the Animator on each call and do
/// nothing when the object has none.
/// </summary>
public class Character : MessageBehaviour {
  [Inject]
  public Coroutines Coroutines { get; set; }

  protected void Trigger(string name) {
    var animator = gameObject.GetComponent<Animator>();
    if (animator != null) animator.SetTrigger(name);
  }

  protected void SetInteger(string name, int value) {
    var animator = gameObject.GetComponent<Animator>();
    if (animator != null) animator.SetInteger(name, value);
  }
}

}
