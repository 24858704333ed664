/*
 * Forwards clicks from a set of switch views to one shared event, and runs each view's switch
 * routine as a coroutine on this presenter. It keeps the coroutine handles so they can be stopped
 * together. Init must run first, because it creates the list that Switch and StopAllSwitch use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt
{
    public class SwitchViewPresenter : GameViewPresenterBase
    {
        public List<SwitchView> listOfCurrentSwitch;
        public OnSwitchClickedEvent onSwitchClicked;

        /// <summary>
        /// Handles of coroutines started by Switch; StopAllSwitch stops them and then replaces the
        /// list.
        /// </summary>
        public List<Coroutine> switchCorotineList;

        public SwitchViewPresenter()
        {
        }

        public void Init(SwitchView[] _listOfCurrentSwitch)
        {
            switchCorotineList = new List<Coroutine>();
            listOfCurrentSwitch = new List<SwitchView>(_listOfCurrentSwitch);

            foreach (SwitchView sv in listOfCurrentSwitch)
            {
                // Clearing the view's listeners first means a repeated Init for the same view
                // leaves one forwarding handler instead of stacking duplicates.
                sv.onSwitchClicked.RemoveAllListeners();
                sv.onSwitchClicked.AddListener(SwitchClicked);
            }
        }

        /// <summary>
        /// Runs the switch coroutine of the given switch view
        /// </summary>
        /// <param name="sv"></param>
        public void Switch(SwitchView sv)
        {
            // The coroutine is started on this presenter, so StopAllSwitch can stop it here
            // through StopCoroutine.
            switchCorotineList.Add(StartCoroutine(sv.Switch()));
        }

        private void SwitchClicked(SwitchView sv, PointerEventData data)
        {
            onSwitchClicked.Invoke(sv, data);
        }

        public void StopAllSwitch()
        {
            for (int i = 0; i < switchCorotineList.Count; i++)
            {
                if (switchCorotineList[i] != null)
                    StopCoroutine(switchCorotineList[i]);
            }

            // A new list drops the handles of finished and stopped coroutines alike.
            switchCorotineList = new List<Coroutine>();
        }

        /// <summary>
        /// OnDestroy clear memory
        /// </summary>
        private void OnDestroy()
        {
            if (onSwitchClicked != null)
                onSwitchClicked.RemoveAllListeners();
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
