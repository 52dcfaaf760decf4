/*
 * Drives the habitat map screen. Setup wires the back, lives and gems buttons, resolves the
 * habitat named in the injected Settings, titles the screen, refreshes the hearts and level
 * buttons, and one frame later centres on a page. Clicks start coroutines that chain modals: a
 * level needs lives and an Ok from the entry modal, no lives leads to the refill offer, and an
 * unaffordable refill leads to the gems store.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace DragonPop {
	public class MapView : DragonPopView {
		public class Settings {
			public string habitatName;
		}

		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		[Larva.Inject]
		public LevelController LevelController {
			get; set;
		}

		[Larva.Inject]
		public LivesController LivesController {
			get; set;
		}

		[Larva.Inject]
		public Purchases.PurchasesController PurchasesController {
			get; set;
		}

		public UIButton backButton;
		public GameObject livesButton;
		public GemsButton gemsButton;
		public UILabel titleLabel;
		public GameObject mapNodes;
		public List<GameObject> mapPages;
		public PagerWidget pagerWidget;
		public List<GameObject> levelButtons = new List<GameObject>();
		public GameObject buyLivesView;
		public GameObject gemsView;
		public GameObject messageView;
		public GameObject levelEntryView;

		[Data(typeof(MetaSceneData))]
		public string mainMetaScene;

		string habitatName;
		/// <summary>
		/// Null when LevelController is absent or finds no habitat; paging and level-button
		/// refreshes then do nothing.
		/// </summary>
		LevelController.HabitatState habitat;

		public override void Setup() {
			base.Setup();

			if (backButton != null) {
				backButton.onClick.Add(new EventDelegate(OnBackClicked));
			}

			if (livesButton != null) {
				UIButton button = livesButton.GetComponent<UIButton>();
				if (button != null) {
					button.onClick.Add(new EventDelegate(OnLivesClicked));
				}
			}

			if (gemsButton != null && 
			    gemsButton.Button != null) {
				gemsButton.Button.onClick.Add(new EventDelegate(OnGemsClicked));
			}

			if (pagerWidget != null) {
				pagerWidget.Refresh();
			}

			if (Defaults != null) {
				habitatName = Defaults.habitatName;
			}

			if (LevelController != null) {
				habitat = LevelController.GetHabitat(habitatName);
			}

			if (habitat != null && titleLabel != null) {
				titleLabel.text = string.Format("{0} HABITAT", habitat.name);
			}

			// The page choice runs in a coroutine a frame later, so it lands after the refreshes
			// below.
			SetupPage();

			RefreshLivesButton();
			RefreshLevelButtons();
		}

		void SetupPage() {
			if (Coroutines != null) {
				Coroutines.Add(DoSetupPage());
			}
		}

		IEnumerator DoSetupPage() {
			yield return new WaitForFrames(1);
			
			SetInitialPage();
		}

		void SetInitialPage() {
			if (habitat == null) {
				return;
			}

			// Find the last page whose first level is not locked.
			int pageCount = 3;
			// The loop checks page 2 (level index 24) and then page 1 (index 12). Page 0 is never
			// checked, because it is the fallback when both are locked.
			int page = 0;
			for (int pageToCheck = pageCount - 1; pageToCheck > 0; pageToCheck--) {
				int index = pageToCheck * 12;
				if (!habitat.levels[index].locked) {
					page = pageToCheck;
					break;
				}
			}

			SetPage(page);
		}

		void SetPage(int page) {
			if (mapNodes == null || mapNodes.GetComponent<UICenterOnChild>() == null) {
				return;
			}

			// An out-of-range page leaves the map where it is. This includes a page picked by
			// SetInitialPage when fewer pages are assigned.
			if (page < 0 || page >= mapPages.Count) {
				return;
			}

			foreach (GameObject go in mapPages) {
				if (go == null) {
					return;
				}
			}
	
			mapNodes.GetComponent<UICenterOnChild>().CenterOn(mapPages[page].transform);
		}

		/// <summary>
		/// Keeps the hearts and cooldown in step with lives changes broadcast while the map is
		/// open.
		/// </summary>
		[Messages.Message]
		public void OnLivesChanged(LivesChangedMessage message) {
			RefreshLivesButton();
		}

		void RefreshLivesButton() {
			if (livesButton == null) {
				return;
			}

			LivesButton livesButtonBehaviour = livesButton.GetComponent<LivesButton>();
			if (livesButtonBehaviour == null) {
				return;
			}

			GetLivesStateMessage getLivesStateMessage = new GetLivesStateMessage();
			// The lives state is read from the message object after SendMessage returns.
			SendMessage(getLivesStateMessage);

			LivesButton.Settings livesButtonSettings = new LivesButton.Settings();
			livesButtonSettings.lives = getLivesStateMessage.state.lives;
			livesButtonSettings.cooldown = getLivesStateMessage.state.cooldown;
			
			livesButtonBehaviour.Refresh(livesButtonSettings);
		}

		void RefreshLevelButtons() {
			if (habitat == null) {
				return;
			}

			// Only as many buttons as both lists cover are refreshed; extra buttons keep their
			// prefab state.
			int range = Mathf.Min(levelButtons.Count, habitat.levels.Count);
			for (int i = 0; i < range; ++i) {
				if (levelButtons[i] != null) {
					RefreshLevelButton(levelButtons[i], habitat.levels[i]);
				}
			}
		}

		void RefreshLevelButton(GameObject go, LevelController.LevelState state) {
			UIButton uiButton = go.GetComponent<UIButton>();
			// The handler is added only while onClick is empty, so repeated refreshes don't stack
			// handlers. The lambda keeps the state object captured on the first refresh.
			if (uiButton != null && uiButton.onClick.Count <= 0) {
				uiButton.onClick.Add(new EventDelegate(() => OnLevelClicked(state)));
			}
			
			LevelButton levelButton = go.GetComponent<LevelButton>();
			if (levelButton != null) {
				LevelButton.Settings settings = new LevelButton.Settings();
				settings.level = state.level;
				settings.stars = state.stars;
				settings.locked = state.locked;
				levelButton.Refresh(settings);
			}
		}

		void OnBackClicked() {
			TransitionToMain();
		}

		void OnLivesClicked() {
			if (Coroutines != null) {
				Coroutines.Add(BuyLives());
			}
		}

		IEnumerator BuyLives() {
			if (LivesController == null || PurchasesController == null) {
				yield break;
			}

			if (LivesController.HasMaxLives) {
				yield break;
			}

			BuyLivesView.Settings buyLivesSettings = new BuyLivesView.Settings();
			buyLivesSettings.gems = PurchasesController.Gems;
			buyLivesSettings.lives = LivesController.MissingLives;
			buyLivesSettings.cost = PurchasesController.RefillCost;
			WaitForModal waitForModal = ShowModal(this.buyLivesView, buyLivesSettings);
			yield return waitForModal;

			BuyLivesView buyLivesView = waitForModal.Modal as BuyLivesView;
			// A result other than Ok, or a modal that isn't a BuyLivesView, ends the flow with
			// nothing bought.
			if (buyLivesView == null || buyLivesView.Result != ModalResult.Ok) {
				yield break;
			}

			if (PurchasesController.CanBuyRefill) {
				PurchasesController.BuyRefill();
			} else {
				// When the refill can't be bought, the gems store opens instead and this coroutine
				// waits for it.
				yield return BuyGems();
			}
		}

		void OnGemsClicked() {
			if (Coroutines != null) {
				Coroutines.Add(BuyGems());
			}
		}

		IEnumerator BuyGems() {
			// The store is skipped when purchases are unavailable, which also ends a BuyLives that
			// fell through to here.
			if (PurchasesController == null || !PurchasesController.CanMakePurchases) {
				yield break;
			}

			WaitForModal waitForModal = ShowModal(gemsView, null);
			yield return waitForModal;
		}

		void OnLevelClicked(LevelController.LevelState state) {
			if (Coroutines != null) {
				Coroutines.Add(PlayLevel(state));
			}
		}

		IEnumerator PlayLevel(LevelController.LevelState state) {
			// Locked levels and levels with no meta scene can't start. Their buttons still take
			// clicks, so this check is what blocks them.
			if (LivesController == null || state.metascene == null || state.locked) {
				yield break;
			}

			if (LivesController.HasLives) {
				LevelEntryView.Settings levelEntrySettings = new LevelEntryView.Settings();
				levelEntrySettings.level = state.level;
				levelEntrySettings.highScore = state.score;
				levelEntrySettings.stars = state.stars;
				WaitForModal waitForModal = ShowModal(this.levelEntryView, levelEntrySettings);
				yield return waitForModal;
				
				LevelEntryView levelEntryView = waitForModal.Modal as LevelEntryView;
				if (levelEntryView == null || levelEntryView.Result != ModalResult.Ok) {
					yield break;
				}
				
				TransitionToLevel(state);
			} else {
				// With no lives left, a level click goes straight to the refill offer instead of
				// the entry modal.
				yield return BuyLives();
			}
		}

		void TransitionToMain() {
			// The null is cast so the call binds to the List<object> form of
			// TransitionToMetaScene.
			base.TransitionToMetaScene(mainMetaScene, (List<object>)null);
		}

		void TransitionToLevel(LevelController.LevelState state) {
			// Level and HudView each get their own settings object, both referring to the same
			// level state.
			List<object> settings = new List<object>();

			Level.Settings levelSettings = new Level.Settings();
			levelSettings.levelState = state;
			
			HudView.Settings hudSettings = new HudView.Settings();
			hudSettings.levelState = state;
			
			settings.Add(levelSettings);
			settings.Add(hudSettings);
			
			TransitionToMetaScene(state.metascene.Name, settings);
		}
	}
}
