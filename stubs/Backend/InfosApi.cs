// Stand-in for the app's backend server: the data sync (brainastic/*): uploaded records taken, the requested info sections computed from them, BPI and leaderboards (BPI/*).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using static StandIn.Backend.Api;

namespace StandIn.Backend
{
    internal static class InfosApi
    {
        static readonly string[] Scopes = { "a", "e", "f", "l", "m", "v" };
        const float BpiLimit = 8000f;

        // brainastic/infos: {m_id, datas, data_request, data_versions}.
        internal static JObject Infos(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            if (m == null) return Error("member_not_found");
            JObject datasResponse = Upload(s, m, req["datas"] as JObject);
            JObject r = new JObject { ["data_versions"] = JObject.FromObject(m.Versions), ["infos"] = Sections(s, m, req["data_request"] as JObject) };
            // An account newer than the app's copy (its data_versions) comes with the reply, asked for or not (the app's
            // sync never asks for it, and takes it by the version).
            if (r["infos"]["member"] == null && ((req["data_versions"] as JObject)?["member_infos"]?.ToObject<int?>() ?? 0) < m.Versions["member_infos"]) r["infos"]["member"] = ToJson(m);
            if (datasResponse.Count > 0) r["datas_response"] = datasResponse;
            return r;
        }

        // brainastic/appUpgradedDataRestore: game records and questionnaires of an old save, kept for the accounts they name.
        internal static JObject OldSaveRestore(BackendState s, JObject req)
        {
            JObject datas = req["datas"] as JObject;
            if (datas == null) return Done("done");
            foreach (JObject rec in (datas["gameRecords"] as JArray ?? new JArray()).OfType<JObject>())
            {
                MemberRecord m = s.FindById(Str(rec["m_id"]));
                if (m != null) AddRecord(m, rec);
            }
            foreach (JObject q in (datas["questionnaires"] as JArray ?? new JArray()).OfType<JObject>())
            {
                MemberRecord m = s.FindById(Str(q["m_id"]));
                if (m != null) { m.Questionnaires.Add(q); m.Versions["statistics"]++; }
            }
            return Done("done");
        }

        // BPI/memberBPILeaderboard/: the MVI leaderboard.
        internal static JObject Leaderboard(BackendState s, JObject req)
        {
            MemberRecord m = s.FindById(Str(req["m_id"]));
            return m == null ? Error("member_not_found") : LeaderboardJson(s, m);
        }

        // BPI/leaderboardPhotos/: {m_id, m_ids} -> the photos (base64) of those accounts that have one.
        internal static JObject LeaderboardPhotos(BackendState s, JObject req)
        {
            if (s.FindById(Str(req["m_id"])) == null) return Error("member_not_found");
            JObject photos = new JObject();
            foreach (string id in (req["m_ids"] as JArray ?? new JArray()).Select(Str))
            {
                MemberRecord x = s.FindById(id);
                if (x != null && x.Photo != null) photos[id] = Convert.ToBase64String(x.Photo);
            }
            return new JObject { ["photos"] = photos };
        }

        // Takes the upload (NewSaveUploadServerDatas) and answers one flag an item (datas_response): true when kept.
        // An item's m_id names its account (another account known here may be named); an item without one is the subject's.
        internal static JObject Upload(BackendState s, MemberRecord subject, JObject datas)
        {
            JObject response = new JObject();
            if (datas == null) return response;
            Each(s, subject, datas, response, "gameRecords", (m, rec) => { AddRecord(m, rec); return true; });
            Each(s, subject, datas, response, "trainingTargets", (m, t) => PutTarget(s, m, t));
            Each(s, subject, datas, response, "questionnaires", (m, q) => { m.Questionnaires.Add(q); m.Versions["statistics"]++; return true; });
            Each(s, subject, datas, response, "tutorialProgresses", (m, d) =>
            {
                foreach (JProperty p in d.Properties().Where(p => p.Name != "m_id")) m.TutorialProgress[p.Name] = p.Value;
                m.Versions["tut_progress"]++;
                return true;
            });
            Each(s, subject, datas, response, "favoriteGames", (m, d) =>
            {
                foreach (JProperty p in d.Properties().Where(p => p.Name != "m_id")) m.Favourites[p.Name] = Str(p.Value) == "1" || Str(p.Value) == "true";
                m.Versions["settings"]++;
                return true;
            });
            Each(s, subject, datas, response, "loginRecords", (m, l) => { m.LoginRecords.Add(l); return true; });
            Each(s, subject, datas, response, "iapUpdate", (m, p) => ApplyReceipt(s, m, Str(p["product_id"]), Str(p["receipt"])) == null);
            Each(s, subject, datas, response, "gameLevels", (m, l) =>
            {
                m.GameLevels[Str(l["t_name"]) ?? ""] = l;
                m.Versions["game_levels"]++;
                return true;
            });
            foreach (JObject profile in (datas["member"] as JArray ?? new JArray()).OfType<JObject>())
            {
                MemberRecord m = string.IsNullOrEmpty(Str(profile["m_id"])) ? subject : s.FindById(Str(profile["m_id"]));
                if (m != null && m.u_type == "ot_member") SetOtProfile(m, profile);
            }
            return response;
        }

        static void Each(BackendState s, MemberRecord subject, JObject datas, JObject response, string key, Func<MemberRecord, JObject, bool> take)
        {
            JArray items = datas[key] as JArray;
            if (items == null || items.Count == 0) return;
            response[key] = new JArray(items.Select(item =>
            {
                JObject o = item as JObject;
                string id = o == null ? null : Str(o["m_id"]);
                MemberRecord m = string.IsNullOrEmpty(id) ? subject : s.FindById(id);
                if (o == null || m == null) return false;
                if (string.IsNullOrEmpty(id)) o["m_id"] = m.m_id;
                return take(m, o);
            }));
        }

        static void AddRecord(MemberRecord m, JObject rec)
        {
            if (!m.GameRecords.Any(x => Str(x["t_name"]) == Str(rec["t_name"]) && JToken.DeepEquals(x["start_datetime"], rec["start_datetime"])))
                m.GameRecords.Add(rec);
            m.Versions["game_records"]++;
            m.Versions["statistics"]++;
        }

        // One training target a day: an upload replaces the day's target and keeps (or gets) its mtt_id.
        internal static bool PutTarget(BackendState s, MemberRecord m, JObject target)
        {
            string day = Str(target["start_date"]);
            if (day == null) return false;
            JObject old = m.TrainingTargets.FirstOrDefault(x => Str(x["start_date"]) == day);
            target["mtt_id"] = old != null ? old["mtt_id"] : target["mtt_id"] != null && target["mtt_id"].Type != JTokenType.Null ? target["mtt_id"] : s.NextMttId();
            if (old != null) m.TrainingTargets.Remove(old);
            m.TrainingTargets.Add(target);
            m.Versions["statistics"]++;
            return true;
        }

        internal static void SetOtProfile(MemberRecord m, JObject p)
        {
            m.firstname = Str(p["firstname"]);
            m.lastname = Str(p["lastname"]);
            m.name_display = Str(p["name_display"]);
            m.gender = Str(p["gender"]);
            m.el_id = p["el_id"]?.ToObject<int?>();
            m.birthdate = p["birthdate"]?.ToObject<DateTime?>();
            m.default_level = p["default_level"]?.ToObject<int?>();
            m.language_on = p["language_on"]?.ToObject<int?>();
            m.Versions["member_infos"]++;
        }

        // The info sections named in data_request (ServerAllInfos), each computed from the account's state.
        internal static JObject Sections(BackendState s, MemberRecord m, JObject request)
        {
            JObject infos = new JObject();
            if (request == null) return infos;
            foreach (JProperty p in request.Properties())
            {
                JToken value = Section(s, m, p.Name, p.Value as JObject);
                if (value != null && !(value is JValue && ((JValue)value).Value == null)) infos[p.Name] = value;
            }
            return infos;
        }

        static JToken Section(BackendState s, MemberRecord m, string name, JObject args)
        {
            int count = args?["count"]?.ToObject<int?>() ?? 10;
            DateTime today = (DateTime.Now + s.Clock).Date;   // the server's day
            switch (name)
            {
                case "member": return ToJson(m);
                case "photo": return m.PhotoHash;
                case "notiSetting": return m.NotiSetting;
                case "favoriteGames": return JObject.FromObject(m.Favourites);
                case "tutorialProgress": return new JObject(m.TutorialProgress.Select(p => new JProperty(p.Key, p.Value)));
                case "gameLevels": return m.GameLevels.Count == 0 ? null : new JArray(m.GameLevels.Values);   // none: the app falls back to the default level
                case "memberEditLoginInfoRequest":
                    var pending = s.Verifications.Where(v => v.Kind == "edit_login_info" && v.m_id == m.m_id).ToList();
                    return pending.Count == 0 ? null : new JArray(pending.Select(v => v.ToReply()));
                case "lastTrainingsOfGames":
                    return new JArray(m.GameRecords.GroupBy(r => Str(r["t_name"])).SelectMany(g => g.OrderByDescending(Start).Take(count)));
                case "topScoresOfGames":
                    return new JArray(m.GameRecords.Where(r => r["marks"]?.Type == JTokenType.Integer).GroupBy(r => Str(r["t_name"])).Select(g => g.OrderByDescending(r => (int)r["marks"]).First()));
                case "trainingTargets":
                    // Today's target first (one without progresses while the day has none: the app then makes today's), then the older ones.
                    JObject todays = m.TrainingTargets.FirstOrDefault(t => When(t["start_date"]).Date == today)
                        ?? new JObject { ["m_id"] = long.Parse(m.m_id), ["start_date"] = today.ToString("yyyy-MM-dd"), ["end_date"] = today.ToString("yyyy-MM-dd"), ["progresses"] = new JArray() };
                    return new JArray(m.TrainingTargets.Where(t => t != todays).OrderByDescending(t => When(t["start_date"])).Prepend(todays).Take(count));
                case "trainingSuggestionFinishesInLifeTime":
                    return new JArray(m.TrainingTargets.Select(t =>
                    {
                        int dones = (t["progresses"] as JArray ?? new JArray()).Count(p => (p["progress"]?.ToObject<float?>() ?? 0) >= 1);
                        bool complete = dones >= 4;
                        return new JObject { ["m_id"] = long.Parse(m.m_id), ["date"] = When(t["start_date"]), ["done"] = complete ? 1 : 0, ["dones"] = dones, ["is_completed"] = complete };
                    }));
                case "trainingsCounts":
                    return new JArray(m.GameRecords.GroupBy(r => new { day = Start(r).Date, t = Str(r["t_name"]) }).Select(g => new JObject
                    {
                        ["m_id"] = long.Parse(m.m_id), ["date"] = g.Key.day, ["t_name"] = g.Key.t, ["count"] = g.Count(),
                        ["time_spent"] = g.Sum(r => r["play_time"]?.ToObject<float?>() ?? 0)
                    }));
                case "todayQuestionnaire":
                    var asked = m.Questionnaires.Where(q => When(q["oncreate_datetime"]).Date == today)
                        .SelectMany(q => (q["questions"] as JArray ?? new JArray()).Select(x => new JObject { ["oncreate_datetime"] = q["oncreate_datetime"], ["question"] = x["question"] })).ToList();
                    return asked.Count == 0 ? null : new JArray(asked);
                case "sleepMoodCounts":
                    var answers = m.Questionnaires.SelectMany(q => q["questions"] as JArray ?? new JArray()).Where(x => Str(x["response"]) != null).ToList();
                    return new JObject
                    {
                        ["sleepCounts"] = Counts(answers.Where(IsSleepQuestion)),
                        ["moodCounts"] = Counts(answers.Where(x => !IsSleepQuestion(x)))
                    };
                case "playerLevels": return PlayerLevels(m, DateTime.Now + s.Clock);
                case "bpisInDateRange":
                    JObject byDay = new JObject();
                    foreach (DateTime day in m.GameRecords.Select(r => Start(r).Date).Where(d => d > today.AddDays(-30)).Distinct().OrderBy(d => d))
                        byDay[day.ToString("yyyy-MM-dd")] = new JArray(Bpis(m, day).Select(b => new JObject { ["scope"] = b.Key, ["bpi"] = b.Value, ["bpi_limit"] = BpiLimit }));
                    return byDay;
                case "memberBPIRanks":
                    JObject ranks = new JObject();
                    foreach (string scope in new[] { "mvi" }.Concat(Scopes))
                    {
                        var ranked = Ranked(s, scope);
                        JObject entry = new JObject { ["max"] = new JArray(new JObject { ["rank"] = ranked.Count }) };
                        int at = ranked.FindIndex(x => x.Key == m);
                        if (at >= 0) entry["target"] = new JArray(new JObject { ["rank"] = at + 1, ["bpi"] = ranked[at].Value });
                        ranks[scope] = entry;
                    }
                    return ranks;
                case "globalAvgScopeBpiInAgeRange":
                    string group = AgeGroup(m);
                    var peers = s.Members.Where(x => x.u_type == "member" && (group == "all" || AgeGroup(x) == group)).Select(x => Bpis(x, today)).ToList();
                    return new JArray(new[] { "mvi" }.Concat(Scopes).Where(sc => peers.Any(p => p.ContainsKey(sc)))
                        .Select(sc => new JObject { ["age_group"] = group, ["scope"] = sc, ["avg_bpi"] = peers.Where(p => p.ContainsKey(sc)).Average(p => p[sc]) }));
                case "leaderboard": return LeaderboardJson(s, m);
            }
            return null;
        }

        // The MVI top 50 of all members, and the photo hashes of those listed (and of the asker).
        static JObject LeaderboardJson(BackendState s, MemberRecord asker)
        {
            var top = Ranked(s, "mvi").Take(50).ToList();
            JObject photos = new JObject();
            foreach (MemberRecord x in top.Select(t => t.Key).Append(asker).Where(x => x.PhotoHash != null)) photos[x.m_id] = x.PhotoHash;
            return new JObject
            {
                ["global"] = new JObject
                {
                    ["mvi"] = new JObject
                    {
                        ["top"] = new JArray(top.Select((t, i) => new JObject
                        {
                            ["m_id"] = t.Key.m_id, ["bpi"] = t.Value, ["rank"] = i + 1,
                            ["name_display"] = t.Key.name_display, ["firstname"] = t.Key.firstname, ["lastname"] = t.Key.lastname
                        }))
                    }
                },
                ["photos"] = photos
            };
        }

        // A game record's BPI: its end level (1-30) on the 0-8000 scale.
        static float RecordBpi(JObject rec)
        {
            return BpiLimit * Math.Clamp(rec["end_level"]?.ToObject<int?>() ?? 1, 1, 30) / 30f;
        }

        // Each scope's BPI on a day: the mean of the latest record of each of its games up to that day; "mvi" is the mean of the scopes.
        static Dictionary<string, float> Bpis(MemberRecord m, DateTime day)
        {
            Dictionary<string, float> bpis = m.GameRecords.Where(r => Start(r).Date <= day)
                .GroupBy(r => Str(r["scope"]) ?? Str(r["t_name"])?.Substring(0, 1) ?? "")
                .Where(g => Scopes.Contains(g.Key))
                .ToDictionary(g => g.Key, g => g.GroupBy(r => Str(r["t_name"])).Average(t => RecordBpi(t.OrderByDescending(Start).First())));
            if (bpis.Count > 0) bpis["mvi"] = bpis.Values.Average();
            return bpis;
        }

        // Members (not OT accounts) with a BPI in the scope today, highest first.
        static List<KeyValuePair<MemberRecord, float>> Ranked(BackendState s, string scope)
        {
            return s.Members.Where(x => x.u_type == "member")
                .Select(x => { Dictionary<string, float> b = Bpis(x, DateTime.Now.Date); return new KeyValuePair<MemberRecord, float>(x, b.ContainsKey(scope) ? b[scope] : -1); })
                .Where(x => x.Value >= 0).OrderByDescending(x => x.Value).ToList();
        }

        // Level and exp from the training records, with the app's exp rule, at the server's time: [level at the start of its day,
        // level now], or only [level now] for a member whose training began today.
        static JArray PlayerLevels(MemberRecord m, DateTime at)
        {
            var played = m.GameRecords.Where(r => r["isTraining"]?.ToObject<bool?>() == true).OrderBy(End).ToList();
            if (played.Count == 0) return new JArray();
            DateTime today = at.Date;
            int level = 1, exp = 0;
            JObject before = null;
            for (int i = 0; i < played.Count; i++)
            {
                if (before == null && End(played[i]).Date >= today) before = new JObject { ["level"] = level, ["exp"] = exp, ["exp_limit"] = ExpLimit(level) };
                int nth = played.Take(i + 1).Count(r => Str(r["t_name"]) == Str(played[i]["t_name"]) && End(r).Date == End(played[i]).Date);
                exp += (nth <= 1 ? 25 : nth == 2 ? 20 : nth == 3 ? 15 : 10) + 25 + (played[i]["start_level"]?.ToObject<int?>() ?? 1) - 1;
                while (exp >= ExpLimit(level)) { exp -= ExpLimit(level); level++; }
            }
            before ??= new JObject { ["level"] = level, ["exp"] = exp, ["exp_limit"] = ExpLimit(level) };
            JObject now = new JObject { ["level"] = level, ["exp"] = exp, ["exp_limit"] = ExpLimit(level), ["datetime"] = at, ["oncreate_datetime"] = at };
            return End(played[0]).Date >= today ? new JArray(now) : new JArray(before, now);
        }

        // The app's exp table: 200 at level 1 growing to 866 at 15, then levels 16-20 repeating.
        static int ExpLimit(int level)
        {
            int l = level <= 15 ? level : 16 + (level - 16) % 5;
            return (int)(200m + 42.4m * (l - 1) + 0.4m * (l - 1) * (l - 2));
        }

        static JArray Counts(IEnumerable<JToken> answers)
        {
            return new JArray(answers.GroupBy(x => Str(x["response"])).Select(g => new JObject { ["response"] = g.Key, ["count"] = g.Count() }));
        }

        // A sleep question offers hour numbers (e.g. "<5", "6", ">9"); other questions are moods.
        static bool IsSleepQuestion(JToken question)
        {
            JArray choices = question["choices"] as JArray;
            int n;
            return choices != null && choices.Count > 0 && choices.All(c => int.TryParse((Str(c) ?? "").Trim('<', '>'), out n));
        }

        static string AgeGroup(MemberRecord m)
        {
            if (!m.birthdate.HasValue) return "all";
            int age = DateTime.Now.Year - m.birthdate.Value.Year;
            return (age / 10 * 10) + "-" + (age / 10 * 10 + 9);
        }

        static DateTime Start(JObject rec)
        {
            return When(rec["start_datetime"]);
        }

        static DateTime End(JObject rec)
        {
            return rec["end_datetime"] != null && rec["end_datetime"].Type != JTokenType.Null ? When(rec["end_datetime"]) : Start(rec);
        }
    }
}
