/*
 * Holds the colors for board and rhombus drawing, including bomb and wrong-answer variants.
 */
using UnityEngine;

public class BoardColorDataClass
{
    public Color32 bombBoardColor;
    public Color32 bombRhombusColor;
    public Color32 bombOutterRhombusColor;
    public Color32 wrongBoardColor;
    public Color32 wrongRhombusColor;
    public Color32[] boardColors;
    public Color32[] rhombusColors;
}
