using PureMVC.Interfaces;
using StandIn;
using StandIn.Backend;
using Xunit;

// The start as the engine runs it (example/AppHost: backend stand-in, the app's prefabs, the start scene with App),
// through the frame loop to the first screen: the init page on a device with no saved account, the main page when a
// saved account signs in (with the server, or offline from the device's save alone).
public class StartTests : AppSession
{
    [Fact]
    public void NoSavedAccountStartsOnInitPage()
    {
        StartApp();

        IMediator init = Facade.RetrieveMediator(InitPageMediator.NAME);
        Assert.NotNull(init);
        Assert.IsType<InitPageView>(init.ViewComponent);
        Assert.True(init.ViewComponent.gameObject.activeInHierarchy);
        Assert.Same(UIRoot.ScreenDeafult, init.ViewComponent.transform.parent);
        Assert.False(Facade.HasMediator(PageGroupMediator.NAME));
        Assert.Empty(Engine.Exceptions);
    }

    // Signed in once through the init and login pages, the next start signs the saved account in by itself.
    [Fact]
    public void SavedAccountSignsInToMainPage()
    {
        MemberRecord m = Member();
        SignIn();

        Restart();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.False(Facade.HasMediator(InitPageMediator.NAME));
        Assert.True(Facade.RetrieveMediator(PageGroupMediator.NAME).ViewComponent.gameObject.activeInHierarchy);
        Assert.Contains(m.LoginRecords, r => (string)r["login_mode"] == "auto");
        Assert.Empty(Engine.Exceptions);
    }

    // A1 offline: the device offline at the next start, the saved account signs in from the device alone (a login record
    // kept to upload later) onto the main page; the server hears nothing.
    [Fact]
    public void SavedAccountSignsInOfflineWithoutTheServer()
    {
        MemberRecord m = Member();
        SignIn();
        int serverLogins = m.LoginRecords.Count;

        Engine.Reset();
        Engine.Offline = true;
        StartApp();

        Assert.Equal("main page", AppHost.FirstScreen());
        Assert.Equal(m.m_id, Data.GetMember().m_id);
        Assert.Contains(Data.GetMemberCard().nonUploadloginRecords, r => r.login_mode == (int)PublicEnum.LoginRecordType.auto);
        Assert.Equal(serverLogins, m.LoginRecords.Count);
        Assert.Empty(Engine.Exceptions);
    }
}
