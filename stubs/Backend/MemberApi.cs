// Stand-in for the app's backend server: the account's own edits (profile, photo, password, favourites, questionnaire, reminders), purchases and QR codes.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static StandIn.Backend.Api;

namespace StandIn.Backend
{
    internal static class MemberApi
    {
        static readonly string[] EditableFields = { "agreed", "name_display", "gender", "birthdate", "el_id", "firstname", "lastname" };

        // member/edit/member: {m_id, member, fields_to_update}; only profile fields may change.
        internal static JObject EditMember(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            JObject info = req["member"] as JObject;
            JArray fields = req["fields_to_update"] as JArray;
            if (m == null) return Error("member_not_found");
            if (info == null || fields == null) return Error("invalid_input");
            JObject changes = new JObject();
            foreach (string field in fields.Select(Str))
            {
                if (!EditableFields.Contains(field)) return Error("permission_denied");
                changes[field] = info[field] ?? JValue.CreateNull();
            }
            using (var reader = changes.CreateReader()) Json.Populate(reader, m);
            m.Versions["member_infos"]++;
            return Done(m.m_id);
        }

        // member/edit/photo: a base64 photo, or null to delete it; the reply carries its hash.
        internal static JObject EditPhoto(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            string photo = Str(req["photo"]);
            byte[] bytes = null;
            if (photo != null)
            {
                try { bytes = Convert.FromBase64String(photo); } catch (FormatException) { return Error("invalid_photo"); }
            }
            m.Photo = bytes;
            m.PhotoHash = bytes == null ? null : Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
            JObject r = Done(m.m_id);
            if (m.PhotoHash != null) r["hash"] = m.PhotoHash;
            return r;
        }

        // member/editpw/: the current password (as the app holds it) must match; the new one is a hash.
        internal static JObject EditPassword(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            if (m.password != Str(req["current_password"])) return Error("invalid_password");
            string pw = Str(req["new_password"]);
            if (pw == null || !Regex.IsMatch(pw, "^[0-9a-f]{64}$")) return Error("invalid_setting");
            m.password = pw;
            m.Versions["member_infos"]++;
            JObject r = Done(m.m_id);
            r["password"] = pw;
            return r;
        }

        // member/editFavoriteGames/: {m_id, favors: {game: bool}}.
        internal static JObject EditFavourites(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            JObject favors = req["favors"] as JObject;
            if (m == null) return Error("member_not_found");
            if (favors == null) return Error("invalid_input");
            foreach (JProperty p in favors.Properties()) m.Favourites[p.Name] = p.Value.ToObject<bool>();
            m.Versions["settings"]++;
            return Done(m.m_id);
        }

        // member/questionnaire/put: one answered questionnaire.
        internal static JObject PutQuestionnaire(BackendState s, JObject req)
        {
            JObject q = req["questionnaire"] as JObject;
            MemberRecord m = q == null ? null : s.FindById(Str(q["m_id"]));
            if (m == null) return Error("member_not_found");
            m.Questionnaires.Add(q);
            m.Versions["statistics"]++;
            return Done(m.m_id);
        }

        // member/trainingTarget/<m_id>: keeps the app's suggested schedule as the day's target and answers it with its id.
        internal static JObject TrainingTarget(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            JObject target = req["localSuggestions"] as JObject;
            JObject r = Done(m.m_id);
            if (target != null && InfosApi.PutTarget(s, m, target)) r["trainingTarget"] = target;
            return r;
        }

        // notification/editSetting/: {m_id, setting: {time "H:mm", days seven 0/1 flags}}.
        internal static JObject EditNotiSetting(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            JObject setting = req["setting"] as JObject;
            if (m == null) return Error("member_not_found");
            string time = setting == null ? null : Str(setting["time"]);
            string days = setting == null ? null : Str(setting["days"]);
            if (time == null || days == null || !Regex.IsMatch(time, "^([01]?[0-9]|2[0-3]):[0-5][0-9]$") || !Regex.IsMatch(days, "^[01]{7}$")) return Error("invalid_setting");
            m.NotiSetting = new JObject { ["m_id"] = m.m_id, ["time"] = time, ["days"] = days };
            m.Versions["settings"]++;
            JObject r = Done(m.m_id);
            r["setting"] = m.NotiSetting;
            return r;
        }

        // IAP/purchase, IAP/update: pro time for a receipt the billing stand-in confirmed (counted once).
        internal static JObject Purchase(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            string error = ApplyReceipt(s, m, Str(req["product_id"]), Str(req["receipt"]));
            if (error != null) return Error(error);
            JObject r = Done(m.m_id);
            r["premium_expiry"] = m.premium_expiry;
            return r;
        }

        // qrcode/scan: without m_id a sign-in by a login code; with m_id a gift card looked up (confirm false) or redeemed (confirm true).
        internal static JObject QrScan(BackendState s, JObject req)
        {
            string code = Str(req["qrcode"]);
            QrCodeRecord q = s.QrCodes.FirstOrDefault(x => x.Code == code);
            if (q == null) return Error("invalid_qrcode");
            string mId = Str(req["m_id"]);
            JObject r;
            if (mId == null)
            {
                MemberRecord owner = s.FindById(q.MId);
                if (q.Type != "login") return new JObject { ["qr_type"] = q.Type };
                if (owner == null) return Error("invalid_qrcode");
                r = q.Expired ? LoginReply(s, owner, req, new JObject()) : AccountApi.SignedIn(s, owner, req, "qrcode");
                r["qr_type"] = q.Type;
                r["is_expiried"] = q.Expired;
                return r;
            }
            MemberRecord m = s.FindById(mId);
            if (m == null) return Error("member_not_found");
            if (q.Type == "login") return new JObject { ["qr_type"] = q.Type };
            if (q.UsedBy != null) return Error("purchase_exist");
            if (m.u_type != "member") return Error("no_upgrade_required");
            r = new JObject { ["qr_type"] = q.Type };
            if (req["confirm"]?.ToObject<bool?>() != true)
            {
                r["info"] = new JObject { ["duration"] = q.Days.ToString(), ["product_name"] = q.ProductName, ["price"] = q.Price, ["active"] = 0, ["name_display"] = m.name_display };
                return r;
            }
            DateTime from = m.premium_expiry.HasValue && m.premium_expiry.Value > DateTime.Now ? m.premium_expiry.Value : DateTime.Now;
            m.premium_expiry = from.AddDays(q.Days);
            m.Versions["member_infos"]++;
            q.UsedBy = m.m_id;
            r["done"] = m.m_id;
            r["record"] = new JObject { ["premium_expiry"] = m.premium_expiry };
            return r;
        }
    }
}
