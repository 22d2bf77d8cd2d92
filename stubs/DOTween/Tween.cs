// Stand-in for DOTween (stubs/DOTween): the tween types, callbacks, eases and the fluent settings
// (SetEase, SetDelay, SetLoops, SetRelative, SetSpeedBased, SetId, From, OnStart, OnComplete).
// A tween is played by the hidden driver in DOTweenComponent.cs; only what src/ calls is here.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, InExpo, OutExpo, InBack, OutBack, InOutBack }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast }

    /// <summary>A running animation. Its values are read when it starts (after its delay).</summary>
    public abstract class Tween
    {
        internal object target, id;
        internal float duration, delay;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool relative, speedBased, isFrom, ignoreTimeScale;
        internal TweenCallback onStart, onComplete, onDelayedCall;
        internal bool started, killed;
        internal int createdFrame;
        internal float waited, position;
        // Set by the shortcut that made the tween: begin reads the start value and works out the
        // end; apply(p) puts the value at eased progress p (p == 0: start, p == 1: end, exactly).
        internal Action begin;
        internal Action<float> apply;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            DOTweenComponent.add(this);
        }

        /// <summary>Stops the tween; with complete, it first jumps to its end and calls OnComplete.</summary>
        public void Kill(bool complete = false) { DOTweenComponent.kill(this, complete); }
    }

    public class Tweener : Tween
    {
        // Puts the target at the from-value at once and makes its current value the end.
        internal Action<bool> makeFrom;

        internal Tweener(object target, float duration) : base(target, duration) { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.speedBased = isSpeedBased; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        /// <summary>loops: how many times it plays (-1: forever); Yoyo plays every other loop backwards.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>Plays from the given value (added to the current one when relative) to the
        /// current value; the target jumps to the from-value at once.</summary>
        public static T From<T>(this T t, bool isRelative = false) where T : Tweener
        {
            if (!t.killed && !t.started && t.makeFrom != null)
            {
                t.isFrom = true;
                t.makeFrom(isRelative);
            }
            return t;
        }
    }

    /// <summary>Robert Penner's easing equations: progress 0..1 in, eased progress out.</summary>
    internal static class EaseCurve
    {
        const float s = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.InExpo: return t == 0 ? 0 : Mathf.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t == 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.InOutBack:
                    const float s2 = s * 1.525f;
                    t *= 2;
                    if (t < 1) return 0.5f * (t * t * ((s2 + 1) * t - s2));
                    t -= 2;
                    return 0.5f * (t * t * ((s2 + 1) * t + s2) + 2);
                default: return t;
            }
        }
    }
}
