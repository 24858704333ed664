// Stand-in for the app's backend server: an HTTP service on 127.0.0.1 (a free port) that answers the paths Server.cs calls, from the state earlier requests made.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Backend
{
    public class BackendServer
    {
        const string ApiVersion = "v1.10";   // the version part of the app's base URL

        readonly HttpListener listener = new HttpListener();
        volatile bool running;

        public string BaseUrl { get; private set; }   // e.g. "http://127.0.0.1:PORT/v1.10/", for APP_SERVER_URL
        public BackendState State { get; private set; }

        public static BackendServer Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BackendServer server = new BackendServer();
            server.State = new BackendState(ApiVersion);
            server.BaseUrl = "http://127.0.0.1:" + port + "/" + ApiVersion + "/";
            server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.listener.Start();
            server.running = true;
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            running = false;
            listener.Close();
        }

        async Task Loop()
        {
            while (running)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                string prefix = ApiVersion + "/";
                path = path.StartsWith(prefix) ? path.Substring(prefix.Length) : path;
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                while (State.Unresponsive && running) Thread.Sleep(5);
                // Down for maintenance: the version check says so, every other request gets no answer.
                bool down = State.Maintenance && context.Request.HttpMethod != "GET";

                byte[] reply;
                if (down)
                {
                    reply = new byte[0];
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    reply = Encoding.UTF8.GetBytes(Get(path));
                }
                else
                {
                    // A body that is not the cipher's text is read as plain JSON.
                    string text = BodyCipher.Decrypt(body) ?? Encoding.UTF8.GetString(body);
                    JObject request = null;
                    try { request = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); } catch (JsonException) { }
                    JObject answer;
                    try
                    {
                        answer = Post(path, request);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("backend stand-in: " + path + ": " + e);
                        answer = Api.Error("invalid_input");
                    }
                    answer["now"] = DateTime.Now + State.Clock;
                    reply = BodyCipher.Encrypt(answer.ToString(Formatting.None));
                }
                context.Response.StatusCode = down ? 503 : 200;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        string Get(string path)
        {
            lock (State.Gate)
            {
                if (path == "MVX/android") return State.Maintenance ? "maintenance" : State.LatestVersion ?? "";
                return "";
            }
        }

        JObject Post(string path, JObject request)
        {
            lock (State.Gate)
            {
                if (request == null) return Api.Error("invalid_input");
                switch (path)
                {
                    case "account/login": return AccountApi.Login(State, request);
                    case "account/fblogin/": return AccountApi.FbLogin(State, request);
                    case "account/createmember": return AccountApi.CreateMember(State, request);
                    case "account/updateMemberFbInfo/": return AccountApi.UpdateFbInfo(State, request);
                    case "account/createRequest": return AccountApi.CreateRequest(State, request);
                    case "account/verifyCreateUser": return AccountApi.VerifyCreateUser(State, request);
                    case "account/resendVerifcode/create": return AccountApi.Resend(State, request, "create");
                    case "account/resendVerifcode/reset_pw": return AccountApi.Resend(State, request, "reset_pw");
                    case "account/resendVerifcode/edit_login_info": return AccountApi.Resend(State, request, "edit_login_info");
                    case "account/resetPwRequest": return AccountApi.ResetPwRequest(State, request);
                    case "account/verifyResetPw": return AccountApi.VerifyResetPw(State, request);
                    case "account/verifiedResetPw": return AccountApi.VerifiedResetPw(State, request);
                    case "account/editLoginInfoRequest": return AccountApi.EditLoginInfoRequest(State, request);
                    case "account/verifyEditLoginInfo": return AccountApi.VerifyEditLoginInfo(State, request);
                    case "account/memberEditLoginInfoRequest/delete": return AccountApi.DeleteLoginInfo(State, request);
                    case "account/memberConnectFb/": return AccountApi.ConnectFb(State, request);
                    case "account/unitlogin": return AccountApi.UnitLogin(State, request);
                    case "unit/createunitmember": return AccountApi.CreateUnitMember(State, request);
                    case "member/edit/member": return MemberApi.EditMember(State, request);
                    case "member/edit/photo": return MemberApi.EditPhoto(State, request);
                    case "member/editpw/": return MemberApi.EditPassword(State, request);
                    case "member/editFavoriteGames/": return MemberApi.EditFavourites(State, request);
                    case "member/questionnaire/put": return MemberApi.PutQuestionnaire(State, request);
                    case "notification/editSetting/": return MemberApi.EditNotiSetting(State, request);
                    case "IAP/purchase":
                    case "IAP/update": return MemberApi.Purchase(State, request);
                    case "qrcode/scan": return MemberApi.QrScan(State, request);
                    case "brainastic/infos": return InfosApi.Infos(State, request);
                    case "brainastic/appUpgradedDataRestore": return InfosApi.OldSaveRestore(State, request);
                    case "BPI/memberBPILeaderboard/": return InfosApi.Leaderboard(State, request);
                    case "BPI/leaderboardPhotos/": return InfosApi.LeaderboardPhotos(State, request);
                }
                if (path.StartsWith("member/trainingTarget/")) return MemberApi.TrainingTarget(State, request);
                return Api.Error("not_found");
            }
        }
    }
}
