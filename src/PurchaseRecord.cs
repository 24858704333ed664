using System;

/// <summary>
/// Purchase as sent to the server, plus the local expiry and auto-renew fields kept on the device.
/// </summary>
public class PurchaseRecord
{
	public string m_id;
	public string p_id;
	public string store;
	public string transaction_id;
	public string original_transaction_id;
	public DateTime? expiry_datetime;
	public DateTime? premium_expiry; //local expire date
	public bool? auto_renewing; //local auto renew setting record
}
