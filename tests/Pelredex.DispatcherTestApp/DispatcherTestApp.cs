/*
 * Plays a scripted meeting between two users through the dispatcher service "NoName", with two
 * instances of this app in one process: the first acts as "ann", the second as "bob". Every event
 * the DispatcherAPI raises is written as a short string into _events, and each script moves on
 * only when Until finds the string it expects there. Each step of one user therefore answers a
 * step of the other; for example, bob subscribes with "hi" and ann waits for "Subscribe hi" before
 * she looks bob up. Calls whose result matters run through Report, which traces the result or the
 * exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.DispatcherAPI;
using Pelredex.Graphics;
using Pelredex.InterfaceAPI;

[assembly: PelredexUID("0c5b7f36-2f55-4d8e-9a3c-6a1f0d9e4b21")]

namespace Pelredex.DispatcherTestApp
{
    /// <summary>
    /// An app that meets another user through the dispatcher "NoName", which it starts. The first
    /// instance (the first client) plays "ann", the second "bob"; each traces the result of each
    /// call as "Dispatcher name job: result" and the events it got as "Dispatcher name events: …".
    /// </summary>
    [AppDescription("Dispatcher Test App")]
    [Service("PelredexDispatcher", "NoName")]
    public class DispatcherTestApp : MExtendedThreadApp
    {
        /// <summary>
        /// Shared by every instance in the process; Interlocked.Increment makes sure only one
        /// instance gets 1 and becomes "ann". Every later instance becomes "bob".
        /// </summary>
        private static int _instances;

        /// <summary>
        /// Until looks for an exact entry here, so a handler's format and the text a script waits
        /// for must match character for character.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        private DispatcherAPI.DispatcherAPI _api;
        private string _name;
        /// <summary>
        /// Id of the dialog named in the last invitation, -1 until one arrives; bob's script reads
        /// it after each "Invite" event.
        /// </summary>
        private int _dialog = -1;

        protected override async Task MainOverride()
        {
            _name = Interlocked.Increment(ref _instances) == 1 ? "ann" : "bob";
            _api = new DispatcherAPI.DispatcherAPI(this, "NoName");
            // All handlers are attached before either script calls the API, so no event raised
            // during a script is missed.
            _api.UserSubscribe += (user, info) => _events.Add("Subscribe " + info);
            _api.UserUnsubscribe += (user, info) => _events.Add("Unsubscribe " + info);
            // A null Info is concatenated as empty text, so an update with no info ends in a
            // space, as in "Update bob Offline ".
            _api.UserUpdate += info => _events.Add("Update " + info.UserName + " " + info.Status + " " + info.Info);
            _api.DialogInvite += (dialog, user, info) => { _dialog = dialog; _events.Add("Invite " + info); };
            _api.DialogReject += (dialog, user, info) => _events.Add("Reject " + info);
            _api.DialogUserAdd += (dialog, user) => _events.Add("UserAdd " + dialog);
            _api.DialogUserRemove += (dialog, user) => _events.Add("UserRemove " + dialog + " " + user);
            _api.DialogRemove += (dialog, info) => _events.Add("Remove " + dialog);
            _api.MessageRecieve += (dialog, user, message) => _events.Add("Message " + message);

            if (_name == "ann")
                await Ann();
            else
                await Bob();
            Trace("Dispatcher " + _name + " events: " + string.Join(", ", _events));
            Trace("Dispatcher " + _name + " done");

            while (true)
                await Wait();
        }

        private async Task Ann()
        {
            Report("register", () => _api.Register("ann", "pa", "ready") + " " + _api.UserId);
            // Registers a name that is already taken and traces the result together with the type
            // of the error the API recorded.
            Report("register taken", () => _api.Register("ann", "px", "x") + " " + _api._lastError.ErrorType);
            Report("wrong password", () => _api.Login("ann", "bad") + " " + _api._lastError.ErrorType);
            Report("user info", () => Text(_api.GetUserInfo("ann")));
            Trace("Dispatcher ann ready");

            // The longest wait of the script: it covers the time until the second instance has
            // started, registered and subscribed.
            await Until("Subscribe hi", 120);
            int bob = _api.GetUserInfo("bob").UserId;
            Report("user info by id", () => Text(_api.GetUserInfo(bob)));
            // Traces one "type=names" group per query type; for example "All=ann,bob" when both
            // users are registered.
            Report("user list", () => string.Join(" ", new[] { UserQueryType.All, UserQueryType.Online, UserQueryType.Subscribers }
                .Select(type => type + "=" + string.Join(",", _api.GetUserList(type).Select(u => u.UserName)))));
            Report("update info", () => _api.UpdateUserInfo("busy") + " " + _api.GetUserInfo(_api.UserId).Info);

            _api.InviteUser("bob", "play?");
            // bob answers the first invitation with RejectInvitation and the text "no".
            await Until("Reject no");

            // Inviting by user id returns the dialog id, which the following waits use to match
            // "UserAdd <dialog>" and "UserRemove <dialog> <user>".
            int second = _api.InviteUser(bob, "again");
            await Until("UserAdd " + second);
            _api.SendMessage(second, "move 1");
            await Until("Message move 2");
            Report("dialog info", () => _api.UpdateDialogInfo(second, "round 1"));
            // Waits for bob to leave the dialog through RemoveFromDialog, which names the dialog
            // and bob's id.
            await Until("UserRemove " + second + " " + bob);

            int third = _api.InviteUser("bob", "third");
            await Until("UserAdd " + third);
            Report("remove dialog", () => _api.RemoveDialog(third));

            // Waits for bob's Logoff, seen as an update with status Offline and no info.
            await Until("Update bob Offline ");
            // Cleared so the error read in the next job can come only from these calls; if they
            // record none, reading ErrorType throws and Report traces that exception.
            _api._lastError = null;
            // The inner InviteUser call invites bob by name and returns a dialog id, which is
            // passed to the three-argument InviteUser overload.
            Report("invite offline", () => _api.InviteUser(_api.InviteUser("bob", "late"), "bob", "late") + " " + _api._lastError.ErrorType);
            // bob waits for exactly this info text before he logs in again.
            _api.UpdateUserInfo("done");
        }

        private async Task Bob()
        {
            Report("register", () => _api.Register("bob", "pb", "new") + " " + _api.UserName);
            int ann = _api.GetUserInfo("ann").UserId;
            Report("subscribe", () => _api.SubscribeToUser("ann", "hi"));

            // ann sends "busy" only after she has seen the subscription, so this wait also tells
            // bob that ann has passed that step.
            await Until("Update ann Online busy");
            await Until("Invite play?");
            _api.RejectInvitation(_dialog, ann, "no");

            await Until("Invite again");
            // Copied into a local, because the invite handler overwrites _dialog when the next
            // invitation arrives; the Report lambda captures the copy.
            int second = _dialog;
            Report("join", () => _api.JoinDialog(second));
            await Until("Message move 1");
            _api.SendMessage(second, "move 2");
            // Leaving the dialog is what ann waits for as "UserRemove <dialog> <bob id>".
            _api.RemoveFromDialog(second);

            await Until("Invite third");
            int third = _dialog;
            _api.JoinDialog(third);
            // ann removes this dialog with RemoveDialog, which arrives here as "Remove <dialog>".
            await Until("Remove " + third);

            Report("unsubscribe", () => _api.UnsubscribeFromUser(ann, "bye"));
            Report("logoff", () => _api.Logoff());
            // Asks the service for ann's info on each pass, so this ends when ann has called
            // UpdateUserInfo("done") or after 20 seconds.
            await Until(() => "done".Equals(_api.GetUserInfo("ann").Info));
            Report("login", () => _api.Login("bob", "pb") + " " + _api.UserName + " " + _api.Logoff());
            // AutoLogin is tried first with "cid", a name no script registers, then with bob's own
            // name and password.
            Report("autologin", () => _api.AutoLogin("cid", "pc", "new") + " " + _api.UserName + " " + _api.Logoff()
                + " " + _api.AutoLogin("bob", "pb", "back") + " " + _api.UserName);
        }

        /// <summary>
        /// Formats a user as "name id info"; null gives "null".
        /// </summary>
        private static string Text(UserInfo info) => info == null ? "null" : info.UserName + " " + info.UserId + " " + info.Info;

        private Task Until(string evt, int seconds = 20) => Until(() => _events.Contains(evt), seconds);

        /// <summary>
        /// Handles what comes in until the condition holds, for the given seconds at most.
        /// </summary>
        private async Task Until(Func<bool> condition, int seconds = 20)
        {
            // Until never reports a timeout: the loop stops at the deadline whether or not the
            // condition held, and the caller carries on either way.
            var end = DateTime.Now.AddSeconds(seconds);
            // The condition given to Schedule turns false at the deadline, so it holds only while
            // this wait can still be running.
            Schedule(200, () => DateTime.Now < end);
            while (!condition() && DateTime.Now < end)
                await Wait();
        }

        private void Report(string job, Func<object> run)
        {
            string result;
            try
            {
                // Convert.ToString turns a null result into an empty string, so a null shows up in
                // the trace as nothing after the colon.
                result = Convert.ToString(run());
            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            Trace("Dispatcher " + _name + " " + job + ": " + result);
        }
    }
}
