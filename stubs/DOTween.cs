// Stand-in for DOTween (DG.Tweening): tweens advanced by the engine's frame loop, with delay, duration,
// the default ease (out-quad) or Linear, loops, Kill, OnComplete, OnUpdate and sequences; DOTween.To
// for ints and Vector2s, and the Transform, CanvasGroup and Text shortcuts that the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease { OutQuad, Linear }

    public class Tween
    {
        internal object target;
        internal float duration, delay, startDelay, elapsed;
        internal int loops = 1;
        internal Ease ease;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onComplete, onUpdate;
        internal bool killed, started;

        public Tween OnComplete(TweenCallback callback) { onComplete = callback; return this; }
        public Tween OnUpdate(TweenCallback callback) { onUpdate = callback; return this; }
        public Tween SetEase(Ease e) { ease = e; return this; }
        public Tween SetDelay(float d) { delay = startDelay = d; return this; }
        public Tween SetLoops(int n) { loops = n; return this; }
        public void Kill() { killed = true; }

        internal void Restart()
        {
            elapsed = 0f;
            delay = startDelay;
            started = false;
        }

        /// <summary>Moves the tween on by dt; true once it has ended.</summary>
        internal virtual bool Advance(float dt)
        {
            if (delay > 0f) {
                delay -= dt;
                if (delay > 0f) return false;
                dt = -delay;
            }
            if (!started) { started = true; begin?.Invoke(); }
            elapsed += dt;
            float f = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            apply?.Invoke(ease == Ease.Linear ? f : f * (2f - f));
            onUpdate?.Invoke();
            if (f < 1f) return false;
            if (loops < 0 || --loops > 0) { Restart(); return false; }
            onComplete?.Invoke();
            return true;
        }
    }

    public class Sequence : Tween
    {
        List<Tween> steps = new List<Tween>();
        int current;

        public Sequence Append(Tween t)
        {
            DOTween.active.Remove(t);
            target ??= t.target;
            steps.Add(t);
            return this;
        }

        internal override bool Advance(float dt)
        {
            if (current < steps.Count && steps[current].Advance(dt)) current++;
            if (current < steps.Count) return false;
            if (loops < 0 || --loops > 0) {
                current = 0;
                foreach (var s in steps) s.Restart();
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    public static class DOTween
    {
        internal static List<Tween> active = new List<Tween>();

        public static void Init() { }

        /// <summary>
        /// Runs every live tween one frame on; a tween whose target object was destroyed is dropped.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var t in active.ToList())
                if (t.killed || (t.target is UnityEngine.Object o && !o) || t.Advance(dt)) active.Remove(t);
        }

        internal static Tween Add(Tween t, object target, float duration, Action begin, Action<float> apply)
        {
            t.target = target;
            t.duration = duration;
            t.begin = begin;
            t.apply = apply;
            active.Add(t);
            return t;
        }

        public static Sequence Sequence() => (Sequence)Add(new Sequence(), null, 0f, null, null);

        public static void Kill(object target)
        {
            foreach (var t in active.Where(t => t.target == target)) t.killed = true;
        }

        public static Tween To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int from = 0;
            return Add(new Tween(), null, duration, () => from = getter(), f => setter((int)Math.Round(from + (endValue - from) * f)));
        }

        public static Tween To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            var from = new Vector2();
            return Add(new Tween(), null, duration, () => from = getter(), f => setter(from + (endValue - from) * f));
        }
    }

    public static class ShortcutExtensions
    {
        static Tween Move(Transform t, Func<Vector3, Vector3> end, float duration)
        {
            var from = Vector3.zero;
            return DOTween.Add(new Tween(), t, duration, () => from = t.position, f => t.position = from + (end(from) - from) * f);
        }

        public static Tween DOMove(this Transform t, Vector3 endValue, float duration) => Move(t, p => endValue, duration);
        public static Tween DOMoveX(this Transform t, float endValue, float duration) => Move(t, p => new Vector3(endValue, p.y, p.z), duration);
        public static Tween DOMoveY(this Transform t, float endValue, float duration) => Move(t, p => new Vector3(p.x, endValue, p.z), duration);
        public static Tween DOMoveZ(this Transform t, float endValue, float duration) => Move(t, p => new Vector3(p.x, p.y, endValue), duration);

        public static Tween DORotate(this Transform t, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            // Euler angles are blended one by one, so a turn from 350 to 10 goes the long way
            // round; DOTween's default rotate mode takes the shorter way.
            return DOTween.Add(new Tween(), t, duration, () => from = t.eulerAngles, f => t.eulerAngles = from + (endValue - from) * f);
        }

        /// <summary>Turns about y to face the point.</summary>
        public static Tween DOLookAt(this Transform t, Vector3 towards, float duration)
        {
            // Only the y angle is set, unlike DOTween, whose DOLookAt by default turns on all axes
            // toward the point.
            var d = towards - t.position;
            return t.DORotate(new Vector3(0f, (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0f), duration);
        }

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return DOTween.Add(new Tween(), t, duration, () => from = t.localScale, f => t.localScale = from + (endValue - from) * f);
        }

        /// <summary>Shakes the scale by punch, vibrato times, dying out back to the start scale.</summary>
        public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var from = Vector3.zero;
            // The elasticity argument is ignored here; in DOTween it sets how far the scale swings
            // past its start on the way back.
            return DOTween.Add(new Tween(), t, duration, () => from = t.localScale,
                f => t.localScale = from + punch * (float)(Math.Sin(f * Math.PI * vibrato) * (1 - f))).SetEase(Ease.Linear);
        }

        public static void DOKill(this Component c) => DOTween.Kill(c);

        public static Tween DOFade(this CanvasGroup g, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Add(new Tween(), g, duration, () => from = g.alpha, f => g.alpha = from + (endValue - from) * f);
        }

        public static Tween DOColor(this Text text, Color endValue, float duration)
        {
            var from = Color.white;
            return DOTween.Add(new Tween(), text, duration, () => from = text.color, f => text.color =
                new Color(from.r + (endValue.r - from.r) * f, from.g + (endValue.g - from.g) * f, from.b + (endValue.b - from.b) * f, from.a + (endValue.a - from.a) * f));
        }
    }
}
