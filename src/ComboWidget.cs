/*
 * Tints the visual's sprite with the given colour and then pops its scale, as a coroutine the
 * caller runs. If no visual is assigned it ends at once. RiseAndScale feeds interpolated values
 * into the visual's local scale and honours an optional pause controller.
 */
using UnityEngine;
using System.Collections;

namespace DragonPop {
	public class ComboWidget : MonoBehaviour {
		public GameObject visual;

		static readonly float animationDelay = 1.0f;
		public static float AnimationDelay {
			get { return animationDelay; }
		}

		public IEnumerator Animate(PauseController pauseController, Color color) {
			if (visual == null) {
				yield break;
			}

			SpriteRenderer spriteRenderer = visual.renderer as SpriteRenderer;
			if (spriteRenderer != null) {
				spriteRenderer.color = color;
			}

			yield return RiseAndScale(pauseController, animationDelay);
		}

		IEnumerator RiseAndScale(PauseController pauseController, float delay) {
			// While paused this reports zero elapsed time, so the interpolation makes no progress.
			// A null controller never pauses.
			System.Func<float> getDeltaTime = () => (pauseController != null && pauseController.Paused) ? 0.0f : Time.deltaTime;
			System.Func<float, float, float, float> interpolator = (from, to, percent) =>
			{
				// With from 0 and to 1, x equals percent. A percent of 0.5 gives Sin(1.5) ≈ 1.0,
				// and a percent of 1 gives Sin(3) ≈ 0.14.
				float x = (to - from) * percent ;
				return Mathf.Sin(3.0f * x);
			};
			System.Action<float> action = value =>
			{
				visual.transform.localScale = new Vector3(value, value, 0.0f);
			};
			
			yield return Actions.Interpolate<float>(0.0f, 1.0f, delay, getDeltaTime, interpolator, action);
		}
	}
}
