// Stand-in for the app's backend server: one account as the server keeps it; the public fields are the member fields the app reads, the rest is server-side state.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Backend
{
    public class MemberRecord
    {
        public string m_id;
        public string u_type = "member";
        public string username;
        public string email;
        public string phone_mobile;
        public string password;          // the hash the app sends (Sec.GetHashString)
        public string fbid;
        public string name_display;
        public string firstname;
        public string lastname;
        public string gender;
        public DateTime? birthdate;
        public int? el_id;
        public bool agreed;
        public bool active = true;
        public DateTime? premium_expiry;
        public bool? is_demo;            // a demo account (set by a test's own call)
        public int? unit_id;
        public string ref_code;
        public int? default_level;
        public int? language_on;
        public DateTime? oncreate_datetime;
        public DateTime? lastlogin_datetime;

        // Server-side state, not sent as member fields.
        [JsonIgnore] public byte[] Photo;
        [JsonIgnore] public string PhotoHash;
        [JsonIgnore] public List<JObject> GameRecords = new List<JObject>();
        [JsonIgnore] public List<JObject> TrainingTargets = new List<JObject>();
        [JsonIgnore] public List<JObject> Questionnaires = new List<JObject>();
        [JsonIgnore] public List<JObject> LoginRecords = new List<JObject>();
        [JsonIgnore] public Dictionary<string, JToken> TutorialProgress = new Dictionary<string, JToken>();
        [JsonIgnore] public Dictionary<string, bool> Favourites = new Dictionary<string, bool>();
        [JsonIgnore] public Dictionary<string, JObject> GameLevels = new Dictionary<string, JObject>();
        [JsonIgnore] public JObject NotiSetting;
        [JsonIgnore] public Dictionary<string, string> FbFriends;
        [JsonIgnore] public List<string> Receipts = new List<string>();   // purchases already counted (their tokens)
        [JsonIgnore] public Dictionary<string, int> Versions = new Dictionary<string, int>
        {
            { "member_infos", 1 }, { "settings", 1 }, { "game_records", 1 }, { "tut_progress", 1 }, { "statistics", 1 }, { "game_levels", 1 }
        };
    }
}
