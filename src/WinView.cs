/*
 * Modal shown after a won level. It fills the level, high-score and score labels from the injected
 * Settings and animates the star widget through the injected Coroutines. Ok and close record Ok or
 * Cancel before closing, and the rate button opens a ratings URL when the build defines one.
 */
using UnityEngine;

namespace DragonPop {
	public class WinView : ModalView {
		public class Settings {
			public int level;
			public int highScore;
			public int score;
			public int stars;
		}
		
		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		[Larva.Inject]
		public Coroutines Coroutines {
			get; set;
		}

		public UIButton rateButton;
		public UIButton okButton;
		public UIButton closeButton;
		public UILabel levelLabel;
		public UILabel highScoreLabel;
		public UILabel scoreLabel;
		public StarsWidget starsWidget;

		public override void Setup() {
			base.Setup();

			if (Defaults != null) {
				if (levelLabel != null) {
					levelLabel.text = string.Format("LEVEL: {0}", Defaults.level);
				}
				
				if (highScoreLabel != null) {
					highScoreLabel.text = string.Format("HIGH SCORE: {0}", Defaults.highScore);
				}
				
				if (scoreLabel != null) {
					scoreLabel.text = string.Format("SCORE: {0}", Defaults.score);
				}
				
				if (starsWidget != null) {
					StarsWidget.Settings starsSettings = new StarsWidget.Settings();
					starsSettings.stars = Defaults.stars;
					// The view's own Messages are handed to the star widget along with the star
					// count.
					starsSettings.messages = Messages;
					// Without Coroutines the stars are never refreshed, not even statically.
					if (Coroutines != null) {
						Coroutines.Add(starsWidget.RefreshAnimated(starsSettings));
					}
				}
			}
			
			if (rateButton != null) {
				rateButton.onClick.Add(new EventDelegate(OnRateClicked));
			}

			if (okButton != null) {
				okButton.onClick.Add(new EventDelegate(OnOkClicked));
			}
			
			if (closeButton != null) {
				closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
			}
		}

		void OnOkClicked() {
			result = ModalResult.Ok;
			Close();
		}
		
		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}

		void OnRateClicked() {
			// Rating neither closes the modal nor changes its result.
			if (Build.RatingsUrl != null) {
				Application.OpenURL(Build.RatingsUrl);
			}
		}
	}
}
