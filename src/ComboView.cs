/*
 * Shows a combo as a row of slots, each filled in two steps. Init must run first. SetHighestCombo
 * then instantiates the slots. UpdateCombo fills the slot that holds the current count, and
 * ClearCombo empties slots up to the last one updated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ComboView : MonoBehaviour
{
    [SerializeField] ComboViewPrefab comboViewPrefab;

    List<ComboViewPrefab> comboPrefabList;

    /// <summary>
    /// Combo points each slot holds; Init sets it to 2.
    /// </summary>
    int countToFillFull;

    int currentIndex;

    public void Init()
    {
        countToFillFull = 2;
        currentIndex = 0;
        comboPrefabList = new List<ComboViewPrefab>();
    }

    public void SetHighestCombo(int highestCombo)
    {
        // Integer division drops any remainder: a highest combo of 7 gives 3 slots and triggers
        // the log below.
        int prefabCount = highestCombo / countToFillFull;

        for (int i = 0; i < prefabCount; i++)
        {
            ComboViewPrefab prefab = Instantiate(comboViewPrefab, this.transform);
            comboPrefabList.Add(prefab);
        }

        if (highestCombo % countToFillFull != 0)
        {
            Debug.LogError("Highest combo cannot be fully distributed! No complete prefab can be shown for the last combo!");
        }
    }

    public void UpdateCombo(int currentCombo)
    {
        int currentMaxDisplayable = comboPrefabList.Count * countToFillFull;
        if (currentCombo <= currentMaxDisplayable && comboPrefabList.Count > 0)
        {
            // C# division truncates, so combo 0 maps to slot 0 with fill 0. With 2 per slot, combo
            // 3 maps to slot (3-1)/2 = 1 with fill 1/2, and combo 4 maps to slot 1 with fill 1.
            int indexToAccess = (currentCombo - 1) / countToFillFull;
            currentIndex = indexToAccess;
            float fill;
            if (currentCombo % countToFillFull == 0 && currentCombo > 0) { fill = 1; }
            else { fill = (float)(currentCombo % countToFillFull) / countToFillFull; }
            comboPrefabList[indexToAccess].UpdateCombo(fill);
        }
    }

    /// <summary>
    /// Resets slots 0 through currentIndex, the slot last written by UpdateCombo, to an empty fill.
    /// </summary>
    public void ClearCombo()
    {
        for (int i = 0; i < currentIndex + 1; i++)
        {
            comboPrefabList[i].UpdateCombo(0);
        }
    }

}
