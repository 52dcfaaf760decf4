using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DragonPop {
	/// <summary>
	/// Lights the first stars sprites; the animated refresh lights them one by one and stamps each
	/// with a scripted event.
	/// </summary>
	public class StarsWidget : MonoBehaviour {
		public class Settings {
			public int stars;
			public Messages.MessageBus messages;
		}

		public List<UISprite> starSprites = new List<UISprite>();
		public float starDelay = 0.3f;

		public void Refresh(Settings settings) {
			for (int i = 0, length = starSprites.Count; i < length; ++i) {
				if (starSprites[i] != null) {
					starSprites[i].gameObject.SetActive(i < settings.stars);
				}
			}
		}

		public IEnumerator RefreshAnimated(Settings settings) {
			Refresh(new Settings());

			for (int i = 0, length = Mathf.Min(starSprites.Count, settings.stars); i < length; ++i) {
				yield return new WaitForTime(starDelay);

				if (starSprites[i] != null) {
					starSprites[i].gameObject.SetActive(true);

					if (settings.messages != null) {
						settings.messages.SendMessage(new ScriptedEventMessage(ScriptedEvent.EggStamp, starSprites[i].transform));
					}
				}
			}
		}
	}
}
