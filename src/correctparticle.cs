using UnityEngine;

public class correctparticle : MonoBehaviour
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

    /// <summary>
    /// Plays the assigned system; part must be set in the inspector.
    /// </summary>
    public void PlayPart()
    {
        part.Play();
    }
}
