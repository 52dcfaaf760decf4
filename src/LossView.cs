/*
 * Modal shown after a lost level, with the level label filled from the injected Settings. Ok
 * records Ok and close records Cancel before closing, so the waiting caller can tell them apart.
 */
using UnityEngine;

namespace DragonPop {
	public class LossView : ModalView {
		public class Settings {
			public int level;
		}

		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		public UIButton okButton;
		public UIButton closeButton;
		public UILabel levelLabel;

		public override void Setup() {
			base.Setup();

			if (Defaults != null) {
				if (levelLabel != null) {
					levelLabel.text = string.Format("LEVEL: {0}", Defaults.level);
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
			result = ModalResult.Ok;
			Close();
		}

		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}
	}
}
