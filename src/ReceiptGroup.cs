/// <summary>
/// Pairs a product id with its receipt string, both kept as plain strings.
/// </summary>
public class ReceiptGroup
{
	public string productId;
	public string receipt;
}
