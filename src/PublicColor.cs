/*
 * Defines the app's shared UI palette as static Color fields and arrays. Unity's Color takes float
 * channels from 0 to 1, so each colour is given as 0–255 values scaled by 255. The scaling is done
 * either per channel or by building the Color from raw values and dividing the whole struct by
 * 255f, which also turns alpha 255 into 1. The fields are neither const nor readonly, so an
 * assignment anywhere changes the colour for every later reader, and array elements can be
 * replaced the same way. Color is a struct, so a field set from another field copies its value
 * once, at initialization.
 */
using UnityEngine;

public static class PublicColor
{
    /// <summary>
    /// Eight entries, the last two identical, so valid indices are 0–7. ScopeParticleColor has only
    /// six entries, so a shared index above 5 would go out of range there.
    /// </summary>
    public static Color[] ScopeColor = new Color[8] {
        new Color (214f/255f, 82f/255f, 104f/255f),
        new Color (237f/255f, 81f/255f, 153f/255f),
        new Color (150f/255f, 87f/255f, 190f/255f),
        new Color (90f/255f, 204f/255f, 180f/255f),
        new Color (125f/255f, 180f/255f, 104f/255f),
        new Color (214f/255f, 82f/255f, 114f/255f),
        new Color (17f/255f, 91f/255f, 116f/255f),
        new Color (17f/255f, 91f/255f, 116f/255f)
    };

    /// <summary>
    /// Only six entries, indices 0–5. The three-argument constructor leaves alpha at 1.
    /// </summary>
    public static Color[] ScopeParticleColor = new Color[6]
    {
        new Color (112f/255f, 53f/255f, 41f/255f),
        new Color (118f/255f, 69f/255f, 28f/255f),
        new Color (68f/255f, 102f/255f, 25f/255f),
        new Color (47f/255f, 91f/255f, 103f/255f),
        new Color (59f/255f, 54f/255f, 86f/255f),
        new Color (96f/255f, 42f/255f, 75f/255f),
    };

    /// <summary>
    /// Entries 0–4 equal EmojiColors, and entries 0–5 reappear in ScopeTabStatButtonBGOn at
    /// positions 1–6.
    /// </summary>
    public static Color[] ScopeGameButton = new Color[8] {
        new Color (214f/255f, 104f/255f, 82f/255f),
        new Color (237f/255f, 153f/255f, 81f/255f),
        new Color (150f/255f, 190f/255f, 87f/255f),
        new Color (90f/255f, 180f/255f, 204f/255f),
        new Color (125f/255f, 114f/255f, 180f/255f),
        new Color (191f/255f, 88f/255f, 152f/255f),
        new Color (17f/255f, 91f/255f, 116f/255f),
        new Color (17f/255f, 91f/255f, 116f/255f)
    };

    /// <summary>
    /// Seven entries. Index 0 is the 33,73,87 shade also used by QuestionConfirmButtonBackOn and
    /// ProgressViewButtonBGOn.
    /// </summary>
    public static Color[] ScopeTabStatButtonShadowOn = new[]
    {
        new Color (33f/255f,  73f/255f, 87f/255f),
        new Color (176f/255f,  73f/255f, 56f/255f),
        new Color (201f/255f,  118f/255f, 57f/255f),
        new Color (113f/255f,  147f/255f,61f/255f),
        new Color (53f/255f,  136f/255f,155f/255f),
        new Color (96f/255f,  89f/255f, 153f/255f),
        new Color (151f/255f,  52f/255f, 117f/255f),
    };
    public static Color ScopeTabStatButtonShadowOff = new Color(167f / 255f, 169f / 255f, 172f / 255f);

    /// <summary>
    /// Index 0 is the 17,91,116 colour repeated across the palette. Indices 1–6 follow
    /// ScopeGameButton 0–5, with index 3 one step higher per channel, so an index here sits one
    /// above its place in ScopeGameButton.
    /// </summary>
    public static Color[] ScopeTabStatButtonBGOn = new[]
    {
        new Color (17f/255f, 91f/255f, 116f/255f),
        new Color (214f/255f, 104f/255f, 82f/255f),
        new Color (237f/255f, 153f/255f, 81f/255f),
        new Color (151f/255f, 191f/255f, 88f/255f),
        new Color (90f/255f,  180f/255f, 204f/255f),
        new Color (125f/255f,  114f/255f, 180f/255f),
        new Color (191f/255f,  88f/255f, 152f/255f)
    };

    public static Color ScopeTabStatButtonBGOff = new Color(209f / 255f, 210f / 255f, 211f / 255f);

    public static Color GameButtonOff = new Color(155f / 255f, 155f / 255f, 155f / 255f);
    /// <summary>
    /// These copy Unity's built-in colours when the class initializes. Later fields such as
    /// ResendFocus and BaseTabButtonShadowOff read them, which works because static field
    /// initializers run in the order they appear.
    /// </summary>
    public static Color White = Color.white;
    public static Color Gray = Color.gray;
    public static Color Black = Color.black;
    public static Color Red = Color.red;

    public static Color FavouriteHeartInactive = new Color(147f / 255f, 149f / 255f, 152f / 255f);

    public static Color FavouriteButtonActive = new Color(239f / 255f, 71f / 255f, 60f / 255f);

    public static Color FavouriteButtonInctive = new Color(210f / 255f, 211f / 255f, 212f / 255f);



    /// <summary>
    /// Five entries with alpha 1. Here 0/255f is simply zero for the red channel of the third
    /// entry.
    /// </summary>
    public static Color[] QuestionAnsEmoji = new[]
    {
        new Color (237f/255f, 28f/255f, 36f/255f),
        new Color (242f/255f, 101f/255f, 34f/255f),
        new Color (0/255f, 104f/255f, 56f/255f),
        new Color (28f/255f, 117f/255f, 188f/255f),
        new Color (102f/255f, 45f/255f, 145f/255f),

    };

    public static Color QuestionAnsText = new Color(66f / 255f, 64f / 255f, 66f / 255f);
    public static Color QuestionAnsBackOn = new Color(17f / 255f, 91f / 255f, 116f / 255f);
    public static Color QuestionAnsBackOff = new Color(241f / 255f, 242f / 255f, 242f / 255f);
    public static Color QuestionConfirmButtonOn = new Color(17f / 255f, 91f / 255f, 116f / 255f);
    public static Color QuestionConfirmButtonOff = new Color(146f / 255f, 147f / 255f, 148f / 255f);
    public static Color QuestionConfirmButtonBackOn = new Color(33f / 255f, 73f / 255f, 87f / 255f);
    /// <summary>
    /// 128 / 255f mixes an int and a float. The int is promoted, so the result is ≈0.502, not an
    /// integer division to zero.
    /// </summary>
    public static Color QuestionConfirmButtonBackOff = new Color(128 / 255f, 129f / 255f, 131f / 255f);

    public static Color MiniProgressBarPointOff = new Color(128f / 255f, 130f / 255f, 133f / 255f);
    public static Color MiniProgressBarPointOn = new Color(17f / 255f, 91f / 255f, 116f / 255f);
    public static Color TrangleUp = new Color(67f / 255f, 160f / 255f, 60f / 255f);
    public static Color TrainingPageTrangleDown = new Color(196f / 255f, 26f / 255f, 26f / 255f);
    public static Color StatPageTrangleDown = new Color(239f / 255f, 64f / 255f, 53f / 255f);
    public static Color TodayColor = new Color(35f / 255f, 31f / 255f, 32f / 255f);
    public static Color NotTodayColor = new Color(181f / 255f, 183f / 255f, 186f / 255f);
    public static Color LeaderBoardPlayerBackground = new Color(242f / 255f, 242f / 255f, 242f / 255f);
    public static Color LeaderBoardGold = new Color(234f / 255f, 213f / 255f, 109f / 255f);
    public static Color LeaderBoardSilver = new Color(185f / 255f, 185f / 255f, 185f / 255f);
    public static Color LeaderBoardCopper = new Color(160f / 255f, 150f / 255f, 125f / 255f);

    public static Color CalenderWorkDay = new Color(65f / 255f, 65f / 255f, 66f / 255f);
    public static Color CalenderSunday = new Color(205f / 255f, 96f / 255f, 96f / 255f);
    public static Color CalenderSaturday = new Color(114f / 255f, 115f / 255f, 117f / 255f);
    public static Color CalenderToday = new Color(17f / 255f, 91f / 255f, 116f / 255f);

    public static Color[] EmojiColors = new[]
    {
        new Color (214f/255f, 104f/255f, 82f/255f),
        new Color (237f/255f, 153f/255f, 81f/255f),
        new Color (150f/255f, 190f/255f, 87f/255f),
        new Color (90f/255f, 180f/255f, 204f/255f),
        new Color (125f/255f, 114f/255f, 180f/255f)
    };

    /// <summary>
    /// Alpha 100/255 ≈ 0.39 makes this colour and the next one translucent, unlike the opaque
    /// colours elsewhere.
    /// </summary>
    public static Color HexColor = new Color(17f / 255f, 91f / 255f, 116f / 255f, 100f / 255f);
    public static Color CompareHexColor = new Color(148f / 255f, 148f / 255f, 148f / 255f, 100f / 255f);
    public static Color ProgressViewButtonColorOn = new Color(17f / 255f, 91f / 255f, 116f / 255f);
    public static Color ProgressViewButtonColorOff = new Color(209f / 255f, 211f / 255f, 212f / 255f);
    public static Color ProgressViewButtonBGOn = new Color(33f / 255f, 73f / 255f, 87f / 255f);
    public static Color ProgressViewButtonBGOff = new Color(167f / 255f, 169f / 255f, 172f / 255f);
    public static Color ProgressViewButtonTextOff = new Color(65f / 255f, 64f / 255f, 66f / 255f);

    public static Color PopUpButtonBG1 = new Color(17f / 255f, 91f / 255f, 116f / 255f);
    public static Color PopUpButtonBG2 = new Color(210f / 255f, 211f / 255f, 212f / 255f);
    public static Color PopUpButtonWord1 = Color.white;
    public static Color PopUpButtonWord2 = new Color(65f / 255f, 64f / 255f, 66f / 255f);

    //HighlightedButton
    public static Color HighlightedButtonBg = new Color(17f / 255f, 88f / 255f, 116f / 255f);
    public static Color HighlightedText = new Color(255f / 255f, 255f / 255f, 255f / 255f);
    /// <summary>
    /// Raw byte values go into the constructor, and Color's division operator scales all four
    /// channels: red becomes 33/255 ≈ 0.129 and alpha 255/255 = 1. Without the division, the
    /// channels would sit far above 1.
    /// </summary>
    public static Color HighlightedButtonFront = new Color(33, 73, 87, 255) / 255f;

    //NormalButton
    public static Color NormalButtonBg = new Color(209f, 211f, 212, 255) / 255;
    public static Color NormalText = new Color(35, 31, 32, 255) / 255f;
    public static Color NormalButtonFornt = new Color(167f, 169f, 172, 255) / 255f;


    //Init Page
    public static Color InitPageOnColor = new Color(17, 91, 116, 255) / 255f;
    public static Color InitPageOffColor = new Color(211, 212, 202, 255) / 255f;

    //Verify
    public static Color ResendFocus = White;
    public static Color ResendNotFocus = new Color(65f / 255f, 64f / 255f, 66f / 255f);

    public static Color VerifyActive = new Color(17, 91, 116, 255) / 255f;
    public static Color VerifyBackActive = new Color(147, 149, 151, 255) / 255f;
    public static Color VerifyInactive = new Color(33, 73, 87, 255) / 255f;
    public static Color VerifyBackInactive = new Color(128 , 130 , 133, 255) /  255f;
    //ResetPw
    public static Color GenderBackOn = new Color(17, 91, 116, 255) / 255f;
    public static Color GenderBackOff = new Color(209, 211, 212, 255) / 255f;
    public static Color GenderShadowOn = new Color(33, 73, 87, 255) / 255f;


    //Reg
    public static Color RegisterViewButtonDisable = new Color(147f, 149f, 152f, 255f) / 255f;
    public static Color RegisterButtonBackDisable = new Color(128f, 130f, 133f, 255f) / 255f;

    //BaseTabButton
    public static Color BaseTabButtonShadowOn = new Color(17, 91, 116, 255) / 255f;
    /// <summary>
    /// Copies Black as it stands at initialization; BaseTabButtonBgOff below does the same.
    /// </summary>
    public static Color BaseTabButtonShadowOff = Black;
    public static Color BaseTabButtonBgOn = new Color(17, 91, 116, 255) / 255f;
    public static Color BaseTabButtonBgOff = Black;
    public static Color BaseTabButtonTextOn = new Color(17, 91, 116, 255) / 255f;
    public static Color BaseTabButtonTextOff = new Color(128, 130, 133, 255) / 255f;

    //BG
    public static Color BGColor = new Color(231, 231, 220, 255) / 255f;
}
