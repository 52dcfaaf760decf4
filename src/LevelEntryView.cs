/*
 * Modal shown before a level starts. It fills the level, high-score and star widgets from the
 * injected Settings, and records Ok or Cancel as its result before closing.
 */
using UnityEngine;

namespace DragonPop {
	public class LevelEntryView : ModalView {
		public class Settings {
			public int level;
			public int highScore;
			public int stars;
		}

		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		public UIButton okButton;
		public UIButton closeButton;
		public UILabel levelLabel;
		public UILabel highScoreLabel;
		public StarsWidget starsWidget;

		public override void Setup() {
			base.Setup();

			// Without injected Defaults the labels keep their prefab text, but the buttons are
			// still wired.
			if (Defaults != null) {
				if (levelLabel != null) {
					levelLabel.text = string.Format("LEVEL: {0}", Defaults.level);
				}

				if (highScoreLabel != null) {
					highScoreLabel.text = string.Format("HIGH SCORE: {0}", Defaults.highScore);
				}

				if (starsWidget != null) {
					StarsWidget.Settings starsSettings = new StarsWidget.Settings();
					starsSettings.stars = Defaults.stars;
					starsWidget.Refresh(starsSettings);
				}
			}

			if (okButton != null) {
				okButton.onClick.Add(new EventDelegate(OnOkClicked));
			}

			if (closeButton != null) {
				closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
			}
		}

		void OnOkClicked() {
			// The result is set before Close, so whoever waits on the modal reads Ok once it
			// reports closed.
			result = ModalResult.Ok;
			Close();
		}

		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}
	}
}
