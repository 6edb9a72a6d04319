// Stand-in for DOTween: scale tweens on transforms, moved each frame by DOTweenComponent.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }

    public static class DOTween
    {
        /// <summary>
        /// Stored but never read here, whereas DOTween itself filters its log output by this value.
        /// </summary>
        public static LogBehaviour logBehaviour;
        internal static readonly List<Tweener> tweens = new List<Tweener>();

        public static void Init()
        {
            tweens.Clear();
            new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var tween = new Tweener(target, endValue, duration);
            tweens.Add(tween);
            return tween;
        }
    }
}
