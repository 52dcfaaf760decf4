using System;
using System.Collections;
using UnityEngine;

namespace DragonPop
{
    /// <summary>
    /// Small routines shared by the views and characters.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// Calls action with the interpolated value each frame, t rising from 0 to 1 by
        /// getDeltaTime() / duration, and last with t = 1.
        /// </summary>
        public static IEnumerator Interpolate<T>(T from, T to, float duration, Func<float> getDeltaTime, Func<T, T, float, T> interpolator, Action<T> action)
        {
            for (float t = 0f; t < 1f; t += (duration > 0f) ? getDeltaTime() / duration : 1f)
            {
                action(interpolator(from, to, t));
                yield return null;
            }
            action(interpolator(from, to, 1f));
        }

        /// <summary>
        /// Waits until the object's Animator is in the named state; at once without an Animator.
        /// </summary>
        public static IEnumerator WaitForState(GameObject go, string state)
        {
            var animator = go == null ? null : go.GetComponent<Animator>();
            while (animator != null && !animator.GetCurrentAnimatorStateInfo(0).IsName(state))
            {
                yield return null;
            }
        }

        public static IEnumerator WaitForStateExit(GameObject go, string state)
        {
            var animator = go == null ? null : go.GetComponent<Animator>();
            while (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName(state))
            {
                yield return null;
            }
        }

        public static IEnumerator FadeIn(UIPanel panel, float duration)
        {
            return Fade(panel, 1f, duration);
        }

        public static IEnumerator FadeOut(UIPanel panel, float duration)
        {
            return Fade(panel, 0f, duration);
        }

        static IEnumerator Fade(UIPanel panel, float alpha, float duration)
        {
            if (panel != null)
            {
                yield return Interpolate(panel.alpha, alpha, duration, () => Time.deltaTime, Mathf.Lerp, value => panel.alpha = value);
            }
        }
    }
}
