/// <summary>
/// One question's text with an integer choices value, not a list of the options.
/// </summary>
public class Question
{
	public string question { get; set; }
	public int choices { get; set; }
}
