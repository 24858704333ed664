/*
 * Scrolls sets of wave images leftward as an endless strip. Start lays each set's images side by
 * side on a baseline. Update shifts them every frame and moves any image that has gone a full
 * width past the left edge to sit right after its partner.
 */
using UnityEngine;

public class WaveAnimation : MonoBehaviour
{
    public float waveBasePoint; // 波浪基线

    public WaveSet[] wave_sets; // 波浪组，带速度, 横向形变RectTransform数组

    public float [] move_speed; 

    // Use this for initialization
    void Start()
    {
        // 波浪基线;
        if (UIRoot.ScreenDeafult != null)
        {
            // The baseline sits 100 units above the bottom of the default screen rect, e.g. height
            // 1920 gives -860.
            waveBasePoint = -UIRoot.ScreenDeafult.rect.height * 0.5f + 100;
        }

        for (int j = 0; j < wave_sets.Length; j++)
        {
            for (int i = 0; i < wave_sets[j].waves.Length; i++)
            {
                wave_sets[j].waves[i].localPosition = new Vector3(
                    wave_sets[j].waves[i].rect.width * i,
                    waveBasePoint,
                    wave_sets[j].waves[i].transform.localPosition.z);

                Debug.Log(wave_sets[j].waves[i].localPosition);

            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int j = 0; j < wave_sets.Length; j++)
        {
            RectTransform outOfScreenA = null;

            RectTransform outOfScreenB = null;

            for (int i = 0; i < wave_sets[j].waves.Length; i++)
            {
                if (wave_sets[j].waves[i].localPosition.x < -wave_sets[j].waves[i].rect.width)
                {
                    // 重新设置左边
                    outOfScreenA = wave_sets[j].waves[i];
                    // Partners are paired by index with XOR, 0 with 1 and 2 with 3, so each set is
                    // expected to hold pairs.
                    outOfScreenB = wave_sets[j].waves[i ^ 1];
                }

                // The step is rounded to whole units, 30 times speed times frame time, e.g. speed
                // 2 at 0.016 s gives 0.96, moved as 1; move_speed is indexed by set.
                wave_sets[j].waves[i].localPosition += Vector3.left * Mathf.RoundToInt(Time.deltaTime * 30 * move_speed[j]);
            }

            if (outOfScreenA != null)
            {
                // Done after the loop, so the partner's position already includes this frame's
                // move and the seam stays closed.
                outOfScreenA.localPosition = outOfScreenB.localPosition + outOfScreenB.rect.width * Vector3.right;
            }
        }
    }
}

// 波浪组
[System.Serializable]
public class WaveSet
{
    public RectTransform[] waves;
}
