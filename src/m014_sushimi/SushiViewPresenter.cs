/*
 * Creates and tracks the sushi on each belt. Init makes one list per belt and collects ten prefab
 * arrays into groups, indexed by attr.typeId and then attr.numberId. CreateSushi clones the chosen
 * prefab, colours, places and declares it, starts its movement, and routes its click and reach-end
 * events to handlers that re-raise them on this presenter's events. SpeedControl, DestroyAllSushi
 * and DestroyOneSushi work on those belt lists. MoveToDish coroutines are kept so DestroyAllSushi
 * can stop them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace m014_sushimi
{
    public class SushiViewPresenter : GameViewPresenterBase
    {
        #region variables
        // each belt has the group of sushis disappear at different times.
        public List<List<SushiView>> allSushisInBelt;

        // seperate the sushi by A, B, C, D, E, F, G, H, I, J
        public SushiView[] groupA;
        public SushiView[] groupB;
        public SushiView[] groupC;
        public SushiView[] groupD;
        public SushiView[] groupE;
        public SushiView[] groupF;
        public SushiView[] groupG;
        public SushiView[] groupH;
        public SushiView[] groupI;
        public SushiView[] groupJ;
        /// <summary>
        /// Holds the group arrays as they were when Init ran, so assigning a new array to a group
        /// field later does not change groups.
        /// </summary>
        public SushiView[][] groups;

        /// <summary>
        /// Init does not create these events. SushiClicked and SushiReachEnd invoke them directly,
        /// so they must be assigned before any sushi is clicked or reaches the end of its belt.
        /// </summary>
        public OnSushiClickedEvent onSushiClicked;
        public OnSushiReachTheEndEvent onSushiReachEnd;

        // moveToDish
        public List<Coroutine> sushiMoveToDishCoroutine;

        // color pool
        public Color[] dishColor;
        #endregion

        public void Init(int _amtOfBelt, Color[] _dishColor)
        {
            sushiMoveToDishCoroutine = new List<Coroutine>();

            base.Init();

            // just the basic
            dishColor = _dishColor;

            // create list belt by each belt's amount
            this.allSushisInBelt = new List<List<SushiView>>(); // double list
            // Every beltId later passed to CreateSushi or DestroyOneSushi must be below
            // _amtOfBelt.
            for (int i = 0; i < _amtOfBelt; ++i)
            {
                this.allSushisInBelt.Add(new List<SushiView>());
            }

            // distribution array
            groups = new SushiView[][] { groupA, groupB, groupC, groupD, groupE, groupF, groupG, groupH, groupI, groupJ };
        }

        // MoveToDish
        public void MoveToDish(SushiView sv, Vector3 destination, float toDishTime = 0.5f)
        {
            // The coroutine runs on this presenter rather than on the sushi, and it is recorded so
            // DestroyAllSushi can stop it.
            sushiMoveToDishCoroutine.Add(StartCoroutine(sv.MoveToDish(destination, toDishTime)));
        }

        // Create sushi.
        public void CreateSushi(int _index, int colorId, int beltId, SushiAttr attr, Vector2 location, GameObject parent, Vector3 beltStartPos, Vector3 destination, float travelingTime)
        {
            SushiView sv; // finally, create sushi there.
            // Example: typeId 2 and numberId 1 clone groupC[1]. colorId must be a valid index into
            // dishColor.
            sv = GameObject.Instantiate(groups[attr.typeId][attr.numberId], parent.transform); // groups[typeId][numberId] = create needful sushi
            sv.DishColorSetup(dishColor[colorId]);
            sv.SetPosition(location);
            sv.DeclareSushiInfo(attr, beltId, _index);
            sv.MoveToDestination(destination, beltStartPos, travelingTime);

            // avoid data leak
            sv.onSushiClicked.RemoveAllListeners();
            sv.onSushiClicked.AddListener(SushiClicked);

            sv.onSushiReachEnd.RemoveAllListeners();
            sv.onSushiReachEnd.AddListener(SushiReachEnd);

            // From here on the belt list owns the clone; DestroyOneSushi or DestroyAllSushi
            // removes it.
            this.allSushisInBelt[beltId].Add(sv);
        }

        /// <summary>
        /// Joins a letter for type 0–9 with a digit for index 0–4. Example: type 2 and index 3 give
        /// "c4". A value outside those ranges adds nothing, so type 12 with index 0 gives "1".
        /// </summary>
        public string TypeReturn(int type, int index)
        {
            string output = string.Empty;

            switch (type)
            {
                case 0:
                    output += "a";
                    break;
                case 1:
                    output += "b";
                    break;
                case 2:
                    output += "c";
                    break;
                case 3:
                    output += "d";
                    break;
                case 4:
                    output += "e";
                    break;
                case 5:
                    output += "f";
                    break;
                case 6:
                    output += "g";
                    break;
                case 7:
                    output += "h";
                    break;
                case 8:
                    output += "i";
                    break;
                case 9:
                    output += "j";
                    break;
            }

            switch (index)
            {
                case 0:
                    output += "1";
                    break;
                case 1:
                    output += "2";
                    break;
                case 2:
                    output += "3";
                    break;
                case 3:
                    output += "4";
                    break;
                case 4:
                    output += "5";
                    break;
            }

            return output;
        }

        /// <summary>
        /// The entries are the prefab objects in groups, not clones. attr is written onto that
        /// shared object, so two attributes naming the same prefab give the same reference twice,
        /// holding the later attribute.
        /// </summary>
        public List<SushiView> ReturnSushi(List<SushiAttr> sushiAttributes)
        {
            List<SushiView> list = new List<SushiView>();

            foreach (SushiAttr attribute in sushiAttributes)
            {
                SushiView sv = this.groups[attribute.typeId][attribute.numberId];
                sv.attr = attribute;
                list.Add(sv);
            }

            return list;
        }

        // change all the speed from here.
        public void SpeedControl(float speed)
        {
            // Reaches every tracked sushi, including ones that have already reached the end or
            // been deactivated. A speed of 0 also clears their moving flag.
            foreach (List<SushiView> list in allSushisInBelt)
            {
                foreach (SushiView s in list)
                {
                    s.SpeedSetup(speed);
                }
            }
        }

        #region OnSushiClicked event
        // sushi clicked
        public void SushiClicked(SushiView sv, int beltNum, Vector3 _pos)
        {
            // this func is declared in sushiViewPresenter
            // but as the only reciever setup in sushiView, the receiver get message from sushiView, which in the same obj
            onSushiClicked.Invoke(sv, beltNum, _pos);
        }

        // sushi destroy event
        public void SushiReachEnd(SushiView sv, int beltNum)
        {
            onSushiReachEnd.Invoke(sv, beltNum);
        }
        #endregion

        // destroy ALL sushi
        public void DestroyAllSushi()
        {
            // Stops the dish coroutines first so none keeps moving an object after it is
            // destroyed.
            foreach (Coroutine sushiCorutine in this.sushiMoveToDishCoroutine)
            {
                StopCoroutine(sushiCorutine);
            }

            for (int i = 0; i < this.allSushisInBelt.Count; i++)
            {
                foreach (SushiView sv in this.allSushisInBelt[i])
                {
                    sv.toDish = false;
                    Destroy(sv.gameObject);
                }
                // Replaces each list instead of removing the belt, so the number of belts set in
                // Init stays the same.
                this.allSushisInBelt[i] = new List<SushiView>();
            }
        }
        // destroy ONE sushi
        public void DestroyOneSushi(SushiView sv, int beltNum)
        {
            // If sv is not in that belt's list, Remove returns false and the object is still
            // destroyed.
            allSushisInBelt[beltNum].Remove(sv);
            Destroy(sv.gameObject);
        }

        void Update()
        {
        }

        private void OnDestroy()
        {
            if ((object)onSushiClicked != null)
            {
                onSushiClicked.RemoveAllListeners();
            }
            if ((object)onSushiReachEnd != null)
            {
                onSushiReachEnd.RemoveAllListeners();
            }
        }
    }

}
