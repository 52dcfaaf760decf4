/*
 * Referees a single level: it counts shots, decides when the level is won or possibly lost, and
 * runs the closing sequences. Shot, pop, purchase and physics messages update the counters and
 * call Check. Check moves Playing to Won through GameOver, or to PossiblyLost through a coroutine
 * that waits for the board to settle; a bubble purchase can return PossiblyLost to Playing.
 * DoGameOver plays the win or loss sequence, records completion or takes a life, and then
 * broadcasts GameOverMessage. Other code reads the current state through GetGameStateMessage.
 */
namespace DragonPop
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Messages;
    using Larva;

    public class GameController : MessageBehaviour
    {
        [Inject]
        public Settings Defaults { get; set; }
        [Inject]
        public Coroutines Coroutines { get; set; }
        [Inject]
        public BubbleSystem BubbleSystem { get; set; }
        [Inject]
        public WallSystem WallSystem { get; set; }
        [Inject]
        public LevelController LevelController { get; set; }
        [Inject]
        public LivesController LivesController { get; set; }
        [Inject]
        public PauseController PauseController { get; set; }
        [Inject]
        public DragonsController DragonsController { get; set; }
        [Inject]
        public Gun Gun { get; set; }

        /// <summary>
        /// Injected starting values; Setup copies totalShots into all three shot counters.
        /// </summary>
        public class Settings
        {
            public LevelController.LevelState levelState;
            public int totalShots;
        }

        // always available via messages
        public class GameState
        {
            public LevelController.LevelState levelState;
            public int totalShots;
            public int shotsRemaining;
            /// <summary>
            /// Follows shotsRemaining while Playing, but keeps counting down after a win (see
            /// OnBubbleShot).
            /// </summary>
            public int visualShotsRemaining;
            public LevelState state;
            public int bubblePurchases;
            public bool gameOver;
            /// <summary>
            /// True once the game is over after at least one shot was used.
            /// </summary>
            public bool lostLife;
        }

        public enum LevelState
        {
            Playing,            // active, controlling the game
            Won,                // won, on scoring and skulking
            PossiblyLost,       // temporarily out of shots, waiting to see if any walls can drop
            Lost,               // lost, conceding
            Quit                // quit without conceding
        }

        LevelController.LevelState levelState;
        int totalShots;
        int shotsRemaining;
        int visualShotsRemaining;
        LevelState state;
        int bubblePurchases;
        /// <summary>
        /// Handle of the running DoPossiblyLost coroutine, kept so that a purchase or a game over
        /// can stop it.
        /// </summary>
        IRoutine possiblyLostRoutine;
        /// <summary>
        /// Handshake flag: DoPossiblyLost raises it, then waits until OnPhysicsResults has popped
        /// the leftover groups and cleared it.
        /// </summary>
        bool checkFinalGroups;

        public int TotalShots { get { return totalShots; } }
        public int ShotsRemaining { get { return shotsRemaining; } }
        public int VisualShotsRemaining { get { return visualShotsRemaining; } }
        public LevelState State { get { return state; } }
        public int BubblePurchases { get { return bubblePurchases; } }
        /// <summary>
        /// Won, Lost and Quit are terminal; Playing and PossiblyLost are not.
        /// </summary>
        public bool IsGameOver { get { return state == LevelState.Won || state == LevelState.Lost || state == LevelState.Quit; } }
        public bool CanPause { get { return state == LevelState.Playing; } }

        public override void Setup()
        {
            base.Setup();

            // Without Defaults every counter stays zero and levelState stays null, so
            // IsPossiblyLost is already true at the first Check.
            if (Defaults != null)
            {
                levelState = Defaults.levelState;
                totalShots = Defaults.totalShots;
                shotsRemaining = Defaults.totalShots;
                visualShotsRemaining = Defaults.totalShots;
            }
        }

        void KillPossiblyLost()
        {
            if (possiblyLostRoutine != null)
            {
                possiblyLostRoutine.Kill();
                possiblyLostRoutine = null;
            }
        }

        #region Message Handlers

        /// <summary>
        /// Fills the caller's state object in place instead of returning a new one.
        /// </summary>
        [Messages.MessageAttribute]
        public void OnGetGameState(GetGameStateMessage message)
        {
            var state = message.state;

            state.levelState = this.levelState;
            state.totalShots = this.totalShots;
            state.shotsRemaining = this.shotsRemaining;
            state.visualShotsRemaining = this.visualShotsRemaining;
            state.state = this.state;
            state.bubblePurchases = this.bubblePurchases;
            state.gameOver = IsGameOver;
            // Example: after a Quit with totalShots 20 and shotsRemaining 20, lostLife is false,
            // which matches DoGameOver's Quit branch taking no life.
            state.lostLife = IsGameOver && totalShots != shotsRemaining;
        }

        [Messages.MessageAttribute]
        public void OnBubbleShot(BubbleShotMessage message)
        {
            // Only Playing and Won react; a shot in PossiblyLost, Lost or Quit changes nothing.
            switch (state)
            {
                case LevelState.Playing:
                    // Clamped at zero. Example: 1 remaining becomes 0, and Check then starts the
                    // possibly-lost wait unless the board is already empty.
                    shotsRemaining = Mathf.Max(0, shotsRemaining - 1);
                    visualShotsRemaining = shotsRemaining;
                    this.SendMessage(new GameChangedMessage());
                    Check();
                    break;

                case LevelState.Won:
                    // special case: allows capture of the final visual point while already won & playing animations
                    visualShotsRemaining = Mathf.Max(0, visualShotsRemaining - 1);
                    this.SendMessage(new GameChangedMessage());
                    break;
            }
        }

        [Messages.MessageAttribute]
        public void OnBubblesPopped(BubblesPoppedMessage message)
        {
            // A pop may clear the board, so Check can declare a win here even while shots remain.
            Check();
        }

        [Messages.MessageAttribute]
        public void OnBubblesPurchased(BubblesPurchasedMessage message)
        {
            // Purchases count only while the level waits in PossiblyLost; at any other time they
            // are dropped.
            if (state != LevelState.PossiblyLost)
            {
                return; // ignore
            }

            // The wait coroutine is stopped first, otherwise it could still go on to send
            // GamePossiblyOverMessage for a level that is back in play.
            KillPossiblyLost();

            state = LevelState.Playing;
            // Example: 0 remaining plus a purchase of 5 gives 5; totalShots is not changed, so
            // shotsRemaining can end up above it.
            shotsRemaining += message.bubbles;
            visualShotsRemaining = shotsRemaining;
            bubblePurchases++;
            this.SendMessage(new GameChangedMessage());
        }

        [Messages.MessageAttribute]
        public void OnPhysicsResults(PhysicsResultsMessage message)
        {
            // Acts once after DoPossiblyLost raises the flag. It pops every unpinned regular group
            // and every colour group marked Popping, then clears the flag to release the waiting
            // coroutine.
            if (checkFinalGroups)
            {
                // go through and kill float groups
                foreach (var group in message.newGroups.Regular)
                {
                    if (group.Pinned == false)
                    {
                        foreach (var bubble in group.Bubbles)
                        {
                            bubble.Pop();
                        }
                    }
                }
                foreach (var group in message.newGroups.Colors)
                {
                    if (group.Popping == true)
                    {
                        foreach (var bubble in group.Bubbles)
                        {
                            bubble.Pop();
                        }
                    }
                }
                checkFinalGroups = false;
            }
        }

        [Messages.MessageAttribute]
        public void OnApplicationChanged(ApplicationChangedMessage message)
        {
            // Quitting the application mid-level costs a life only when the level is not over and
            // at least one shot was used, the same rule as an in-game Quit.
            if (LivesController != null && message.state == ApplicationController.State.Quit && !IsGameOver && totalShots != shotsRemaining)
            {
                LivesController.ConsumeLife();
            }
        }
        #endregion

        #region Private Implementation

        bool IsPaused()
        {
            return (PauseController == null) ? false : PauseController.Paused;
        }

        bool IsWon()
        {
            // An empty board counts as won; with no BubbleSystem injected the level is never won.
            return (BubbleSystem == null) ? false : (BubbleSystem.GetBubbleCount() <= 0);
        }

        bool IsPossiblyLost()
        {
            return (shotsRemaining <= 0);
        }

        void Check()
        {
            // Only a Playing level is checked. The win test comes first, so clearing the board
            // with the last shot counts as a win rather than a possible loss.
            if (state != LevelState.Playing)
            {
                return;
            }

            if (IsWon())
            {
                GameOver(LevelState.Won);
            }
            else if (IsPossiblyLost())
            {
                PossiblyLost();
            }
        }
        #endregion

        #region State Changing Methods

        void PossiblyLost()
        {
            if (Coroutines != null)
            {
                // The handle is stored so that KillPossiblyLost can stop this coroutine later.
                possiblyLostRoutine = Coroutines.Add(DoPossiblyLost());
            }
        }

        IEnumerator WaitForWin(float delay)
        {
            // Polls once per frame until the board is empty or the delay in seconds runs out,
            // whichever comes first; it decides nothing itself.
            float timer = delay;
            while (timer > 0f && !IsWon())
            {
                timer -= Time.deltaTime;
                yield return null;
            }
        }

        IEnumerator DoPossiblyLost()
        {
            // Entering PossiblyLost stops Check from reacting and opens the window in which bubble
            // purchases are accepted.
            state = LevelState.PossiblyLost;

            // Gives walls and pops already in motion two seconds to clear the board.
            yield return WaitForWin(2f);
            if (!IsWon())
            {
                // Asks OnPhysicsResults to pop the leftover loose groups on the next physics
                // result, waits until it has done so, then gives those pops one more second to
                // empty the board.
                checkFinalGroups = true;
                yield return new WaitForPredicate(delegate {return !checkFinalGroups;});
                yield return WaitForWin(1f); // eh, maybe we can falsely win here, but it's okay if we do
            }

            if (IsWon())
            {
                GameOver(LevelState.Won);
            }
            else
            {
                // Not won: the state stays PossiblyLost and listeners are told; the level leaves
                // this state through a bubble purchase, Concede or Quit.
                this.SendMessage(new GameChangedMessage());
                this.SendMessage(new GamePossiblyOverMessage());
            }
        }

        /// <summary>
        /// Both public ways of giving up go through the same GameOver coroutine; they differ only
        /// in when a life is taken.
        /// </summary>
        public void Concede()
        {
            GameOver(LevelState.Lost);
        }

        public void Quit()
        {
            GameOver(LevelState.Quit);
        }

        /// <summary>
        /// Dropping floating walls and then the gun's bonus shots run as one sequence, in parallel
        /// with the dragons' win routine; the whole sequence ends when both branches finish.
        /// </summary>
        IEnumerator WinSequence()
        {
            // wait for all combo widgets to animate
            yield return new WaitForTime(ComboWidget.AnimationDelay);

            var split = new List<IRoutine>();
            var sequence = new List<IRoutine>();

            if (WallSystem != null && WallSystem.GetFloatingWallCount() > 0)
            {
                sequence.Add(new MethodRoutine(WallSystem.KillFloatingWalls(0.3f)));
                sequence.Add(new WaitForTime(0.2f));            
            }
            if (Gun != null)
            {
                sequence.Add(new MethodRoutine(Gun.BonusShots()));
            }
            // The sequence is added even when it is empty, so the split always has at least one
            // entry.
            split.Add(new WaitForSequence(sequence));

            if (DragonsController != null)
            {
                split.Add(new WaitForExternalRoutine(DragonsController.Win()));
            }

            yield return new WaitForSplit(split);
        }

        IEnumerator LossSequence()
        {
            if (DragonsController != null)
            {
                yield return new WaitForExternalRoutine(DragonsController.Lose());
            }
        }

        /// <summary>
        /// Does nothing without Coroutines; the state itself changes inside DoGameOver, not here.
        /// </summary>
        void GameOver(LevelState state)
        {
            if (Coroutines != null)
            {
                Coroutines.Add(DoGameOver(state));
            }
        }

        IEnumerator DoGameOver(LevelState state)
        {
            // Setting the terminal state first makes Check ignore any pops that happen during the
            // closing animations.
            this.state = state;
            // Stops a pending possibly-lost wait, which would otherwise still act on the level
            // after it is over.
            KillPossiblyLost();

            // anything that needs to stop while going through the game over sequence
            this.SendMessage(new GameEffectivelyOverMessage());

            switch (state)
            {
                case LevelState.Won:
                    yield return WinSequence();
                    // save completion to level controller
                    if(LevelController != null && levelState != null) {
                        // Stars and score are read from whichever handler fills
                        // GetScoreStateMessage, only after WinSequence has finished.
                        var message = new GetScoreStateMessage();
                        this.SendMessage(message);
                        var completionState = new LevelController.CompletionState();
                        completionState.metascene = levelState.metascene;
                        completionState.stars = message.state.stars;
                        completionState.score = message.state.score;
                        LevelController.CompleteLevel(completionState);
                    }
                    break;

                case LevelState.Quit:
                    // Quitting before any shot is free: no life is taken and no loss animation
                    // plays.
                    if (totalShots != shotsRemaining)
                    {
                        if (LivesController != null)
                        {
                            LivesController.ConsumeLife();
                        }
                        yield return LossSequence();
                    }
                    break;

                case LevelState.Lost:
                    // Conceding takes a life whenever LivesController is present, even if no shot
                    // was fired.
                    if (LivesController != null)
                    {
                        LivesController.ConsumeLife();
                    }
                    yield return LossSequence();
                    break;
            }

            // Sent for every outcome, after the closing sequence has finished.
            this.SendMessage(new GameChangedMessage());
            this.SendMessage(new GameOverMessage());
        }

        #endregion
    }
}
