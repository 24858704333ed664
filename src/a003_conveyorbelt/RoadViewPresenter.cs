/*
 * Holds the level's normal roads. Init starts each road's animation at speed 0, and SpeedControl
 * sets one speed on all of them.
 */
using UnityEngine;

namespace a003_conveyorbelt {
    public class RoadViewPresenter : GameViewPresenterBase{
        public NormalRoadView[] listOfCurrentRoad;

        public void Init(NormalRoadView[] _listOfCurrentRoad) {
            listOfCurrentRoad = _listOfCurrentRoad;

            foreach(NormalRoadView rv in listOfCurrentRoad) {
                // Speed 0 leaves the belt animations still until SpeedControl sets a real speed.
                rv.InitAnim(0f);
            }
        }

        public void SpeedControl(float _speed) {
            foreach(NormalRoadView rv in listOfCurrentRoad) {
                rv.ChangeSpeed(_speed);
            }
        }

        private void Start() {

        }

        private void Update() {

        }
    }
}
