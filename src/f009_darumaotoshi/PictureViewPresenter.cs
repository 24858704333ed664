/*
 * Fills a fixed, inspector-set list of PictureViews from PictureAttr data and forwards each view's
 * change-question event as its own. Sprites come from _objectPool, indexed by the ShapeType value.
 * Fill colors come from a passed palette by colorId, while arrows use arrowColor. Init also builds
 * arrowPool, a random selection without repeats from the allowed directions, which outside code
 * reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class PictureViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private List<PictureView> _pictureViewList;
        [SerializeField]
        private PictureObject[] _objectPool;

        private string arrowColorString;
        private Color32 arrowColor;

        private List<ArrowDirection> _arrowPool;

        // Event
        public OnChangePicQuestionEvent onChangePicQuestion;


        public List<PictureView> pictureViewList
        {
            get { return _pictureViewList; }
        }

        public List<ArrowDirection> arrowPool
        {
            get { return _arrowPool; }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Setup Event
            onChangePicQuestion = new OnChangePicQuestionEvent();
        }

        private void OnDestroy()
        {
            if(onChangePicQuestion != null)
            {
                onChangePicQuestion.RemoveAllListeners();
            }
        }

        public void Init(List<ArrowDirection> possibleDirections, int arrowPoolAmount)
        {
            // The hex string parses to opaque white, which is used for arrow pictures.
            arrowColorString = "#FFFFFFFF";

            if (ColorUtility.TryParseHtmlString(arrowColorString, out Color tempArrowColor))
            {
                arrowColor = tempArrowColor;
            }

            // Each Init creates a fresh list. SetArrowPool appends to it, so calling SetArrowPool
            // again adds to the earlier picks.
            _arrowPool = new List<ArrowDirection>();
            SetArrowPool(possibleDirections, arrowPoolAmount);
        }

        public void SetArrowPool(List<ArrowDirection> _directions, int arrowAmount)
        {
            int maxAmount = _directions.Count;

            if(arrowAmount > maxAmount)
            {
                Debug.LogError("Arrow Pool doesn't support this required amount! Auto Set to max limit!");
            }

            // Requests above the list size are logged and cut to that size, and negative ones
            // become 0. For example, asking for 6 from 4 directions gives 4.
            arrowAmount = Mathf.Clamp(arrowAmount, 0, maxAmount);

            // Copy the current arrowlist
            List<ArrowDirection> copyArrowList = new List<ArrowDirection>(_directions.ToArray());

            // Each pick removes its entry from the copy, so no position is chosen twice and the
            // caller's list is untouched. For example, 3 picks from 4 directions yield 3 different
            // entries in random order, unless the input list itself repeats a direction.
            for(int i = 0; i < arrowAmount; i ++)
            {
                if (copyArrowList.Count > 0)
                {
                    int id = Random.Range(0, copyArrowList.Count);
                    ArrowDirection newDirect = copyArrowList[id];
                    arrowPool.Add(newDirect);
                    copyArrowList.RemoveAt(id);
                }
                else
                {
                    Debug.LogError("Total Arrow List is empty already! Cannot setup Arrow Pool!");
                }
            }
        }

        public void SetupPictures(List<PictureAttr> picList, Color32[] _colors)
        {
            // picList[i] goes to pictureViewList[i], so picList must not be longer than the view
            // list. Each view's event gets PicChangeQuestion as its only runtime listener.
            for(int i = 0; i < picList.Count; i++)
            {
                SetupSinglePicture(i, picList[i], _colors);
                _pictureViewList[i].onChangePicQuestion.RemoveAllListeners();
                _pictureViewList[i].onChangePicQuestion.AddListener(PicChangeQuestion);
            }
        }

        public void SetupSinglePicture(int picIndex, PictureAttr attr, Color32[] _colors)
        {
            // The enum value doubles as the _objectPool index, so the pool must be ordered like
            // ShapeType. Arrows ignore colorId and take arrowColor instead.
            int objectId = (int)attr.shapeType;

            if(attr.shapeType != ShapeType.arrow)
            {
                int colorId = attr.colorId;
                _pictureViewList[picIndex].SetupPic(attr, _objectPool[objectId].innerObject, _objectPool[objectId].lineObject, _colors[colorId]);
            }
            else
            {
                _pictureViewList[picIndex].SetupPic(attr, _objectPool[objectId].innerObject, _objectPool[objectId].lineObject, arrowColor);
            }
        }

        public void OpenAllPicturesAnim()
        {
            for(int i = 0; i < _pictureViewList.Count; i ++)
            {
                _pictureViewList[i].PlayOpenAnim();
            }
        }

        public void OpenSinglePictureAnim(int picIndex)
        {
            _pictureViewList[picIndex].PlayOpenAnim();
        }

        public void ChangePictures()
        {
            for(int i = 0; i < _pictureViewList.Count; i ++)
            {
                _pictureViewList[i].PlayChangeAnim();
            }
        }

        public void ResetPictures()
        {
            for(int i = 0; i < _pictureViewList.Count; i ++)
            {
                _pictureViewList[i].PlayInitAnim();
            }
        }

        // Event Implement
        private void PicChangeQuestion(PictureView view)
        {
            if(onChangePicQuestion != null)
            {
                onChangePicQuestion.Invoke(view);
            }
        }
    }

}
