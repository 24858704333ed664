/*
 * Level prefab that exposes a parent object for boxes and an index light. LightsBlink sets the new
 * color for one second and then restores the original.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class LevelPrefabView : GameViewBase {
        public GameObject boxParent;
        public Image indexLights;

        public IEnumerator LightsBlink(Color _origColor, Color _newColor) {
            indexLights.color = _newColor;
            yield return new WaitForSeconds(1f);
            indexLights.color = _origColor;
        }

        private void Start() {

        }

        private void Update() {

        }
    }
}
