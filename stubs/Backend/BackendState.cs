// Stand-in for the app's backend server: everything the server holds (accounts, codes sent, QR codes, settings), made by requests and by a test's own calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Backend
{
    public class BackendState
    {
        internal readonly object Gate = new object();
        readonly Random random = new Random();
        readonly Dictionary<string, int> devIds = new Dictionary<string, int>();
        int lastMemberId = 1000;
        long lastMttId;

        public readonly List<MemberRecord> Members = new List<MemberRecord>();
        public readonly List<VerificationRecord> Verifications = new List<VerificationRecord>();
        public readonly List<QrCodeRecord> QrCodes = new List<QrCodeRecord>();
        public string LatestVersion;     // GET MVX/android; older apps get "app_version_obsoleted" at login
        public bool Maintenance;         // the version check answers "maintenance", other requests get no answer
        public bool Unresponsive;        // requests are held unanswered (the app's timeout path)
        public TimeSpan Clock;           // how far the server's clock ("now" in every answer) is ahead of this machine's

        internal BackendState(string latestVersion)
        {
            LatestVersion = latestVersion;
        }

        // ---- calls a test makes ----

        // An account made directly; password is the plain text (kept as the app's hash).
        public MemberRecord AddMember(string email = null, string phone = null, string username = null, string password = null, string fbid = null, string nameDisplay = null)
        {
            lock (Gate)
            {
                MemberRecord m = NewMember();
                m.email = email;
                m.phone_mobile = phone;
                m.username = username;
                m.password = password == null ? null : BodyCipher.Hash(password);
                m.fbid = fbid;
                m.name_display = nameDisplay;
                return m;
            }
        }

        // The last verification code sent to this e-mail address or phone, or null.
        public string LastCodeSentTo(string to)
        {
            lock (Gate)
            {
                VerificationRecord v = Verifications.Where(x => x.to == to).OrderBy(x => x.lastcode_datetime).LastOrDefault();
                return v == null ? null : v.Code;
            }
        }

        public MemberRecord MakeOtStaff(string m_id, int unitId)
        {
            lock (Gate)
            {
                MemberRecord m = FindById(m_id);
                m.u_type = "ot_staff";
                m.unit_id = unitId;
                m.Versions["member_infos"]++;
                return m;
            }
        }

        public void RegisterGiftCode(string code, int days, string productName, string price)
        {
            lock (Gate) QrCodes.Add(new QrCodeRecord { Code = code, Type = "gift_card_subscription", Days = days, ProductName = productName, Price = price });
        }

        public void RegisterLoginCode(string code, string m_id, bool expired = false)
        {
            lock (Gate) QrCodes.Add(new QrCodeRecord { Code = code, Type = "login", MId = m_id, Expired = expired });
        }

        public void SetMaintenance(bool on) { lock (Gate) Maintenance = on; }
        public void SetLatestVersion(string version) { lock (Gate) LatestVersion = version; }
        public void SetUnresponsive(bool on) { lock (Gate) Unresponsive = on; }
        public void SetClock(DateTime now) { lock (Gate) Clock = now - DateTime.Now; }

        // ---- used by the handlers (under Gate) ----

        internal MemberRecord NewMember()
        {
            MemberRecord m = new MemberRecord { m_id = (++lastMemberId).ToString(), oncreate_datetime = DateTime.Now };
            Members.Add(m);
            return m;
        }

        internal MemberRecord FindById(string m_id)
        {
            return m_id == null ? null : Members.FirstOrDefault(m => m.m_id == m_id);
        }

        // The account a login name names: login_mode email, phone, username, or m_id (also "auto").
        internal MemberRecord FindByLogin(string mode, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            switch (mode)
            {
                case "email": return Members.FirstOrDefault(m => string.Equals(m.email, name, StringComparison.OrdinalIgnoreCase));
                case "phone": return Members.FirstOrDefault(m => m.phone_mobile == name);
                case "username": return Members.FirstOrDefault(m => string.Equals(m.username, name, StringComparison.OrdinalIgnoreCase));
                default: return FindById(name);
            }
        }

        internal bool InUse(string by, string to)
        {
            return (by == "email" ? FindByLogin("email", to) : FindByLogin("phone", to)) != null;
        }

        internal VerificationRecord NewVerification(string kind, string by, string to, string m_id)
        {
            DateTime now = DateTime.Now;
            VerificationRecord v = new VerificationRecord
            {
                v_id = Guid.NewGuid().ToString("N"), Kind = kind, by = by, to = to, m_id = m_id,
                oncreate_datetime = now
            };
            SendCode(v);
            Verifications.Add(v);
            return v;
        }

        // A fresh 6-digit code "sent" to v.to; the next resend is allowed 30 s later.
        internal void SendCode(VerificationRecord v)
        {
            DateTime now = DateTime.Now;
            v.Code = random.Next(0, 1000000).ToString("D6");
            v.retried_count = 0;
            v.lastcode_datetime = v.lastupdate_datetime = now;
            v.next_resend_datetime = now.AddSeconds(30);
        }

        // The device number of a staff account on one device (mac address), numbered per staff from 1.
        internal int DevId(string staffId, string mac)
        {
            string key = staffId + "|" + mac;
            int id;
            if (!devIds.TryGetValue(key, out id))
            {
                id = devIds.Keys.Count(k => k.StartsWith(staffId + "|")) + 1;
                devIds[key] = id;
            }
            return id;
        }

        internal long NextMttId()
        {
            return ++lastMttId;
        }

        // True when the app version is older than the latest (segments compared as numbers, "v" ignored).
        internal bool IsObsolete(string appVersion)
        {
            if (string.IsNullOrEmpty(appVersion) || string.IsNullOrEmpty(LatestVersion)) return false;
            string[] a = appVersion.Replace("v", "").Split('.');
            string[] b = LatestVersion.Replace("v", "").Split('.');
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                int x, y;
                if (!int.TryParse(a[i], out x) || !int.TryParse(b[i], out y)) return false;
                if (x != y) return x < y;
            }
            return false;
        }
    }
}
