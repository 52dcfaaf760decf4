using UnityEngine;

namespace DragonPop {
	/// <summary>
	/// Plays the click sound when its button is clicked.
	/// </summary>
	public class ButtonClick : MonoBehaviour {
		static readonly string clickSound = "click";

		public void OnClick() {
			MasterAudio.PlaySoundAndForget(clickSound);
		}
	}
}
