/// <summary>
/// HUD layouts: Type0 to Type3 for the games, TutType0 for the tutorial. Type4 (hints) has no
/// layout in HUD.
/// </summary>
public enum HUDTypeName
{
    Type0,
    Type1,
    Type2,
    Type3,
    Type4,
    TutType0
}
