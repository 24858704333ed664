// Stand-in for the app's backend server: sign-in, registration, verification codes, password reset, login addresses, Facebook link, OT units (account/*, unit/*).
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using static StandIn.Backend.Api;

namespace StandIn.Backend
{
    internal static class AccountApi
    {
        // account/login: login_mode email / phone / username / m_id, or auto (username is the m_id); password is the app's hash.
        internal static JObject Login(BackendState s, JObject req)
        {
            if (s.IsObsolete(Str(req["version"]))) return Error("app_version_obsoleted");
            string mode = Str(req["login_mode"]);
            MemberRecord m = s.FindByLogin(mode == "auto" ? "m_id" : mode, Str(req["username"]));
            if (m == null || m.u_type == "ot_member" || m.password == null || m.password != Str(req["password"])) return Error("member_not_found");
            return SignedIn(s, m, req, mode);
        }

        // account/fblogin/: a fb_token, when sent, must be one Facebook issued to fbid.
        internal static JObject FbLogin(BackendState s, JObject req)
        {
            if (s.IsObsolete(Str(req["version"]))) return Error("app_version_obsoleted");
            string fbid = Str(req["fbid"]);
            string token = Str(req["fb_token"]);
            if (token != null && FacebookStandIn.UserIdOfToken(token) != fbid) return Error("invalid_token");
            MemberRecord m = fbid == null ? null : s.Members.FirstOrDefault(x => x.fbid == fbid);
            if (m == null) return Error("member_not_found");
            return SignedIn(s, m, req, Str(req["login_mode"]));
        }

        // The reply of a sign-in; the login is recorded and the uploaded data taken. OT staff also get their device number and last client number.
        internal static JObject SignedIn(BackendState s, MemberRecord m, JObject req, string mode)
        {
            DateTime now = DateTime.Now;
            m.lastlogin_datetime = now;
            m.LoginRecords.Add(new JObject { ["m_id"] = m.m_id, ["login_mode"] = mode, ["version"] = Str(req["version"]), ["datetime"] = now });
            JObject r = LoginReply(s, m, req, InfosApi.Upload(s, m, req["datas"] as JObject));
            if (m.u_type == "ot_staff")
            {
                int dev = s.DevId(m.m_id, Str(req["mac_addr"]));
                r["dev_id"] = dev;
                string prefix = m.m_id + "-" + dev + "-";
                int[] refs = s.Members.Where(x => x.ref_code != null && x.ref_code.StartsWith(prefix))
                    .Select(x => { int n; return int.TryParse(x.ref_code.Substring(prefix.Length), out n) ? n : 0; }).ToArray();
                if (refs.Length > 0) r["last_ref_id"] = refs.Max();
            }
            return r;
        }

        // account/createmember: a new account for a Facebook user (createMode "fb"; username is the Facebook user id).
        internal static JObject CreateMember(BackendState s, JObject req)
        {
            if (Str(req["createMode"]) != "fb") return Error("function_disabled");
            string fbid = Str(req["username"]);
            JObject info = req["member"] as JObject;
            if (info == null || fbid == null || FacebookStandIn.UserIdOfToken(Str(req["fb_token"])) != fbid) return Error("invalid_token");
            if (s.Members.Any(x => x.fbid == fbid)) return Error("member_exist");
            MemberRecord m = s.NewMember();
            m.fbid = fbid;
            m.name_display = Str(info["name_display"]);
            m.firstname = Str(info["firstname"]);
            m.lastname = Str(info["lastname"]);
            m.gender = Str(info["gender"]);
            m.birthdate = info["birthdate"]?.ToObject<DateTime?>();
            m.agreed = info["agreed"]?.ToObject<bool?>() ?? false;
            return Done(m.m_id);
        }

        // account/updateMemberFbInfo/: the Facebook friends of a linked account.
        internal static JObject UpdateFbInfo(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            string fbid = Str(req["fbid"]);
            if (m == null || m.fbid != fbid) return Error("member_not_found");
            if (FacebookStandIn.UserIdOfToken(Str(req["fb_token"])) != fbid) return Error("invalid_token");
            m.FbFriends = req["friends"]?.ToObject<Dictionary<string, string>>();
            return Done(m.m_id);
        }

        // account/createRequest: a code sent to the e-mail address or phone of a new account.
        internal static JObject CreateRequest(BackendState s, JObject req)
        {
            string by = Str(req["create_mode"]);
            string to = Str(req["id"]);
            if (!ValidContact(by, to)) return Error("invalid_input", by);
            if (s.InUse(by, to)) return Error("in_use", by);
            return Done(s.NewVerification("create", by, to, null));
        }

        // account/verifyCreateUser: the right code makes the account; the code is its password.
        internal static JObject VerifyCreateUser(BackendState s, JObject req)
        {
            VerificationRecord v = Find(s, req, "create");
            if (v == null) return Error("invalid_code");
            JObject wrong = CheckCode(v, Str(req["verif_code"]));
            if (wrong != null) return wrong;
            if (s.InUse(v.by, v.to)) return Error("in_use", v);
            MemberRecord m = s.NewMember();
            if (v.by == "email") m.email = v.to; else m.phone_mobile = v.to;
            m.password = BodyCipher.Hash(v.Code);
            s.Verifications.Remove(v);
            v.m_id = m.m_id;
            return Verified(v);
        }

        // account/resendVerifcode/<kind>: a new code for the same verification, after 30 s, at most ResendLimit times.
        internal static JObject Resend(BackendState s, JObject req, string kind)
        {
            VerificationRecord v = Find(s, req, kind);
            if (v == null) return Error(kind == "reset_pw" ? "member_not_found" : "invalid_request");
            if (DateTime.Now < v.next_resend_datetime) return Error("request_denied", v);
            if (v.resent_count >= ResendLimit) return Error(kind == "edit_login_info" ? "exceed_resend_limits" : "exceed_resend_limit", v);
            if (kind != "reset_pw" && s.InUse(v.by, v.to)) return Error("in_use", v);
            s.SendCode(v);
            v.resent_count++;
            return Done(v);
        }

        // account/resetPwRequest: a code sent to the account's e-mail address or phone; id is either, or the username.
        internal static JObject ResetPwRequest(BackendState s, JObject req)
        {
            string id = Str(req["id"]);
            MemberRecord m = s.FindByLogin("email", id) ?? s.FindByLogin("phone", id) ?? s.FindByLogin("username", id);
            if (m == null || m.u_type == "ot_member") return Error("member_not_found");
            string by = m.phone_mobile == id || m.email == null ? "phone" : "email";
            string to = by == "phone" ? m.phone_mobile : m.email;
            if (to == null) return Error("member_not_found");
            return Done(s.NewVerification("reset_pw", by, to, m.m_id));
        }

        // account/verifyResetPw: the right code becomes the account's password.
        internal static JObject VerifyResetPw(BackendState s, JObject req)
        {
            VerificationRecord v = Find(s, req, "reset_pw");
            MemberRecord m = v == null ? null : s.FindById(v.m_id);
            if (m == null) return Error("member_not_found");
            JObject wrong = CheckCode(v, Str(req["verif_code"]));
            if (wrong != null) return wrong;
            m.password = BodyCipher.Hash(v.Code);
            m.Versions["member_infos"]++;
            v.Verified = true;
            v.token = Guid.NewGuid().ToString("N");
            JObject r = Verified(v);
            r["token"] = v.token;
            return r;
        }

        // account/verifiedResetPw: a new password after a verified reset (its token).
        internal static JObject VerifiedResetPw(BackendState s, JObject req)
        {
            string vId = Str(req["v_id"]);
            VerificationRecord v = s.Verifications.FirstOrDefault(x => x.v_id == vId && x.Kind == "reset_pw");
            if (v == null || !v.Verified) return Error("not_verified");
            MemberRecord m = s.FindById(v.m_id);
            if (m == null || v.m_id != Str(req["m_id"]) || v.token != Str(req["token"])) return Error("verif_expired");
            m.password = Str(req["password"]);
            m.Versions["member_infos"]++;
            s.Verifications.Remove(v);
            return Done(v, m.m_id);
        }

        // account/editLoginInfoRequest: a code sent to an e-mail address or phone to add to the account.
        internal static JObject EditLoginInfoRequest(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            string by = Str(req["edit_mode"]);
            string to = Str(req["id"]);
            if (!ValidContact(by, to)) return Error("invalid_input", by);
            if (s.InUse(by, to)) return Error("in_use", by);
            s.Verifications.RemoveAll(x => x.Kind == "edit_login_info" && x.m_id == m.m_id && x.by == by);
            m.Versions["member_infos"]++;
            return Done(s.NewVerification("edit_login_info", by, to, m.m_id));
        }

        // account/verifyEditLoginInfo: the right code adds the address to the account.
        internal static JObject VerifyEditLoginInfo(BackendState s, JObject req)
        {
            VerificationRecord v = Find(s, req, "edit_login_info");
            if (v == null) return Error("invalid_code");
            JObject wrong = CheckCode(v, Str(req["verif_code"]));
            if (wrong != null) return wrong;
            MemberRecord m = s.FindById(v.m_id);
            if (m == null) return Error("member_not_found");
            if (s.InUse(v.by, v.to)) return Error("in_use", v);
            if (v.by == "email") m.email = v.to; else m.phone_mobile = v.to;
            m.Versions["member_infos"]++;
            s.Verifications.Remove(v);
            return Verified(v);
        }

        // account/memberEditLoginInfoRequest/delete: {m_id, email|phone: value} cancels a pending address or removes a linked one, if the account keeps another way in.
        internal static JObject DeleteLoginInfo(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            foreach (string by in new[] { "email", "phone" })
            {
                string to = Str(req[by]);
                if (to == null) continue;
                if (s.Verifications.RemoveAll(x => x.Kind == "edit_login_info" && x.m_id == m.m_id && x.by == by && x.to == to) > 0)
                {
                    m.Versions["member_infos"]++;
                    return Done(m.m_id);
                }
                if ((by == "email" ? m.email : m.phone_mobile) != to) continue;
                string other = by == "email" ? m.phone_mobile : m.email;
                if (other == null && m.fbid == null && m.username == null) return Error("permission_denied");
                if (by == "email") m.email = null; else m.phone_mobile = null;
                m.Versions["member_infos"]++;
                return Done(m.m_id);
            }
            return Error("info_not_found");
        }

        // account/memberConnectFb/: links a Facebook user (its token checked) to the account.
        internal static JObject ConnectFb(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            string fbid = Str(req["fbid"]);
            if (fbid == null || FacebookStandIn.UserIdOfToken(Str(req["fb_token"])) != fbid) return Error("invalid_token");
            if (s.Members.Any(x => x != m && x.fbid == fbid)) return Error("in_use");
            m.fbid = fbid;
            m.Versions["member_infos"]++;
            JObject r = Done(m.m_id);
            r["member"] = ToJson(m);
            return r;
        }

        // account/unitlogin: an OT staff account opens a client of its unit by reference code.
        internal static JObject UnitLogin(BackendState s, JObject req)
        {
            if (s.IsObsolete(Str(req["version"]))) return Error("app_version_obsoleted");
            MemberRecord staff = s.FindById(Str(req["m_id"]));
            string refCode = Str(req["ref_code"]);
            MemberRecord m = staff == null || staff.u_type != "ot_staff" ? null
                : s.Members.FirstOrDefault(x => x.u_type == "ot_member" && x.ref_code == refCode && x.unit_id == staff.unit_id);
            if (m == null) return Error("member_not_found");
            return SignedIn(s, m, req, Str(req["login_mode"]));
        }

        // unit/createunitmember: a new client of the staff's unit under a new reference code, with its uploaded data.
        internal static JObject CreateUnitMember(BackendState s, JObject req)
        {
            MemberRecord staff = s.FindById(Str(req["m_id"]));
            if (staff == null || staff.u_type != "ot_staff") return Error("member_not_found");
            string refCode = Str(req["ref_code"]);
            JObject info = req["member"] as JObject;
            if (string.IsNullOrEmpty(refCode) || info == null) return Error("invalid_input");
            if (s.Members.Any(x => x.ref_code == refCode)) return Error("ref_code exist");
            MemberRecord m = s.NewMember();
            m.u_type = "ot_member";
            m.ref_code = refCode;
            m.unit_id = staff.unit_id;
            InfosApi.SetOtProfile(m, info);
            return LoginReply(s, m, req, InfosApi.Upload(s, m, req["datas"] as JObject));
        }

        static VerificationRecord Find(BackendState s, JObject req, string kind)
        {
            string vId = Str(req["v_id"]);
            return s.Verifications.FirstOrDefault(x => x.v_id == vId && x.Kind == kind && !x.Verified);
        }

        // Null for the right code; else the error (a code is void after RetryLimit wrong tries, until a resend).
        static JObject CheckCode(VerificationRecord v, string code)
        {
            if (v.retried_count >= RetryLimit) return Error("exceed_retry_limit", v);
            if (code == v.Code) return null;
            v.retried_count++;
            v.lastupdate_datetime = DateTime.Now;
            return Error(v.retried_count >= RetryLimit ? "exceed_retry_limit" : "invalid_code", v);
        }

        static JObject Verified(VerificationRecord v)
        {
            JObject r = Done(v, "verified");
            r["verif_code"] = v.Code;
            return r;
        }
    }
}
