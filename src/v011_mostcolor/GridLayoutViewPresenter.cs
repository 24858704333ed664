/*
 * Builds and manages a grid of coloured GridView squares under a GridLayoutGroup. Colour ids index
 * a fixed seven-entry palette, and each square's click is forwarded through this presenter's own
 * onGridClicked event. Init must run before CreateGrid, because it fills colorList and creates the
 * event that Clicked invokes. SetCellSize fits square cells to the parent rect, and animator
 * triggers and particle systems play the layout, TV and win or lose effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace v011_mostcolor {
    public class GridLayoutViewPresenter : MonoBehaviour {
        public GridLayoutGroup gridLayout;
        public GameObject squarePrefab;
        public Animator gridLayoutAnim;
        public Animator tvAnim;

        public ParticleSystem winParticle;
        public ParticleSystem loseParticle;

        [Header("Setup by Script")]
        public List<GridView> existGrids;

        public OnGridClickedEvent onGridClicked;

        public Color[] colorList;
        public string[] colorStringList;
        public float gridSize;

        public void Init () {

            gridSize = 0;

            // Both arrays hold seven entries, so any colour id outside 0 to 6 throws when
            // colorList is indexed.
            colorList = new Color[7];
            colorStringList = new string[7];

            colorStringList[0] = "#FBDD9F"; //淺啡
            colorStringList[1] = "#0BB9B5"; //天藍
            colorStringList[2] = "#F4642F"; //橙色
            colorStringList[3] = "#B33F67"; //粉紅
            colorStringList[4] = "#4061B3"; //深藍
            colorStringList[5] = "#204242"; //墨綠
            colorStringList[6] = "#FFFFFF"; // nil

            // Destroys the squares from a previous round so that existGrids starts empty.
            ResetGrid();

            for (int i = 0; i < colorStringList.Length; i++) {
                Color newCol;
                // An entry that fails to parse keeps its default Color value.
                if (ColorUtility.TryParseHtmlString(colorStringList[i], out newCol))
                    colorList[i] = newCol;
            }

            onGridClicked = new OnGridClickedEvent();

            ResumeTV();

        }

        /// <summary>
        /// Returns the first square whose colour compares equal to answerColor. If none matches, it
        /// returns the GridView constructed on the first line, not one of the grid's squares.
        /// </summary>
        public GridView AnswerGrid (Color answerColor) {
            GridView gridview = new GridView(); //會有GC Alloc 問題

            for (int i = 0; i < existGrids.Count; i++) {
                if (existGrids[i].color == answerColor) {
                    gridview = existGrids[i];
                    break;
                }
            }
            return gridview;
        }

        public void CreateGrid (int _colorId, int? posId = null) {
            // Instantiating under the layout object lets GridLayoutGroup place the square in the
            // next cell.
            GridView gridView = Instantiate(squarePrefab, gridLayout.transform).GetComponent<GridView>();

            gridView.Init();
            gridView.ChangeColor(colorList[_colorId], _colorId);
            if (posId != null) {
                gridView.SetPosIndex(posId.Value);
            }
            gridView.onGridClicked.RemoveAllListeners();
            gridView.onGridClicked.AddListener(Clicked);

            existGrids.Add(gridView);
        }

        public void ResetGrid () {
            if (existGrids != null) {
                foreach (var grid in existGrids) {
                    Destroy(grid.gameObject);
                }
            }

            existGrids = new List<GridView>();
        }

        /// <summary>
        /// Coroutine that recolours the squares in order with a pause between each. Every square's
        /// colorId is set to 0 here, unlike ImmediateChangeGridColors, which stores the real id. A
        /// colorcode list longer than existGrids throws.
        /// </summary>
        public IEnumerator ChangeGridColors (List<int> colorcode, float timeToWait = 0.05f) {
            for (int i = 0; i<colorcode.Count; i++) {
                existGrids[i].ChangeColor(colorList[colorcode[i]], 0);
                yield return new WaitForSeconds(timeToWait);
            }
        }

        public void ImmediateChangeGridColors (List<int> colorcode) {
            for (int i = 0; i < colorcode.Count; i++) {
                existGrids[i].ChangeColor(colorList[colorcode[i]], colorcode[i]);
            }
        }

        /// <summary>
        /// Splits the parent rect into columns and rows after spacing, then takes the smaller fit
        /// so the cells stay square. For example, a 600 by 400 rect with spacing 10 for a 3 by 2
        /// grid gives (600-20)/3 = 193.3 and (400-10)/2 = 195, so the cells are 193.3 wide.
        /// </summary>
        public void SetCellSize (int width, int height) {
            RectTransform parentRect = gridLayout.GetComponent<RectTransform>();
            float availWidth = (parentRect.rect.width - gridLayout.spacing.x * (width - 1)) / (float)width;
            float availHeight = (parentRect.rect.height - gridLayout.spacing.y * (height - 1)) / (float)height;

            float size = Mathf.Min(availWidth, availHeight);

            gridLayout.cellSize = new Vector2(size, size);
            gridLayout.constraintCount = width;
            gridSize = size;
        }

        void OnDestroy () {
            if (onGridClicked != null)
                onGridClicked.RemoveAllListeners();
        }

        #region Event Triggers
        /// <summary>
        /// Relays a square's click to whoever listens on this presenter's event.
        /// </summary>
        void Clicked (GridView gv, UnityEngine.EventSystems.PointerEventData data) {
            onGridClicked.Invoke(gv, data);
        }
        #endregion

        #region Anim
        public void PauseTV () {
            tvAnim.SetTrigger("pause");
        }

        public void ResumeTV () {
            tvAnim.SetTrigger("resume");
        }

        public void LayoutIn () {
            gridLayoutAnim.SetTrigger("in");
        }

        /// <summary>
        /// Each square also plays its own fade-out alongside the layout's exit animation.
        /// </summary>
        public void LayoutOut () {
            gridLayoutAnim.SetTrigger("out");
            foreach (GridView grid in existGrids) {
                grid.GridFadeOut();
            }
        }

        public void PlayWinParticle () {
            winParticle.Play();
        }

        public void PlayLoseParticle () {
            loseParticle.Play();
        }
        #endregion
    }
}
