/*
 * A presenter whose Init only runs the base presenter's Init.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace e008_fromsmalltobig
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        public void Init()
        {
            base.Init();
        }
    }
}
