using System;
using System.Collections.Generic;
using System.Linq;
using PelraVio;
using StandIn;
using StandIn.Backend;
using UnityEngine;
using Xunit;

// The app's requests (Server.cs) as its DataProxy makes them, answered by the backend stand-in: a reply fills the app's
// data, and a failed request (error reply, no answer, timeout) takes the app's error path.
public class ServerTests : AppSession
{
    // A freshly installed app, started up to its first screen (the init page: no saved account).
    public ServerTests() { StartApp(); }

    // The login page's sign-in (LoginCommand): the error the app is handed, "" when it gets none, null on success.
    string Login(string name, string password)
    {
        bool done = false;
        string error = null;
        Data.LoginPageLogin(() => done = true, e => { error = e ?? ""; done = true; }, name, Sec.GetHashString(password));
        Assert.True(Engine.RunUntil(() => done), string.Join("\n", Engine.Exceptions));
        return error;
    }

    MemberRecord Amy() => Backend.State.AddMember(email: "amy@mail.example", password: "secret1", nameDisplay: "Amy");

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

        Assert.Equal(amy.m_id, Data.GetMember().m_id);
        Assert.Equal("Amy", Data.GetMember().name_display);
        Assert.Equal("member", Data.GetMember().u_type);
        Assert.Equal(amy.password, Data.GetMember().password);
        Assert.False(Data.IsInPremiumExpiry);
        Assert.NotNull(amy.lastlogin_datetime);
    }

    [Fact]
    public void WrongPasswordTakesTheErrorPath()
    {
        Amy();

        Assert.Equal("member_not_found", Login("amy@mail.example", "secret2"));
        Assert.Null(Data.gameData);
    }

    [Fact]
    public void NoAnswerTakesTheErrorPath()
    {
        Amy();
        Backend.Stop();

        Assert.Equal("", Login("amy@mail.example", "secret1"));
        Assert.Null(Data.gameData);
    }

    // A record whose upload timed out stays pending on the device, and the next upload takes it.
    [Fact]
    public void TimedOutRecordStaysPendingUntilTheNextUpload()
    {
        MemberRecord amy = Amy();
        Assert.Null(Login("amy@mail.example", "secret1"));
        bool timedOut = false;
        Application.logMessageReceived += (message, stack, type) => timedOut |= message.Contains("timeout");

        Backend.State.SetUnresponsive(true);
        Data.OnRecordReady(Record("m006_memorycard", 7));
        Assert.True(Engine.RunUntil(() => timedOut));

        Assert.False(Data.hadGameRecordUpload);
        Assert.Single(Data.GetNonUploadTrainingGameRecord("m006_memorycard"));
        Backend.State.SetUnresponsive(false);

        Data.OnRecordReady(Record("v001_pairing", 4));
        Assert.True(Engine.RunUntil(() => Data.hadGameRecordUpload));
        Assert.Empty(Data.GetNonUploadTrainingGameRecord("m006_memorycard"));
        Assert.Equal(7, Data.GetLastTrainingGameRecord("m006_memorycard").end_level);
        Assert.Equal(new[] { "m006_memorycard", "v001_pairing" }, amy.GameRecords.Select(r => (string)r["t_name"]).OrderBy(n => n));
    }

    // Records another device uploaded come down with the next sync.
    [Fact]
    public void SyncBringsTheRecordsOfAnotherDevice()
    {
        MemberRecord amy = Amy();
        Assert.Null(Login("amy@mail.example", "secret1"));
        Assert.Null(Data.GetLastTrainingGameRecord("m006_memorycard"));
        NewSaveUploadServerDatas other = new NewSaveUploadServerDatas();
        TrainingGameRecord played = Record("m006_memorycard", 9);
        played.m_id = amy.m_id;
        other.gameRecords.Add(played);
        string reply = null;
        Server.instance.GetBrainasticInfos(amy.m_id, null, other, null, s => reply = s);
        Assert.True(Engine.RunUntil(() => reply != null));

        bool synced = false;
        Data.RegularUpdate(() => synced = true);
        Assert.True(Engine.RunUntil(() => synced));

        Assert.Equal(9, Data.GetLastTrainingGameRecord("m006_memorycard").end_level);
    }
}
