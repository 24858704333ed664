/// <summary>
/// Pairs a pop-up description with an onTimeUp callback for the code that shows it.
/// </summary>
public class PopUpWithLoadingVO
{

	public PopUpVO popUpVO;
	public System.Action onTimeUp;
}
