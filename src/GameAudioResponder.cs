/*
 * Turns game messages into sound names for AudioController. Bubble sounds play at the bubble's
 * transform. Game over picks a win or lose sound from the queried game state, and scripted events
 * play at a transform when one is attached. Messages without a matching case stay silent.
 */
using System;
using UnityEngine;
using Messages;

namespace DragonPop {
public class GameAudioResponder : AudioResponder {
  #region Audio Names

  private static readonly string popSound                 = "pop";
  private static readonly string bonusPopSound            = "bonus_pop";
  private static readonly string shootSound               = "shoot";
  private static readonly string bubbleHitWallSound       = "bubble_hit_wall";
  private static readonly string bubbleHitFloatingWallSound = "bubble_hit_floating_wall";
  private static readonly string groupsConnectedSound     = "groups_connected";
  private static readonly string buyBubblesViewSound      = "buy_bubbles_view";
  private static readonly string buyBubblesSound          = "buy_bubbles";
  private static readonly string winSound                 = "win";
  private static readonly string loseSound                = "lose";
  private static readonly string killWallsSound           = "kill_walls";
  private static readonly string eggStampSound            = "egg_stamp";
  private static readonly string eggHatchSound            = "egg_hatch";
  private static readonly string happyDragonsSound        = "happy_dragons";
  private static readonly string sadDragonsSound          = "sad_dragons";
  #endregion

  #region Messages
  [Message]
  public void OnBubblePointsAwarded(BubblePointsAwardedMessage message) {
    // Every bubble in the message gets its own pop, and within one message they are all bonus or
    // all normal.
    var sound = message.bonus ? bonusPopSound : popSound;

    foreach (var entry in message.bubblePoints) {
      PlaySound(sound, entry.bubble.transform);
    }
  }

  [Message]
  public void OnBubbleShot(BubbleShotMessage message) {
    PlaySound(shootSound, message.bubble.transform);
  }

  [Message]
  public void OnBubbleHitWall(BubbleHitWallMessage message) {
    // Only a FloatingWall gets the floating sound; any other wall uses the plain one.
    if (message.wall is FloatingWall) {
      PlaySound(bubbleHitFloatingWallSound, message.bubble.transform);
    }
    else {
      PlaySound(bubbleHitWallSound, message.bubble.transform);
    }
  }

  [Message]
  public void OnPhysicsResults(PhysicsResultsMessage message) {
    // One sound per message when either merge list is non-empty, however many merges there are.
    if (message.changes.Merges.Count > 0 ||
        message.colorChanges.Merges.Count > 0) {
      PlaySound(groupsConnectedSound);
    }
  }

  [Message]
  public void OnGameOver(GameOverMessage _message) {
    // The state is requested by message and read right after sending.
    var request = new GetGameStateMessage();
    SendMessage(request);

    // States other than Won, Quit and Lost play nothing.
    switch (request.state.state) {
      case GameController.LevelState.Won:
        PlaySound(winSound);
        break;
      // Quitting is silent unless it cost a life, in which case the lose sound plays.
      case GameController.LevelState.Quit:
        if (request.state.lostLife) PlaySound(loseSound);
        break;
      case GameController.LevelState.Lost:
        PlaySound(loseSound);
        break;
    }
  }

  [Message]
  public void OnGamePossiblyOver(GamePossiblyOverMessage message) {
    PlaySound(buyBubblesViewSound);
  }

  [Message]
  public void OnBubblesPurchased(BubblesPurchasedMessage message) {
    PlaySound(buyBubblesSound);
  }

  [Message]
  public void OnScriptedEvent(ScriptedEventMessage message) {
    // Egg passes its transform as userdata, so the hatch sound plays at the egg; any other
    // userdata gives a sound with no position.
    Action<string> playSound = (name) => {
      if (message.userdata is Transform) {
        PlaySound(name, message.userdata as Transform);
      }
      else {
        PlaySound(name);
      }
    };

    // Scripted event names without a case here play no sound.
    switch (message.name) {
      case ScriptedEvent.KillWalls:     playSound(killWallsSound); break;
      case ScriptedEvent.EggStamp:      playSound(eggStampSound); break;
      case ScriptedEvent.EggHatch:      playSound(eggHatchSound); break;
      case ScriptedEvent.HappyDragons:  playSound(happyDragonsSound); break;
      case ScriptedEvent.SadDragons:    playSound(sadDragonsSound); break;
    }
  }
  #endregion
}

}
