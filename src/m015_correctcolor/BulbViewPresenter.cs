/*
 * Builds a fixed palette of twelve four-part bulb colors, plus one "off" color, from HTML hex
 * strings, and drives the bulb views of a round. Init must run first: it builds the palette and
 * creates the two outward events. Reset then starts empty per-round lists and resets every bulb.
 * SetupBulb picks a bulb by position, colors it from the palette, and routes its answer-check and
 * particle events through this presenter's own events. The bulk methods drop, recolor or light off
 * every bulb set up since the last Reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace m015_correctcolor
{
  public class BulbViewPresenter : GameViewPresenterBase
  {
        [SerializeField] BulbView[] bulbPrefab;
        /// <summary>
        /// Indexed by BulbAttr.posID in SetupBulb, so the order of this list decides which bulb
        /// each position id selects; Reset resets every entry in it.
        /// </summary>
        [Header("Setup by script")] public List<BulbView> bulbTotalList;
        /// <summary>
        /// Every bulb set up since the last Reset; the bulk drop, recolor and light-off methods act
        /// on this list.
        /// </summary>
        public List<BulbView> bulbActiveList;
        /// <summary>
        /// Subset of the active bulbs that were set up with isAnswer true.
        /// </summary>
        public List<BulbView> bulbAnsList;

        /// <summary>
        /// Rows are palette indices 0 to 11; columns hold the four components in the order top,
        /// bot, inside, leaf.
        /// </summary>
        private string[,] colorStringArray;
        /// <summary>
        /// Palette indexed by BulbAttr.colorID and by the colorIndex of ChangeAllActiveBulbsColor;
        /// SetupColorPool fills it through its out parameter.
        /// </summary>
        private BulbColor[] _colorArray;
        public BulbColor[] colorArray
        {
            get { return _colorArray; }
        }

        private int totalColorNum;

        private string[] offColorString;
        private BulbColor offColor;
        private int bulbComponents;

        public OnAnswerCheckEvent onAnsCheck;
        public OnCheckWhichCorrectParticlesEvent onCheckWhichCorrectParticles;

        public AudioClip bulbInOut;
        public AudioClip bulbQuestionStart;

        void OnDestroy()
        {
            // The events are created only in Init, so they are still null if the object is
            // destroyed before Init runs.
            if (onAnsCheck != null)
            {
                onAnsCheck.RemoveAllListeners();
            }
       
            if (onCheckWhichCorrectParticles != null)
            {
                onCheckWhichCorrectParticles.RemoveAllListeners();
            }
        }

        public void Init()
        {
            totalColorNum = 12;
            // bulbComponents must be set before SetupColorPool, which uses it as the second
            // dimension of colorStringArray; with 0 the first write at [0, 0] would throw
            // IndexOutOfRangeException.
            bulbComponents = 4;
            SetupColorPool(totalColorNum, out _colorArray);

            // Uses the same column order as the palette: index 0 top, 1 bot, 2 inside, 3 leaf.
            offColorString = new string[bulbComponents];
            offColorString[0] = "#54493E";
            offColorString[1] = "#695C4E";
            offColorString[2] = "#736456";
            offColorString[3] = "#695C4E";

            offColor = new BulbColor();

            for (int i = 0; i < offColorString.Length; i++)
            {
                Color newColor;

                // A string that fails to parse leaves that component of offColor at its default
                // value instead of throwing.
                if (ColorUtility.TryParseHtmlString(offColorString[i], out newColor))
                {
                    switch (i)
                    {
                        case 0:
                            offColor.top = newColor;
                            break;
                        case 1:
                            offColor.bot = newColor;
                            break;
                        case 2:
                            offColor.inside = newColor;
                            break;
                        case 3:
                            offColor.leaf = newColor;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Creating new events drops any listeners added before Init, so subscribers must
            // attach after Init.
            onAnsCheck = new OnAnswerCheckEvent();
            onCheckWhichCorrectParticles = new OnCheckWhichCorrectParticlesEvent();
        }

        public void Reset()
        {
            // New lists rather than Clear, so each round's SetupBulb calls add to empty lists.
            bulbActiveList = new List<BulbView>();
            bulbAnsList = new List<BulbView>();

            for (int i = 0; i < bulbTotalList.Count; i++)
            {
                bulbTotalList[i].Reset();
            }
        }
        public void SetupBulb(BulbAttr _attr, bool isAnswer)
        {
            // posID must be a valid index into bulbTotalList, and colorID must be 0 to 11.
            var _bulb = bulbTotalList[_attr.posID];
            _bulb.Init();
            _bulb.SetupBulb(_attr, _colorArray[_attr.colorID]);

            // Existing listeners are cleared first so that reusing the same bulb in a later round
            // does not leave two handlers attached.
            _bulb.onAnswerCheck.RemoveAllListeners();
            _bulb.onAnswerCheck.AddListener(AnswerCheck);

            _bulb.onCheckWhichCorrectParticles.RemoveAllListeners();
            _bulb.onCheckWhichCorrectParticles.AddListener(CheckWhichCorrectParticle);

            // A repeated posID within one round would add the same bulb to the list twice.
            bulbActiveList.Add(_bulb);
            if (isAnswer)
            {
                bulbAnsList.Add(_bulb);
            }
        }

        public void DropAllActiveBulbs()
        {
            for (int i = 0; i < bulbActiveList.Count; i++)
            {
                // The bulb is activated before its move starts, so bulbs that were inactive become
                // visible as they drop.
                bulbActiveList[i].gameObject.SetActive(true);

                bulbActiveList[i].MoveDownBulb();
            }
        }

        public void ChangeAllActiveBulbsColor(int colorIndex)
        {
            for (int i = 0; i < bulbActiveList.Count; i++)
            {
                // Every active bulb gets the same palette entry; colorIndex must be 0 to 11.
                bulbActiveList[i].ChangeColor(_colorArray[colorIndex], colorIndex);
                bulbActiveList[i].GameStartAnim();
            }
        }

        public void LightOffAllActiveBulbs()
        {
            for (int i = 0; i < bulbActiveList.Count; i++)
            {
                bulbActiveList[i].LightOffAnim();
                // The index -1 goes with offColor, which is not a palette entry.
                bulbActiveList[i].ChangeColor(offColor, -1);
            }
        }

        void AnswerCheck(BulbView view, PointerEventData data)
        {
            // Forwards a bulb's click, with its pointer data, to whoever subscribed to this
            // presenter after Init.
            if (onAnsCheck != null)
            {
                onAnsCheck.Invoke(view, data);
            }
        }

        void CheckWhichCorrectParticle(BulbView view)
        {
            if (onCheckWhichCorrectParticles != null)
            {
                onCheckWhichCorrectParticles.Invoke(view);
            }
        }

        /// <summary>
        /// The out parameter shares its name with the field, so inside this method _colorArray
        /// means the parameter; Init passes the field, which therefore receives the new array.
        /// </summary>
        void SetupColorPool(int totalColor, out BulbColor[] _colorArray)
        {
            _colorArray = new BulbColor[totalColor];

            for (int i = 0; i < _colorArray.Length; i++)
            {
                _colorArray[i] = new BulbColor();
            }

            // A totalColor by bulbComponents table; with Init's values this is 12 by 4.
            colorStringArray = new string[totalColor, bulbComponents];
            colorStringArray[0, 0] = "#6B444D";
            colorStringArray[0, 1] = "#964E68";
            colorStringArray[0, 2] = "#D98B7C";
            colorStringArray[0, 3] = "#964E68";

            colorStringArray[1, 0] = "#385980";
            colorStringArray[1, 1] = "#36759F";
            colorStringArray[1, 2] = "#6F98E3";
            colorStringArray[1, 3] = "#36759F";

            colorStringArray[2, 0] = "#574AA1";
            colorStringArray[2, 1] = "#7B59C2";
            colorStringArray[2, 2] = "#AC8EE0";
            colorStringArray[2, 3] = "#7B59C2";

            colorStringArray[3, 0] = "#807743";
            colorStringArray[3, 1] = "#9F8946";
            colorStringArray[3, 2] = "#CCBD5E";
            colorStringArray[3, 3] = "#9F8946";

            colorStringArray[4, 0] = "#C98357";
            colorStringArray[4, 1] = "#B87559";
            colorStringArray[4, 2] = "#E6B27C";
            colorStringArray[4, 3] = "#B87559";

            colorStringArray[5, 0] = "#326941";
            colorStringArray[5, 1] = "#569C56";
            colorStringArray[5, 2] = "#61C775";
            colorStringArray[5, 3] = "#569C56";

            colorStringArray[6, 0] = "#799799";
            colorStringArray[6, 1] = "#5293A8";
            colorStringArray[6, 2] = "#6FCCC2";
            colorStringArray[6, 3] = "#5293A8";

            colorStringArray[7, 0] = "#606140";
            colorStringArray[7, 1] = "#917746";
            colorStringArray[7, 2] = "#D6AA73";
            colorStringArray[7, 3] = "#917746";

            colorStringArray[8, 0] = "#819481";
            colorStringArray[8, 1] = "#A7AD8D";
            colorStringArray[8, 2] = "#C6D1AA";
            colorStringArray[8, 3] = "#A7AD8D";

            colorStringArray[9, 0] = "#914739";
            colorStringArray[9, 1] = "#AD4D36";
            colorStringArray[9, 2] = "#E36D42";
            colorStringArray[9, 3] = "#AD4D36";

            colorStringArray[10, 0] = "#7D4E2E";
            colorStringArray[10, 1] = "#CF7F30";
            colorStringArray[10, 2] = "#F2A657";
            colorStringArray[10, 3] = "#CF7F30";

            colorStringArray[11, 0] = "#83883F";
            colorStringArray[11, 1] = "#8B9C4C";
            colorStringArray[11, 2] = "#AAC761";
            colorStringArray[11, 3] = "#8B9C4C";

            // Column j selects the component: 0 top, 1 bot, 2 inside, 3 leaf. For example,
            // colorStringArray[3, 2] becomes _colorArray[3].inside, and a string that fails to
            // parse leaves that component at its default.
            for (int i = 0; i < totalColor; i++)
            {
                for (int j = 0; j < bulbComponents; j++)
                {
                    Color newColor;

                    if (ColorUtility.TryParseHtmlString(colorStringArray[i, j], out newColor))
                    {
                        switch (j)
                        {
                            case 0:
                                _colorArray[i].top = newColor;
                                break;
                            case 1:
                                _colorArray[i].bot = newColor;
                                break;
                            case 2:
                                _colorArray[i].inside = newColor;
                                break;
                            case 3:
                                _colorArray[i].leaf = newColor;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}
