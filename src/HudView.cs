using UnityEngine;
using System.Collections;

using Larva;
using Messages;

namespace DragonPop {

  /// <summary>
  /// In-level HUD. It shows shots remaining in a label that follows the gun on screen, and it runs
  /// the pause, gem store, buy bubbles and end-of-level modal flows. Game events arrive as
  /// [Message] handlers. Each flow is a coroutine on Coroutines that opens a modal through
  /// ShowModal, waits for it to close and then acts on its Result. Win, loss and quit all end by
  /// moving to the map meta scene of the level's habitat. The levelState taken from the injected
  /// Settings supplies level, stored score and habitat.
  /// </summary>
  public class HudView : DragonPopView {

    public class Settings {
      public LevelController.LevelState levelState;
    }

    /// <summary>
    /// Copied from Defaults in Setup. If no Settings is injected it stays null: end modals then get
    /// no level or high score, and TransitionToMap does nothing.
    /// </summary>
    private LevelController.LevelState levelState = null;

    // serialized
    public GameObject shotsRemaining;
    public UILabel shotsRemainingLabel;
    public UIButton pauseButton;
    public GemsButton gemsButton;

    public GameObject optionsView;
    public GameObject winView;
    public GameObject gemsView;
    public GameObject buyBubblesView;
    public GameObject lossView;

    /// <summary>
    /// Name of the MetaSceneData that TransitionToMap moves to.
    /// </summary>
    [Data(typeof(MetaSceneData))]
    public string mapMetaScene;

    [Inject]
    public Settings Defaults {
      get;
      set;
    }

    [Inject]
    public Level Level {
      get;
      set;
    }

    [Inject]
    public Purchases.PurchasesController PurchasesController {
      get;
      set;
    }

    // transient
    private GameController gameController;

    public override void Setup() {
      base.Setup();

      if (pauseButton != null) {
        pauseButton.onClick.Add(new EventDelegate(OnPauseClicked));
      }

      if (gemsButton != null && gemsButton.Button != null) {
        gemsButton.Button.onClick.Add(new EventDelegate(OnGemsClicked));
      }

      if (Defaults != null) {
        levelState = Defaults.levelState;
      }

      if (Level != null) {
        gameController = Level.GameController;
      }

      FollowObject followObject = (shotsRemaining == null) ? null : shotsRemaining.GetComponent<FollowObject>();
      if (followObject != null && Level != null) {
        FollowObject.Settings settings = new FollowObject.Settings();
        // Level and Gun are checked on every call, since the lambda runs later; returning null
        // when either is gone.
        settings.getPosition = () => {
          return (Level == null || Level.Gun == null) ? null : new Vector3?(Level.Gun.ShotsRemainingPosition);
        };
        settings.gameCamera = Level.GameCamera;
        settings.uiCamera = UICamera;
        followObject.Refresh(settings);
      }

      // Fills the shots label once at start; the handler ignores its message argument.
      OnGameChanged(new GameChangedMessage());
    }

    // message handlers

    [Message]
    public void OnApplicationChanged(ApplicationChangedMessage message) {
      // Suspending the app while no modal is open brings up the pause menu. An open modal already
      // covers the game, so nothing more is done then.
      if (message.state == ApplicationController.State.Suspend && ModalsCount <= 0) {
        OnPauseClicked();
      }
    }

    [Message]
    public void OnGameChanged(GameChangedMessage _message) {
      GetGameStateMessage message = new GetGameStateMessage();
      SendMessage(message);

      if (shotsRemainingLabel != null) {
        shotsRemainingLabel.text = message.state.visualShotsRemaining.ToString();
      }
    }

    [Message]
    public void OnGamePossiblyOver(GamePossiblyOverMessage message) {
      if (Coroutines != null) {
        // Every possibly-over message starts its own BuyBubbles flow.
        Coroutines.Add(BuyBubbles());
      }
    }

    private void OnGemsClicked() {
      if (Coroutines != null) {
        Coroutines.Add(OnGems());
      }
    }

    private IEnumerator OnGems() {
      // The gems button opens the store only when purchases are possible and the game can
      // currently pause.
      if (PurchasesController == null || !PurchasesController.CanMakePurchases) { yield break; }
      if (gameController == null || !gameController.CanPause) { yield break; }

      WaitForModal routine = ShowModal(gemsView, null);
      yield return routine;
    }

    /// <summary>
    /// Same as OnGems without the CanPause check; BuyBubbles calls it in the middle of its own
    /// flow.
    /// </summary>
    private IEnumerator BuyGems() {
      if (PurchasesController == null || !PurchasesController.CanMakePurchases) { yield break; }

      WaitForModal routine = ShowModal(gemsView, null);
      yield return routine;
    }

    private IEnumerator BuyBubbles() {
      if (gameController == null || PurchasesController == null) { yield break; }

      BuyBubblesView.Settings settings = new BuyBubblesView.Settings();
      settings.gems = PurchasesController.Gems;
      settings.bubbles = PurchasesController.BubblesAwarded;
      settings.cost = PurchasesController.BubblesCost;

      WaitForModal routine = ShowModal(buyBubblesView, settings);
      yield return routine;

      // Modal is null when ShowModal gave up early, for example during another modal's animation.
      // The flow then ends without buying or conceding.
      BuyBubblesView view = routine.Modal as BuyBubblesView;
      // fail
      if (view == null) { yield break; }

      if (view.Result == ModalResult.Ok) {
        if (PurchasesController.CanBuyBubbles) {
          PurchasesController.BuyBubbles();
        }
        else {
          // The gem count taken before the store opens is compared after it closes; any rise means
          // a purchase went through, and the offer is shown again. Example: 10 gems with a cost of
          // 20 opens the store; buying 50 makes 60 > 10, so BuyBubbles repeats; leaving with 10
          // concedes.
          int gems = PurchasesController.Gems;

          yield return BuyGems();

          if (PurchasesController.Gems > gems) {
            yield return BuyBubbles();
          }
          else {
            gameController.Concede();
          }
        }
      }
      else {
        // Cancel, or any result other than Ok, concedes the level.
        gameController.Concede();
      }
    }

    [Message]
    public void OnGameOver(GameOverMessage _message) {
      // fail
      if (Coroutines == null) { return; }

      if (PauseController != null) {
        // The game is paused before any end-of-level modal opens.
        PauseController.Increment();
      }

      GetGameStateMessage message = new GetGameStateMessage();
      SendMessage(message);

      // Any state other than these three starts no flow.
      switch (message.state.state) {
        case GameController.LevelState.Won:
          Coroutines.Add(OnWin());
          break;

        case GameController.LevelState.Quit:
          // A quit shows the loss modal only when it cost a life; otherwise it goes straight to
          // the map.
          Coroutines.Add(OnQuit(message.state.lostLife));
          break;

        case GameController.LevelState.Lost:
          Coroutines.Add(OnLoss());
          break;
      }
    }

    private IEnumerator OnWin() {
      GetScoreStateMessage message = new GetScoreStateMessage();
      SendMessage(message);

      WinView.Settings settings = new WinView.Settings();

      settings.score = message.state.score;
      settings.stars = message.state.stars;

      if (levelState != null) {
        settings.level = levelState.level;
        // The high score is the larger of the stored score and this run. Example: stored 12000 and
        // scored 9500 give 12000.
        settings.highScore = Mathf.Max(levelState.score, message.state.score);
      }

      WaitForModal routine = ShowModal(winView, settings);
      yield return routine;

      TransitionToMap();
    }

    private IEnumerator OnQuit(bool lostLife) {
      if (lostLife) {
        LossView.Settings settings = new LossView.Settings();
        if (levelState != null) {
          settings.level = levelState.level;
        }

        WaitForModal routine = ShowModal(lossView, settings);
        yield return routine;
      }

      TransitionToMap();
    }

    private IEnumerator OnLoss() {
      LossView.Settings settings = new LossView.Settings();
      if (levelState != null) {
        settings.level = levelState.level;
      }

      WaitForModal routine = ShowModal(lossView, settings);
      yield return routine;

      TransitionToMap();
    }

    private void OnPauseClicked() {
      if (Coroutines != null) {
        Coroutines.Add(OnPause());
      }
    }

    private IEnumerator OnPause() {
      if (gameController == null || !gameController.CanPause) { yield break; }

      OptionsView.Settings settings = new OptionsView.Settings();
      settings.title = "PAUSED";
      settings.quit = "QUIT";

      WaitForModal routine = ShowModal(optionsView, settings);
      yield return routine;

      OptionsView view = routine.Modal as OptionsView;
      // Only Ok from the pause menu quits; any other close just resumes.
      if (view == null || view.Result != ModalResult.Ok) { yield break; }

      gameController.Quit();
    }

    private void TransitionToMap() {
      // Without levelState the HUD stays in the level scene.
      if (levelState == null) { return; }

      MapView.Settings settings = new MapView.Settings();
      settings.habitatName = levelState.habitat;

      TransitionToMetaScene(mapMetaScene, settings);
    }

  }

}
