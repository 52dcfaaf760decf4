/*
 * Two-choice prompt modal with its title, message and button text taken from the injected
 * Settings. Ok yields ModalResult.Ok, while cancel and the close button both yield Cancel, so a
 * caller cannot tell those two apart.
 */
using UnityEngine;

namespace DragonPop {
	public class PromptView : ModalView {
		public class Settings {
			public string titleText = "PROMPT";
			public string messageText = "Your message here.";
			public string okText = "Ok";
			public string cancelText = "Cancel";
		}

		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		public UILabel titleLabel;
		public UILabel messageLabel;
		public UILabel okLabel;
		public UILabel cancelLabel;
		public UIButton okButton;
		public UIButton cancelButton;
		public UIButton closeButton;

		public override void Setup() {
			base.Setup();

			// The Settings initialisers apply only when an injected Settings leaves them
			// unchanged. With no Defaults the prefab labels stay.
			if (Defaults != null) {
				if (titleLabel != null) {
					titleLabel.text = Defaults.titleText;
				}
				
				if (messageLabel != null) {
					messageLabel.text = Defaults.messageText;
				}

				if (okLabel != null) {
					okLabel.text = Defaults.okText;
				}
				
				if (cancelLabel != null) {
					cancelLabel.text = Defaults.cancelText;
				}
			}

			if (okButton != null) {
				okButton.onClick.Add(new EventDelegate(OnOkClicked));
			}

			if (cancelButton != null) {
				cancelButton.onClick.Add(new EventDelegate(OnCancelClicked));
			}

			if (closeButton != null) {
				closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
			}
		}

		void OnOkClicked() {
			result = ModalResult.Ok;
			Close();
		}

		void OnCancelClicked() {
			// Result is set ahead of Close, so it is in place when the modal reports closed.
			result = ModalResult.Cancel;
			Close();
		}

		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}
	}
}
