// Stand-in for DOTween (DG.Tweening): a small tween library. Tweens run linearly and advance with
// the engine's frames (Engine.Frame); a finished tween calls OnComplete, then OnKill.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens join a shared list when made. Each frame steps a snapshot of that list, so a tween
    /// killed mid-frame by another tween's callback is skipped. Engine.Settle waits only while a
    /// tween with a positive loop count remains, so a SetLoops(-1) tween never holds it.
    /// </summary>
    public enum Ease { Linear }
    public enum LoopType { Restart }
    public enum RotateMode { FastBeyond360 }

    public class Tweener
    {
        readonly float duration;
        readonly Action<float> apply;
        float elapsed;
        internal int loops = 1;
        Action onComplete, onKill;

        internal Tweener(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            DOTween.tweens.Add(this);
        }

        public Tweener OnComplete(Action action) { onComplete = action; return this; }
        public Tweener OnKill(Action action) { onKill = action; return this; }

        /// <summary>-1 loops for ever.</summary>
        public Tweener SetLoops(int loops, LoopType loopType) { this.loops = loops; return this; }
        public Tweener SetEase(Ease ease) => this;

        public bool IsPlaying() => DOTween.tweens.Contains(this);

        public void Kill()
        {
            if (DOTween.tweens.Remove(this))
                onKill?.Invoke();
        }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < duration)
            {
                apply(elapsed / duration);
                return;
            }
            apply(1);
            elapsed = 0;
            if (--loops != 0)
                return;
            onComplete?.Invoke();
            Kill();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tweener> tweens = new List<Tweener>();
        internal static bool Busy => tweens.Any(t => t.loops > 0);

        internal static void Step(float deltaTime)
        {
            foreach (Tweener tween in tweens.ToList())
                if (tween.IsPlaying())
                    tween.Step(deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return new Tweener(duration, t => target.position = start + (endValue - start) * t);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 start = target.rotation.eulerAngles;
            return new Tweener(duration, t => target.rotation = Quaternion.Euler(start + (endValue - start) * t));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = target.color.a;
            return new Tweener(duration, t => target.color.a = start + (endValue - start) * t);
        }
    }
}
