/*
 * Turns colour strings and insect attributes into the on-screen grid of insects and forwards their
 * clicks. Init clears leftover columns and insects, creates a fresh onInsectClicked, and converts
 * colorStrings into listOfColor, one ColorClass per palette. InstantiateColumns fills horiGroup
 * with column objects laid out by its HorizontalLayoutGroup; RandomShiftColumns then turns the
 * layout off so per-column vertical offsets stay in place. InstantiateInsect places each insect in
 * column attr.x, using prefab attr.shapeId and palette attr.colorId, and relays its clicks through
 * this presenter's own event so listeners subscribe only here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace a009_insect
{
    [System.Serializable]
    public class ColorClass
    {
        public int ColorType;
        public List<Color> cColor;
        public List<Color> pColor;
        public List<Color> aColor;
    }

    public class InsectViewPresenter : GameViewPresenterBase
    {
        public InsectView[] insectsPrefab;
        public GameObject horiGroup;
        public GameObject linesPrefab;
        public GameObject showAnswerPrefab;

        [Header("setup by script")]
        public List<GameObject> listOfColumns;
        public List<InsectView> listOfInsects;
        public List<ColorClass> listOfColor;

        public OnInsectClickedEvent onInsectClicked;

        public void Init(List<List<List<string>>> colorStrings)
        {
            base.Init();
            RemoveAllColumns();
            RemoveAllInsect();
            onInsectClicked = new OnInsectClickedEvent();
            ColorSetup(colorStrings);
        }

        /// <summary>
        /// For each palette i, colorStrings[i][0], [1] and [2] fill cColor, pColor and aColor, so
        /// every palette needs at least three inner lists.
        /// </summary>
        void ColorSetup(List<List<List<string>>> colorStrings) {
            listOfColor = new List<ColorClass>();
            for (int i = 0; i < colorStrings.Count; i++)
            {
                ColorClass _cc = new ColorClass();
                _cc.cColor = new List<Color>();
                _cc.pColor = new List<Color>();
                _cc.aColor = new List<Color>();

                List<string> cColorString = colorStrings[i][0];
                List<string> pColorString = colorStrings[i][1];
                List<string> aColorString = colorStrings[i][2];

                Color _color;

                for (int j = 0; j < cColorString.Count; j++)
                {
                    // A string that TryParseHtmlString rejects is skipped rather than stored.
                    // Later colours then move down one index, and the list can end up shorter than
                    // the image groups InsectView.Create reads from it.
                    if (ColorUtility.TryParseHtmlString(cColorString[j], out _color))
                    {
                        _cc.cColor.Add(_color);
                    }
                }

                for (int j = 0; j < pColorString.Count; j++)
                {
                    if (ColorUtility.TryParseHtmlString(pColorString[j], out _color))
                    {
                        _cc.pColor.Add(_color);
                    }
                }

                for (int j = 0; j < aColorString.Count; j++)
                {
                    if (ColorUtility.TryParseHtmlString(aColorString[j], out _color))
                    {
                        _cc.aColor.Add(_color);
                    }
                }

                listOfColor.Add(_cc);
            }
        }

        public void InstantiateColumns(int amtOfColumn)
        {
            // The layout group is turned on while columns are added so that it arranges them side
            // by side.
            horiGroup.GetComponent<HorizontalLayoutGroup>().enabled = true;

            for (int i = 0; i < amtOfColumn; i++)
            {
                GameObject column = Instantiate(linesPrefab, horiGroup.transform);
                listOfColumns.Add(column);
            }
        }

        public void RandomShiftColumns(List<float> displacement)
        {
            // Turning the layout off first stops it from snapping the columns back to its own
            // positions once they have been moved.
            horiGroup.GetComponent<HorizontalLayoutGroup>().enabled = false;

            // displacement needs one entry per column. For example, displacement[1] = 50 raises
            // the second column by 50 world units in y.
            for (int i = 0; i < listOfColumns.Count; i++)
            {
                listOfColumns[i].transform.position = new Vector3(listOfColumns[i].transform.position.x, listOfColumns[i].transform.position.y + displacement[i]);
                // The two-argument Vector3 above also sets world z to 0, so local z is reset to 0
                // afterwards to keep the column on its parent's plane.
                listOfColumns[i].transform.localPosition = new Vector3(listOfColumns[i].transform.localPosition.x, listOfColumns[i].transform.localPosition.y, 0);
            }
        }

        void OnDestroy()
        {
            if (onInsectClicked != null)
            {
                onInsectClicked.RemoveAllListeners();
            }
        }

        public void InstantiateInsect(InsectAttr _attr)
        {
            // attr.shapeId indexes insectsPrefab, attr.x indexes listOfColumns and attr.colorId
            // indexes listOfColor, so InstantiateColumns and Init must already have filled those
            // lists.
            InsectView iv = Instantiate(insectsPrefab[_attr.shapeId], listOfColumns[_attr.x].transform);
            iv.Create(listOfColor[_attr.colorId], _attr);
            // Clearing first leaves this presenter's handler as the only listener, so each click
            // is forwarded exactly once.
            iv.onInsectClicked.RemoveAllListeners();
            iv.onInsectClicked.AddListener(InsectClicked);
            listOfInsects.Add(iv);
        }

        /// <summary>
        /// Matches by reference to the same InsectAttr object passed to InstantiateInsect, not by
        /// comparing field values, and returns the first match.
        /// </summary>
        public InsectView AnswerInsect(InsectAttr _attr)
        {
            InsectView findInsect = new InsectView();
            foreach (InsectView iv in listOfInsects)
            {
                if (iv.attr == _attr)
                {
                    findInsect = iv;
                    break;
                }
            }
            return findInsect;
        }

        /// <summary>
        /// Destroys the GameObject of every tracked insect, then starts a fresh list. A null list,
        /// as before the first Init, is treated as empty.
        /// </summary>
        public void RemoveAllInsect()
        {
            if (listOfInsects != null)
            {
                foreach (InsectView g in listOfInsects)
                {
                    Destroy(g.gameObject);
                }
            }

            listOfInsects = new List<InsectView>();
        }

        public void RemoveAllColumns()
        {
            if (listOfColumns != null)
            {
                foreach (GameObject g in listOfColumns)
                {
                    Destroy(g);
                }
            }

            listOfColumns = new List<GameObject>();
        }

        /// <summary>
        /// Re-raises the insect's click with the same view and screen position, so outside code
        /// needs only one subscription.
        /// </summary>
        void InsectClicked(InsectView iv, Vector3 pos)
        {
            onInsectClicked.Invoke(iv, pos);
        }
    }
}
