/*
 * A game view presenter whose only addition is a public Init that calls the base Init.
 */
using UnityEngine;

namespace v011_mostcolor {
    public class SharedGameViewPresenter : GameViewPresenterBase {
        public SharedGameViewPresenter() : base() {
        }

        public void Init () {
            base.Init();
        }
    }
}
