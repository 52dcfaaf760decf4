/*
 * Sets a level button's sprites and label from a Settings snapshot. When locked, it hides the star
 * backgrounds, the stars and the number, and shows the lock sprite.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DragonPop {
	public class LevelButton : MonoBehaviour {
		public class Settings {
			public int stars;
			public bool locked;
			public int level;
		}

		public UISprite lockedSprite;
		public UILabel levelLabel;
		public List<UISprite> starBackgroundSprites = new List<UISprite>();
		public List<UISprite> starSprites = new List<UISprite>();

		public void Refresh(Settings settings) {
			for (int i = 0, length = starBackgroundSprites.Count; i < length; ++i) {
				if (starBackgroundSprites[i] != null) {
					starBackgroundSprites[i].gameObject.SetActive(!settings.locked);
				}
			}
			
			for (int i = 0, length = starSprites.Count; i < length; ++i) {
				if (starSprites[i] != null) {
					// When unlocked, the first `stars` sprites are lit. With stars at 2 and three
					// sprites, indices 0 and 1 light; stars of 0 or less light none.
					starSprites[i].gameObject.SetActive(settings.locked ? false : i < settings.stars);
				}
			}
			
			if (lockedSprite != null) {
				lockedSprite.gameObject.SetActive(settings.locked);
			}

			if (levelLabel) {
				levelLabel.gameObject.SetActive(!settings.locked);
				if (!settings.locked) {
					// D2 pads the number to two digits, so level 7 reads 07.
					levelLabel.text = settings.level.ToString("D2");
				}
			}
		}
	}
}
