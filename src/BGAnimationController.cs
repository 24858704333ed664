/*
 * Keeps a pool of block_particle copies under this object and, at each emit interval, takes one
 * out, places it at a random spot with a random scale, and hands it to its BGMove. BGMove animates
 * the copy and, once it fades, its onDisappear callback puts it back in the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BGAnimationController : MonoBehaviour
{
    private List<GameObject> particles = new List<GameObject>();
    public GameObject block_particle;

    public float travel_distance;
    public float travel_duration;

    private Vector2 default_pos = new Vector2(99999f, 99999f);

    [Range(0f, 200f)]
    public int max_particle_num;
    public float emit_interval;

    public float min_scale = 0.5f;
    public float max_scale = 1.0f;

    float timer;

    // initialization
    void Start()
    {
        // A count left at zero falls back to 200, the top of the inspector range.
        if (max_particle_num == 0)
        {
            max_particle_num = 200;
        }

        for (int i = 0; i < max_particle_num; i++)
        {
            GameObject g = Instantiate(block_particle, this.transform);
            // Copies start parked far off at default_pos until emitted.
            g.GetComponent<RectTransform>().anchoredPosition = default_pos;
            particles.Add(g);
        }
    }

    void Update()
    {
        timer += Time.deltaTime;
        // The timer resets to zero instead of subtracting the interval, so leftover time is
        // dropped and at most one particle is emitted per frame.
        if(timer >= emit_interval)
        {
            Emit();
            timer = 0f;
        }
    }

    private void Emit()
    {
        RectTransform p_rt = gameObject.GetComponent<RectTransform>();
        float x_init_pos = p_rt.anchoredPosition.x;
        float y_init_pos = p_rt.anchoredPosition.y;

        // The spot is random within 3000 units to the right of and 300 units below this object's
        // anchored position.
        float x = UnityEngine.Random.Range(x_init_pos, x_init_pos + 3000f);
        float y = UnityEngine.Random.Range(y_init_pos - 300f, y_init_pos);

        // An empty pool means every particle is in flight, and this emit is skipped.
        if(particles.Count > 0)
        {            
            GameObject GO = particles[0];

            particles.RemoveAt(0);

            GO.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);

            float a = UnityEngine.Random.Range(min_scale, max_scale);
            GO.transform.localScale = new Vector3(a, a, 1.0f);

            GO.GetComponent<BGMove>().InitSettings(travel_distance, travel_duration, default_pos);
            // Clearing onDisappear first leaves a single return callback, so a reused particle is
            // added back to the pool only once.
            GO.GetComponent<BGMove>().onDisappear = null;
            GO.GetComponent<BGMove>().onDisappear += () => {
                particles.Add(GO);
            };
            GO.SetActive(true);
        }       
    }
}
