/*
 * QR scan reply that extends the login reply with a type string, an expiry flag, a record holding
 * premium expiry, and an info block with product, price, duration and activation.
 */
using UnityEngine;
using System;

/// <summary>
/// Server Q R scan data.
/// </summary>
public class ServerQRScanData : ServerLoginData 
{
	public string qr_type;
	public bool? is_expiried;
	public ServerQRScansRecordData record;
	public ServerQRScansInfoData info;
}

public class ServerQRScansRecordData{
	public DateTime? premium_expiry;
}

public class ServerQRScansInfoData
{
	public DateTime? expiry_datetime;
	public int active; //didActiveAccount
	public string name_display;
	public string price;
	public string product_name;
	public string duration;
}
