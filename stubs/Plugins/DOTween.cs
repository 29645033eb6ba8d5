// Replacement for the DOTween plug-in: linear float tweens, played frame by frame on a hidden GameObject.
using System.Collections.Generic;
using Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void DOSetter<T>(T value);

    public delegate void TweenCallback();

    public enum Ease
    {
        Linear
    }

    public class Tween
    {
        internal DOSetter<float> setter;
        internal float from;
        internal float to;
        internal float duration;
        internal int loops = 1;
        internal TweenCallback onComplete;
        private float elapsed;
        private int loopsDone;

        /// <summary>
        /// A completed tween starts again here, while DOTween kills a tween on completion by
        /// default, after which Restart does nothing.
        /// </summary>
        public void Restart()
        {
            elapsed = 0;
            loopsDone = 0;
            Set(from);
            DOTween.Play(this);
        }

        internal bool Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed >= duration)
            {
                if (loops >= 0 && ++loopsDone >= loops)
                {
                    Set(to);
                    if (onComplete != null)
                    {
                        FrameDriver.Run(() => onComplete());
                    }
                    return false;
                }
                elapsed = duration > 0 ? elapsed % duration : 0;
            }
            Set(duration > 0 ? from + (to - from) * elapsed / duration : to);
            return true;
        }

        private void Set(float value)
        {
            FrameDriver.Run(() => setter(value));
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        private static readonly List<Tween> Playing = new List<Tween>();
        private static FrameDriver driver;

        /// <summary>
        /// Tweens here run linearly even without SetEase, while DOTween's default ease is OutQuad.
        /// </summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var tween = new Tweener { setter = setter, from = startValue, to = endValue, duration = duration };
            Play(tween);
            return tween;
        }

        internal static void Play(Tween tween)
        {
            if (driver == null)
            {
                driver = FrameDriver.Create("[DOTween]", Tick);
            }
            if (!Playing.Contains(tween))
            {
                Playing.Add(tween);
            }
        }

        private static void Tick()
        {
            foreach (var tween in Playing.ToArray())
            {
                if (!tween.Step(Time.deltaTime))
                {
                    Playing.Remove(tween);
                }
            }
        }
    }

    public static class TweenExtensions
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            // There is no clamping here, while DOTween's DOFillAmount first clamps endValue into
            // the range 0 to 1.
            return DOTween.To(v => target.fillAmount = v, target.fillAmount, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(v => target.alpha = v, target.alpha, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), target.anchoredPosition.x, endValue, duration);
        }

        public static T SetLoops<T>(this T tween, int loops) where T : Tween
        {
            tween.loops = loops;
            return tween;
        }

        // Every tween here eases linearly, the only ease the game uses.
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }
}
