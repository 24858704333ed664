/*
 * A presenter whose Init only calls the Init of GameViewPresenterBase.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace v001_pairing
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {

        public void Init()
        {
            base.Init();
        }
    }
}
