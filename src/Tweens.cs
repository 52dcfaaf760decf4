using UnityEngine;

namespace DragonPop {
	/// <summary>
	/// A scale tween that a modal plays on itself as it animates in or out.
	/// </summary>
	public class Tweens : MonoBehaviour {
		public Vector3 from = Vector3.zero;
		public Vector3 to = Vector3.one;
		public float duration = 0.3f;

		GameObject target;
		float time;

		public void Play(GameObject go) {
			target = go;
			time = 0f;
		}

		public void Update() {
			if (target == null) {
				return;
			}

			time += Time.deltaTime;
			float t = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
			target.transform.localScale = Vector3.Lerp(from, to, t);
			if (t >= 1f) {
				target = null;
			}
		}
	}
}
