/// <summary>
/// Kind of a recorded input that scores nothing, such as a tap while input is off.
/// </summary>
public enum AssortedInput
{
    invalid
}
