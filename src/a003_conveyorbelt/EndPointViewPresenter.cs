/*
 * Holds the scene's endpoints and configures each one from an attribute list, using sprites chosen
 * by box type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class EndPointViewPresenter : GameViewPresenterBase {
        public EndPointView[] listOfCurrentEndPoint;
        public List<Sprite> baseImage;
        public List<Sprite> frontImage;

        Color noUseColor;

        public void Init(EndPointView[] _listOfCurrentEndPoint, Color _noUseColor) {
            listOfCurrentEndPoint = _listOfCurrentEndPoint;
            noUseColor = _noUseColor;
        }

        /// <summary>
        /// Entry i of the list configures endpoint i, so the array needs at least as many entries
        /// as the list. frontImage supplies the top sprite and baseImage the bottom one, and
        /// noUseColor comes from Init, so Init must run first.
        /// </summary>
        public void AssignDetails(List<EndPointAttr> _listOfEndPointAttr) {
            for(int i = 0; i < _listOfEndPointAttr.Count; i++ ) {
                listOfCurrentEndPoint[i].Init(_listOfEndPointAttr[i], frontImage[(int)_listOfEndPointAttr[i].boxAttr.type], baseImage[(int)_listOfEndPointAttr[i].boxAttr.type], noUseColor);
            }
        }

        private void Start() {

        }

        private void Update() {

        }
    }
}
