/*
 * Adult dragon that fidgets at random while idle from Setup on. Win and Lose stop the fidgeting,
 * trigger the matching animation, and finish once the animator reaches win-idle or lose-idle.
 */
using System;
using System.Collections;
using UnityEngine;

namespace DragonPop {

public class Dragon : Character {
  public int          numFidgets = 4;

  private string      winState = "win";
  private string      loseState = "lose";
  private string      winEndState = "win-idle";
  private string      loseEndState  = "lose-idle";
  private string      idleState = "idle";
  private string      fidgetParameter   = "fidget";

  private Vector2     fidgetDelay = new Vector2(2.0f, 4.0f);

  private IRoutine    idleRoutine;

  public override void Setup() {
    base.Setup();
    Idle();
  }

  public void Idle() {
    if (Coroutines != null) {
      idleRoutine = Coroutines.Add(DoIdle());
    }
  }

  public IEnumerator DoIdle() {
    while (true) {
      yield return new WaitForTime(UnityEngine.Random.Range(fidgetDelay.x, fidgetDelay.y));

      // Fidgets are numbered 1 to numFidgets; the integer Range excludes its max.
      var fidget = UnityEngine.Random.Range(1, numFidgets + 1);
      SetInteger(fidgetParameter, fidget);
      yield return Actions.WaitForStateExit(gameObject, idleState);
      // Clearing the parameter once idle is left keeps the same fidget from replaying when idle is
      // reached again.
      SetInteger(fidgetParameter, 0);
      yield return Actions.WaitForState(gameObject, idleState);
    }
  }

  public IEnumerator Win() {
    if (idleRoutine != null) idleRoutine.Kill();
    Trigger(winState);
    // Callers resume when the animator reaches winEndState, not when winState starts.
    yield return Actions.WaitForState(gameObject, winEndState);
  }

  public IEnumerator Lose() {
    if (idleRoutine != null) idleRoutine.Kill();
    Trigger(loseState);
    yield return Actions.WaitForState(gameObject, loseEndState);
  }
}

}
