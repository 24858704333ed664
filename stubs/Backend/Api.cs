// Stand-in for the app's backend server: small helpers the request handlers share (reply shapes, field reads, limits).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Backend
{
    internal static class Api
    {
        internal const int RetryLimit = 5;    // wrong codes before a code is void
        internal const int ResendLimit = 5;   // resends of one verification

        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        internal static JObject Error(string error, string by = null)
        {
            JObject r = new JObject { ["error"] = error };
            if (by != null) r["by"] = by;
            return r;
        }

        internal static JObject Error(string error, VerificationRecord v)
        {
            JObject r = v.ToReply();
            r["error"] = error;
            return r;
        }

        internal static JObject Done(string done)
        {
            return new JObject { ["done"] = done };
        }

        internal static JObject Done(VerificationRecord v, string done = "done")
        {
            JObject r = v.ToReply();
            r["done"] = done;
            return r;
        }

        internal static string Str(JToken t)
        {
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        // A date the app sent (requests are read without date parsing, so dates stay as the app wrote them); MinValue if none.
        internal static DateTime When(JToken t)
        {
            DateTime d;
            return DateTime.TryParse(Str(t), CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }

        internal static JObject ToJson(object o)
        {
            return JObject.FromObject(o, Json);
        }

        internal static bool ValidContact(string by, string to)
        {
            if (to == null) return false;
            if (by == "email") return Regex.IsMatch(to, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            if (by == "phone") return Regex.IsMatch(to, @"^[0-9]{8}$");
            return false;
        }

        // The reply of a sign-in: role, the account under its role's name, data versions, the requested infos and the upload answer.
        internal static JObject LoginReply(BackendState s, MemberRecord m, JObject request, JObject datasResponse)
        {
            JObject r = new JObject
            {
                ["role"] = m.u_type,
                [m.u_type] = ToJson(m),
                ["data_versions"] = JObject.FromObject(m.Versions),
                ["infos"] = InfosApi.Sections(s, m, request["data_request"] as JObject)
            };
            if (datasResponse.Count > 0) r["datas_response"] = datasResponse;
            return r;
        }

        // A purchase receipt for this account: null when counted (now or before), else the error.
        internal static string ApplyReceipt(BackendState s, MemberRecord m, string productId, string receipt)
        {
            string purchase = PurchaseToken(receipt);
            if (m.Receipts.Contains(purchase)) return null;
            if (s.Members.Any(x => x.Receipts.Contains(purchase))) return "purchase_exist";
            Match match = Regex.Match(productId ?? "", @"^(\d+)(month|year)");
            if (!match.Success) return "invalid_product";
            if (receipt == null || !UnityEngine.Purchasing.StoreStandIn.IsConfirmed(receipt)) return "invalid_receipt";
            int months = int.Parse(match.Groups[1].Value) * (match.Groups[2].Value == "year" ? 12 : 1);
            DateTime from = m.premium_expiry.HasValue && m.premium_expiry.Value > DateTime.Now ? m.premium_expiry.Value : DateTime.Now;
            m.premium_expiry = from.AddMonths(months);
            m.Receipts.Add(purchase);
            m.Versions["member_infos"]++;
            return null;
        }

        // The purchase a receipt stands for, in whichever form the app sends it (the store's receipt, its Payload, or the
        // purchase data in it): the purchase data's token; the receipt itself when it holds none.
        static string PurchaseToken(string receipt)
        {
            try
            {
                JObject o = JObject.Parse(receipt);
                for (int i = 0; i < 2 && o["purchaseToken"] == null; i++) o = JObject.Parse(Str(o["Payload"] ?? o["json"]));
                return Str(o["purchaseToken"]) ?? receipt;
            }
            catch (Exception) { return receipt; }
        }
    }
}
