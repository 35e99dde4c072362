/*
 * Starts one engine per test class with the dispatcher, its services and its test app. It then
 * runs a two-user scenario before any test: it waits until the first user is ready, logs a second
 * client into the app found by name, and waits for both users to trace that they are done. Each
 * test reads the trace of single jobs, or splits a user's events trace on ", " to look for one
 * event. The waits set the order of the scenario, since the second client logs in only after the
 * first user is ready.
 */
using System;
using System.Linq;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// The engine with DBService.dll, protobuf-net.dll, Authentification.dll and
    /// DispatcherService.dll in Library and the dispatcher test app, which starts the dispatcher
    /// "NoName", in the sandbox "demo": the stand-in's client plays "ann", a second client logged
    /// in here plays "bob", and the two meet through DispatcherAPI.
    /// </summary>
    public sealed class DispatcherRun : IDisposable
    {
        private readonly TestClient _bob;

        internal EngineRun Run { get; } = new EngineRun("demo", new[] { "Pelredex.DispatcherTestApp.dll" },
            new[] { "DBService.dll", "protobuf-net.dll", "Authentification.dll", "DispatcherService.dll" });

        public DispatcherRun()
        {
            Run.WaitFor("Dispatcher ann ready", 120);
            _bob = new TestClient();
            // The second client logs into the app id looked up by its name rather than a fixed
            // number.
            _bob.Login(1, Run.AppId("Dispatcher Test App"));
            // The first user's completion is awaited first, and the second user's only after it,
            // with a shorter limit.
            Run.WaitFor("Dispatcher ann done", 180);
            Run.WaitFor("Dispatcher bob done", 60);
        }

        public void Dispose()
        {
            _bob?.Dispose();
            Run.Dispose();
        }
    }

    public class DispatcherTests : IClassFixture<DispatcherRun>
    {
        private readonly EngineRun _run;

        public DispatcherTests(DispatcherRun fixture)
        {
            _run = fixture.Run;
        }

        /// <summary>
        /// What a user traced for a job, or the events it got for "events".
        /// </summary>
        private string Result(string user, string job) => _run.Traced(": Dispatcher " + user + " " + job + ": ");

        /// <summary>
        /// Splitting on the full ", " separator keeps the spaces inside each event, so whole events
        /// such as "Message move 1" can be matched.
        /// </summary>
        private string[] Events(string user) => Result(user, "events").Split(new[] { ", " }, StringSplitOptions.None);

        [Fact]
        public void RegisterLogsTheNewUserIn()
        {
            Assert.Equal("True 1", Result("ann", "register"));
            Assert.Equal("True bob", Result("bob", "register"));
        }

        [Fact]
        public void ANameAlreadyRegisteredIsRefused()
        {
            Assert.Equal("False UserNameAlreadyExists", Result("ann", "register taken"));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            Assert.Equal("False IncorrectUserNameOrPassword", Result("ann", "wrong password"));
        }

        [Fact]
        public void LoginAfterLogoff()
        {
            Assert.Equal("True", Result("bob", "logoff"));
            Assert.Equal("True bob True", Result("bob", "login"));
        }

        [Fact]
        public void AutoLoginRegistersANewNameAndLogsAKnownOneIn()
        {
            Assert.Equal("True cid True True bob", Result("bob", "autologin"));
        }

        [Fact]
        public void GetUserInfoByNameAndById()
        {
            Assert.Equal("ann 1 ready", Result("ann", "user info"));
            Assert.Equal("bob 2 new", Result("ann", "user info by id"));
        }

        [Fact]
        public void UpdateUserInfoReachesTheSubscribers()
        {
            Assert.Equal("True busy", Result("ann", "update info"));
            // An update made by the first user must appear among the other user's events, carrying
            // the name, the Online state and the new info.
            Assert.Contains("Update ann Online busy", Events("bob"));
        }

        [Fact]
        public void GetUserListAllOnlineAndSubscribers()
        {
            Assert.Equal("All=ann,bob Online=ann,bob Subscribers=bob", Result("ann", "user list"));
        }

        [Fact]
        public void SubscribeAndUnsubscribeTellTheUser()
        {
            Assert.Equal("True", Result("bob", "subscribe"));
            Assert.Equal("True", Result("bob", "unsubscribe"));
            Assert.Contains("Subscribe hi", Events("ann"));
            Assert.Contains("Unsubscribe bye", Events("ann"));
        }

        [Fact]
        public void AnInvitationReachesTheUserAndItsRejectionTheInviter()
        {
            Assert.Contains("Invite play?", Events("bob"));
            Assert.Contains("Reject no", Events("ann"));
        }

        [Fact]
        public void InviteByIdAndJoinTheDialog()
        {
            Assert.Contains("Invite again", Events("bob"));
            Assert.Equal("True", Result("bob", "join"));
            Assert.Contains(Events("ann"), e => e.StartsWith("UserAdd "));
        }

        [Fact]
        public void MessagesReachTheOtherUserOfTheDialog()
        {
            Assert.Contains("Message move 1", Events("bob"));
            Assert.Contains("Message move 2", Events("ann"));
            // A dialog message goes to the other user only: the sender's own events must not
            // contain it.
            Assert.DoesNotContain("Message move 1", Events("ann"));
        }

        [Fact]
        public void UpdateDialogInfo()
        {
            Assert.Equal("True", Result("ann", "dialog info"));
        }

        [Fact]
        public void RemoveFromDialogTellsTheOthers()
        {
            // The removal event must end with " 2", the second user's id as traced by the lookup
            // by id.
            Assert.Contains(Events("ann"), e => e.StartsWith("UserRemove ") && e.EndsWith(" 2"));
        }

        [Fact]
        public void RemoveDialogTellsItsUsers()
        {
            Assert.Equal("True", Result("ann", "remove dialog"));
            Assert.Contains(Events("bob"), e => e.StartsWith("Remove "));
        }

        [Fact]
        public void LogoffTellsTheSubscribersAndAnOfflineUserCannotBeInvited()
        {
            Assert.Contains("Update bob Offline ", Events("ann"));
            // After the second user logs off, an invitation to it returns -1 with UserIsNotActive.
            Assert.Equal("-1 UserIsNotActive", Result("ann", "invite offline"));
        }
    }
}
