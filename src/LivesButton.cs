/*
 * Renders lives as a row of heart sprites, plus a cooldown label in mm:ss that is hidden when
 * there is no cooldown.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace DragonPop {
	public class LivesButton : MonoBehaviour {
		public class Settings {
			public int lives;
			public TimeSpan? cooldown;
		}

		public UILabel cooldownLabel;

		public List<UISprite> heartSprites = new List<UISprite>();

		public void Refresh(Settings settings) {
			for (int i = 0, length = heartSprites.Count; i < length; ++i) {
				if (heartSprites[i] != null) {
					heartSprites[i].gameObject.SetActive(false);
				}
			}

			// All hearts are hidden first, then the first `lives` are shown, capped at the list
			// size. For example, 5 lives with 3 sprites shows 3.
			for (int i = 0, length = Mathf.Min(heartSprites.Count, settings.lives); i < length; ++i) {
				if (heartSprites[i] != null) {
					heartSprites[i].gameObject.SetActive(true);
				}
			}

			if (cooldownLabel != null) {
				if (settings.cooldown == null) {
					cooldownLabel.gameObject.SetActive(false);
				} else {
					cooldownLabel.gameObject.SetActive(true);
					// Only the Minutes and Seconds components are used, so 1 hour 2 minutes 5
					// seconds reads 02:05.
					cooldownLabel.text = string.Format("{0}:{1}", settings.cooldown.Value.Minutes.ToString("D2"), settings.cooldown.Value.Seconds.ToString("D2"));
				}
			}
		}
    }
}
