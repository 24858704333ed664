/*
 * Represents one leakage object. Create must be called right after instantiation: it caches the
 * Animator and Collider2D, makes a new onDestroyLeakage event and stores the id, and it leaves the
 * collider off until CanUse enables it. Disappear disables the collider again and fires the
 * "disappear" trigger. DestroyObject raises onDestroyLeakage with this view so a listener can
 * dispose of it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace f008_colorshape
{
    public class LeakageView : GameViewBase
    {
        private int _id;
        public Animator _anim;
        public Collider2D _collider;
        public OnDestroyLeakageEvent onDestroyLeakage;
        [SerializeField]
        private ParticleSystem bigZParticle;
        [SerializeField]
        private ParticleSystem smallZParticle;
        [SerializeField]
        private ParticleSystem blurParticle;
        [SerializeField]
        private ParticleSystem particle4;
        [SerializeField]
        private ParticleSystem particle5;
        [SerializeField]
        private ParticleSystem particle6;
        public int id{get{return _id;}}

        // Use this for initialization
        void Start () {
            
        }
        
        public void Create(int id)
        {
            onDestroyLeakage = new OnDestroyLeakageEvent();
            _anim = this.GetComponent<Animator>();
            _collider = this.GetComponent<Collider2D>();
            _collider.enabled = false;
            _id = id;
        }
        
        public void Disappear(){
            _collider.enabled = false;
            _anim.SetTrigger("disappear");
        }

        void OnDestroy()
        {
            // The event is null if Create never ran. Otherwise its listeners are cleared as the
            // object goes away.
            if(onDestroyLeakage != null)
            {
                onDestroyLeakage.RemoveAllListeners();
            }
        }

        public void DestroyObject()
        {
            // Once LeakageViewPresenter.DisableLeakage has run, its listener removes this view
            // from the presenter's list and destroys it.
            onDestroyLeakage.Invoke(this);
        }

        public void PlayBigZParticle()
        {
            bigZParticle.Play();
        }
        public void PlaySmallZParticle()
        {
            smallZParticle.Play();
        }
        public void PlayBlurParticle()
        {
            blurParticle.Play();
        }
        public void PlayParticle4()
        {
            particle4.Play();
        }
        public void PlayParticle5()
        {
            particle5.Play();
        }
        public void PlayParticle6()
        {
            particle6.Play();
        }
        public void CanUse()
        {
            _collider.enabled = true;
        }
    }
}
