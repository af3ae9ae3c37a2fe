// Stand-in for DOTween as the scripts use it: tweens and sequences advance with the frame loop
// (an EngineHost update hook, by Time.deltaTime). A tween plays unless paused, reads its start
// value when it starts (after its delay), eases with OutQuad (DOTween's default ease), leaves the
// end value, calls OnComplete and is then killed. A sequence runs its appended tweens, intervals
// and callbacks one after another. A tween whose target is destroyed is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Delay, m_Elapsed, m_Pos = -1f; // m_Pos: last position reached, -1 before the start
        internal bool m_Active = true, m_Playing = true, m_Nested;
        internal TweenCallback m_OnComplete;

        internal abstract float Duration { get; }
        internal abstract bool TargetGone { get; }
        internal abstract void GoTo(float position, bool callbacks);

        internal void Advance(float dt)
        {
            if (!m_Active || !m_Playing || m_Nested) return;
            if (TargetGone) { m_Active = false; return; }
            m_Elapsed += dt;
            float p = m_Elapsed - m_Delay;
            if (p < 0f) return;
            GoTo(Math.Min(p, Duration), true);
            if (p >= Duration && m_Active) { m_Active = false; Call(m_OnComplete); }
        }

        internal void Stop(bool complete)
        {
            if (!m_Active) return;
            m_Active = false;
            if (!complete) return;
            if (!TargetGone) GoTo(Duration, false);
            Call(m_OnComplete);
        }

        internal static void Call(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener() { }
        internal float m_Duration;
        internal Action m_Startup;
        internal Action<float> m_Apply;
        internal Func<float, float> m_Ease = k => k * (2f - k); // OutQuad

        internal override float Duration => m_Duration;
        internal override bool TargetGone => m_Target is UnityEngine.Object o && o == null;

        internal override void GoTo(float position, bool callbacks)
        {
            if (m_Pos < 0f) m_Startup?.Invoke();
            m_Pos = position;
            if (!TargetGone) m_Apply(m_Duration <= 0f ? 1f : m_Ease(position / m_Duration));
        }
    }

    public sealed class Sequence : Tween
    {
        internal Sequence() { }
        internal readonly List<(float at, Tween tween, TweenCallback callback)> m_Items = new();
        internal float m_Duration;

        internal override float Duration => m_Duration;
        internal override bool TargetGone => m_Items.Any(i => i.tween != null && i.tween.m_Pos < i.tween.Duration && i.tween.TargetGone);

        internal override void GoTo(float position, bool callbacks)
        {
            float from = m_Pos;
            m_Pos = position;
            foreach (var (at, tween, callback) in m_Items.ToList())
            {
                if (tween == null) { if (callbacks && at > from && at <= position) Call(callback); }
                else if (position >= at && tween.m_Pos < tween.Duration) tween.GoTo(Math.Min(position - at, tween.Duration), callbacks);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Hooked;

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineHost.UpdateHooks.Add(Update);
                EngineHost.ResetHooks.Add(s_Tweens.Clear);
            }
            s_Tweens.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (Tween t in s_Tweens.ToList()) t.Advance(Time.deltaTime);
            s_Tweens.RemoveAll(t => !t.m_Active || t.m_Nested);
        }

        internal static int Kill(object target, bool complete)
        {
            List<Tween> found = s_Tweens.Where(t => t.m_Active && !t.m_Nested && ReferenceEquals(t.m_Target, target)).ToList();
            foreach (Tween t in found) t.Stop(complete);
            return found.Count;
        }

        /// <summary>A playing tween of the target from its value at the start to the end value.</summary>
        internal static T Make<T, TValue>(T tween, UnityEngine.Object target, float duration, Func<TValue> getter, Action<TValue> setter, Func<TValue, float, TValue> at)
            where T : Tweener
        {
            TValue from = default;
            tween.m_Target = target;
            tween.m_Duration = duration;
            tween.m_Startup = () => from = getter();
            tween.m_Apply = k => setter(at(from, k));
            return Add(tween);
        }

        internal static TweenerCore<TValue, TValue, TOptions> To<TValue, TOptions>(UnityEngine.Object target, Func<TValue> getter, Action<TValue> setter,
            TValue end, float duration, Func<TValue, TValue, float, TValue> lerp) where TOptions : struct
            => Make(new TweenerCore<TValue, TValue, TOptions>(), target, duration, getter, setter, (from, k) => lerp(from, end, k));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_Delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }

        /// <summary>Adds the tween at the sequence's end; no effect once the sequence has started.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s.m_Pos >= 0f || t == null || !t.m_Active) return s;
            t.m_Nested = true;
            s.m_Items.Add((s.m_Duration, t, null));
            s.m_Duration += t.Duration;
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s.m_Pos < 0f) s.m_Duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s.m_Pos < 0f) s.m_Items.Add((s.m_Duration, null, callback));
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.m_Playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.m_Playing = false; return t; }
        /// <summary>With complete, the tween first jumps to its end values and calls OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false) => t.Stop(complete);
        public static bool IsActive(this Tween t) => t != null && t.m_Active;
        public static bool IsPlaying(this Tween t) => t != null && t.m_Active && t.m_Playing;
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOTween.To<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration, Vector3.Lerp);

        /// <summary>The scale swings towards start + punch and back, vibrato times, shrinking to the start
        /// scale at the end; a swing past the start goes elasticity times as far.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var t = DOTween.Make(new Tweener(), target, duration, () => target.localScale, v => target.localScale = v, (from, k) =>
            {
                float s = Mathf.Sin(k * Math.Max(1, vibrato) * Mathf.PI) * (1f - k);
                return from + punch * (s < 0f ? s * elasticity : s);
            });
            t.m_Ease = k => k;
            return t;
        }

        /// <summary>A sequence of linear colour tweens from key to key of the gradient's colour keys (its
        /// alpha keys are not used), the last one lasting to the end of the duration.</summary>
        public static Sequence DOGradientColor(this Material target, Gradient gradient, float duration)
        {
            Sequence s = DOTween.Sequence();
            GradientColorKey[] keys = gradient.colorKeys;
            float last = 0f;
            for (int i = 0; i < keys.Length; i++)
            {
                Color c = keys[i].color;
                if (i == 0 && keys[i].time <= 0f) { target.color = c; continue; }
                float end = i == keys.Length - 1 ? 1f : keys[i].time;
                var t = DOTween.Make(new Tweener(), target, (end - last) * duration, () => target.color, v => target.color = v, (from, k) => Color.Lerp(from, c, k));
                t.m_Ease = k => k;
                s.Append(t);
                last = end;
            }
            return s;
        }

        /// <summary>Kills the target's tweens (completing them first with complete) and returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To<float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.Lerp);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.To<Color, ColorOptions>(target, () => target.color, v => target.color = v, endValue, duration, Color.Lerp);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => DOTween.To<float, FloatOptions>(target, () => target.volume, v => target.volume = v, endValue, duration, Mathf.Lerp);
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The type of the shortcut tweens, as in DOTween.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct { internal TweenerCore() { } }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct ColorOptions { }
    public struct VectorOptions { }
}
