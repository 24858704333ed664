/*
 * Builds and animates one clickable insect. Create colours the insect's image groups from a
 * ColorClass, shows one of two pattern sets, sets the initial facing, and creates the
 * onInsectClicked event that the owner listens to. Create must run first, because it fetches the
 * Animator, builds the click event and stores attr; until attr is set, Update does nothing. After
 * setup, Update spins the insect half a degree per frame according to attr.rotationId. The
 * correct, wrong and combo calls each fire an Animator trigger together with the matching particle
 * system.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace a009_insect
{
    public class InsectView : GameViewBase
    {
        public List<GameObject> pattern1;
        public List<GameObject> pattern2;
        public List<Image> c1;
        public List<Image> c2;
        public List<Image> c3;
        public List<Image> c4;
        public List<Image> c5;
        public List<Image> p1;
        public List<Image> p2;
        public List<Image> p3;
        public List<Image> p4;
        public List<Image> a1;
        public List<Image> a2;
        public List<Image> a3;

        public ParticleSystem correctPs;
        public ParticleSystem wrongPs;
        public ParticleSystem comboPs;

        /// <summary>
        /// Create builds these from the public lists in declaration order, so each outer index
        /// matches the colour index read from the ColorClass. For example, imageC[2] is c3 and
        /// takes cColor[2].
        /// </summary>
        List<List<Image>> imageC;
        List<List<Image>> imageP;
        List<List<Image>> imageA;

        [Header("setup by script")]
        public InsectAttr attr;

        Animator anim;

        public OnInsectClickedEvent onInsectClicked;

        void Start()
        {
        }

        /// <summary>
        /// Removes the owner's listener so the event keeps no reference to it after this insect is
        /// destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (onInsectClicked != null)
            {
                onInsectClicked.RemoveAllListeners();
            }
        }

        public void Create(ColorClass _cc, InsectAttr _attr)
        {
            anim = GetComponent<Animator>();

            onInsectClicked = new OnInsectClickedEvent();

            imageC = new List<List<Image>>();
            imageC.Add(c1);
            imageC.Add(c2);
            imageC.Add(c3);
            imageC.Add(c4);
            imageC.Add(c5);

            imageP = new List<List<Image>>();
            imageP.Add(p1);
            imageP.Add(p2);
            imageP.Add(p3);
            imageP.Add(p4);

            imageA = new List<List<Image>>();
            imageA.Add(a1);
            imageA.Add(a2);
            imageA.Add(a3);

            // Each group i gets the single colour _cc.cColor[i], so cColor needs at least five
            // entries. For example, every Image in c2 gets cColor[1].
            for (int i = 0; i < imageC.Count; i++)
            {
                for (int e = 0; e < imageC[i].Count; e++)
                {
                    imageC[i][e].color = _cc.cColor[i];
                }
            }

            // In the same way, pColor needs at least four entries and aColor at least three, one
            // for each p list and a list.
            for (int i = 0; i < imageP.Count; i++)
            {
                for (int e = 0; e < imageP[i].Count; e++)
                {
                    imageP[i][e].color = _cc.pColor[i];
                }
            }

            for (int i = 0; i < imageA.Count; i++)
            {
                for (int e = 0; e < imageA[i].Count; e++)
                {
                    imageA[i][e].color = _cc.aColor[i];
                }
            }

            attr = _attr;

            // Both pattern sets are hidden first, so a patternId other than 1 or 2 leaves the
            // insect with no pattern shown.
            foreach (GameObject g in pattern1)
            {
                g.SetActive(false);
            }

            foreach (GameObject g in pattern2)
            {
                g.SetActive(false);
            }

            if (attr.patternId == 1)
            {
                foreach (GameObject g in pattern1)
                {
                    g.SetActive(true);
                }
            }
            else if (attr.patternId == 2)
            {
                foreach (GameObject g in pattern2)
                {
                    g.SetActive(true);
                }
            }

            // Rotate adds to the current rotation, so this sets the facing correctly only once, on
            // a freshly made instance. North adds nothing, east adds -90 degrees (clockwise), and
            // west adds +90 degrees about z.
            if (attr.directionId == Direction.north)
            {
                this.transform.Rotate(new Vector3(0, 0, 0));
            }
            else if (attr.directionId == Direction.east)
            {
                this.transform.Rotate(new Vector3(0, 0, -90));
            }
            else if (attr.directionId == Direction.south)
            {
                // South adds 180 degrees, which gives the same facing whichever way it turns.
                this.transform.Rotate(new Vector3(0, 0, 180));
            }
            else if (attr.directionId == Direction.west)
            {
                this.transform.Rotate(new Vector3(0, 0, 90));
            }
        }

        /// <summary>
        /// Each of these three fires a named Animator trigger and plays its particle system. They
        /// use the anim fetched in Create, so they depend on Create having run.
        /// </summary>
        public void CorrectAnim()
        {
            anim.SetTrigger("correct");
            correctPs.Play();
        }

        public void WrongAnim()
        {
            anim.SetTrigger("incorrect");
            wrongPs.Play();
        }

        public void ComboAnim()
        {
            anim.SetTrigger("combo");
            comboPs.Play();
        }

        /// <summary>
        /// The spin is per frame, not per second. At 60 frames per second, a clockwise insect turns
        /// 30 degrees each second, and it turns faster at higher frame rates. Any rotationId other
        /// than clockwise or anticlockwise leaves the insect still.
        /// </summary>
        void Update()
        {
            if (attr != null)
            {
                if (attr.rotationId == Rotation.clockwise)
                {
                    this.transform.Rotate(new Vector3(0, 0, -0.5f));
                }
                if (attr.rotationId == Rotation.anticlockwise)
                {
                    this.transform.Rotate(new Vector3(0, 0, 0.5f));
                }
            }
        }

        /// <summary>
        /// Unity calls this when this object's collider is clicked or touched, and the position
        /// sent on is in screen pixels.
        /// </summary>
        private void OnMouseDown()
        {
            // Takes the first touch's position, or the mouse position when no touch is active.
            Vector3 ClickPos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            onInsectClicked.Invoke(this, ClickPos);
        }
    }
}
