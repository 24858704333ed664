/*
 * Builds a row of hint icons describing one umbrella's attributes and animates them in and out.
 * Init runs first: it creates the sound event, caches the parent's LayoutGroup, destroys old hints
 * and stores the sprite pools and parsed colors. CreateHint adds one icon per enabled attribute
 * and starts GenHints to reveal them in turn. CorrectHintAnim and IncorrectHintAnim play the
 * result triggers and then wait until each hint has removed itself through onDestroyHint, which
 * ends in DestroyHint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace v009_cantseeme
{
    public class HintViewPresenter : GameViewPresenterBase
    {
        public GameObject hintsParents;
        public HintView hintsPrefab;
        public List<HintView> listOfHints;
        public AudioClip hintInSFX;
        public AudioClip hintOutSFX;
        [Header("setup by script")]
        private LayoutGroup hintParentLayout;
        public OnHintPlaySoundEvent onHintPlaySound;

        public List<Sprite> topPool;
        public List<Sprite> shapePool;
        public List<Sprite> patternPool;
        public List<Sprite> rotatePool;
        public List<Color> listOfColors;
        private void Start()
        {

        }

        /// <summary>
        /// Taking the first item, removing it and only then destroying it means the list never
        /// holds a destroyed view; a null list, as before Init, is skipped.
        /// </summary>
        public void RemoveAllHints()
        {
            if (listOfHints != null)
            {
                while (listOfHints.Count > 0)
                {
                    HintView firstHint = listOfHints[0];
                    listOfHints.RemoveAt(0);
                    Destroy(firstHint.gameObject);
                }
            }
        }

        public void Init(List<Sprite> _topPool, List<Sprite> _shapePool,List<Sprite> _rotatePool, List<Sprite> _patternPool, List<string> listOfColorString)
        {
            onHintPlaySound = new OnHintPlaySoundEvent();

            hintParentLayout = hintsParents.GetComponent<LayoutGroup>();

            RemoveAllHints();

            listOfHints = new List<HintView>();
            
            topPool = _topPool;
            shapePool = _shapePool;
            patternPool = _patternPool;
            rotatePool = _rotatePool;

            // Colors keep the order of the strings, but a string that fails to parse is skipped,
            // so every later color moves down one index: with the third string invalid, a
            // ColorType value of 3 would pick the fifth string.
            for (int i = 0; i < listOfColorString.Count; i++)
            {
                if (UnityEngine.ColorUtility.TryParseHtmlString(listOfColorString[i], out Color color))
                {
                    listOfColors.Add(color);
                }
            }
        }

        public IEnumerator CorrectHintAnim()
        {
            // The layout is switched off so it stops rearranging the icons while they animate;
            // CreateHint switches it back on.
            hintParentLayout.enabled = false;

            // Each correct trigger is followed by a 0.1 second pause, so three hints take 0.3
            // seconds before the wait below starts.
            for (int i = 0; i < listOfHints.Count; i++)
            {
                listOfHints[i].PlayCorrectAnim();
                onHintPlaySound.Invoke(false);
                yield return new WaitForSeconds(0.1f);
            }

            // The coroutine ends only once every hint has reported through onDestroyHint and been
            // removed by DestroyHint; with no hints it ends at once.
            while (listOfHints.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        public IEnumerator IncorrectHintAnim()
        {
            hintParentLayout.enabled = false;

            // Unlike the correct case, all incorrect triggers and sound requests fire in the same
            // frame.
            for (int i = 0; i < listOfHints.Count; i++)
            {
                listOfHints[i].PlayIncorrectAnim();
                onHintPlaySound.Invoke(false);
            }

            while (listOfHints.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }

        }

        void DestroyHint(HintView hv)
        {
            listOfHints.Remove(hv);
            Destroy(hv.gameObject);
        }

        /// <summary>
        /// Icons are created in a fixed order: first color, second color, shape, top, rotation,
        /// pattern. Each is appended to the parent, so this is also their order in the layout. Each
        /// attribute's enum value is used as an index into its pool.
        /// </summary>
        public void CreateHint(UmbrellaAttr _attr, bool _firstColorActive, bool _shapeActive, bool _topActive, bool _secondColorActive, bool _rotateActive, bool _patternActive)
        {
            hintParentLayout.enabled = true;

            if (_firstColorActive)
            {
                HintView firstColorHint = Instantiate(hintsPrefab, hintsParents.transform);
                firstColorHint.SetImage(listOfColors[(int)_attr.firstColor]);
                // Clearing first leaves exactly one DestroyHint listener on the new icon.
                firstColorHint.onDestroyHint.RemoveAllListeners();
                firstColorHint.onDestroyHint.AddListener(DestroyHint);
                listOfHints.Add(firstColorHint);
            }

            if (_secondColorActive)
            {
                HintView secondColorHint = Instantiate(hintsPrefab, hintsParents.transform);
                secondColorHint.SetImage(listOfColors[(int)_attr.secondColor]);
                secondColorHint.onDestroyHint.RemoveAllListeners();
                secondColorHint.onDestroyHint.AddListener(DestroyHint);
                listOfHints.Add(secondColorHint);
            }

            if (_shapeActive)
            {
                HintView shapeHint = Instantiate(hintsPrefab, hintsParents.transform);
                shapeHint.SetImage(shapePool[(int)_attr.shape]);
                shapeHint.onDestroyHint.RemoveAllListeners();
                shapeHint.onDestroyHint.AddListener(DestroyHint);
                listOfHints.Add(shapeHint);
            }

            if (_topActive)
            {
                HintView topHint = Instantiate(hintsPrefab, hintsParents.transform);
                topHint.SetImage(topPool[(int)_attr.top]);
                topHint.onDestroyHint.RemoveAllListeners();
                topHint.onDestroyHint.AddListener(DestroyHint);
                listOfHints.Add(topHint);
            }

            if (_rotateActive)
            {
                // No icon is made for NoRotate, even when the rotation hint is asked for.
                if (_attr.rotate != RotationType.NoRotate)
                {
                    HintView rotateHint = Instantiate(hintsPrefab, hintsParents.transform);
                    rotateHint.SetImage(rotatePool[(int)_attr.rotate]);
                    rotateHint.onDestroyHint.RemoveAllListeners();
                    rotateHint.onDestroyHint.AddListener(DestroyHint);
                    listOfHints.Add(rotateHint);
                }
            }

            if (_patternActive)
            {
                HintView patternHint = Instantiate(hintsPrefab, hintsParents.transform);
                patternHint.SetImage(patternPool[(int)_attr.pattern]);
                patternHint.onDestroyHint.RemoveAllListeners();
                patternHint.onDestroyHint.AddListener(DestroyHint);
                listOfHints.Add(patternHint);
            }

            StartCoroutine(GenHints());

        }

        /// <summary>
        /// Reveals the hints one after another. Each gets its appear trigger and a sound request
        /// with true, then one frame plus 0.1 seconds pass before the next.
        /// </summary>
        IEnumerator GenHints()
        {
            foreach (HintView item in listOfHints)
            {
                item.Play();
                onHintPlaySound.Invoke(true);
                yield return null;
                yield return new WaitForSeconds(0.1f);
            }
        }

        private void OnDestroy()
        {
            if (onHintPlaySound != null)
            {
                onHintPlaySound.RemoveAllListeners();
            }
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
