/*
 * Purchase reply: the base reply fields plus a nullable premium expiry time.
 */
using System;


public class ServerPurchaseData:ServerBaseData
{
	public DateTime? premium_expiry;
}
