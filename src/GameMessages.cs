/*
 * Declares the message types sent over the game's MessageBus: bare notifications, notifications
 * that carry values, and request messages. Every payload field is readonly and set once, so a
 * receiver cannot replace it. A receiver can still change a list or state object that a field
 * refers to. The bus picks handlers by parameter type, so a handler that takes Message receives
 * every one of these.
 */
using System.Collections.Generic;
using Messages;

namespace DragonPop
{
    // The game's messages. Requests (Get...StateMessage) carry a fresh state object that their
    // handler fills during the send; the sender reads it afterwards.

    public class ApplicationChangedMessage : Message
    {
        /// <summary>
        /// Receivers read the state from the message instead of asking ApplicationController during
        /// the send.
        /// </summary>
        public readonly ApplicationController.State state;

        public ApplicationChangedMessage(ApplicationController.State state)
        {
            this.state = state;
        }
    }

    public class MetaSceneTransitionMessage : Message
    {
    }

    public class MusicVolumeChangedMessage : Message
    {
        /// <summary>
        /// The value is kept exactly as sent. Nothing here clamps or scales it, so sender and
        /// receivers must agree on its range.
        /// </summary>
        public readonly float value;

        public MusicVolumeChangedMessage(float value)
        {
            this.value = value;
        }
    }

    public class SoundVolumeChangedMessage : Message
    {
        public readonly float value;

        public SoundVolumeChangedMessage(float value)
        {
            this.value = value;
        }
    }

    public class GetAudioStateMessage : Message
    {
        /// <summary>
        /// The initializer runs for each message instance, so two requests never share a state
        /// object. Reusing one message for a second send would leave the first handler's values in
        /// place, because nothing resets them.
        /// </summary>
        public readonly AudioController.AudioState state = new AudioController.AudioState();
    }

    public class GetGameStateMessage : Message
    {
        public readonly GameController.GameState state = new GameController.GameState();
    }

    public class GetScoreStateMessage : Message
    {
        public readonly ScoreController.ScoreState state = new ScoreController.ScoreState();
    }

    public class GetLivesStateMessage : Message
    {
        public readonly LivesController.LivesState state = new LivesController.LivesState();
    }

    public class GetPurchasesStateMessage : Message
    {
        public readonly Purchases.PurchasesController.PurchasesState state = new Purchases.PurchasesController.PurchasesState();
    }

    public class LivesChangedMessage : Message
    {
    }

    public class LivesRefilledMessage : Message
    {
        /// <summary>
        /// Stored as given; a zero or negative count is not rejected here.
        /// </summary>
        public readonly int refilled;

        public LivesRefilledMessage(int refilled)
        {
            this.refilled = refilled;
        }
    }

    public class PurchasesChangedMessage : Message
    {
    }

    public class BubblesPurchasedMessage : Message
    {
        public readonly int bubbles;

        public BubblesPurchasedMessage(int bubbles)
        {
            this.bubbles = bubbles;
        }
    }

    public class GameChangedMessage : Message
    {
    }

    public class GamePossiblyOverMessage : Message
    {
    }

    public class GameEffectivelyOverMessage : Message
    {
    }

    public class GameOverMessage : Message
    {
    }

    public class PhysicsInitializedMessage : Message
    {
    }

    public class PhysicsResultsMessage : Message
    {
        /// <summary>
        /// The constructor does not check any of the four arguments, so any of them may be null.
        /// </summary>
        public readonly BubbleSystem.Groups oldGroups;
        public readonly BubbleSystem.Groups newGroups;
        public readonly BubbleSystem.Changes changes;
        public readonly BubbleSystem.Changes colorChanges;

        public PhysicsResultsMessage(BubbleSystem.Groups oldGroups, BubbleSystem.Groups newGroups, BubbleSystem.Changes changes, BubbleSystem.Changes colorChanges)
        {
            this.oldGroups = oldGroups;
            this.newGroups = newGroups;
            this.changes = changes;
            this.colorChanges = colorChanges;
        }
    }

    public class BubbleShotMessage : Message
    {
        public readonly Bubble bubble;

        public BubbleShotMessage(Bubble bubble)
        {
            this.bubble = bubble;
        }
    }

    public class BubbleHitWallMessage : Message
    {
        public readonly Bubble bubble;
        public readonly Wall wall;

        public BubbleHitWallMessage(Bubble bubble, Wall wall)
        {
            this.bubble = bubble;
            this.wall = wall;
        }
    }

    public class BubblesPoppedMessage : Message
    {
        /// <summary>
        /// The list is shared by reference with the sender. A receiver that edits it changes what
        /// later receivers and the sender see.
        /// </summary>
        public readonly List<Bubble> bubbles;

        public BubblesPoppedMessage(List<Bubble> bubbles)
        {
            this.bubbles = bubbles;
        }
    }

    public class BubblePointsAwardedMessage : Message
    {
        public readonly bool bonus;
        /// <summary>
        /// This list is shared by reference too. Receivers should treat it as read-only during the
        /// send.
        /// </summary>
        public readonly List<ScoreController.BubblePoints> bubblePoints;

        public BubblePointsAwardedMessage(bool bonus, List<ScoreController.BubblePoints> bubblePoints)
        {
            this.bonus = bonus;
            this.bubblePoints = bubblePoints;
        }
    }

    public class ScoringChangedMessage : Message
    {
    }

    public class PreviewBubblesChangedMessage : Message
    {
    }

    /// <summary>
    /// userdata is what the event is about, such as the transform a sound plays at, or null.
    /// </summary>
    public class ScriptedEventMessage : Message
    {
        public readonly ScriptedEvent name;
        /// <summary>
        /// Receivers must cast userdata to whatever type the sender used for this event; nothing
        /// here checks it.
        /// </summary>
        public readonly object userdata;

        public ScriptedEventMessage(ScriptedEvent name, object userdata)
        {
            this.name = name;
            this.userdata = userdata;
        }
    }
}
