// Stand-in for the app's backend server: a QR code the server knows, either a login code of one account or a gift card of pro time; only a test's own call makes one.
using System;

namespace StandIn.Backend
{
    public class QrCodeRecord
    {
        public string Code;
        public string Type;          // "login" or "gift_card_subscription"
        public string MId;           // login: the account it signs in
        public bool Expired;         // login: an expired code
        public int Days;             // gift card: pro days it adds
        public string ProductName;
        public string Price;
        public string UsedBy;        // gift card: the account that redeemed it
    }
}
