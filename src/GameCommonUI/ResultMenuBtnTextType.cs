/// <summary>
/// Label of the result screen's left button in training.
/// </summary>
public enum ResultMenuBtnTextType
{
    FinishTraining,
    NextTraining,
    ContinueTraining
}
