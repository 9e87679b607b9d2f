/*
 * Runs tweens as coroutines that pass a 0-to-1 progress value to a callback each frame, with
 * easing curves to shape that value.
 */
using System.Collections;
using UnityEngine;

namespace LastLie.UI
{
    /// <summary>Lightweight unscaled-time tween driver. Coroutines live on <see cref="UIManager"/>.</summary>
    public static class UITween
    {
        public static float EaseOutCubic(float t) => 1f - Mathf.Pow(1f - t, 3f);

        public static float EaseOutBack(float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1f;
            // Overshoots past 1 before settling. At t = 0 the terms give 1 − 2.70158 + 1.70158 =
            // 0, and at t = 1 they give 1.
            return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
        }

        // Unscaled time, deliberately not Time.time, so tweens keep running while Time.timeScale is 0.
        public static IEnumerator Run(float duration, System.Action<float> step, System.Action done = null)
        {
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Clamping keeps a long frame from passing 1. A duration of zero or less skips the
                // loop and goes straight to step(1).
                step(Mathf.Clamp01(t / duration));
                yield return null;
            }
            // The loop's last step already reached 1 after clamping, so step sees 1 twice before
            // done runs.
            step(1f);
            done?.Invoke();
        }

        public static IEnumerator Fade(CanvasGroup group, float from, float to, float duration, System.Action done = null)
            => Run(duration, t => group.alpha = Mathf.Lerp(from, to, EaseOutCubic(t)), done);
    }
}
