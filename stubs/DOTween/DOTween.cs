// Stand-in for DOTween (DG.Tweening): tweens of a transform's position, rotation and scale and
// DOTween.To, sequences (Append, Join, Insert, Duration), SetRelative and SetLoops, ticked by the
// engine stand-in's frame loop. Linear easing only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public interface IDOTweenInit { }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool relative, started, nested;
        internal UnityEngine.Object target;

        internal abstract void Begin();
        internal abstract void Apply(float t);

        /// <summary>One loop's length, or all loops' (infinite loops count as one).</summary>
        public float Duration(bool includeLoops = true) { return includeLoops && loops > 1 ? duration * loops : duration; }

        /// <summary>Sets the tween to a time on its whole timeline; a Yoyo loop runs backwards every other time.</summary>
        internal void Goto(float time)
        {
            if (!started) { started = true; Begin(); }
            if (duration <= 0) { Apply(1); return; }
            int loop = (int)(time / duration);
            float t = time / duration - loop;
            if (loops > 0 && loop >= loops) { loop = loops - 1; t = 1; }
            Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - t : t);
        }

        internal bool Tick(float dt)
        {
            if (target != null ? false : !ReferenceEquals(target, null)) return true;
            elapsed += dt;
            Goto(elapsed);
            return loops > 0 && elapsed >= duration * loops;
        }
    }

    public class Tweener : Tween
    {
        internal Action begin;
        internal Action<float> apply;
        internal override void Begin() { begin(); }
        internal override void Apply(float t) { apply(t); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        float lastStart;

        public Sequence Append(Tween t) { lastStart = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) { return Insert(lastStart, t); }
        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.Duration());
            return this;
        }

        internal override void Begin() { }
        internal override void Apply(float t)
        {
            float time = t * duration;
            foreach (var item in items)
                if (item.Value.started || time >= item.Key) item.Value.Goto(Math.Min(Math.Max(time - item.Key, 0), item.Value.Duration()));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        /// <summary>
        /// Returns null, unlike DOTween, which returns its settings object for chaining.
        /// </summary>
        public static IDOTweenInit Init(bool recycle, bool safeMode, LogBehaviour logging) { return null; }

        public static Sequence Sequence() { return Play(new Sequence()); }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(() => getter(), v => setter(v), endValue, duration, Vector3.Lerp, (a, b) => a + b, null);
        }

        internal static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration, UnityEngine.Object target)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, target);
        }

        internal static Tweener Make<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, UnityEngine.Object target)
        {
            T from = default(T), to = endValue;
            var tw = new Tweener { duration = duration, target = target };
            tw.begin = () => { from = getter(); to = tw.relative ? add(from, endValue) : endValue; };
            // Interpolates linearly with the raw t, whereas DOTween eases by default (OutQuad)
            // unless another ease is set.
            tw.apply = t => setter(lerp(from, to, t));
            return Play(tw);
        }

        static T Play<T>(T t) where T : Tween
        {
            if (!hooked) { hooked = true; EngineLoop.Ticks += Update; }
            running.Add(t);
            return t;
        }

        static void Update(float dt)
        {
            foreach (var t in running.ToArray())
                if (t.nested || t.Tick(dt)) running.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(() => t.position, v => t.position = v, endValue, duration, Vector3.Lerp, (a, b) => a + b, t);
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
        {
            return DOTween.To(() => t.position.x, x => t.position = new Vector3(x, t.position.y, t.position.z), endValue, duration, t);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return DOTween.To(() => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration, t);
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(() => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, Vector3.Lerp, (a, b) => a + b, t);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return DOTween.To(() => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), endValue, duration, t);
        }
    }
}
