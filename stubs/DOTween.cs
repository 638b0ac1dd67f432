// Stand-in for the DOTween library (DG.Tweening), not its code: only DOMoveY, SetRelative and
// OnComplete, which src/ calls. A hidden object kept across scenes steps the tweens each frame by
// the scaled frame time; the move is linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        private static readonly List<Tweener> running = new List<Tweener>();
        private static TweenRunner runner;
        private readonly Transform target;
        private readonly float endValue;
        private readonly float duration;
        private bool relative;
        private TweenCallback onComplete;
        private float elapsed;
        private float from;
        private float to;

        internal Tweener(Transform target, float endValue, float duration)
        {
            this.target = target;
            this.endValue = endValue;
            this.duration = duration;
            if (runner == null)
            {
                GameObject holder = new GameObject { name = "[DOTween]" };
                UnityEngine.Object.DontDestroyOnLoad(holder);
                runner = holder.AddComponent<TweenRunner>();
            }
            running.Add(this);
        }

        public Tweener SetRelative()
        {
            relative = true;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        internal static void StepAll(float deltaTime)
        {
            running.RemoveAll(t => t.Step(deltaTime));
        }

        // Returns true when the tween is over; one whose target is gone ends without its callback.
        private bool Step(float deltaTime)
        {
            if (target == null)
            {
                return true;
            }
            if (elapsed == 0)
            {
                from = target.position.y;
                to = relative ? from + endValue : endValue;
            }
            elapsed += deltaTime;
            Vector3 position = target.position;
            position.y = from + (to - from) * Math.Min(1, elapsed / duration);
            target.position = position;
            if (elapsed < duration)
            {
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        void Update()
        {
            Tweener.StepAll(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, endValue, duration);
        }
    }
}
