/*
 * Plays the particle system at a given index and logs an error if that slot is out of range or
 * empty.
 */
using UnityEngine;

public class ParticlePlayer : MonoBehaviour {

	public ParticleSystem[] particle;

	public void PlayParticle(int _index)
    {
			if (particle.Length >= _index + 1 && particle[_index] != null)
      {
					particle[_index].Play();
			}
      else
      {
					Debug.LogError("Cannot Find the Particle System!");
			}
	}
}
