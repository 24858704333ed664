/*
 * Serializable bundle of per-game HUD settings. HUD.SetHUDType picks the layout from hudType and
 * seeds the question counts, score, star thresholds, icon, timer and lives from the other fields.
 */
using UnityEngine;

[System.Serializable]
public class HUDDataClass
{
    public HUDTypeName hudType;

    public Sprite hudIcon;
    public Sprite gameIcon;

    public int currentQuestion;
    public int totalQuestion;

    public float questionTimer;

    public int currentCombo;
    public int firstStarScore;
    public int secondStarScore;
    public int thirdStarScore;
    public int maxScore;
    public int currentScore;

    public int currentHints;
    public int totalHints;

    public int currentScoreBonus;

    public bool hasLife;

    public string tutGoalString;
}
