/*
 * Exposes the base presenter's initialisation as a public Init that forwards to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace m013_clickbyorder
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        public void Init()
        {
            base.Init();
        }
    }
}
