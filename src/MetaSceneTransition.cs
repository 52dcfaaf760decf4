using UnityEngine;
using System.Collections;

namespace DragonPop {
	/// <summary>
	/// The overlay shown while meta scenes are swapped; its panel fades in over the old scenes and
	/// out over the new ones.
	/// </summary>
	public class MetaSceneTransition : MonoBehaviour {
		public IEnumerator FadeIn(float delay) {
			return Actions.FadeIn(GetComponent<UIPanel>(), delay);
		}

		public IEnumerator FadeOut(float delay) {
			return Actions.FadeOut(GetComponent<UIPanel>(), delay);
		}
	}
}
