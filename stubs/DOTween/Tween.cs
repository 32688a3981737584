// Stand-in for DOTween's core (DG.Tweening: DOTween, Tween, Tweener, Sequence, the settings and control
// extensions): tweens move values over frames. One Update hook on the engine loop advances every playing
// tween by Time.deltaTime, as DOTween's own component does; tweens play on creation and are killed when
// they complete. As in DOTween's safe mode, a tween whose target was destroyed is killed quietly.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;
        internal float duration, position;
        internal bool active = true, playing = true, started, nested;
        internal Object target;

        internal abstract void Startup();
        internal abstract void Goto(float time);
        internal virtual bool TargetLost => target is Object o && o == null;

        // Moves the tween on by dt; completing fires onComplete, then the automatic kill.
        internal void Advance(float dt)
        {
            if (TargetLost) { DoKill(); return; }
            if (!started) { started = true; Startup(); }
            position = Math.Min(position + dt, duration);
            bool done = position >= duration - 1e-5f;
            if (done) position = duration;
            Goto(position);
            if (done) Complete();
        }

        internal void Complete()
        {
            playing = false;
            Invoke(onComplete);
            DoKill();
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = playing = false;
            DOTween.s_Tweens.Remove(this);
            Invoke(onKill);
        }

        static void Invoke(TweenCallback callback)
        {
            if (callback != null) EngineLoop.Guard(() => callback());
        }
    }

    // Every tween of the project moves a Vector2 (anchored position, size delta).
    public class Tweener : Tween
    {
        readonly Func<Vector2> _getter;
        readonly Action<Vector2> _setter;
        Vector2 _start, _end;
        internal AnimationCurve curve;
        internal float curveLength;

        internal Tweener(Object target, Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
        {
            this.target = target; _getter = getter; _setter = setter; _end = endValue; this.duration = duration;
            DOTween.Add(this);
        }

        internal override void Startup() => _start = _getter();

        // From(): the given value becomes the start, applied at once, and the current value the end.
        internal void MakeFrom()
        {
            var current = _getter();
            _start = _end; _end = current; started = true;
            _setter(_start);
        }

        internal override void Goto(float time)
        {
            float p = duration > 0 ? time / duration : 1f;
            float e = curve != null ? curve.Evaluate(p * curveLength) : 1f - (1f - p) * (1f - p); // default ease: OutQuad
            _setter(_start + (_end - _start) * e);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _items = new List<(float, Tween)>();

        internal Sequence() => DOTween.Add(this);

        // Join places the tween at the start of the previous one; with no Append in use, that is time 0.
        internal void AddJoined(Tween t)
        {
            t.nested = true;
            DOTween.s_Tweens.Remove(t);
            _items.Add((0f, t));
            duration = Math.Max(duration, t.duration);
        }

        internal override void Startup() { }

        internal override void Goto(float time)
        {
            foreach (var (at, t) in _items)
            {
                if (time < at || !t.active) continue;
                if (!t.started) { t.started = true; t.Startup(); }
                t.position = Math.Min(time - at, t.duration);
                t.Goto(t.position);
            }
        }

        internal override bool TargetLost => _items.Exists(i => i.tween.TargetLost);

        internal override void DoKill()
        {
            if (!active) return;
            foreach (var (_, t) in _items) t.active = t.playing = false;
            base.DoKill();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Hooked;

        static DOTween() => EngineLoop.ResetHandlers += () => { s_Tweens.Clear(); s_Hooked = false; };

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t)
        {
            s_Tweens.Add(t);
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.Register(EnginePhase.Update, Update);
        }

        static bool Update()
        {
            foreach (var t in s_Tweens.ToArray())
                if (t.active && t.playing && !t.nested) t.Advance(Time.deltaTime);
            if (s_Tweens.Count > 0) return true;
            s_Hooked = false;
            return false;
        }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active) t.playing = true;
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (!complete) { t.DoKill(); return; }
            if (!t.started) { t.started = true; t.Startup(); }
            t.position = t.duration;
            t.Goto(t.duration);
            t.Complete();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.AddJoined(t);
            return s;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }

        // The curve is read over its own time span, whatever the tween's duration (as DOTween does).
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tweener
        {
            var keys = animCurve.keys;
            t.curve = animCurve;
            t.curveLength = keys.Length > 0 ? keys[keys.Length - 1].time : 0f;
            return t;
        }
    }
}
