/*
 * Fills one leaderboard row. Init writes the id, name, rank text and score and shows a colored
 * crown for the top three ranks, while SetIcon and SetBackground set the icon and highlight the
 * player's own row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardElement : MonoBehaviour
{
    public Image imgCrown;
    public Image imgIcon;
    public Image imgBackground;

    public Text txtRank;
    public Text txtName;
    public Text txtScore;

    public string m_id;

    /// <summary>
    /// Init class with data.
    /// </summary>
    /// <param name="m_id"></param>
    /// <param name="name"></param>
    /// <param name="rank"></param>
    /// <param name="score"></param>
    public void Init(string m_id, string name, int rank, int score)
    {
        this.m_id = m_id;
        txtName.text = name;
        // Example: rank 1500 shows 999+, rank 42 shows 42, and rank 0 or below shows --.
        if (rank >= 1000)
            txtRank.text = "999+";
        else if (rank > 0)
            txtRank.text = rank.ToString();
        else
            txtRank.text = "--";
        txtScore.text = score.ToString();

        // Ranks 1, 2 and 3 get gold, silver and copper crowns; every other rank hides the crown.
        if (rank == 1)
        {
            imgCrown.gameObject.SetActive(true);
            imgCrown.color = PublicColor.LeaderBoardGold;
        }
        else if (rank == 2)
        {
            imgCrown.gameObject.SetActive(true);
            imgCrown.color = PublicColor.LeaderBoardSilver;
        }
        else if (rank == 3)
        {
            imgCrown.gameObject.SetActive(true);
            imgCrown.color = PublicColor.LeaderBoardCopper;
        }
        else
        {
            imgCrown.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Get image load from other script.
    /// </summary>
    /// <param name="imageVO"></param>
    public void SetIcon(ImageVO imageVO)
    {
        // A null sprite leaves the current icon in place.
        if (imageVO.sprite != null)
        {
            imgIcon.sprite = imageVO.sprite;
        }
    }

    /// <param name="isPlayer"></param>
    public void SetBackground(bool isPlayer)
    {
        // Only the player's row gets a color; passing false leaves the existing color unchanged.
        if (isPlayer)
        {
            imgBackground.color = PublicColor.LeaderBoardPlayerBackground;
        }
    }
}
