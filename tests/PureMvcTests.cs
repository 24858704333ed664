/*
 * Commands and mediators are registered on the single AppFacade instance, notifications are sent,
 * and the test reads back what each one recorded. Because the facade is a shared singleton, each
 * test removes what it registered so the other test starts clean. The second test checks that
 * RemoveAllMediator keeps only the names on its list, and that calling it with no list clears
 * everything.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using Xunit;

// The app's customised PureMVC, through AppFacade: commands and mediators hear the notifications
// sent to the one facade, and RemoveAllMediator keeps only the mediators it is told to keep.
public class PureMvcTests
{
    class PingCommand : SimpleCommand
    {
        /// <summary>
        /// Runs is static and shared across tests, so a test that counts runs clears it first.
        /// </summary>
        public static List<PingCommand> Runs = new List<PingCommand>();
        public object body;

        public override void Execute(INotification notification)
        {
            body = notification.Body;
            Runs.Add(this);
        }
    }

    /// <summary>
    /// Listens to one notification name and logs each one as "name:body", so tests can compare the
    /// exact order heard.
    /// </summary>
    class EchoMediator : Mediator
    {
        readonly string interest;
        public List<string> heard = new List<string>();
        public bool registered, removed;

        public EchoMediator(string name, string interest) : base(name) { this.interest = interest; }

        public override IList<string> ListNotificationInterests() { return new List<string> { interest }; }
        public override void HandleNotification(INotification notification) { heard.Add(notification.Name + ":" + notification.Body); }
        public override void OnRegist() { registered = true; }
        /// <summary>
        /// The flag is set before base.OnRemove runs, so it is set even if the base removal does
        /// further work.
        /// </summary>
        public override void OnRemove() { removed = true; base.OnRemove(); }
    }

    static AppFacade Facade { get { return (AppFacade)AppFacade.Instance; } }

    [Fact]
    public void NotificationReachesCommandAndMediator()
    {
        PingCommand.Runs.Clear();
        // The command is registered by type; the NotSame check below shows that a new instance
        // runs for each notification.
        Facade.RegisterCommand("Test_Ping", typeof(PingCommand));
        var mediator = new EchoMediator("Test_EchoMediator", "Test_Ping");
        Facade.RegisterMediator(mediator);

        // The mediator sends through its own Notifier, which must be bound to AppFacade's core.
        mediator.SendNotification("Test_Ping", "one");
        Facade.SendNotification("Test_Ping", "two");

        Assert.True(mediator.registered);
        Assert.Equal(new[] { "Test_Ping:one", "Test_Ping:two" }, mediator.heard);
        Assert.Equal(2, PingCommand.Runs.Count);
        // Two distinct instances prove the command is created fresh for each send, not reused.
        Assert.NotSame(PingCommand.Runs[0], PingCommand.Runs[1]);
        Assert.Equal("two", PingCommand.Runs[1].body);
        Assert.Same(mediator, Facade.RetrieveMediator("Test_EchoMediator"));

        Facade.RemoveMediator("Test_EchoMediator");
        Facade.RemoveCommand("Test_Ping");
        // After removal, "three" must reach neither the mediator nor the command, so both counts
        // stay at 2.
        Facade.SendNotification("Test_Ping", "three");
        Assert.True(mediator.removed);
        Assert.Equal(2, mediator.heard.Count);
        Assert.Equal(2, PingCommand.Runs.Count);
    }

    [Fact]
    public void RemoveAllMediatorKeepsTheExceptedOnes()
    {
        // Clears any mediators left behind before this test registers its own.
        Facade.RemoveAllMediator();
        // It is named LoadingPageMediator so that it matches the keep list passed below.
        var kept = new EchoMediator("LoadingPageMediator", "Test_Tick");
        var gone = new EchoMediator("Test_GoneMediator", "Test_Tick");
        Facade.RegisterMediator(kept);
        Facade.RegisterMediator(gone);

        Facade.RemoveAllMediator(new List<string> { "LoadingPageMediator" });
        Facade.SendNotification("Test_Tick", 1);

        Assert.True(Facade.HasMediator("LoadingPageMediator"));
        Assert.False(Facade.HasMediator("Test_GoneMediator"));
        Assert.True(gone.removed);
        Assert.False(kept.removed);
        Assert.Equal(new[] { "Test_Tick:1" }, kept.heard);
        Assert.Empty(gone.heard);

        // Called with no list, it removes even the previously kept mediator.
        Facade.RemoveAllMediator();
        Assert.False(Facade.HasMediator("LoadingPageMediator"));
        Assert.True(kept.removed);
    }
}
