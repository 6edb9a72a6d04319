// Stand-in for DOTween's Tweener: moves a transform's scale, then runs its OnComplete.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        private readonly Transform target;
        private readonly Vector3 from, to;
        private readonly float duration;
        private float elapsed;
        private Action onComplete;

        internal Tweener(Transform target, Vector3 to, float duration)
        {
            this.target = target;
            from = target.localScale;
            this.to = to;
            this.duration = duration;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            // Scale moves linearly here, whereas DOTween eases tweens by default with OutQuad.
            target.localScale = Vector3.Lerp(from, to, Math.Min(1f, elapsed / duration));
            if (elapsed >= duration)
            {
                DOTween.tweens.Remove(this);
                onComplete?.Invoke();
            }
        }
    }
}
