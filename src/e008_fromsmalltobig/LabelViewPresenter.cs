/*
 * Builds and manages a grid of LabelView cards. CreateRow creates row objects whose horizontal
 * spacing depends on the cards per row. InitLabel and InitEmpty then place a label or a
 * placeholder into a row by index, so the rows must exist first. Every label's click is routed
 * through ClickedAction to this presenter's own onLabelClickedListener. Init parses the colour
 * pools and clears earlier labels and rows, while DisableLayouts, PlayStartAnim and PlayEndAnim
 * stage the labels' entry and exit animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace e008_fromsmalltobig
{
    public class LabelViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        public OnLabelClickedEvent onLabelClickedListener;

        public GameObject rowsPrefab, verticalGroup, emptyPrefab;

        private GameObject emptySpace;

        public GameObject[] dices;

        public List<GameObject> rows;

        public LabelView labelViewPrefab;
        public List<LabelView> listOfLabels;

        /// <summary>
        /// A 2×2 pool that ColorSetting fills from the first four colour strings.
        /// </summary>
        public Color[,] genColorPool;
        public Color[] correctOrWrongColor;
        string[] genColorPoolString;

        void Start()
        {

        }

        public override void Init()
        {
            base.Init();
            ColorSetting();
            ResetLabel();
            ResetRow();
        }


        public void ColorSetting()
        {
            genColorPool = new Color[2, 2];
            correctOrWrongColor = new Color[2];
            genColorPoolString = new string[6]{
                "#a879b5",
                "#eda42d",
                "#1d9a9e",
                "#eb9a52",
                "#99b03f",
                "#e86c46"
            };
            Color getColor;
            // Index i maps to row i / 2 and column i % 2, so i = 3 goes to [1, 1]; a string that
            // fails to parse leaves its slot at the new array's default.
            for (int i = 0; i < 4; i++)
            {
                bool result = ColorUtility.TryParseHtmlString(genColorPoolString[i], out getColor);
                if (result)
                {
                    genColorPool[i / 2, i % 2] = getColor;
                }
            }

            // Strings 4 and 5 fill correctOrWrongColor[0] and [1].
            for (int i = 4; i < 6; i++)
            {
                bool result = ColorUtility.TryParseHtmlString(genColorPoolString[i], out getColor);
                if (result)
                {
                    correctOrWrongColor[i - 4] = getColor;
                }
            }
        }

        /// <summary>
        /// emptySpace keeps only the latest placeholder, and that is the one ResetLabel destroys.
        /// </summary>
        public void InitEmpty(int rowId)
        {
            emptySpace = Object.Instantiate(emptyPrefab, rows[rowId].transform);
        }


        /// <summary>
        /// rowId indexes rows, so CreateRow must have run first.
        /// </summary>
        public void InitLabel(LabelAttr _attr, int rowId, Color color)
        {
            LabelView temp = Object.Instantiate(labelViewPrefab, rows[rowId].transform);

            // A dice label whose actualValue is in 1..dices.Length gets dices[actualValue - 1] as
            // a child of its dice object and blank text, so a value of 3 uses dices[2]. Any other
            // value logs an error and shows the number instead. InitAttr receives the edited attr.
            if (_attr.displayText == "dice")
            {
                if (_attr.actualValue - 1 < dices.Length && _attr.actualValue > 0)
                {
                    Object.Instantiate(dices[_attr.actualValue - 1], temp.dice.transform);
                    _attr.displayText = string.Empty;
                    _attr.discountText = null;
                }
                else
                {
                    Debug.LogError("WrongInput for dice");
                    _attr.displayText = _attr.actualValue.ToString();
                    _attr.discountText = null;
                }
            }

            temp.InitAttr(_attr, color);
            temp.onLabelClickedListener.AddListener(ClickedAction);
            listOfLabels.Add(temp);
        }

        /// <summary>
        /// Returns the first label whose actualValue matches, or listOfLabels[0] when none does; on
        /// an empty list, the indexing before the loop throws.
        /// </summary>
        public LabelView ReturnLabel(int value)
        {
            LabelView temp = listOfLabels[0];
            foreach (LabelView i in listOfLabels)
            {
                if (i.attr.actualValue == value)
                {
                    return i;
                }
            }

            return temp;
        }

        /// <summary>
        /// Two cards get a spacing of 300, three get 200 and four get 50. Any other count gets 200
        /// / cardsPerRow in integer division, so 5 gives 40 and 1 gives 200, and a count of 0
        /// throws DivideByZeroException. rows is replaced by a new list of totalRows instances
        /// under verticalGroup.
        /// </summary>
        public void CreateRow(int totalRows, int cardsPerRow)
        {
            float spacing = 200f;
            if (cardsPerRow == 2)
                spacing = 300f;
            else if (cardsPerRow == 3)
                spacing = 200f;
            else if (cardsPerRow == 4)
                spacing = 50f;
            else
            {
                spacing = 200 / cardsPerRow;
            }

            rows = new List<GameObject>();
            for (int i = 0; i < totalRows; ++i)
            {
                rows.Add(Object.Instantiate(rowsPrefab, verticalGroup.transform));
                rows[i].GetComponent<HorizontalLayoutGroup>().spacing = spacing;
            }
        }

        /// <summary>
        /// Destroys the current row objects and starts an empty list, so later loops over rows
        /// never meet null.
        /// </summary>
        public void ResetRow()
        {
            if (rows != null)
            {
                foreach (GameObject row in rows)
                {
                    Object.Destroy(row);
                }
            }
            rows = new List<GameObject>();
        }

        /// <summary>
        /// Deletes each label and, if present, the placeholder, then starts an empty list; the
        /// placeholder is destroyed only when the list was non-null.
        /// </summary>
        public void ResetLabel()
        {
            if (listOfLabels != null)
            {
                foreach (LabelView l in listOfLabels)
                {
                    l.Delete();
                }
                if (emptySpace)
                {
                    Object.Destroy(emptySpace);
                }
            }
            listOfLabels = new List<LabelView>();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Re-raises a label's click on this presenter's event, so listeners need only subscribe
        /// here.
        /// </summary>
        void ClickedAction(LabelView lv, PointerEventData ped)
        {
            if (onLabelClickedListener != null)
            {
                onLabelClickedListener?.Invoke(lv, ped);
            }
        }

        /// <summary>
        /// Turning off the layout groups stops them from repositioning the labels while they
        /// animate; the labels stay hidden until PlayStartAnim reactivates them.
        /// </summary>
        public void DisableLayouts()
        {
            verticalGroup.GetComponent<VerticalLayoutGroup>().enabled = false;
            foreach (GameObject i in rows)
            {
                i.GetComponent<HorizontalLayoutGroup>().enabled = false;
            }
            foreach (LabelView labelView in listOfLabels)
            {
                labelView.gameObject.SetActive(false);
            }
        }

        public void EnableLayouts()
        {
            verticalGroup.GetComponent<VerticalLayoutGroup>().enabled = true;
            foreach (GameObject i in rows)
            {
                i.GetComponent<HorizontalLayoutGroup>().enabled = true;
            }
        }

        public void PlayStartAnim()
        {
            foreach (var label in listOfLabels)
            {
                label.gameObject.SetActive(true);
                label.StartDropAnim();
            }
        }

        /// <summary>
        /// This coroutine must be run with StartCoroutine. It fires FadeOut on each label 0.15 s
        /// apart, so with eight labels the last trigger fires after 1.05 s.
        /// </summary>
        public IEnumerator PlayEndAnim()
        {
            Debug.Log("PlayEndAnim");
            foreach (var label in listOfLabels)
            {
                label.StartLoseDropAnim();
                yield return new WaitForSeconds(0.15f);
            }
        }

    }
}
