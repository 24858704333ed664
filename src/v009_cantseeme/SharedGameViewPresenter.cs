/*
 * Holds the sprite pools set on the component and, on Init after the base class's own Init, fills
 * colorPool with hex color strings. The other presenters' Init methods parse these strings in
 * order, so a color's position here is the index that a ColorType value selects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace v009_cantseeme
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        [Header("Setup by Ref")]
        public List<Sprite> topPool;
        [Header("Setup by Ref")]
        public List<Sprite> shapePool;
        [Header("Setup by Ref")]
        public List<Sprite> secondShapePool;
        [Header("Setup by Ref")]
        public List<Sprite> patternPool;
        public List<Sprite> hintTopPool;
        public List<Sprite> hintShapePool;
        public List<Sprite> hintRotatePool;
        public List<Sprite> hintPatternPool;

        [Header("Setup by Script")]
        public List<string> colorPool;

        public override void Init()
        {
            base.Init();
            ColorPoolSetup();
        }

        void ColorPoolSetup()
        {
            colorPool = new List<string>();
            colorPool.Add("#FFB254");
            colorPool.Add("#DB5735");
            colorPool.Add("#4C9C84");
            colorPool.Add("#9AB849");
            colorPool.Add("#B8C7CC");
            colorPool.Add("#5497C4");
            colorPool.Add("#ED946A");
        }
    }
}
