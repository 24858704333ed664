/*
 * Spawns BoxView objects, tracks the live ones in listOfBoxes and relays their events. CreateBox
 * instantiates the prefab that matches the box type at the start point, calls Init and then
 * subscribes. BoxReachEnd forwards to this presenter's onBoxReachEnd. BoxDestroy removes the box
 * from the list and destroys its GameObject, and SpeedControl pushes one speed to every listed
 * box.
 */
using System.Collections.Generic;
using UnityEngine;

namespace a003_conveyorbelt {
    public class BoxViewPresenter : GameViewPresenterBase {
        //coloring for boxview prefabs
        public List<Color> boxColors;
        public List<Color> doubleBoxColors;

        public List<BoxView> boxPrefab;
        public GameObject boxParent;

        /// <summary>
        /// This class never creates this event, so its owner must assign it before any box reaches
        /// its end.
        /// </summary>
        public OnBoxReachEndEvent onBoxReachEnd;

        public List<BoxView> listOfBoxes;

        private void Start() {

        }

        /// <summary>
        /// Resets listOfBoxes and copies both color lists into new lists, so later changes to the
        /// caller's lists do not show up here.
        /// </summary>
        public void Init(GameObject _boxParent, List<Color> firstColorList, List<Color> secondColorList) {
            listOfBoxes = new List<BoxView>();
            boxParent = _boxParent;
            boxColors = new List<Color>(firstColorList);
            doubleBoxColors = new List<Color>(secondColorList);
        }

        /// <summary>
        /// Parses HTML color strings and skips any that fail to parse. The resulting list can
        /// therefore be shorter than the input, with later colors shifted to lower indices.
        /// </summary>
        private void ColorSetup(string[] colorList, string[] secondColorList) {
            boxColors = new List<Color>();
            for (int i = 0; i < colorList.Length; i++) {
                Color tmpColor;
                if (ColorUtility.TryParseHtmlString(colorList[i], out tmpColor)) {
                    boxColors.Add(tmpColor);
                }
            }
            doubleBoxColors = new List<Color>();
            for (int i = 0; i < secondColorList.Length; i++) {
                Color tmpColor;
                if (ColorUtility.TryParseHtmlString(secondColorList[i], out tmpColor)) {
                    doubleBoxColors.Add(tmpColor);
                }
            }
        }


        /// <summary>
        /// Only boxes already in listOfBoxes get the new speed. A box created later keeps BoxView's
        /// default of 1 until the next call.
        /// </summary>
        public void SpeedControl(float _speed) {
            //when road changes speed, update the boxes speed here too
            foreach (BoxView bv in listOfBoxes) {
                bv.SpeedControl(_speed);
            }
        }

        public void CreateBox(int _id, BoxAttr _attr, StartPointView _startPoint) {
            // The prefab index is the numeric value of _attr.type, so boxPrefab must be ordered to
            // match that enum.
            BoxView tmpboxview = Instantiate(
                boxPrefab[(int)_attr.type],
                _startPoint.transform.position,
                Quaternion.identity,
                boxParent.transform
            );
            
            // The start point serves as the box's first road, so its inRoad and outRoad become the
            // first two waypoints.
            tmpboxview.Init(
                _id,
                _attr,
                _startPoint
            );

            // Subscribing comes after Init because Init replaces both event objects.
            tmpboxview.onBoxReachEnd.RemoveAllListeners();
            tmpboxview.onBoxReachEnd.AddListener(BoxReachEnd);
            tmpboxview.onBoxDestroy.RemoveAllListeners();
            tmpboxview.onBoxDestroy.AddListener(BoxDestroy);
            listOfBoxes.Add(tmpboxview);
        }

        private void BoxReachEnd(BoxView bv) {
            onBoxReachEnd.Invoke(bv);
        }

        /// <summary>
        /// Runs from the box's destroy event after its animation. Removing the box from the list
        /// before destroying it keeps SpeedControl from reaching a destroyed box.
        /// </summary>
        private void BoxDestroy(BoxView bv) {
            Debug.Log("BoxViewPresenter:BoxDestroy");
            listOfBoxes.Remove(bv);
            Destroy(bv.gameObject);
        }

        private void OnDestroy() {
            if (onBoxReachEnd != null) {
                onBoxReachEnd.RemoveAllListeners();
            }

        }

        private void Update() {

        }
    }
}
