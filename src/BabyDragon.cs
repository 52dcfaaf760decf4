/*
 * Baby dragon that stays invisible until the score reaches starsToHatch stars, then plays its
 * hatch animation and fidgets at random while idle. Win and Lose stop the fidgeting, wait for any
 * hatch still playing, and then run the matching animation.
 */
using System;
using System.Collections;
using UnityEngine;
using Messages;

namespace DragonPop {

public class BabyDragon : Character {
  public int          starsToHatch;

  public int          numFidgets = 2;
  private string      hatchState = "hatch";
  private string      idleState = "idle";
  private string      winState = "win";
  private string      loseState = "lose";
  private string      fidgetParameter = "fidget";

  private Vector2     fidgetDelay = new Vector2(2.0f, 4.0f);

  private IRoutine    idleRoutine;
  private IRoutine    hatchRoutine;

  private bool        hatched;

  private Vector3     oldScale;

  /// <summary>
  /// Remembers the authored scale and shrinks the dragon to zero, so it stays hidden until DoHatch
  /// restores that scale.
  /// </summary>
  public override void Setup() {
    base.Setup();
    oldScale = transform.localScale;
    transform.localScale = Vector3.zero;
  }

  [Message]
  public void OnScoringChanged(ScoringChangedMessage _message) {
    // The score is requested by message and read from message.state right after sending; the
    // hatched flag keeps later score changes from hatching it again.
    var message = new GetScoreStateMessage();
    SendMessage(message);

    if (message.state.stars >= starsToHatch && !hatched) {
      Hatch();
    }
  }

  public void Hatch() {
    if (Coroutines != null) {
      hatchRoutine = Coroutines.Add(DoHatch());
    }
  }

  public IEnumerator DoHatch() {
    hatched = true;
    transform.localScale = oldScale;
    Trigger(hatchState);
    yield return Actions.WaitForState(gameObject, idleState);
    Idle();
  }

  public void Idle() {
    if (Coroutines != null) {
      idleRoutine = Coroutines.Add(DoIdle());
    }
  }

  /// <summary>
  /// Each loop waits a random 2 to 4 seconds (fidgetDelay), picks a fidget, then waits for the
  /// animator to leave idle and come back to it.
  /// </summary>
  public IEnumerator DoIdle() {
    while (true) {
      yield return new WaitForTime(UnityEngine.Random.Range(fidgetDelay.x, fidgetDelay.y));

      // Fidgets are numbered 1 to numFidgets; the integer Range excludes its max.
      var fidget = UnityEngine.Random.Range(1, numFidgets + 1);
      SetInteger(fidgetParameter, fidget);
      yield return Actions.WaitForStateExit(gameObject, idleState);
      // Resetting the parameter to 0 once idle is left keeps the same fidget from starting again
      // when idle returns.
      SetInteger(fidgetParameter, 0);
      yield return Actions.WaitForState(gameObject, idleState);
    }
  }

  public IEnumerator Win() {
    if (idleRoutine != null) idleRoutine.Kill();
    if (hatchRoutine != null) yield return hatchRoutine;
    Trigger(winState);
    yield return Actions.WaitForState(gameObject, winState);
  }

  public IEnumerator Lose() {
    if (idleRoutine != null) idleRoutine.Kill();
    if (hatchRoutine != null) yield return hatchRoutine;
    Trigger(loseState);
    yield return Actions.WaitForState(gameObject, loseState);
  }
}

}
