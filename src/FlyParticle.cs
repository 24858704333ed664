/*
 * Scatters particles in a ring around this object and sends each toward a point three units right
 * of the user bar; PlayParticles starts one burst.
 */
using DG.Tweening;
using UnityEngine;

public class FlyParticle : MonoBehaviour
{
    public ParticlePoints[] particles;
    public Transform user_bar_location;
    public float distance = 2f;

    public void PlayParticles()
    {
        float increaseAngle = 360f / particles.Length;
        for (int i = 0; i < particles.Length; i++)
        {
            Vector3 offsetDistance = new Vector3();

            // With 4 particles the step is 90 degrees, so particle 2 sits near 180 degrees plus an
            // integer jitter from -5 to 4.
            float angle = Mathf.Deg2Rad * (increaseAngle * i + UnityEngine.Random.Range(-5, 5));
            offsetDistance.x = Mathf.Cos(angle) * distance * UnityEngine.Random.Range(0.8f, 1.2f);
            offsetDistance.y = Mathf.Sin(angle) * distance * UnityEngine.Random.Range(0.8f, 1.2f);

            particles[i].SetPoints(this.transform.position + offsetDistance, user_bar_location.position + Vector3.right * 3f, UnityEngine.Random.Range(0.8f, 1.1f));
        }
    }
}
