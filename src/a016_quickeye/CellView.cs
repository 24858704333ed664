/*
 * Represents one hex cell of the board: its data lives in attr, its look in the Animator on
 * baseCell, and presses are raised as onCellClicked carrying this cell. A cell is set up either
 * from a CellAttr by InitCell or from raw values by InitCellDetail; one of them must run before
 * any animation method, because _anim is only looked up there. SetAnswer stores and shows a number
 * and plays the appear animation, while SetNullAnswer clears it and turns off canClick.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a016_quickeye
{
    public class CellView : GameViewBase
    {
        public CellAttr attr;

        [SerializeField]
        Text ansText;

        public bool canClick;

        Animator _anim;
        [SerializeField]
        GameObject baseCell;
        [SerializeField]
        Image smallHex;
        [SerializeField]
        Image changeBase;
        [SerializeField]
        Image wordMask;

        public OnCellClickedEvent onCellClicked;

        void Awake()
        {
        }

        void OnDestroy()
        {
            onCellClicked.RemoveAllListeners();
        }

        public void InitCell(CellAttr _attr)
        {
            attr = _attr;
            _anim = baseCell.GetComponent<Animator>();
            smallHex.color = _attr.color;
            changeBase.color = _attr.color;
            wordMask.color = _attr.color;
        }

        public void InitEmptyCell(CellAttr _attr)
        {
            attr = _attr;
            DisableObject();
        }

        public void InitCellDetail(Color _color, int _id, int _x, int _y)
        {
            base.Start();
            _anim = baseCell.GetComponent<Animator>();
            smallHex.color = _color;
            changeBase.color = _color;
            wordMask.color = _color;
        }

        /// <summary>
        /// id defaults to -1 when no cell index is given.
        /// </summary>
        public void SetAnswer(int _answer, int id = -1)
        {
            attr.ans = _answer;
            attr.cellIndex = id;
            ansText.text = _answer.ToString();
            AppearAnim();
        }

        public void SetNullAnswer()
        {
            canClick = false;
            attr.ans = null;
            ansText.text = "";
        }

        /// <summary>
        /// The cast throws when attr.ans is null, as it is after SetNullAnswer, so this must only
        /// be called on cells that hold an answer.
        /// </summary>
        public int GetAns()
        {
            return (int)attr.ans;
        }

        /// <summary>
        /// Hides only the baseCell child; this component's own GameObject stays active.
        /// </summary>
        public void DisableObject()
        {
            canClick = false;
            baseCell.SetActive(false);
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            onCellClicked.Invoke(this, data);
        }

        public void CorrectAnim()
        {
            _anim.SetTrigger("correct");
        }

        public void AppearAnim()
        {
            _anim.SetTrigger("appear");
        }

        public void DisappearAnim()
        {
            _anim.SetTrigger("disappear");
        }


    }
}
