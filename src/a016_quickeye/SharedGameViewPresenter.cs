/*
 * Adds an Init that only calls the base class Init.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a016_quickeye
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        public void Init()
        {
            base.Init();
        }

    }
}
