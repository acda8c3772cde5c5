// Stand-in for the engine's per-frame tween update and the reset of UI-side state (Unity engine, not available from a registry).
using UnityEngine.Localization.Settings;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static partial void TweenStep()
        {
            foreach (var tween in LeanTweenExt.active.ToArray())
            {
                if (!tween.target) { LeanTweenExt.active.Remove(tween); continue; }
                tween.elapsed += Time.deltaTime;
                float t = tween.time > 0 ? Mathf.Clamp01(tween.elapsed / tween.time) : 1f;
                tween.Apply(Color.Lerp(tween.from, tween.to, t));
                if (t < 1f) continue;
                LeanTweenExt.active.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }

        static partial void ResetOthers()
        {
            LeanTweenExt.active.Clear();
            LocalizationSettings.ResetLocalization();
            FiveMinuteChat.ChatConnection.Sent.Clear();
        }
    }
}
