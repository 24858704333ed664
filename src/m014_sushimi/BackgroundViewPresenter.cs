/*
 * Builds and recolours the backdrop of the sushi game scene. It chooses the single or double belt
 * layout and fills the palette arrays from hex strings. It then paints the dish, belts, tables,
 * chopstick racks and borders from one shared palette index. Init has to run first: it caches the
 * Animator that every Play…Anim call uses, builds the palettes, stores amtOfBelt through
 * SelectBackground, and applies index 0. SetupBackground caches the backdrop Image and its
 * "straight" child Images, and ChangeBGColor later fades exactly those. The particle and animation
 * methods are thin wrappers over components assigned in the Inspector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace m014_sushimi
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        #region variables
        
        // object im getting from belt presenter
        [SerializeField]
        private Transform gameSceneTransform;

        // background particles
        [Header("background")]
        [SerializeField]
        private ParticleSystem bgParticle1;

        /// <summary>
        /// Started and cleared together with bgParticle1 in ParticlesActive.
        /// </summary>
        [Header("background")]
        [SerializeField]
        private ParticleSystem bgParticle2;

        // 1 belt component
        [SerializeField]
        private GameObject backgroundPrefab1; // * background images
        /// <summary>
        /// Toggled together with winParticle2 by WinParticle, whichever belt layout is active.
        /// </summary>
        [SerializeField]
        private GameObject winParticle1;
        /// <summary>
        /// Stays null until SetupBackground receives a non-null list, and ChangeBGColor reads its
        /// colour right away, so SetupBackground must come first.
        /// </summary>
        private Image backgroundImage; // background prefab gets it on setup
        /// <summary>
        /// Filled in sibling order from the children of the backdrop Image's object; a new list is
        /// made on every SetupBackground call that gets a non-null list.
        /// </summary>
        private List<Image> backgroundStraights; // background prefab gets it on setup

        /// <summary>
        /// Used only when amtOfBelt is 1; ColorSetup skips these when the layout is the double
        /// belt.
        /// </summary>
        [Header("single belt")]
        [SerializeField]
        private Image chopstickRack1;
        [Header("single belt")]
        [SerializeField]
        private Image belt1;
        [Header("single belt")]
        [SerializeField]
        private Image table1;
        [SerializeField]
        private Image[] beltBorder1;

        // 2 belt components
        [SerializeField]
        private GameObject backgroundPrefab2; // * background images
        [SerializeField]
        private GameObject winParticle2;
        /// <summary>
        /// Used only when amtOfBelt is 2, the same way the single belt fields are used for 1.
        /// </summary>
        [Header("double belt")]
        [SerializeField]
        private Image chopstickRack2;
        [Header("double belt")]
        [SerializeField]
        private Image belt2;
        [Header("double belt")]
        [SerializeField]
        private Image table2;
        [SerializeField]
        private Image[] beltBorder2;

        /// <summary>
        /// Each palette array below gets three entries from ColorPoolSetup, so every colorIndex
        /// passed to ColorSetup or ChangeBGColor must be 0, 1 or 2; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Color[] dishColor;
        public Color[] chopstickRackColor;
        public Color[] beltBorderColor;
        public Color[] beltColor;
        public Color[] tableColor;
        public Color[] backgroundColor;
        public Color[] backgroundStraightsColor;
        /// <summary>
        /// Shown or hidden by ActiveDish; DishColor reads the Image component from it on each call.
        /// </summary>
        public GameObject dish;
        public GameObject dishContainer;
        /// <summary>
        /// Holds the list last given to SetupBackground; GetCurrentBackground only tests it for
        /// null.
        /// </summary>
        private List<GameObject> currentBackground;

        // what we get from belt presenter and lesson input
        private int amtOfBelt;

        public AudioClip bgm;

        // anim
        private Animator anim;


        #endregion

        #region 1. background setup func.
        /// <summary>
        /// The order matters. ColorSetup indexes the palettes that ColorPoolSetup creates, and it
        /// branches on amtOfBelt, which only SelectBackground sets. Calling it earlier would throw
        /// or would colour only the dish.
        /// </summary>
        public void Init(int _amtOfBelt, Color[] _dishColor)
        {
            // When no Animator is found, anim stays null and every later Play…Anim call throws a
            // NullReferenceException.
            if (gameSceneTransform.GetComponent<Animator>() != null)
                anim = gameSceneTransform.GetComponent<Animator>();
            else
                Debug.LogError("Animator not found!");

            ActiveDish(false);

            dishColor = _dishColor;

            ColorPoolSetup();
            SelectBackground(_amtOfBelt);

            ColorSetup(0);
        }

        /// <summary>
        /// Each block parses its hex strings with ColorUtility.TryParseHtmlString. A string that
        /// fails to parse leaves its slot at the default Color (all channels zero). Entries keep
        /// list order, so index i means the same theme in every array.
        /// </summary>
        public void ColorPoolSetup()
        {
            List<string> dishColorHex = new List<string>();
            dishColorHex.Add("#6B6250FF");
            dishColorHex.Add("#437781FF");
            dishColorHex.Add("#E8603FFF");
            dishColor = new Color[dishColorHex.Count];

            for (int i = 0; i < dishColorHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(dishColorHex[i], out color))
                {
                    dishColor[i] = color;
                }
            }

            List<string> chopstickRackColorHex = new List<string>();
            chopstickRackColorHex.Add("#2C3F42FF");
            chopstickRackColorHex.Add("#2C3F42FF");
            chopstickRackColorHex.Add("#2E3322FF");

            chopstickRackColor = new Color[chopstickRackColorHex.Count];

            for (int i = 0; i < chopstickRackColorHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(chopstickRackColorHex[i], out color))
                {
                    chopstickRackColor[i] = color;
                }
            }

            List<string> backgroundHex = new List<string>();
            backgroundHex.Add("#594B39FF");
            backgroundHex.Add("#223742FF");
            backgroundHex.Add("#473223FF");
            backgroundColor = new Color[backgroundHex.Count];

            for (int i = 0; i < backgroundHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(backgroundHex[i], out color))
                {
                    backgroundColor[i] = color;
                }
            }

            List<string> backgroundStraightsHex = new List<string>();
            backgroundStraightsHex.Add("#4F4234FF");
            backgroundStraightsHex.Add("#1D2B38FF");
            backgroundStraightsHex.Add("#38271FFF");
            backgroundStraightsColor = new Color[backgroundStraightsHex.Count];

            for (int i = 0; i < backgroundStraightsHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(backgroundStraightsHex[i], out color))
                {
                    backgroundStraightsColor[i] = color;
                }
            }

            List<string> beltColorHex = new List<string>();
            beltColorHex.Add("#4A3F32FF");
            beltColorHex.Add("#1A3A42FF");
            beltColorHex.Add("#634833FF");
            beltColor = new Color[beltColorHex.Count];

            for (int i = 0; i < beltColorHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(beltColorHex[i], out color))
                {
                    beltColor[i] = color;
                }
            }
            List<string> beltBorderHex = new List<string>();
            // These strings have no alpha digits; TryParseHtmlString accepts the six-digit form
            // and gives those colours full alpha.
            beltBorderHex.Add("#3B3128");
            beltBorderHex.Add("#26464D");
            beltBorderHex.Add("#61341F");
            beltBorderColor = new Color[beltBorderHex.Count];

            for (int i = 0; i < dishColorHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(beltBorderHex[i], out color))
                {
                    beltBorderColor[i] = color;
                }
            }

            List<string> tableHex = new List<string>();
            tableHex.Add("#2B261FFF");
            tableHex.Add("#1E303BFF");
            tableHex.Add("#2B1F1AFF");
            tableColor = new Color[tableHex.Count];

            for (int i = 0; i < tableHex.Count; ++i)
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(tableHex[i], out color))
                {
                    tableColor[i] = color;
                }
            }
        }

        /// <summary>
        /// The dish is always recoloured. The belt pieces change only when amtOfBelt is 1 or 2, and
        /// any other value changes just the dish. Example: with two belts, ColorSetup(1) sets
        /// chopstickRack2, belt2, table2 and every entry of beltBorder2 to entry 1 of their
        /// palettes.
        /// </summary>
        public void ColorSetup(int colorIndex)
        {
            DishColor(dishColor[colorIndex]);

            if (amtOfBelt == 1) // if is single belt
            {
                chopstickRack1.color = chopstickRackColor[colorIndex];
                belt1.color = beltColor[colorIndex];
                table1.color = tableColor[colorIndex];

                foreach (var border in beltBorder1)
                {
                    border.color = beltBorderColor[colorIndex];
                }
            }
            if (amtOfBelt == 2) // if is double belt
            {
                chopstickRack2.color = chopstickRackColor[colorIndex];
                belt2.color = beltColor[colorIndex];
                table2.color = tableColor[colorIndex];

                foreach (var border in beltBorder2)
                {
                    border.color = beltBorderColor[colorIndex];
                }
            }
        }

        /// <summary>
        /// Fades the backdrop over realtime, so Time.timeScale has no effect, including 0. Each
        /// step adds 0.02 to the blend and waits 0.02 s, which gives about 50 steps or roughly one
        /// second. After 25 steps the colours are halfway. Color.Lerp clamps its factor to 1, so
        /// the last step lands on the target even if the float sum goes slightly past 1.
        /// </summary>
        public IEnumerator ChangeBGColor(int colorIndex)
        {
            float lerpCounter = 0;
            float frameTime = 0.02f;

            var origBG = backgroundImage.color;
            // Every straight fades from the first straight's colour. This needs at least one
            // straight, otherwise indexing [0] throws.
            var origBGStraights = backgroundStraights[0].color; // all color is the same, so i pick the first color

            while (lerpCounter < 1)
            {
                lerpCounter += frameTime;

                backgroundImage.color = Color.Lerp(origBG, backgroundColor[colorIndex], lerpCounter);

                for(int i = 0; i < backgroundStraights.Count; i++)
                    backgroundStraights[i].color = Color.Lerp(origBGStraights, backgroundStraightsColor[colorIndex], lerpCounter);

                yield return new WaitForSecondsRealtime(frameTime);
            }
        }

        /// <summary>
        /// A null argument leaves every field untouched, so a later ChangeBGColor still finds
        /// backgroundImage and backgroundStraights unset.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                backgroundStraights = new List<Image>();

                currentBackground = background;

                for (int i = 0; i < currentBackground.Count; i++)
                {
                    // UI children render in sibling order, so making it the first sibling draws it
                    // behind the other children of gameSceneTransform.
                    currentBackground[0].transform.SetParent(gameSceneTransform);

                    // put the background ge. first childIndex in hierarchy view
                    currentBackground[0].transform.SetAsFirstSibling();

                    // reset scale
                    currentBackground[0].transform.localScale = Vector3.one;

                    // reset pos
                    var rt = currentBackground[0].GetComponent<RectTransform>();
                    // Keeps the horizontal anchored position and zeroes y and z, so the backdrop
                    // lines up vertically with its new parent.
                    var pos = new Vector3(rt.anchoredPosition.x, 0, 0);
                    rt.anchoredPosition3D = pos;
                }


                // The first object needs a child at index 0 that carries the backdrop Image;
                // GetChild throws if there is none. That child's own children are collected as the
                // straights.
                Transform background1Child = currentBackground[0].transform.GetChild(0); 

                backgroundImage = background1Child.GetComponent<Image>();

                for (int i = 0, count = background1Child.childCount; i < count; i++)
                {
                    Image image = (background1Child.GetChild(i)).GetComponent<Image>(); // componentStraight = straight
                    backgroundStraights.Add(image);
                }
                
                // Starts from palette index 0, which matches the ColorSetup(0) call in Init.
                backgroundImage.color = backgroundColor[0];
                for (int i = 0; i < backgroundStraights.Count; i++)
                {
                    backgroundStraights[i].color = backgroundStraightsColor[0];
                }
            }
        }

        /// <summary>
        /// A value other than 1 or 2 is still stored in amtOfBelt but leaves both prefabs as they
        /// were, and ColorSetup then changes only the dish.
        /// </summary>
        public void SelectBackground(int _amtOfBelt)
        {
            amtOfBelt = _amtOfBelt;

            if (amtOfBelt == 1) // single belt lesson
            {
                backgroundPrefab1.SetActive(true);
                backgroundPrefab2.SetActive(false);
            }
            else if (amtOfBelt == 2) // double belt lesson
            {
                backgroundPrefab1.SetActive(false);
                backgroundPrefab2.SetActive(true);
            }
        }

        public void ActiveDish(bool act)
        {
            dish.SetActive(act);
        }
        public void DishColor(Color _color)
        {
            dish.GetComponent<Image>().color = _color;
        }

        public void PlayStartAnim()
        {
            anim.SetTrigger("start");
        }
        public void PlayStart2Anim()
        {
            anim.SetTrigger("start2");
        }
        public void PlayPauseAnim()
        {
            anim.SetTrigger("pause");
        }
        public void PlayResumeAnim()
        {
            anim.SetTrigger("resume");
        }
        public void PlayRestartAnim()
        {
            anim.SetTrigger("pause");
        }
        public void PlayEndAnim()
        {
            anim.SetTrigger("end");
        }
        /// <summary>
        /// Returns true once SetupBackground has received a non-null list.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
                return false;

            return true;
        }

        /// <summary>
        /// Both win objects are turned off, left off for one frame and turned on again, so their
        /// enable-time behaviour runs again even if they were already active. Start it as a
        /// coroutine, because calling it directly does nothing.
        /// </summary>
        public IEnumerator WinParticle()
        {
            winParticle1.SetActive(false);
            winParticle2.SetActive(false);
            yield return null;
            winParticle1.SetActive(true);
            winParticle2.SetActive(true);
        }

        /// <summary>
        /// Play(true) and the other calls also act on child particle systems. When turning off,
        /// Clear runs before Stop so the live particles vanish at once instead of fading out.
        /// </summary>
        public void ParticlesActive(bool active)
        {
            if (active)
            {
                bgParticle2.Play(true);
                bgParticle1.Play(true);
            }
            else
            {
                bgParticle2.Clear(true);
                bgParticle1.Clear(true);

                bgParticle2.Stop(true);
                bgParticle1.Stop(true);
            }
        }
    }
        #endregion
}
