// Stand-in for the app's backend server: a verification code sent to an e-mail address or phone (new account, password reset, or a login address added to an account).
using System;
using Newtonsoft.Json.Linq;

namespace StandIn.Backend
{
    public class VerificationRecord
    {
        public string v_id;
        public string Kind;      // "create", "reset_pw" or "edit_login_info"
        public string by;        // "email" or "phone"
        public string to;
        public string m_id;      // the account (reset_pw, edit_login_info)
        public string Code;      // the code "sent" to `to`; the app shows it to nobody, a test reads it
        public int resent_count;
        public int retried_count;
        public DateTime oncreate_datetime;
        public DateTime lastupdate_datetime;
        public DateTime lastcode_datetime;
        public DateTime next_resend_datetime;
        public bool Verified;
        public string token;

        // The fields of a verification reply (ServerVerifyingLogin), without the code.
        public JObject ToReply()
        {
            return new JObject
            {
                ["v_id"] = v_id, ["by"] = by, ["to"] = to, ["m_id"] = m_id,
                ["resent_count"] = resent_count, ["retried_count"] = retried_count,
                ["oncreate_datetime"] = oncreate_datetime, ["lastupdate_datetime"] = lastupdate_datetime,
                ["lastcode_datetime"] = lastcode_datetime, ["next_resend_datetime"] = next_resend_datetime
            };
        }
    }
}
