/// <summary>
/// Holds three product id strings, one each for month, six-month and year purchases.
/// </summary>
public class PurchaseItemIdGroup
{
	public string monthProductId;
	public string sixMonthProuductId;
	public string yearProductId;
}
