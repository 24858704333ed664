/*
 * Animates one particle image. SetPoints gives it a random size and opacity, moves it to its
 * parent's origin and starts Fly. Fly moves the image out to a target point, then on to a final
 * point, and then hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ParticlePoints : MonoBehaviour
{
    Vector3 target_position;
    Vector3 final_position;
    Image img;
    Color color_store;
    float fly_time;
    public void SetPoints(Vector3 tar,Vector3 fin,float fly_time_in)
    {

        img = GetComponent<Image>();
        img.rectTransform.sizeDelta = Vector3.one * Random.Range(18f, 22f);
        gameObject.SetActive(true);
        color_store = img.color;
        color_store.a = Random.Range(0.7f, 1f);
        img.color = color_store;
        target_position = tar;
        final_position = fin;
        fly_time = fly_time_in;
        transform.localPosition = Vector3.zero;
        StartCoroutine(Fly());
    }
    IEnumerator Fly()
    {
        // Ten steps of a tenth of target_position add up to target_position as an offset, after
        // which the position is set to target_position exactly.
        Vector3 displacement = target_position * 0.1f;

        for (int i = 0; i < 10; ++i)
        {
            transform.position += displacement;
            yield return new WaitForSeconds(0.025f);
        }
        transform.position = target_position;
        color_store = img.color;
        color_store.a = 1f;
        img.color = color_store;
        // Example: a fly_time of 0.5 gives 10 equal steps, and the image turns fully transparent
        // on the last step.
        int count_step = Mathf.FloorToInt(fly_time / 0.05f);
        displacement = (final_position - transform.position) / count_step;

        for (int i = 0; i < count_step; ++i)
        {
            transform.position += displacement;
            if (i == count_step - 1)
            {
                color_store = img.color;
                color_store.a = 0f;
                img.color = color_store;
            }
            yield return new WaitForSeconds(0.025f);
        }
        transform.position = final_position;
        yield return null;
        gameObject.SetActive(false);
    }
}
