/*
 * One-button message modal. The injected Settings supply the title, message and button text, and
 * the field initialisers are the text used when a caller leaves them unset. Ok or close records a
 * result before closing.
 */
using UnityEngine;

namespace DragonPop {
	public class MessageView : ModalView {
		public class Settings {
			public string titleText = "MESSAGE";
			public string messageText = "Your message here.";
			public string okText = "Ok";
		}
		
		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}
		
		public UILabel titleLabel;
		public UILabel messageLabel;
		public UILabel okLabel;
		public UIButton okButton;
		public UIButton closeButton;
		
		public override void Setup() {
			base.Setup();
			
			// Without Defaults the labels keep whatever text the prefab gives them.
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
			}
			
			if (okButton != null) {
				okButton.onClick.Add(new EventDelegate(OnOkClicked));
			}
			
			if (closeButton != null) {
				closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
			}
		}
		
		void OnOkClicked() {
			// Result is set before Close so a waiter sees Ok rather than Unknown.
			result = ModalResult.Ok;
			Close();
		}
		
		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}
	}
}
