/*
 * Creates, places and tracks the umbrellas in play, giving each its look from the sprite pools and
 * parsed colors with attribute enum values as indexes. Init must come first: it destroys old
 * umbrellas, makes a new list and stores the pools. Both create methods place the view, initialise
 * it, set its velocity and bounds, and add it to listOfUmbrellas. They then call
 * ReassignUmbrellas, which sets the visuals and routes the view's click and out-of-bound events
 * through UmbrellaClicked and UmbrellaOutOfBound to this presenter's own events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace v009_cantseeme
{
    public class UmbrellaViewPresenter : GameViewPresenterBase
    {
        public Transform umbrellaParent;
        public Transform leftTop;
        public Transform rightBottom;
        public UmbrellaView umbrellaPrefab;

        [Header("setup by script")]
        public OnUmClickedEvent onUmClicked;
        public OnUmOutOfBoundEvent onUmOutOfBound;

        public List<Sprite> topPool;
        public List<Sprite> shapePool;
        public List<Sprite> patternPool;
        public List<Sprite> secondShapePool;
        public List<Color> listOfColors;

        public List<UmbrellaView> listOfUmbrellas;
        
        void Start()
        {
            
        }

        /// <summary>
        /// Returns the first umbrella whose attr compares equal to _attr, or the first umbrella
        /// when none matches; an empty list makes that fallback index throw.
        /// </summary>
        public UmbrellaView GetAnswer(UmbrellaAttr _attr)
        {
            foreach (UmbrellaView umbrella in listOfUmbrellas)
            {
                if(umbrella.attr == _attr)
                {
                    return umbrella;
                }
            }
            return listOfUmbrellas[0];
        }

        public void Init(List<Sprite> _topPool,List<Sprite> _shapePool,List<Sprite> _secondShapePool,List<Sprite> _patternPool,List<string> listOfColorString)
        {
            RemoveAllUmbrellas();

            listOfUmbrellas = new List<UmbrellaView>();
            
            topPool = _topPool;
            shapePool = _shapePool;
            patternPool = _patternPool;
            secondShapePool = _secondShapePool;

            // As in HintViewPresenter, a string that fails to parse is skipped, shifting later
            // colors down one index.
            for (int i = 0; i < listOfColorString.Count; i++)
            {
                if(UnityEngine.ColorUtility.TryParseHtmlString(listOfColorString[i],out Color color))
                {
                    listOfColors.Add(color);
                }
            }
        }

        public void TutorialCreateUmbrella(float _moveSpeed, float _rotateSpeed, UmbrellaAttr _umAttr, Vector2 startPosition, Vector2 endPosition)
        {
            UmbrellaView currentUmbrella = Instantiate(umbrellaPrefab, startPosition, Quaternion.identity, umbrellaParent);
            // Instantiate takes startPosition as a world position; the local z is then forced to
            // zero so the umbrella lies in its parent's plane.
            currentUmbrella.transform.localPosition = new Vector3(currentUmbrella.transform.localPosition.x, currentUmbrella.transform.localPosition.y, 0);

            currentUmbrella.InitView(0, _moveSpeed, _rotateSpeed);

            // The velocity is the unit direction from start to end times the speed: from (0, 0) to
            // (300, 400) the distance is 500, giving (0.6, 0.8) times _moveSpeed. Start and end
            // must differ, since a zero distance divides by zero.
            var diff = endPosition - startPosition;
            var dir = Mathf.Sqrt(diff.x * diff.x + diff.y * diff.y);
            var velocity = (diff / dir) * _moveSpeed;
            currentUmbrella.SetDirection(endPosition, startPosition, velocity);

            currentUmbrella.SetDeathBound(leftTop, rightBottom);

            listOfUmbrellas.Add(currentUmbrella);

            // Tutorial umbrellas always get id 0; IndexOf finds the view just appended.
            ReassignUmbrellas(_umAttr, listOfUmbrellas.IndexOf(currentUmbrella), 0);
        }

        /// <summary>
        /// Unlike the tutorial path, the velocity arrives ready-made from the caller. A pooled view
        /// is moved to the start position instead of being instantiated, and InitView then replaces
        /// its events and resets its flags.
        /// </summary>
        public void CreateUmbrellas(Vector3 _startPosition, Vector3 _endPosition, Vector2 _startVelocity, float _moveSpeed, float _rotateSpeed, int _umbrellaId, StartDir _startPos, UmbrellaAttr _umAttr, UmbrellaView _poolingView = null)
        {
            UmbrellaView currentUmbrella;

            //without pooling
            if (_poolingView == null)
            {
                currentUmbrella = Instantiate(umbrellaPrefab,_startPosition, Quaternion.identity, umbrellaParent);
            }
            else
            {
                currentUmbrella = _poolingView;
                currentUmbrella.transform.position = _startPosition;
            }
            currentUmbrella.transform.localPosition = new Vector3(currentUmbrella.transform.localPosition.x, currentUmbrella.transform.localPosition.y, 0);
            currentUmbrella.InitView(_umbrellaId, _moveSpeed, _rotateSpeed);
            currentUmbrella.SetDirection(_endPosition, _startPosition, _startVelocity);
            currentUmbrella.SetDeathBound(leftTop, rightBottom);
            listOfUmbrellas.Add(currentUmbrella);

            ReassignUmbrellas(_umAttr, listOfUmbrellas.IndexOf(currentUmbrella), _umbrellaId);
        }

        /// <summary>
        /// Each view leaves the list before Destroy is called, and Unity carries out the
        /// destruction at the end of the frame.
        /// </summary>
        public void RemoveAllUmbrellas()
        {
            if(listOfUmbrellas != null)
            {
                while(listOfUmbrellas.Count > 0)
                {
                    UmbrellaView firstUmbrella = listOfUmbrellas[0];
                    listOfUmbrellas.RemoveAt(0);
                    Destroy(firstUmbrella.gameObject);
                }
            }
        }

        /// <summary>
        /// The second layer always uses secondShapePool at the shape's index. A pattern is applied
        /// only when a second color is set; with secondColor NONE the pattern is passed as null and
        /// hidden.
        /// </summary>
        public void ReassignUmbrellas(UmbrellaAttr _umAttr, int index, int _umbrellaId)
        {
            UmbrellaView currentUm = listOfUmbrellas[index];
            if (_umAttr.secondColor == ColorType.NONE)
            {
                currentUm.AssignAttr(_umbrellaId, _umAttr, listOfColors[(int)_umAttr.firstColor], shapePool[(int)_umAttr.shape], secondShapePool[(int)_umAttr.shape], topPool[(int)_umAttr.top], _pattern: null);
            }
            else
            {
                if(_umAttr.pattern == PatternType.NONE)
                {
                    currentUm.AssignAttr(_umbrellaId, _umAttr, listOfColors[(int)_umAttr.firstColor], shapePool[(int)_umAttr.shape], secondShapePool[(int)_umAttr.shape] ,topPool[(int)_umAttr.top], listOfColors[(int)_umAttr.secondColor]);
                }
                else
                {
                    currentUm.AssignAttr(_umbrellaId, _umAttr, listOfColors[(int)_umAttr.firstColor], shapePool[(int)_umAttr.shape], secondShapePool[(int)_umAttr.shape], topPool[(int)_umAttr.top], listOfColors[(int)_umAttr.secondColor], patternPool[(int)_umAttr.pattern]);
                }
            }

            // Clearing before adding keeps exactly one forwarding listener per event, so a reused
            // view does not report twice.
            currentUm.onUmClicked.RemoveAllListeners();
            currentUm.onUmClicked.AddListener(UmbrellaClicked);

            currentUm.onUmOutOfBound.RemoveAllListeners();
            currentUm.onUmOutOfBound.AddListener(UmbrellaOutOfBound);
        }

        void UmbrellaClicked(UmbrellaView uv, Vector3 _pos)
        {
            onUmClicked.Invoke(uv, _pos);
        }

        void UmbrellaOutOfBound(UmbrellaView uv)
        {
            onUmOutOfBound.Invoke(uv);
        }

        private void OnDestroy()
        {
            if (onUmClicked != null)
            {
                onUmClicked.RemoveAllListeners();
            }
            if (onUmOutOfBound != null)
            {
                onUmOutOfBound.RemoveAllListeners();
            }
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
