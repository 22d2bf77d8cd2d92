// Stand-in for DOTween (stubs/DOTween): the DO* shortcuts that src/ calls, on Transform,
// RectTransform, CanvasGroup, Image, Text and SpriteRenderer. The tween's target is the object the
// shortcut was called on. A one-axis shortcut (DOLocalMoveX, DOScaleY...) changes only its axis.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- Transform ----

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenMaker.Vector(target, duration, endValue, () => target.position, v => target.position = Snap(v, snapping));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenMaker.Vector(target, duration, endValue, () => target.localPosition, v => target.localPosition = Snap(v, snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalMoveAxis(target, 0, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalMoveAxis(target, 1, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalMoveAxis(target, 2, endValue, duration, snapping);
        }

        static Tweener LocalMoveAxis(Transform target, int axis, float endValue, float duration, bool snapping)
        {
            return TweenMaker.Float(target, duration, endValue, () => target.localPosition[axis], v =>
            {
                Vector3 p = target.localPosition;
                p[axis] = snapping ? Mathf.Round(v) : v;
                target.localPosition = p;
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenMaker.Vector(target, duration, endValue, () => target.localScale, v => target.localScale = v);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return TweenMaker.Float(target, duration, endValue, () => target.localScale.y, v =>
            {
                Vector3 s = target.localScale;
                s.y = v;
                target.localScale = s;
            });
        }

        /// <summary>RotateMode.Fast: turns the shortest way from the current rotation to the angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The mode argument is ignored in this stub: every rotation takes the shortest way
            // through Quaternion.Lerp, unlike DOTween, where RotateMode.FastBeyond360 can turn
            // more than 360 degrees and LocalAxisAdd adds the angles to the current rotation.
            return TweenMaker.Make<Vector3>(target, duration, endValue, () => target.localEulerAngles, (a, b) => a + b,
                (a, b, p) => target.localRotation = Quaternion.Lerp(Quaternion.Euler(a), Quaternion.Euler(b), p),
                (a, b) => (b - a).magnitude);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenMaker.Vector(target, duration, endValue, () => target.sizeDelta, v => target.sizeDelta = Snap(v, snapping));
        }

        // ---- alpha and colour ----

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenMaker.Float(target, duration, endValue, () => target.alpha, v => target.alpha = v);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration) { return FadeGraphic(target, endValue, duration); }

        public static Tweener DOFade(this Text target, float endValue, float duration) { return FadeGraphic(target, endValue, duration); }

        static Tweener FadeGraphic(Graphic target, float endValue, float duration)
        {
            return TweenMaker.Float(target, duration, endValue, () => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenMaker.Float(target, duration, endValue, () => target.color.a, v => target.color = new Color(target.color.r, target.color.g, target.color.b, v));
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return TweenMaker.Make<Color>(target, duration, endValue, () => target.color,
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
                (a, b, p) => target.color = new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p),
                (a, b) => Mathf.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a)));
        }

        static Vector3 Snap(Vector3 v, bool snapping) { return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v; }
    }

    /// <summary>Builds a tween of a value of type T from a getter and a setter.</summary>
    internal static class TweenMaker
    {
        /// <param name="add">start + relative offset (SetRelative, From(true)).</param>
        /// <param name="set">set(a, b, p) puts the value a + (b - a) * p (p may overshoot 0..1).</param>
        /// <param name="distance">how far a is from b, for SetSpeedBased.</param>
        internal static Tweener Make<T>(object target, float duration, T endValue, Func<T> get, Func<T, T, T> add,
            Action<T, T, float> set, Func<T, T, float> distance)
        {
            var t = new Tweener(target, duration);
            T start = default(T), end = endValue;
            t.begin = () =>
            {
                if (!t.isFrom) { start = get(); end = t.relative ? add(start, endValue) : endValue; }
                if (t.speedBased) t.duration = t.duration > 0 ? distance(start, end) / t.duration : 0;
            };
            // At p == 0 or 1 the setter gets the same value twice, so it lands on it exactly.
            t.apply = p =>
            {
                if (p == 0) set(start, start, 0);
                else if (p == 1) set(end, end, 1);
                else set(start, end, p);
            };
            t.makeFrom = isRelative =>
            {
                end = get();
                start = isRelative ? add(end, endValue) : endValue;
                set(start, start, 0);
            };
            return t;
        }

        internal static Tweener Float(object target, float duration, float endValue, Func<float> get, Action<float> set)
        {
            return Make<float>(target, duration, endValue, get, (a, b) => a + b, (a, b, p) => set(a + (b - a) * p), (a, b) => Math.Abs(b - a));
        }

        internal static Tweener Vector(object target, float duration, Vector3 endValue, Func<Vector3> get, Action<Vector3> set)
        {
            return Make<Vector3>(target, duration, endValue, get, (a, b) => a + b, (a, b, p) => set(a + (b - a) * p), (a, b) => (b - a).magnitude);
        }
    }
}
