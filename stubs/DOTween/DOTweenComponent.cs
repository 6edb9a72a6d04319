// Stand-in for DOTween's own component, whose Update moves the tweens.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            foreach (var tween in DOTween.tweens.ToArray())
            {
                tween.Step(Time.deltaTime);
            }
        }
    }
}
