/*
 * Presenter that adds nothing to its base class; Init only calls the base Init.
 */
namespace v006_set{
    using UnityEngine;
    using UnityEngine.UI;

    public class SharedGameViewPresenter : GameViewPresenterBase {
        public SharedGameViewPresenter() { }

        public void Init() {
            base.Init();            
        }
    }
}
