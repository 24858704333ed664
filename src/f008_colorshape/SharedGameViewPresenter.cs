/*
 * Holds the serialized sprite arrays and builds a four-entry color pool from HTML color strings.
 * It packs both into one SignalAndTargetDataClass, which the signal and target presenters take in
 * their Init methods, so Init must run before dataClass is read.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace f008_colorshape
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        [SerializeField] private Sprite[] _lines;
        [SerializeField] private Sprite[] _back;
        [SerializeField] private Sprite[] _img;

        private Color[] _colorPool;

        public SignalAndTargetDataClass dataClass;

        public void Init() {
            base.Init();
            ColorPoolSetup();
            dataClass = new SignalAndTargetDataClass() {
                lines = _lines,
                back = _back,
                img = _img,
                colorPool = _colorPool
            };
        }

        private void ColorPoolSetup() {
            _colorPool = new Color[4];
            var colorArray = new string[] {"#5BFDB7FF", "#F79A28FF", "#FF6666FF", "#B0F961FF"};

            // A string that fails to parse leaves its slot at the default Color, which is all zero
            // and fully transparent.
            for (var i = 0; i < colorArray.Length; i++) {
                if (ColorUtility.TryParseHtmlString(colorArray[i], out var inst_c)) {
                    _colorPool[i] = inst_c;
                }
            }
        }
    }
}
