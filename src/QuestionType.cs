/// <summary>
/// The kind of a questionnaire item; QuestionGroup shows emotion (0) with the emoji options and
/// any other kind with text options.
/// </summary>
public enum QuestionType
{
    emotion = 0,
    sleep = 1
}
