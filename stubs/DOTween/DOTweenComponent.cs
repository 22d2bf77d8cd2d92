// Stand-in for DOTween (stubs/DOTween): DOTween.Kill, DOVirtual, and the hidden
// DontDestroyOnLoad component whose Update plays every tween by Time.deltaTime. A tween starts on
// the frame after it was made; a tween whose target was destroyed is killed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Kills the tweens whose target (the object DO* was called on) or id is
        /// targetOrId; with complete they first jump to their end and call OnComplete.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in DOTweenComponent.tweens.ToArray())
            {
                if (t.killed) continue;
                if (!ReferenceEquals(t.target, targetOrId) && !(t.id != null && t.id.Equals(targetOrId))) continue;
                DOTweenComponent.kill(t, complete);
                count++;
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds (real time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(null, delay) { ease = Ease.Linear, ignoreTimeScale = ignoreTimeScale, onDelayedCall = callback };
            t.begin = () => { };
            t.apply = p => { };
            return t;
        }

        /// <summary>Tweens a number from..to and hands each value to onVirtualUpdate.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return TweenMaker.Make<float>(null, duration, to, () => from, (a, b) => a + b,
                (a, b, p) => onVirtualUpdate(a + (b - a) * p), (a, b) => Math.Abs(b - a));
        }
    }

    /// <summary>The hidden driver: one "[DOTween]" object, re-created when it has been destroyed.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;
        const float epsilon = 1e-4f;   // float sums of frame times must not cost a frame

        static DOTweenComponent() { StandIn.onReset += () => { foreach (Tween t in tweens) t.killed = true; tweens.Clear(); driver = null; }; }

        internal static void add(Tween t)
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            t.createdFrame = Time.frameCount;
            tweens.Add(t);
        }

        void Update()
        {
            if (this != driver) return;
            foreach (Tween t in tweens.ToArray())
                if (!t.killed) step(t, t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        static void step(Tween t, float dt)
        {
            if (t.createdFrame == Time.frameCount) return;
            if (t.target is UnityEngine.Object o && o == null) { remove(t); return; }
            if (!t.started)
            {
                t.waited += dt;
                if (t.waited < t.delay - epsilon) return;
                dt = Mathf.Max(0, t.waited - t.delay);
                start(t);
                if (t.killed) return;
            }
            t.position += dt;
            if (t.loops > 0 && t.position >= t.duration * t.loops - epsilon) { complete(t); return; }
            if (t.duration <= 0) { set(t, 1); return; }
            int loop = (int)(t.position / t.duration);
            float x = Mathf.Clamp01((t.position - loop * t.duration) / t.duration);
            if (t.loopType == LoopType.Yoyo && loop % 2 == 1) x = 1 - x;
            set(t, EaseCurve.Evaluate(t.ease, x));
        }

        static void start(Tween t)
        {
            t.started = true;
            try { t.begin(); }
            catch (Exception e) { StandIn.logException(e); remove(t); return; }
            call(t.onStart);
        }

        static void complete(Tween t)
        {
            if (!t.started) { start(t); if (t.killed) return; }
            set(t, t.loopType == LoopType.Yoyo && t.loops % 2 == 0 ? 0 : 1);
            if (t.killed) return;
            remove(t);
            call(t.onDelayedCall);
            call(t.onComplete);
        }

        internal static void kill(Tween t, bool complete)
        {
            if (t.killed) return;
            if (complete && t.loops > 0) DOTweenComponent.complete(t);
            else remove(t);
        }

        static void remove(Tween t) { t.killed = true; tweens.Remove(t); }

        static void set(Tween t, float p)
        {
            try { t.apply(p); }
            catch (Exception e) { StandIn.logException(e); remove(t); }
        }

        static void call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { StandIn.logException(e); }
        }
    }
}
