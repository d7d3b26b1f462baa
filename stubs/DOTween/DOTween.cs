// Replacement for DG.Tweening (DOTween): the called shortcuts, SetEase, OnComplete and Kill. Tweens
// take their start value on their first tick and interpolate over the frames, ticked by a hidden
// MonoBehaviour as DOTween does; a tween whose target is destroyed is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// This stub has only these three eases, where DOTween's Ease has many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutBack }

    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal Action start;
        internal Action<float> apply;

        /// <summary>Advances by dt; true when the tween has ended.</summary>
        internal bool Tick(float dt)
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            if (!ReferenceEquals(o, null) && !o) return true;
            if (start != null) { start(); start = null; }
            elapsed += dt;
            float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
            apply(Evaluate(ease, t));
            if (t < 1) return false;
            if (onComplete != null) onComplete();
            return true;
        }

        static float Evaluate(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public sealed class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenTicker ticker;

        /// <summary>Kills the tweens of a target without completing them.</summary>
        public static void Kill(object targetOrId)
        {
            // Only tweens whose target is this very object are killed, and nothing is returned,
            // whereas DOTween.Kill also matches tween ids and returns how many it killed.
            foreach (Tween t in tweens.ToArray())
                if (ReferenceEquals(t.target, targetOrId))
                    tweens.Remove(t);
        }

        internal static Tweener To<T>(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            if (!ticker)
            {
                tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                ticker = go.AddComponent<TweenTicker>();
            }
            T from = default(T);
            Tweener tw = new Tweener { target = target, duration = duration };
            tw.start = () => from = getter();
            tw.apply = p => setter(lerp(from, end, p));
            tweens.Add(tw);
            return tw;
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!tweens.Contains(t)) continue;
                bool ended;
                try
                {
                    ended = t.Tick(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    ended = true;
                }
                if (ended) tweens.Remove(t);
            }
        }
    }

    sealed class TweenTicker : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
        {
            return DOTween.To(t, () => t.position, v => t.position = v, end, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
        {
            return DOTween.To(t, () => t.localPosition, v => t.localPosition = v, end, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
        {
            return DOTween.To(t, () => t.localScale, v => t.localScale = v, end, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endEuler, float duration)
        {
            return t.DOLocalRotateQuaternion(Quaternion.Euler(endEuler), duration);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion end, float duration)
        {
            return DOTween.To(t, () => t.localRotation, v => t.localRotation = v, end, duration, Quaternion.SlerpUnclamped);
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration)
        {
            return DOTween.To(t, () => t.anchoredPosition, v => t.anchoredPosition = v, end, duration, Vector2.LerpUnclamped);
        }

        public static Tweener DOFade(this Material m, float end, float duration)
        {
            return DOTween.To(m, () => m.color.a, a => m.color = new Color(m.color.r, m.color.g, m.color.b, a), end, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener DOFade(this SpriteRenderer s, float end, float duration)
        {
            return DOTween.To(s, () => s.color.a, a => s.color = new Color(s.color.r, s.color.g, s.color.b, a), end, duration, (a, b, p) => a + (b - a) * p);
        }
    }
}
