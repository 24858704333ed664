/*
 * Sets up and swaps a pair of targets using the shared sprites and colors received in Init.
 * CreateTarget gives every target both patterns, then starts target 0 on A and target 1 on B.
 * ChangeTarget then flips the two targets together.
 */
using DG.Tweening;
using UnityEngine;

namespace f008_colorshape
{
    public class TargetViewPresenter : GameViewPresenterBase
    {
        private Sprite[] _lines;
        private Sprite[] _back;
        private Sprite[] _img;

        public TargetView[] listOfTargets;

        private Color[] _colorPool;

        public void Init(SignalAndTargetDataClass data) {
            _lines = data.lines;
            _back = data.back;
            _img = data.img;
            _colorPool = data.colorPool;
        }

        public void ChangeTarget() {
            // Decided by target 0 alone. If it is on A, it goes to B and target 1 goes to A;
            // otherwise target 1 goes to B and target 0 goes to A.
            if (listOfTargets[0].currentTypeNum == 0) {
                listOfTargets[0].TypeAToTypeB();
                listOfTargets[1].TypeBToTypeA();
            } else {
                listOfTargets[1].TypeAToTypeB();
                listOfTargets[0].TypeBToTypeA();
            }
        }

        /// <summary>
        /// Pattern A uses the first attribute's back, picture, line and color, and pattern B uses
        /// the second's. listOfTargets needs at least two entries.
        /// </summary>
        public void CreateTarget(SignalAttr _firstAttr, SignalAttr _secondAttr) {
            for (var i = 0; i < listOfTargets.Length; i++) {
                listOfTargets[i].InitBothPattern(
                    _back[_firstAttr.typeId],
                    _img[_firstAttr.typeId],
                    _lines[_firstAttr.typeId],
                    _back[_secondAttr.typeId],
                    _img[_secondAttr.typeId],
                    _lines[_secondAttr.typeId],
                    _colorPool[_firstAttr.colorId],
                    _colorPool[_secondAttr.colorId]);
            }

            listOfTargets[0].TypeAIdle();
            listOfTargets[1].TypeBIdle();
        }

        void Update()
        {
        }
    }
}
