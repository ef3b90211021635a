// Small working replacement for the DOTween tweening library, written from how the scripts call it: only
// those members. One hidden object kept across scenes advances every playing tween each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening {
    public enum Ease { OutQuad, InOutCubic, OutBounce }
    public enum LoopType { Restart, Yoyo }
    public enum LogBehaviour { ErrorsOnly }

    public static class DOTween {
        internal static readonly List<Tween> playing = new List<Tween>();
        static GameObject runner;

        /// <summary>
        /// The three arguments are ignored here, unlike DOTween, where they set recycling, safe
        /// mode and the log level; this only makes the runner object once.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) {
            if (runner == null) {
                runner = new GameObject("[DOTween]") { hideFlags = HideFlags.HideInHierarchy };
                runner.AddComponent<TweenRunner>();
                UnityEngine.Object.DontDestroyOnLoad(runner);
            }
        }

        public static Sequence Sequence() => new Sequence();

        public static Tween To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            new Tweener(null, getter, setter, endValue, duration);
    }

    class TweenRunner : MonoBehaviour {
        void Update() {
            foreach (var tween in DOTween.playing.ToList()) {
                tween.Advance(Time.deltaTime);
            }
        }
    }

    public class Tween {
        internal float duration, elapsed;
        internal bool relative, started;
        internal Ease ease = Ease.OutQuad;
        int loops = 1;
        LoopType loopType;

        internal Tween() {
            DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
            DOTween.playing.Add(this);
        }

        public Tween SetEase(Ease ease) {
            this.ease = ease;
            return this;
        }

        public Tween SetRelative() {
            relative = true;
            return this;
        }

        /// <summary>Plays the tween loops times, -1 for ever; Yoyo plays every other loop backward.</summary>
        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart) {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal virtual bool Dead => false;

        internal void Advance(float deltaTime) {
            bool dead = Dead;
            if (!dead) {
                Goto(elapsed + deltaTime);
            }
            if (dead || elapsed >= FullDuration) {
                DOTween.playing.Remove(this);
            }
        }

        /// <summary>Shows the tween at a time since its start, loops counted, finishing each loop it passes.</summary>
        internal void Goto(float time) {
            if (!started) {
                started = true;
                Begin();
            }
            time = Math.Min(time, FullDuration);
            int loop = Loop(time);
            for (int passed = Loop(elapsed); passed < loop; passed++) {
                Render(passed, duration);
            }
            Render(loop, time - loop * duration);
            elapsed = time;
        }

        int Loop(float time) => Math.Min((int)(time / duration), loops < 0 ? int.MaxValue : loops - 1);

        void Render(int loop, float time) => Show(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - time : time);

        internal virtual void Begin() { }

        internal virtual void Show(float time) { }

        internal float Eased(float f) {
            switch (ease) {
                case Ease.InOutCubic:
                    return f < 0.5f ? 4 * f * f * f : 1 - MathF.Pow(2 - 2 * f, 3) / 2;
                case Ease.OutBounce:
                    if (f < 1 / 2.75f) return 7.5625f * f * f;
                    if (f < 2 / 2.75f) return 7.5625f * (f -= 1.5f / 2.75f) * f + 0.75f;
                    if (f < 2.5f / 2.75f) return 7.5625f * (f -= 2.25f / 2.75f) * f + 0.9375f;
                    return 7.5625f * (f -= 2.625f / 2.75f) * f + 0.984375f;
                default:
                    return f * (2 - f);
            }
        }
    }

    /// <summary>Tweens a Vector3 from the value it reads when it first plays to the end value, or shakes about it.</summary>
    class Tweener : Tween {
        readonly UnityEngine.Object target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 endValue;
        Vector3 from, to;
        internal Func<float, Vector3> shake;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override bool Dead => target is not null && target == null;

        internal override void Begin() {
            from = getter();
            to = relative ? from + endValue : endValue;
        }

        internal override void Show(float time) {
            float eased = Eased(time / duration);
            setter(shake != null ? from + shake(eased) : from + (to - from) * eased);
        }
    }

    public class Sequence : Tween {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastStart, shown;

        public Sequence Append(Tween tween) => Insert(duration, tween);

        public Sequence Join(Tween tween) => Insert(lastStart, tween);

        public Sequence Insert(float atPosition, Tween tween) {
            DOTween.playing.Remove(tween);
            items.Add((atPosition, tween));
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + tween.FullDuration);
            return this;
        }

        public float Duration(bool includeLoops = true) => includeLoops ? FullDuration : duration;

        internal override bool Dead => items.Any(item => item.tween.Dead);

        /// <summary>Going forward plays the tweens in order; going back rewinds them in reverse order.</summary>
        internal override void Show(float time) {
            // A Sequence's own ease never reaches its tweens here, since this passes the time
            // through unchanged; in DOTween, SetEase on a Sequence reshapes its whole timeline.
            var order = time >= shown ? items : Enumerable.Reverse(items).ToList();
            foreach (var (at, tween) in order) {
                if (time >= at || tween.elapsed > 0) {
                    tween.Goto(Math.Clamp(time - at, 0, tween.FullDuration));
                }
            }
            shown = time;
        }
    }

    public static class ShortcutExtensions {
        public static Tween DOMove(this Transform transform, Vector3 endValue, float duration) =>
            new Tweener(transform, () => transform.position, v => transform.position = v, endValue, duration);

        public static Tween DOMoveX(this Transform transform, float endValue, float duration) =>
            new Tweener(transform, () => transform.position, v => transform.position = new Vector3(v.x, transform.position.y, transform.position.z), new Vector3(endValue, 0, 0), duration);

        public static Tween DOMoveY(this Transform transform, float endValue, float duration) =>
            new Tweener(transform, () => transform.position, v => transform.position = new Vector3(transform.position.x, v.y, transform.position.z), new Vector3(0, endValue, 0), duration);

        public static Tween DORotate(this Transform transform, Vector3 endValue, float duration) =>
            new Tweener(transform, () => transform.eulerAngles, v => transform.eulerAngles = v, endValue, duration);

        public static Tween DOScale(this Transform transform, Vector3 endValue, float duration) =>
            new Tweener(transform, () => transform.localScale, v => transform.localScale = v, endValue, duration);

        public static Tween DOScaleY(this Transform transform, float endValue, float duration) =>
            new Tweener(transform, () => transform.localScale, v => transform.localScale = new Vector3(transform.localScale.x, v.y, transform.localScale.z), new Vector3(0, endValue, 0), duration);

        /// <summary>
        /// Swings the rotation about where it starts, vibrato swings a second within strength, each cut by up to
        /// randomness / 180 of it, shrinking to the end with fadeOut; it ends at the start.
        /// </summary>
        public static Tween DOShakeRotation(this Transform transform, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut) {
            // Here randomness only shortens each swing. In DOTween it is an angle from 0 to 180 by
            // which each shake's direction may turn, and 0 shakes along a single direction.
            int count = Math.Max(1, (int)(vibrato * duration));
            var swings = new Vector3[count + 2];
            for (int i = 1; i <= count; i++) {
                float size = (1 - UnityEngine.Random.Range(0, randomness / 180)) * (fadeOut ? (count - i + 1f) / count : 1);
                swings[i] = strength * (i % 2 == 1 ? size : -size);
            }
            return new Tweener(transform, () => transform.eulerAngles, v => transform.eulerAngles = v, default, duration) {
                shake = eased => {
                    float at = eased * (count + 1);
                    int i = Math.Min((int)at, count);
                    return swings[i] + (swings[i + 1] - swings[i]) * (at - i);
                }
            };
        }
    }
}
