/*
 * Mirrors of an Apple receipt and its in-app purchase entries, with strings, byte arrays and
 * dates. The DateTime fields are not nullable, so any unset date reads as DateTime.MinValue.
 */
using System;

public class TestAppleReceipt
{
	public TestAppleInAppPurchaseReceipt[] inAppPurchaseReceipts;
	public string bundleID;
	public string appVersion;
	public DateTime expirationDate;
	public byte[] opaque;
	public byte[] hash;
	public string originalApplicationVersion;
	public DateTime receiptCreationDate;
}

public class TestAppleInAppPurchaseReceipt
{
	public int quantity;
	public string productID;
	public string transactionID;
	public string originalTransactionIdentifier;
	public DateTime purchaseDate;
	public DateTime originalPurchaseDate;
	public DateTime subscriptionExpirationDate;
	public DateTime cancellationDate;
}
