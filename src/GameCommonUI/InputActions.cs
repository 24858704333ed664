/// <summary>
/// Names of recorded input actions; the name is stored as the record's action string and parsed
/// back from it. Each game uses the values it needs.
/// </summary>
public enum InputActions
{
    click,
    click_bird,
    click_error,
    drag,
    drag_error,
    reset,
    fast_start,
    Continue
}
