/*
 * Instantiates the prefab for the chosen level under levelParent, keeps the two blink colors, runs
 * the light blink and tears the level down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class LevelPrefabViewPresenter : GameViewPresenterBase {
        public RectTransform levelParent;
        public List<LevelPrefabView> allLevelPrefabs;

        public LevelPrefabView currentLevelGameObject;

        public Color origColor;
        public Color blinkColor;

        public Coroutine lightsBlink;

        /// <summary>
        /// level is a zero-based index into allLevelPrefabs.
        /// </summary>
        public void Init(int level, Color _origColor, Color _blinkColor) {
            currentLevelGameObject = Instantiate(
                allLevelPrefabs[level],
                levelParent
            );

            origColor = _origColor;
            blinkColor = _blinkColor;
        }

        public void LightsBlink() {
            // The coroutine runs on this presenter, not on the level object, so destroying the
            // level does not stop it by itself. Only the latest handle is kept.
            lightsBlink = StartCoroutine(currentLevelGameObject.LightsBlink(origColor, blinkColor));
        }

        /// <summary>
        /// Stops the blink before destroying the level, so the coroutine does not write to a
        /// destroyed Image.
        /// </summary>
        public void DestroyGameObject() {
            if (lightsBlink != null) {
                StopCoroutine(lightsBlink);
            }

            if (currentLevelGameObject != null) {
                Destroy(currentLevelGameObject.gameObject);
            }
        }

        private void Start() {

        }

        private void Update() {

        }
    }
}
