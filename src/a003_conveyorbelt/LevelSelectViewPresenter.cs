using System.Collections.Generic;
using UnityEngine;

namespace a003_conveyorbelt {
	public class LevelSelectViewPresenter : GameViewPresenterBase {
        public OnBackSelectedEvent onBackSelected;
        public OnLevelSelectedEvent onLevelSelected;

        public List<LevelSelectButtonView> listOfButtons;
        public LevelSelectBackButtonView backButton;
        public ScrollSnapRect scrollSnap;
        public GameObject levelParent;

        public void Init(int startLevel) {
            //start at 0,1,2 page depending on what level the player is
            if (startLevel > 20) {
                scrollSnap.startingPage = 2;
            } else if (startLevel > 10) {
                scrollSnap.startingPage = 1;
            } else {
                scrollSnap.startingPage = 0;
            }
            // The starting page is set before Init and setup so the scroll opens there.
            scrollSnap.Init();
            scrollSnap.SetupScrollSnapRect();

            levelParent.SetActive(true);
            onBackSelected = new OnBackSelectedEvent();
            onLevelSelected = new OnLevelSelectedEvent();

            //init all buttons with number of levels
            //the number of buttons should equal the level count
            for (int i = 0; i < 30; i++) {
                listOfButtons[i].Init();
            }

            //now unlock all buttons from level 1 up to the startLevel
            for (int i = 0; i < startLevel; i++) {
                listOfButtons[i].UnlockThis();
                listOfButtons[i].onLevelSelected.RemoveAllListeners();
                listOfButtons[i].onLevelSelected.AddListener(LevelClicked);
            }

            //now lock all buttons from startLevel to the last
            for (int i = startLevel; i < 30; i++) {
                listOfButtons[i].LockThis();
            }

            //lastly add onclick for backbutton;
            backButton.Init();
            backButton.onBackSelected.RemoveAllListeners();
            backButton.onBackSelected.AddListener(BackClicked);
        }

        public void SwitchOff() {
            levelParent.SetActive(false);
        }

        private void LevelClicked(LevelSelectButtonView lsbv) {
            //relay information back to LevelSelectCanvasPresenter
            onLevelSelected.Invoke(lsbv);
        }

        private void BackClicked() {
            Debug.Log("LevelSelectViewPresenter:BackClicked");
            onBackSelected.Invoke();
        }

        private void Update() {

        }

        private void Start() {

        }
    }
}
