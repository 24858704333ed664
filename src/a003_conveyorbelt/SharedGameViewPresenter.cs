/*
 * Single source of colors. Init calls the base Init and then ColorPoolSetup, which fills the hex
 * strings and parses them into Color fields and lists. A string that fails to parse leaves its
 * Color field unchanged and is left out of its list.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

//this is for colors and objects to be accessed globally from single point of entry

namespace a003_conveyorbelt {
    public class SharedGameViewPresenter : GameViewPresenterBase {
        string[] _boxColor;
        public string[] boxColor { get { return _boxColor; } }

        string[] _doubleBoxColor;
        public string[] doubleBoxColor { get { return _doubleBoxColor; } }

        public string _noUseColor;
        public Color noUseColor;

        public string _indexBlinkColor;
        public string indexBlinkColor { get { return _indexBlinkColor; } }
        public string _indexOrigColor;
        public string indexOrigColor { get { return _indexOrigColor; } }
        public Color origColor;
        public Color blinkColor;

        public List<Color> boxColors;
        public List<Color> doubleBoxColors;

        private void ColorPoolSetup() {
            // These strings are rewritten on every call, replacing any values set beforehand.
            _noUseColor = "#696969FF";
            _indexBlinkColor = "#7AB550FF";
            _indexOrigColor = "#49563DFF";

            _boxColor = new string[4];
            _boxColor[0] = "#00BBC4FF";
            _boxColor[1] = "#FF6828FF";
            _boxColor[2] = "#FFB835FF";
            _boxColor[3] = "#A2C934FF";

            _doubleBoxColor = new string[1];
            _doubleBoxColor[0] = "#36697DFF";
            
            // The shared tmpColor is assigned to a field only when its parse succeeds.
            Color tmpColor;
            if (ColorUtility.TryParseHtmlString(_noUseColor, out tmpColor)) {
                noUseColor = tmpColor;
            }

            if (ColorUtility.TryParseHtmlString(_indexOrigColor, out tmpColor)) {
                origColor = tmpColor;
            }

            if (ColorUtility.TryParseHtmlString(_indexBlinkColor, out tmpColor)) {
                blinkColor = tmpColor;
            }

            // Both lists are rebuilt from scratch in string order, so each index matches its entry
            // in the string arrays.
            boxColors = new List<Color>();
            for (int i = 0; i < _boxColor.Length; i++) {
                if (ColorUtility.TryParseHtmlString(_boxColor[i], out tmpColor)) {
                    boxColors.Add(tmpColor);
                }
            }
            doubleBoxColors = new List<Color>();
            for (int i = 0; i < _doubleBoxColor.Length; i++) {
                if (ColorUtility.TryParseHtmlString(_doubleBoxColor[i], out tmpColor)) {
                    doubleBoxColors.Add(tmpColor);
                }
            }
        }
        public override void Init() {
            base.Init();

            ColorPoolSetup();
        }
    }
}
