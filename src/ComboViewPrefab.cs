/*
 * A single combo slot: Start caches its Animator, logging an error if there is none, and its own
 * Image, while UpdateCombo sets the serialized image's fill from 0 (empty) to 1 (full).
 */
using UnityEngine;

using UnityEngine.UI;

public class ComboViewPrefab : MonoBehaviour
{
    [SerializeField] Image comboImage;
    Image comboBaseImage;

    Animator anim;

    private void Start()
    {
        if(GetComponent<Animator>() != null)
        {
            anim = GetComponent<Animator>();
        }
        else
        {
            Debug.LogError("Cannot Get Animator on Combo Prefab!");
        }

        comboBaseImage = GetComponent<Image>();
    }

    public void UpdateCombo(float fill)
    {
        comboImage.fillAmount = fill;        
    }

}
