using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelraVio;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;

// The app's requests (Server.cs) as its DataProxy makes them, answered by the backend stand-in: a reply fills the app's
// data, and a failed request (error reply, no answer, timeout) takes the app's error path.
public class ServerTests : IDisposable
{
    readonly BackendServer backend = AppHost.StartBackend();
    readonly DataProxy proxy;

    // A freshly installed app, started up to its first screen (the init page: no saved account).
    public ServerTests()
    {
        foreach (string path in Directory.GetFileSystemEntries(Application.persistentDataPath))
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
        Engine.Reset();
        AppHost.Register();
        AppHost.Start();
        Assert.True(Engine.RunUntil(() => AppHost.FirstScreen() != null));
        proxy = (DataProxy)AppFacade.Instance.RetrieveProxy(DataProxy.NAME);
    }

    public void Dispose() { backend.Stop(); }

    // The login page's sign-in (LoginCommand): the error the app is handed, "" when it gets none, null on success.
    string Login(string name, string password)
    {
        bool done = false;
        string error = null;
        proxy.LoginPageLogin(() => done = true, e => { error = e ?? ""; done = true; }, name, Sec.GetHashString(password));
        Assert.True(Engine.RunUntil(() => done), string.Join("\n", Engine.Exceptions));
        return error;
    }

    MemberRecord Amy()
    {
        return backend.State.AddMember(email: "amy@mail.example", password: "secret1", nameDisplay: "Amy");
    }

    static TrainingGameRecord Record(string game, int endLevel)
    {
        DateTime start = DateTime.Now.AddMinutes(-2);
        return new TrainingGameRecord { t_name = game, start_datetime = start, end_datetime = start.AddMinutes(1), start_level = 1, end_level = endLevel, marks = 100, isTraining = false, stats = new List<GameStatisticRecord>() };
    }

    [Fact]
    public void LoginReplyFillsTheMember()
    {
        MemberRecord amy = Amy();

        Assert.Null(Login("amy@mail.example", "secret1"));

        Assert.Equal(amy.m_id, proxy.GetMember().m_id);
        Assert.Equal("Amy", proxy.GetMember().name_display);
        Assert.Equal("member", proxy.GetMember().u_type);
        Assert.Equal(amy.password, proxy.GetMember().password);
        Assert.False(proxy.IsInPremiumExpiry);
        Assert.NotNull(amy.lastlogin_datetime);
    }

    [Fact]
    public void WrongPasswordTakesTheErrorPath()
    {
        Amy();

        Assert.Equal("member_not_found", Login("amy@mail.example", "secret2"));
        Assert.Null(proxy.gameData);
    }

    [Fact]
    public void NoAnswerTakesTheErrorPath()
    {
        Amy();
        backend.Stop();

        Assert.Equal("", Login("amy@mail.example", "secret1"));
        Assert.Null(proxy.gameData);
    }

    // A record whose upload timed out stays pending on the device, and the next upload takes it.
    [Fact]
    public void TimedOutRecordStaysPendingUntilTheNextUpload()
    {
        MemberRecord amy = Amy();
        Assert.Null(Login("amy@mail.example", "secret1"));
        bool timedOut = false;
        Application.logMessageReceived += (message, stack, type) => timedOut |= message.Contains("timeout");

        backend.State.SetUnresponsive(true);
        proxy.OnRecordReady(Record("m006_memorycard", 7));
        Assert.True(Engine.RunUntil(() => timedOut));

        Assert.False(proxy.hadGameRecordUpload);
        Assert.Single(proxy.GetNonUploadTrainingGameRecord("m006_memorycard"));
        backend.State.SetUnresponsive(false);

        proxy.OnRecordReady(Record("v001_pairing", 4));
        Assert.True(Engine.RunUntil(() => proxy.hadGameRecordUpload));
        Assert.Empty(proxy.GetNonUploadTrainingGameRecord("m006_memorycard"));
        Assert.Equal(7, proxy.GetLastTrainingGameRecord("m006_memorycard").end_level);
        Assert.Equal(new[] { "m006_memorycard", "v001_pairing" }, amy.GameRecords.Select(r => (string)r["t_name"]).OrderBy(n => n));
    }

    // Records another device uploaded come down with the next sync.
    [Fact]
    public void SyncBringsTheRecordsOfAnotherDevice()
    {
        MemberRecord amy = Amy();
        Assert.Null(Login("amy@mail.example", "secret1"));
        Assert.Null(proxy.GetLastTrainingGameRecord("m006_memorycard"));
        NewSaveUploadServerDatas other = new NewSaveUploadServerDatas();
        TrainingGameRecord played = Record("m006_memorycard", 9);
        played.m_id = amy.m_id;
        other.gameRecords.Add(played);
        string reply = null;
        Server.instance.GetBrainasticInfos(amy.m_id, null, other, null, s => reply = s);
        Assert.True(Engine.RunUntil(() => reply != null));

        bool synced = false;
        proxy.RegularUpdate(() => synced = true);
        Assert.True(Engine.RunUntil(() => synced));

        Assert.Equal(9, proxy.GetLastTrainingGameRecord("m006_memorycard").end_level);
    }
}
