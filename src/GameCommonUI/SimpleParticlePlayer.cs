using UnityEngine;

namespace GameCommonUI
{
    /// <summary>
    /// Plays one assigned particle system on request, for example from a UI event.
    /// </summary>
    public class SimpleParticlePlayer : MonoBehaviour
    {

        public ParticleSystem part;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void PlayPart()
        {
            part.Play();
        }
    }
}
