/*
 * Declares the serializable data and event types shared by the umbrella game. UmbrellaAttr bundles
 * one umbrella's six appearance attributes. The event classes fix UnityEvent argument types for
 * umbrella clicks, umbrellas leaving bounds, hint removal and hint sounds.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace v009_cantseeme
{
    [Serializable] public class UmbrellaAttr
    {
        public ColorType firstColor;
        public ColorType secondColor;
        public PatternType pattern;
        public ShapeType shape;
        public TopType top;
        public RotationType rotate;

        /// <summary>
        /// Default umbrella: no colours and no pattern, the first shape and top, and no rotation.
        /// </summary>
        public UmbrellaAttr()
        {
            firstColor = ColorType.NONE;
            secondColor = ColorType.NONE;
            pattern = PatternType.NONE;
            shape = ShapeType.Type1;
            top = TopType.Type1;
            rotate = RotationType.NoRotate;
        }

        public UmbrellaAttr(ColorType _firstColor, ColorType _secondColor, PatternType _pattern, ShapeType _shape, TopType _top, RotationType _rotate)
        {
            firstColor = _firstColor;
            secondColor = _secondColor;
            pattern = _pattern;
            shape = _shape;
            top = _top;
            rotate = _rotate;
        }
    }

    /// <summary>
    /// Non-generic subclasses let these events be declared as serialized fields and shown in the
    /// Inspector.
    /// </summary>
    [Serializable] public class OnUmClickedEvent : UnityEvent<UmbrellaView, Vector3> { }

    [Serializable] public class OnUmOutOfBoundEvent : UnityEvent<UmbrellaView> { }

    [Serializable] public class OnDestroyHintEvent : UnityEvent<HintView> { }

    [Serializable]
    public class OnHintPlaySoundEvent : UnityEvent<bool>
    {

    }
}
