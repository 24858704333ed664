/*
 * Represents one coloured square of the grid. It holds its colour, colour id and position index,
 * shows the colour on its Image, and raises onGridClicked with itself as sender on pointer-down.
 * Init must run before ChangeColor or any click, because it creates the event and looks up the
 * Image and Animator.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace v011_mostcolor {
    public class GridView : GameViewBase {
        public Color color;
        public int colorId;

        /// <summary>
        /// Stays 0 unless SetPosIndex runs, which CreateGrid only does when given a position id.
        /// </summary>
        int _posId;
        public int posId { get { return _posId; } }

        Image image;
        Animator anim;

        public OnGridClickedEvent onGridClicked;

        void Start () {
            base.Start();
        }

        void OnDestroy () {
            if (onGridClicked != null)
                onGridClicked.RemoveAllListeners();
        }

        public void Init () {
            onGridClicked = new OnGridClickedEvent();

            image = GetComponent<Image>();
            anim = GetComponent<Animator>();
        }

        public void ChangeColor (Color _color, int _colorId) {
            color = _color;
            image.color = _color;
            colorId = _colorId;
        }

        public void SetPosIndex (int id) {
            _posId = id;
        }

        protected override void OnPointerDownDelegate (UnityEngine.EventSystems.PointerEventData data) {
            onGridClicked.Invoke(this, data);
        }

        public void GridFadeOut () {
            anim.SetTrigger("out");
        }

        public void GridWrong () {
            anim.SetTrigger("wrong");
        }
    }
}
