/*
 * Displays the used and total hint counts as plain numbers in two text fields. Init does no work,
 * so the texts keep their editor values until the first update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommonUI
{
    public class HintsView : MonoBehaviour
    {
        [SerializeField] Button hintsButton;
        [SerializeField] Text usedHintsText;
        [SerializeField] Text totalHintsText;

        public void Init()
        {

        }

        public void UpdateTotalHints(int totalHints)
        {
            totalHintsText.text = totalHints.ToString();
        }

        public void UpdateUsedHints(int usedHints)
        {
            usedHintsText.text = usedHints.ToString();
        }
    }
}
