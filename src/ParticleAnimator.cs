using UnityEngine;

/// <summary>
/// Advances the particle system by real time each frame so it keeps playing while Time.timeScale is
/// 0.
/// </summary>
public class ParticleAnimator : MonoBehaviour
{

    [SerializeField]
    private ParticleSystem particle;
    private double lastTime;

    // Use this for initialization
    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    // Use this for initialization
    void Start()
    {

        lastTime = Time.realtimeSinceStartup;

    }

    // Update is called once per frame
    void Update()
    {
        // Real-time delta since the previous frame, independent of time scale.
        float step = Time.realtimeSinceStartup - (float)lastTime;
        // Restart is false so the simulation continues from its current state instead of starting
        // over.
        particle.Simulate(step, true, false);
        lastTime = Time.realtimeSinceStartup;
    }

}
