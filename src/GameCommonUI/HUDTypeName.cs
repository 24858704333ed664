/// <summary>
/// HUD layouts: Type0 to Type4 for the games (Type4 with hints), TutType0 for the tutorial.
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
