/*
 * Instantiates mushroom views from prefab tables into positional containers, gives each one a
 * pattern and a color pair, and tracks them in listOfMushroom. Each view's click event is routed
 * into the presenter's single onMushroomClicked, so outside code listens in one place. Init must
 * run before CreateMushroom, because it builds the prefab and color tables that creation indexes.
 */
namespace v006_set{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using System.Collections;
    using System.Collections.Generic;
    using System;

    public class MushroomViewPresenter : GameViewPresenterBase {
        public MushroomView[] littlePrefab;
        public MushroomView[] tallPrefab;
        public MushroomView[] treePrefab;
        public GameObject[] containerObjects;
        public Sprite[] patterns;
        [Header("setup by script")]
        public OnMushRoomClickedEvent onMushroomClicked;

        public List<MushroomView> listOfMushroom;
        
        /// <summary>
        /// Rows are shapes (0 tree, 1 tall, 2 little) and columns are prefab numbers within that
        /// shape.
        /// </summary>
        MushroomView[][] allPrefab;

        Color[,] mushroomColors;
        
        public MushroomViewPresenter() {}

        public void Init() {
            // Destroys views left from an earlier round before the list and the event are
            // replaced.
            RemoveAllMushroom();
            onMushroomClicked = new OnMushRoomClickedEvent();
            listOfMushroom = new List<MushroomView>();
            //Reset Mushroom
            RemoveAllMushroom();
            //AllPrefab[mushroomShape][num]
            allPrefab = new MushroomView[3][];
            allPrefab[0] = treePrefab;
            allPrefab[1] = tallPrefab;
            allPrefab[2] = littlePrefab;
            //Color Setup
            ColorSetup();
        }

        /// <summary>
        /// Fills a 3 by 2 table from the string array at index i * 2 + j, so color index 1 takes
        /// entries 2 and 3. A string that fails to parse leaves its cell at the default Color.
        /// </summary>
        private void ColorSetup() {
            mushroomColors = new Color[3, 2];
            string[] tempStr = {"#e8cbc5", "#de522f", "#edd4ab", "#ffbc36", "#acf0c0", "#3ecdb8"};
            for(int i = 0; i < 3; ++i) {
                for (int j = 0; j < 2; ++j) {
                    Color tempColor;
                    if (ColorUtility.TryParseHtmlString(tempStr[i * 2 + j], out tempColor)) {
                        mushroomColors[i, j] = tempColor;
                    }
                }
            }
        }

        /// <summary>
        /// A shape cast to 1 with mushroomNum 2 instantiates tallPrefab[2] under
        /// containerObjects[positionId]. Column 0 of the chosen color row tints the bottom images
        /// and column 1 tints the main images.
        /// </summary>
        public void CreateMushroom(MushroomAttr _attr) {
            //Instantiate prefab
            MushroomView _temp = Instantiate(allPrefab[(int)_attr.mushroomShape][_attr.mushroomNum], containerObjects[_attr.positionId].transform);
            //Init Mushroom
            _temp.CreateMushroom(_attr, patterns[(int)_attr.mushroomPattern], mushroomColors[(int)_attr.mushroomColor, 0], mushroomColors[(int)_attr.mushroomColor, 1]);
            //Add Listner
            _temp.onMushroomClicked.RemoveAllListeners();
            // This works because the view's click event was created synchronously inside
            // CreateMushroom above.
            _temp.onMushroomClicked.AddListener(MushroomClicked);
            //Add Mushroom to list
            listOfMushroom.Add(_temp);
        }

        private IEnumerator WaitForSeconds() {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.2f));
        }

        public void RemoveAllMushroom() {
            if (listOfMushroom != null) {
                for (int i = 0; i < listOfMushroom.Count; ++i) {
                    Destroy(listOfMushroom[i].gameObject);
                }
            }
            listOfMushroom = new List<MushroomView>();
        }

        /// <summary>
        /// Each view is removed from tracking before it is destroyed, so later lookups no longer
        /// see it.
        /// </summary>
        public void RemoveListOfMushroom(List<MushroomView> inputList) {
            for(int i = 0; i < inputList.Count; ++ i) {
                listOfMushroom.Remove(inputList[i]);
                Destroy(inputList[i].gameObject);
            }
        }

        void MushroomClicked(MushroomView mv, PointerEventData data) {
            onMushroomClicked.Invoke(mv, data);
        }

        void Update() {

        }

        /// <summary>
        /// Returns the first tracked view at the same position, or the first tracked view when none
        /// matches; the list must not be empty.
        /// </summary>
        public MushroomView ReturnView(MushroomAttr attr){
            MushroomView answer = listOfMushroom[0];
            foreach(MushroomView temp in listOfMushroom) {
                if (temp.attr.positionId == attr.positionId) {
                    return temp;
                }
            }
            return answer;
        }

        void OnDestroy() {
            if (onMushroomClicked != null) {
                onMushroomClicked.RemoveAllListeners();
            }
        }
    }
}
