/*
 * Shows one picture question: a filled sprite plus a faint outline sprite in the same hue, turned
 * to a direction when the shape is an arrow. Animator triggers drive its open, change and init
 * animations. The parameterless ChangeQuestion sits next to the Animator and raises
 * onChangePicQuestion with this view, so the presenter can forward it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class PictureView : GameViewBase
    {
        private PictureAttr _attr;
        private Animator anim;

        // --- Show in Unity Editor ---
        [SerializeField]
        private Transform mainObject;
        [SerializeField]
        private Image picObject;
        [SerializeField]
        private Image picObjectLine;

        private ShapeType shapeType;

        // Event
        public OnChangePicQuestionEvent onChangePicQuestion;

        public PictureAttr attr
        {
            get { return _attr; }
        }


        // Start is called before the first frame update
        void Start()
        {
            if(GetComponent<Animator>()!= null)
            {
                anim = GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Cannot Find Animator!");
            }

            // Setup Event
            if (onChangePicQuestion == null)
            {
                // The event is created only when it is missing. PictureViewPresenter.SetupPictures
                // uses it directly, so this Start must have run before that call.
                onChangePicQuestion = new OnChangePicQuestionEvent();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void OnDestroy()
        {
            if(onChangePicQuestion != null)
            {
                onChangePicQuestion.RemoveAllListeners();
            }
        }

        public void Init()
        {

        }

        public void SetupPic(PictureAttr picAttr, Sprite _picObject, Sprite _picObjectLine, Color32 _color)
        {
            _attr = picAttr;

            picObject.sprite = _picObject;
            picObject.color = _color;

            picObjectLine.sprite =  _picObjectLine;
            // The outline keeps the fill's RGB values, but its alpha is set to 100/255, about
            // 0.39.
            Color lineColor = _color;
            lineColor.a = (100f/255f);
            picObjectLine.color = lineColor;

            shapeType = _attr.shapeType;

            // For arrows, the outline shifts 13 units along x and the whole picture turns 90
            // degrees per direction step. Setting localEulerAngles is absolute, so reusing a view
            // does not pile up turns. Other shapes reset both values, which undoes an earlier
            // arrow setup.
            if (_attr.shapeType == ShapeType.arrow)
            {
                picObjectLine.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(13, 0, 0);
                mainObject.transform.localEulerAngles = new Vector3(0, 0, (int)_attr.direction * 90);
            }
            else
            {
                picObjectLine.gameObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                mainObject.transform.localEulerAngles = Vector3.zero;
            }   
        }

        public void PlayChangeAnim()
        {
            anim.SetTrigger("change");
        }

        public void PlayOpenAnim()
        {
            anim.SetTrigger("open");
        }

        public void PlayInitAnim()
        {
            anim.SetTrigger("init");
        }

        // Event Implement
        private void ChangeQuestion()
        {
            if(onChangePicQuestion != null)
            {
                onChangePicQuestion.Invoke(this);
            }
        }
    }

}
