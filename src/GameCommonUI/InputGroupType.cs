/// <summary>
/// Input groups an engine switches on and off: the game board, the HUD buttons and the common
/// UI (pause menu, result screen, popups).
/// </summary>
public enum InputGroupType
{
    game,
    hud,
    commonUI,
}
