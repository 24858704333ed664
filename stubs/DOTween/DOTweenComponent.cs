// Stand-in for DG.Tweening.Core.DOTweenComponent (DOTween): the hidden component whose Update moves the tweens.
using UnityEngine;

namespace DG.Tweening.Core
{
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }

        void OnDestroy() { DOTween.Dropped(this); }
    }
}
