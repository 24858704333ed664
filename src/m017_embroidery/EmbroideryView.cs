/*
 * Shows one embroidery pattern built from up to three stacked image layers, with the bg layer
 * tinted, and plays in, out, left and right animations and a correct particle effect. The Animator
 * is cached only inside CreateEmbro, so embroOut, embroLeft and embroRight need a CreateEmbro call
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace m017_embroidery
{
    public class EmbroideryView : GameViewBase
    {
        public Image fg;
        public Image bg;
        public Image mg;
        Animator anim;
        public ParticleSystem correctParticle;

        /// <summary>
        /// Three-layer version. All three sprites are set, and only bg is tinted by _color; mg and
        /// fg keep their own image colors.
        /// </summary>
        public void CreateEmbro(Color _color, Sprite _bg, Sprite _mg, Sprite _fg)//Set Sprite vef.1
        {
            anim = GetComponent<Animator>();
            fg.sprite = _fg;
            // Turns the fg layer back on after the two-layer overload has switched it off.
            fg.enabled = true;
            bg.sprite = _bg;
            mg.sprite = _mg;
            bg.color = _color;
            // The in animation starts only after the sprites and color are in place.
            anim.SetTrigger("in");
        }

        /// <summary>
        /// Hides the fg layer, so a sprite from an earlier pattern does not stay visible.
        /// </summary>
        public void CreateEmbro(Color _color, Sprite _bg, Sprite _mg)//Set second version
        {
            anim = GetComponent<Animator>();
            fg.enabled = false;
            bg.sprite = _bg;
            mg.sprite = _mg;
            bg.color = _color;
            anim.SetTrigger("in");
        }

        public void embroOut()
        {
            anim.SetTrigger("out");
        }

        public void embroLeft()
        {
            anim.SetTrigger("left");
        }

        public void embroRight()
        {
            anim.SetTrigger("right");
        }

        public void playCorrectParticle()
        {
            correctParticle.Play();
        }
    }
}
