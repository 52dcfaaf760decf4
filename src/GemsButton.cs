/*
 * Shows the player's gem count on a label. It refreshes at setup and again whenever a
 * purchases-changed message arrives.
 */
using UnityEngine;

namespace DragonPop {
	public class GemsButton : MessageBehaviour {
		public UIButton button;
		public UILabel gems;

		public UIButton Button {
			get { return button; }
		}

		public override void Setup() {
			base.Setup();

			Refresh();
		}

		[Messages.Message]
		public void OnPurchasesChanged(PurchasesChangedMessage message) {
			Refresh();
		}

		public void Refresh() {
			if (gems == null) {
				return;
			}
			
			GetPurchasesStateMessage getPurchasesStateMessage = new GetPurchasesStateMessage();
			SendMessage(getPurchasesStateMessage);
			// The state is read from the same message object after SendMessage returns.
			gems.text = getPurchasesStateMessage.state.gems.ToString();
		}
	}
}
