/*
 * Runs the client side of a two-player turn-based game as a state machine over a dispatcher
 * service. It covers login or registration, picking an opponent from the online list, invitations,
 * optional initialization, alternating turns, win or loss with a rematch, and cancel or exit.
 * MainOverride loops on the current State, draws screens and calls virtual hooks that a derived
 * game overrides. Button handlers (the X_ methods) and dispatcher events move it between states,
 * mostly by queueing transitions that the loop applies one per pass after awaiting Wait(). The two
 * sides exchange GameMsg objects through one reusable outgoing message and a one-slot incoming
 * buffer guarded by flags, while dialogID, peer, FirstTurn and savedState carry shared context
 * between passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Pelredex.Subcore;
using Pelredex.Graphics;
using Pelredex.DispatcherAPI;
using Pelredex.Attributes;
using Pelredex.InterfaceAPI;

[assembly: PelredexUID("00202d79-7f1d-490d-8e0d-3236e0081c28")]

namespace GameTemplate
{
	/// <summary>
	/// MainOverride is sealed, so a derived game changes behaviour only through the protected
	/// virtual hooks, ConfigureSettingsOverride and the X_ methods it calls from its own screens.
	/// </summary>
	[AppDescription("Game Template")]
	[Service("PelredexDispatcher", "NoName")]
	public class MGameApp : MExtendedThreadApp
	{
		/// <summary>
		///   Game Messages
		/// </summary>
		/// 
		public enum GameMessageType
		{
			/// <summary>
			///   Undefined message
			/// </summary>
			None,

			/// <summary>
			///   Initialize Game
			/// </summary>
			InitGame,

			/// <summary>
			///   Client cancel the game
			/// </summary>
			CancelGame,

			/// <summary>
			///   Dispatcher notify peer client about cancelation the game by another client
			/// </summary>
			PeerCancelGame,

			/// <summary>
			///   Player's turn (move)
			/// </summary>
			Turn,

			/// <summary>
			///   Dispatcher notify winning client about game over
			/// </summary>
			Won,

			/// <summary>
			///   Dispatcher notify losing client about game over
			/// </summary>
			Lost,

			/// <summary>
			///   Dispatcher notify client about a request from the opponent to start a new game
			/// </summary>
			NewGameRequest,

			/// <summary>
			///    Dispatcher notify client that a request to play a new game is approved
			/// </summary>
			NewGameRequestConfirmed,
		}

		/// <summary>
		/// Payload sent through dAPI.SendMessage between the two players; the receiver casts the
		/// incoming object back to GameMsg and dispatches on Type.
		/// </summary>
		public class GameMsg
		{
			/// <summary>
			///   Message type
			/// </summary>
			public GameMessageType Type { get; set; }

			/// <summary>
			///    Game-specific initial data sent with initialization message
			/// </summary>
			public object Info { get; set; }
			
			/// <summary>
			/// A fresh message carries no meaning until Type is set, so receivers that check
			/// specific types ignore it.
			/// </summary>
			public GameMsg()
			{
				this.Type = GameMessageType.None;
                this.Info = null;
			}
		}


		/// <summary>
		///   Player statuses
		/// </summary>
		/// 
		[ContractAttribute]
		public enum PlayerStatus
		{

			/// <summary>
			///   Default Status. Player is not in the game, but can seek
			/// </summary>
			Available,

			/// <summary>
			///   Game is in progress between this players
			/// </summary>
			InGame,

			/// <summary>
			///   Player has been disconnected due technical problem
			/// </summary>
			Disconnected
		}

		/// <summary>
		///   FSM game states
		/// </summary>
		/// 
		protected enum State
		{
			/// <summary>
			/// None also serves as the initial savedState, so nothing compares equal to a real
			/// previous state before the first transition.
			/// </summary>
			None,
			Init,
			AutoPlay,
			Login,
			LoginIncorrect,
			Register,
			RegisterIncorrect,
			ShowList,
			InvitationReceived,
			InvitationRejected,
			InitGame,
			PeerInitGame,
			AwaitingPeerInvitationResponse,
			MyTurn,
			CheckMyTurn,
			MyTurnDone,
			PeerTurn,
			CheckPeerTurn,
			PeerTurnDone,
			TryExit,
			CancelGame,
			PeerCancelGame,
			Won,
		    Lost,
			AwaitingNewGameInvitation,
			AwaitingNewGameConfirmation,
			Exit
		}

		/// <summary>
		/// Bits are tested with bitwise AND in MainOverride and X_FlipTurn, so several attributes
		/// can be combined in Attrs.
		/// </summary>
		[Flags]
		protected enum GameAttrs
		{
			None               = 0x00000000,
			AutoPlayAllowed    = 0x00008000,
			GameInitRequired   = 0x00004000,
			InstantTurnFlip    = 0x00002000,
		}

		/// <summary>
		/// Read by CalculateFirstTurn on the inviting side only; the invitee derives its order from
		/// the bool sent with the invitation.
		/// </summary>
		protected enum TurnOrderMode
		{
			None,
			Inviter,
			Invitee,
			Random,
		}

		/// <summary>
		/// Russian is the first member, so the static LocalizedText.Loc starts as Russian until
		/// something assigns it.
		/// </summary>
		public enum Locale
		{
			Russian, English,
		}

		/// <summary>
		/// Caches the online users other than the current one, re-querying the dispatcher only when
		/// Invalid is set or ListChanged is called.
		/// </summary>
		protected class UserList
		{
			private List<UserInfo> _userList; //Cache of a user list the last time we queried
			private DispatcherAPI _dAPI;
			private MGameApp _self;

			/// <summary>
			/// Starting with Invalid set makes the first read of List query the dispatcher.
			/// </summary>
			public UserList(DispatcherAPI dAPI, MGameApp self)
			{
				_dAPI = dAPI;
				_self = self;
				_userList = new List<UserInfo>();
				Invalid = true; //To force query dispatcher
			}

			/// <summary>
			///   Returns true if list of audience become changed since last query
			/// </summary>
			public bool Invalid { get; private set; }

			
			/// <summary>
			///   Force list to be invalid
			/// </summary>
			public void Invalidate()
			{
				Invalid = true;
			}

			/// <summary>
			///    Returns list of audience user's. Clear output if any errors
			///    Gets new information from dispatcher server only if flag Invalid was set
			/// </summary>
			public List<UserInfo> List
			{
				// When the cache is valid this returns the same list object without a dispatcher
				// call, and every read leaves Invalid cleared.
				get
				{
					if (Invalid)
					{
						//Get audience list from Dispatcher and clear self user's record
						_userList = _dAPI.GetUserList(Pelredex.DispatcherAPI.UserQueryType.Online);
						// The current user's own record is dropped so a player can never pick
						// themselves as a partner.
						_userList.RemoveAll(info => info.UserId == _dAPI.UserId);
					}

					Invalid = false;
					return _userList;
				}
			}

			/// <summary>
			/// Always queries the dispatcher, replaces the cache, and returns true when the new
			/// list differs from the previous one; a true result leaves Invalid set so the next
			/// List read queries again.
			/// </summary>
			public bool ListChanged()
			{
				var prevList = _userList;
				Invalid = false;
				_userList = _dAPI.GetUserList(Pelredex.DispatcherAPI.UserQueryType.Online);
				_userList.RemoveAll(info => info.UserId == _dAPI.UserId);

				// A different count settles the answer without the element-by-element walk, which
				// would otherwise index past the shorter list.
				if (_userList.Count != prevList.Count)
				{
					Invalid = true;
				}
				else
				{ 
					// Comparison is positional: previous [A, B] and new [B, A] count as changed
					// even though the same users are online.
					int index = 0;
					UserInfo prev;

					foreach (var user in _userList)
					{
						prev = prevList[index++];

						// Example: previous [A(Available), B(Available)] and new [A(Available),
						// B(InGame)] have equal counts and ids, but CompareInfo fails on B, so the
						// list is redrawn.
						if (user.UserId != prev.UserId
							|| user.UserName != prev.UserName
							|| !_self.CompareInfo(user.Info, prev.Info))
						{
							Invalid = true;
							break;
						}
					}
				}

				return Invalid;
			}
		}

		/// <summary>
		/// Each text holds a Russian and an English variant, and the static Loc chooses between
		/// them for every instance at once.
		/// </summary>
		public class LocalizedText
		{
			public static Locale Loc;
			private String[] rusText;
			private String[] engText;

			public LocalizedText(String[] rText, String[] eText)
			{
				rusText = rText;
				engText = eText;
			}
			public LocalizedText(String rString, String eString)
			{
				rusText = new string[] { rString };
				engText = new string[] { eString };
			}

			/// <summary>
			/// Returns the whole array for the active locale; the two arrays may differ in length,
			/// so callers must not assume a line count.
			/// </summary>
			public String[] Text
			{
				get
				{
					return (Loc == Locale.Russian) ? rusText : engText;
				}
			}
			/// <summary>
			/// Returns only the first line of the active locale's array.
			/// </summary>
			public String Line
			{
				get
				{
					return (Loc == Locale.Russian) ? rusText[0] : engText[0];
				}
			}
		}

		/// <summary>
		/// Shared by all instances; used only for the Random turn-order mode.
		/// </summary>
		private static readonly Random randomGen = new Random();

		/// <summary>
		///    Player's name in application
		/// </summary>
		protected string DispatcherName { get; set; }

		/// <summary>
		/// Defaults are set in ConfigureSettings and may be replaced in ConfigureSettingsOverride
		/// before the dispatcher connection is made.
		/// </summary>
		protected GameAttrs Attrs { get; set; }
		protected TurnOrderMode FirstTurnMode { get; set; }

		protected bool TraceFlag { get; set; }

		public Brush ScreenForeground { get; set; }
		public Brush ScreenBackground { get; set; }
		public double ScreenFontSize { get; set; }
		public FontFamily ScreenFontFamily { get; set; }

		public Brush ButtonForeground { get; set; }
		public Brush ButtonBackground { get; set; }
		public double ButtonFontSize { get; set; }
		public FontFamily ButtonFontFamily { get; set; }

		protected LocalizedText LoginScreenText1 { get; set; }
		protected LocalizedText LoginScreenText2 { get; set; }
		protected LocalizedText IncorrectLoginScreenText { get; set; }
		protected LocalizedText DuplicateLoginScreenText { get; set; }
		protected LocalizedText RegisterScreenText { get; set; }
		protected LocalizedText IncorrectRegisterScreenText { get; set; }

		protected LocalizedText ExitScreenText { get; set; }

		protected LocalizedText PlayAgainScreenText { get; set; }
		protected LocalizedText GoodByeScreenText { get; set; }
		protected LocalizedText InterruptGameScreenText { get; set; }
		protected LocalizedText PeerInterruptGameScreenText { get; set; }

		protected LocalizedText NoOtherPlayerScreenText1 { get; set; }
		protected LocalizedText NoOtherPlayerScreenText2 { get; set; }
		protected LocalizedText ChooseAPartnerScreenText { get; set; }
		protected LocalizedText WaitingForPartnerScreenText { get; set; }

		protected LocalizedText InvitationScreenText { get; set; }
		protected LocalizedText GameOverScreenText { get; set; }

		protected LocalizedText PeerRejectInvitationScreenText1 { get; set; }
        protected LocalizedText PeerRejectInvitationScreenText2 { get; set; }
		protected LocalizedText PeerRejectInvitationScreenText3 { get; set; }

		protected LocalizedText YouWinScreenText { get; set; }
		protected LocalizedText YouLostScreenText { get; set; }
		protected LocalizedText PeerConfirmationGameOverScreenText { get; set; }

		protected LocalizedText OKButtonText { get; set; }
		protected LocalizedText CancelButtonText { get; set; }
		protected LocalizedText ExitButtonText { get; set; }
		protected LocalizedText YesButtonText { get; set; }
		protected LocalizedText NoButtonText { get; set; }
		protected LocalizedText AcceptButtonText { get; set; }
		protected LocalizedText DeclineButtonText { get; set; }
		protected LocalizedText RegisterButtonText { get; set; }

		/// <summary>
		/// Keeps what the player typed on the login or register screen across redraws and is
		/// cleared after a successful login or registration.
		/// </summary>
		protected string LastInputName { get; set; }
		/// <summary>
		/// state is the current FSM state and savedState usually the one before it, set by the
		/// GameState setter but also overwritten by ShowLogin and the ShowList case.
		/// </summary>
		private State state;
		private State savedState;
		/// <summary>
		/// Transitions requested from events and button handlers; each entry pairs the target state
		/// with the waitingFlag value captured when it was queued.
		/// </summary>
		private Queue<Tuple<State, bool>> asyncState;
		/// <summary>
		/// When set, the main loop awaits Wait() before applying the next queued transition;
		/// firstFlag makes FirstRun return true once per state entry.
		/// </summary>
		private bool waitingFlag;
		private bool firstFlag;

		protected DispatcherAPI dAPI;
		/// <summary>
		/// Dialog id of the current game with the peer, or -1 when there is none; messages from
		/// other dialogs are ignored.
		/// </summary>
		protected int dialogID;

		/// <summary>
		/// True when this client moves first; set by CalculateFirstTurn, by the invitation's bool,
		/// or after Won or Lost.
		/// </summary>
		protected bool FirstTurn { get; private set; }

		/// <summary>
		/// Set by the user-list click handler and by an incoming invitation, and cleared whenever
		/// the state enters ShowList.
		/// </summary>
		protected UserInfo peer;	//Null if no peer
		/// <summary>
		/// Snapshot of the invited peer's Info taken in ShowList; ShowRejectedInvitation reads it
		/// to choose between the busy and the declined text.
		/// </summary>
		private object peerInfo;

		private UserList userList;

		/// <summary>
		/// Set in MainOverride to 3 and 1 on small screens or to the normal font size otherwise; m
		/// is used for margins and p for button padding.
		/// </summary>
		private double m;
		private double p;

		/// <summary>
		/// Single slots for the last incoming and the reusable outgoing message, with flags telling
		/// whether the incoming one is unprocessed and the outgoing one was sent.
		/// </summary>
		private GameMsg i_Message;
		private GameMsg o_Message;

		private bool iMessageReadyFlag;
		private bool oMessageSentFlag;

		/// <summary>
		/// Reading MyMessage clears the sent flag, so any caller preparing a message resets
		/// MyMessageSent until SendMessage runs.
		/// </summary>
		protected GameMsg MyMessage
		{
			get
			{
				oMessageSentFlag = false;
				return o_Message;
			}
			set
			{
				// Assignment only takes effect while no outgoing message exists; after the one
				// made in MainOverride, later assignments are ignored and callers edit Type and
				// Info in place instead.
				if (o_Message.IsNull())
				{
					oMessageSentFlag = false;
					o_Message = value;
				}
			}
		}

		/// <summary>
		/// Returns null until a message from the current dialog has arrived and after
		/// EndPeerMessageProcessing clears it.
		/// </summary>
		protected GameMsg PeerMessage
		{
			get
			{
				return (iMessageReadyFlag) ? i_Message : null;
			}
		}

		protected bool MyMessageSent { get { return oMessageSentFlag; } }
		protected bool PeerMessageReady { get { return iMessageReadyFlag; } }


		/// <summary>
		/// Must be called once a peer message is consumed, otherwise PeerMessageReady stays true
		/// and X_PlayAgain ignores its buttons.
		/// </summary>
		protected void EndPeerMessageProcessing()
		{
			iMessageReadyFlag = false;
			i_Message = null;
		}

		/// <summary>
		/// Sends a copy of the outgoing message, so later edits to MyMessage cannot change what was
		/// sent; the two MyMessage reads clear the sent flag before it is set again.
		/// </summary>
		protected void SendMessage()
		{
			GameMsg msg = new GameMsg();
			msg.Type = MyMessage.Type;
			msg.Info = MyMessage.Info;

			// Needs a valid dialogID; callers send while the dialog is still open and reset the id
			// afterwards.
			dAPI.SendMessage(dialogID, msg);
			oMessageSentFlag = true;
		}

		#region Dispatcher Event Handlers

		/// <summary>
		/// Incoming invitation: only a client idle on the user list takes it; any other state
		/// rejects it and reports itself as InGame.
		/// </summary>
		private void dAPI_DialogInvite(int dialogId, int userId, object info)
		{
			if (GameState == State.ShowList)
			{
				dialogID = dialogId;
				peer = dAPI.GetUserInfo(userId);
                
				// The inviter sends its own FirstTurn flag, so inverting it gives exactly one
				// first mover; an inviter sending true makes this side start second.
				bool? peerFirst = info as bool?;
                if (peerFirst.HasValue)
				{
					FirstTurn = !peerFirst.Value;
				}

                ChangeState(State.InvitationReceived);
			}
			else
			{
				dAPI.RejectInvitation(dialogId, userId, PlayerStatus.InGame);
			}
		}

        /// <summary>
        /// Raised when the invitee joins; during the exit dialog the target goes into savedState so
        /// that answering No resumes InitGame.
        /// </summary>
        private void dAPI_InvitationAccepted(int dialogId, int userId)
        {
            if (GameState != State.TryExit)
            {
                ChangeState(State.InitGame);
            }
            else
            {
                // X_ShowExit(false) queues savedState, so this defers the transition instead of
                // interrupting the exit prompt.
                savedState = State.InitGame;
            }
        }

        /// <summary>
        /// The whole dialog is gone, so the id is cleared before the cancel screen is queued.
        /// </summary>
        private void dAPI_DialogRemove(int dialogId, object info)
        {
			dialogID = -1;
            ChangeState(State.PeerCancelGame);
        }

        /// <summary>
        /// The peer left the dialog: during the rematch wait this shows the cancel screen,
        /// otherwise the client returns to the list.
        /// </summary>
        private void dAPI_RemovedFromDialog(int dialogId, int userId)
        {
			dialogID = -1;

			if (GameState == State.AwaitingNewGameInvitation)
			{ 
				ChangeState(State.PeerCancelGame);
			}
			else
			{ 
				// Setting the flag before queueing makes the queued ShowList entry carry
				// waiting=true.
				waitingFlag = true;
				ChangeState(State.ShowList);
			}
        }

        /// <summary>
        /// Same deferral as for an accepted invitation: during the exit dialog the rejection is
        /// stored and shown only if the player chooses to stay.
        /// </summary>
        private void dAPI_RejectInvitation(int dialogId, int userId, object info)
        { 
            if(GameState != State.TryExit)
            {
                ChangeState(State.InvitationRejected);
            }
            else
            {
                savedState = State.InvitationRejected;
            }
        }

        /// <summary>
        /// Stores the message in the one-slot buffer and forwards turn and initialization payloads
        /// to the derived game at once, while the main loop consumes other types.
        /// </summary>
        private void dAPI_MessageRecieve(int dialogId, int userId, object message)
        {
            Trace("dialogId -> " + dialogId + "  dialogID -> " + dialogID);

            // Messages for any other dialog id, such as one that was just closed, are traced and
            // dropped.
            if (dialogId == dialogID)
            {
                i_Message = message as GameMsg;
                iMessageReadyFlag = true;

                // A cancel while already on the list is left in the buffer without a transition.
                if(i_Message.Type == GameMessageType.PeerCancelGame && GameState != State.ShowList)
                {
                    ChangeState(State.PeerCancelGame);
                }
                else if(i_Message.Type == GameMessageType.InitGame)
                {
                    // Called on the dispatcher event path, before the main loop sees the message
                    // in PeerInitGame.
                    AcquirePeerInitialization(i_Message.Info);
                }
				else if (i_Message.Type == GameMessageType.Turn)
				{
					// Passes the current state so the derived game can tell whether the turn
					// arrived in PeerTurn or elsewhere.
					AcquirePeerTurn(i_Message.Info, GameState);
                }
            }
            else
            {
                Trace("Wrong dialog number");
            }

        }

		#endregion

		/// <summary>
		/// Starts in Init with no peer and no dialog; the outgoing message, user list and
		/// dispatcher are created later in MainOverride.
		/// </summary>
		public MGameApp() : base ()
		{
			dAPI = null;
			state = State.Init;
			savedState = State.None;
			asyncState = new Queue<Tuple<State, bool>>();
			firstFlag = true;
			FirstTurn = true;
			peer = null;
			dialogID = -1;
			i_Message = o_Message = null;
			iMessageReadyFlag = false;
			m = p = 0;
		}


        // Screen messaging tools
		FontFamily fontFamily = new FontFamily("Arial");

		/// <summary>
		/// Static helper that styles a button from the app's fonts and colours; the caller still
		/// attaches its Pressed handler.
		/// </summary>
		public static Button GameButton(string text, HorizontalAlignment hAlign, VerticalAlignment vAlign, MGameApp self)
		{
			// The side facing the screen edge gets half the margin: with m = 3 a right-aligned
			// button gets left 1.5 and right 3, and a centred one gets 3 on both sides.
			double left = hAlign == HorizontalAlignment.Right ? self.m / 2.0 : self.m;
			double right = hAlign == HorizontalAlignment.Left ? self.m / 2.0 : self.m;
			return new Button
			{
				Margin = new Thickness(left, 0, right, 0),
				Padding = new Thickness(self.p, 0, self.p, 0),
				Height = 3.0 * self.ButtonFontSize,
				Text = text,
				WrapContentH = true,
				HorizontalAlignment = hAlign,
				VerticalAlignment = vAlign,
				SingleLine = true,
				Font = new Font(self.ButtonFontFamily, self.ButtonFontSize),
				Foreground = self.ButtonForeground,
				Background = self.ButtonBackground
			};
		}

		/// <summary>
		/// Every screen is installed through this helper, so the background applies only when
		/// ScreenBackground is set and the content is always replaced.
		/// </summary>
		private void SetBackground(VisualElement content)
		{
			if (ScreenBackground.IsNotNull())
			{
				this.Screen.Background = ScreenBackground;
			}

			this.Screen.Content = content;
		}

		/// <summary>
		/// Builds one vertical block from text1, then line, then text2, for example
		/// ["Unfortunately,"] + name + ["is already playing", "with another partner"].
		/// </summary>
		protected VisualElement MultiStringMessage(string[] text1, string line, string[] text2)
		{
			List<string> strings = new List<string>();

			foreach (string s in text1)
			{
				strings.Add(s);
			}
			strings.Add(line);
			foreach (string s in text2)
			{
				strings.Add(s);
			}
			return MultiStringMessage(strings.ToArray());
		}

		protected VisualElement MultiStringMessage(string line, string[] text)
		{
			List<string> strings = new List<string>();
            
			strings.Add(line);
			foreach (string s in text)
			{
				strings.Add(s);
			}
			return MultiStringMessage(strings.ToArray());
		}
		/// <summary>
		/// Each string becomes its own centred, wrapping TextBlock inside a Cell, stacked
		/// vertically.
		/// </summary>
		protected VisualElement MultiStringMessage(string[] text)
		{
			var result = new StackPanel
			{
				VerticalAlignment = VerticalAlignment.Center,
				Orientation = Orientation.Vertical,
				WrapContentV = true
			};

			foreach (string s in text)
			{
				result.Children.Add
				(
					new Cell
					{
						Content = new TextBlock
						{
							WrapContent = true,
							Foreground = ScreenForeground,
							Font = new Font(ScreenFontFamily, ScreenFontSize),
							HorizontalAlignment = HorizontalAlignment.Center,
							Text = s
						}
					}
				);
			}

			return result;
		}

		/// <summary>
		/// Shared body of ShowWin and ShowLost; the buttons depend on whether the dialog is still
		/// open.
		/// </summary>
		private void ShowWinOrLost(string text)
		{
			Button Yes = GameButton( YesButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );
			Yes.Pressed += ( s, e ) => X_PlayAgain( true );

			Button No = GameButton( NoButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );
			No.Pressed += ( s, e ) => X_PlayAgain( false );

			Button OK = GameButton( OKButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );
			OK.Pressed += (s, e) => ChangeState( State.ShowList, false );

			StackPanel buttonBox;

			// With an open dialog the player may offer a rematch; once the peer has left, only OK
			// back to the list remains.
			if (dialogID != -1)
			{
				buttonBox = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Children = {
						new Cell{ Content = Yes},
						new Cell { Content = No}
					}
				};
			}
			else
			{
				buttonBox = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Children = { 
						new Cell{ Content = OK}
					}
				};
			}

			// Top and bottom margins of PhysicalHeight / 3.5 each leave about 43 percent of the
			// height in the middle: a 700-pixel screen gets 200, 300 and 200.
			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					MultiStringMessage( text, PlayAgainScreenText.Text ),
					buttonBox
				}
			};

			SetBackground(screen );

			// Focus goes to whichever default button was placed in the box.
			Screen.Focus = (dialogID == -1) ? (VisualElement)OK : (VisualElement)Yes;

		}

		/// <summary>
		/// Both the own cancel and the peer cancel screen use this, and its OK always goes to
		/// X_PeerCancelGame, which marks the player Available and returns to the list.
		/// </summary>
		private void ShowPeerOrMeCancelGame(string[] lines)
		{
			VisualElement screenContent = MultiStringMessage(lines);
			// Same rule MainOverride uses for m, computed locally.
			double margin = Screen.IsSmall ? 3 : Screen.NormalFontSize;

			Button OK = GameButton( OKButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );
			OK.Pressed += (s, e) => X_PeerCancelGame();
			screenContent.VerticalAlignment = VerticalAlignment.Center;

			var screen = new StackPanel
			{
				Margin = new Thickness(margin, Screen.PhysicalHeight / 3.5, margin, Screen.PhysicalHeight / 3.5),
				Children =
				{
					screenContent,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						VerticalAlignment = VerticalAlignment.Bottom,
						Children = { new Cell { Content = OK } }
					}
				}
			};

			SetBackground(screen);

			Screen.Focus = OK;

		}


		/// <summary>
		/// Hook that runs after every default is set, so a derived game can replace any setting or
		/// text here.
		/// </summary>
		protected virtual void ConfigureSettingsOverride() { }

		/// <summary>
		/// Runs before ConnectDispatcher, so DispatcherName must be final once
		/// ConfigureSettingsOverride returns.
		/// </summary>
		private void ConfigureSettings()
		{
			Attrs = GameAttrs.None;
			DispatcherName = "NoName";
			FirstTurnMode = TurnOrderMode.Inviter;

			TraceFlag = false;

			// The default text colour depends on the screen's dark or light scheme.
			ScreenForeground = new SolidColorBrush(Screen.ColorScheme == ColorScheme.Dark ?
				Colors.Blue : Colors.LightBlue);

			ScreenFontFamily = new FontFamily("Arial");
			// The cast truncates: a normal font size of 20 gives 14.
			ScreenFontSize = (int)(Screen.NormalFontSize * 0.7);

			ButtonForeground = new SolidColorBrush(Colors.Black);
			ButtonBackground = new SolidColorBrush(Colors.White);

			ButtonFontFamily = new FontFamily("Arial");
			// Adding 0.5 before the cast rounds to nearest: 15 gives 13.5 + 0.5 = 14, and 20 gives
			// 18.
			ButtonFontSize = (int)(Screen.NormalFontSize * 0.9 + 0.5);

			// Each text has a Russian and an English array chosen at display time through
			// LocalizedText.Loc.
			LoginScreenText1 = new LocalizedText(
				new string[2] {"Приветствуем Вас!", "Напомните Ваше имя:"},
				new string[2] {"Hello there!",      "Please log in:"} );

			LoginScreenText2 = new LocalizedText(
					new string[3] { "Впервые здесь?", "Зарегистрируйтесь,", "пожалуйста..."},
					new string[3] { "If you haven't got", "personal account yet,", "please register:" });

			IncorrectLoginScreenText = new LocalizedText(
				new string[3] {"К сожалению,", "не удалось Вас узнать.", "Попробуйте еще раз..."},
                new string[2] {"Login incorrect", "Please try again..." });

			DuplicateLoginScreenText = new LocalizedText(
				new string[1] {"У Вас есть другое имя?.."},
                new string[2] {"Player with such name", "already logged in" });

			RegisterScreenText = new LocalizedText(
				new string[2] {"Добро пожаловать!", "Как к Вам обращаться?"} ,
				new string[1] {"Please enter your name"});

			IncorrectRegisterScreenText = new LocalizedText(
				new string[3] {"К сожалению,","такое имя уже есть.","Введите другое имя:"},
				new string[4] {"Cannot register you.", "Probably such a name", "already exists.", "Enter another name" });

			ExitScreenText = new LocalizedText("Хотите выйти из игры?", "Quit game?");

			PlayAgainScreenText = new LocalizedText("Сыграем еще?", "Play again?");
			GoodByeScreenText = new LocalizedText("До новых встреч!..", "GoodBye!..");
			InterruptGameScreenText = new LocalizedText(
				new string[1] { "Вы прервали игру..." },
				new string[2] { "You've decided", "to interrupt the game.." });

			PeerInterruptGameScreenText = new LocalizedText(
				new string[2] { "Ваш партнер", "решил прервать игру" },
				new string[3] { "You partner", "has decided", "to interrupt the game" });

			NoOtherPlayerScreenText1 = new LocalizedText("Здравствуйте,", "Hello,");
			NoOtherPlayerScreenText2 = new LocalizedText("Других игроков пока нет...", "There are no players yet...");
			ChooseAPartnerScreenText = new LocalizedText("Выберите противника", "Choose a partner");
			WaitingForPartnerScreenText = new LocalizedText("Ждем партнера:", "Waiting for partner:");

			InvitationScreenText = new LocalizedText(
				new string[1] { "приглашает Вас сыграть" },
				new string[2] { "invites you", "to play game"}
				);

			GameOverScreenText = new LocalizedText(
				new string[1] { "Сыграем еще?" },
				new string[2] { "Game over.", "One more time?" });

			PeerRejectInvitationScreenText1 = new LocalizedText("К сожалению,", "Unfortunately,");
			PeerRejectInvitationScreenText2 = new LocalizedText(
				new string[1] { "не готов с Вами играть" },
				new string[2] { "doesn't want", "to play with you"});

			PeerRejectInvitationScreenText3 = new LocalizedText(
				new string[2] { "уже играет", "с другим партнером" },
				new string[2] { "is already playing", "with another partner" });

			YouWinScreenText = new LocalizedText("Вы победили!", "You win!");
			YouLostScreenText = new LocalizedText("Вы проиграли.", "You lost.");
			PeerConfirmationGameOverScreenText = new LocalizedText(
				new string[2] { "Ждем согласия партнера", "сыграть еще раз" },
				new string[2] { "Waiting for partner", "to play again"});

			OKButtonText = new LocalizedText("OK", "OK");
			CancelButtonText = new LocalizedText("Отмена", "Cancel");
			ExitButtonText = new LocalizedText("Выход", "Exit");
			YesButtonText = new LocalizedText("Да", "Yes");
			NoButtonText = new LocalizedText("Нет", "No");
			AcceptButtonText = new LocalizedText("Принять", "Accept");
			DeclineButtonText = new LocalizedText("Отклонить", "Decline");
			RegisterButtonText = new LocalizedText("Регистрация", "Register");
			LastInputName = "";

			// Called last so the derived game's values win over these defaults.
			ConfigureSettingsOverride();
		}

		/// <summary>
		/// The setter is the only place firstFlag is re-armed and DropSubState is called, so each
		/// change runs these side effects once and reassigning the same state does nothing.
		/// </summary>
		private State GameState
		{
			get { return state; }
			set
			{
				if (value != state)
				{
					firstFlag = true;
					DropSubState(value);
					// Records the state being left; the exit dialog, PeerInitGame and the list use
					// it to see where play came from.
					savedState = state;
					state = value;
					// Entering the list forgets the previous partner and forces a fresh query of
					// online users.
					if (value == State.ShowList)
					{
						peer = null;

						userList.Invalidate();
						// Asks the base class to call OnTimer after 5000 ms.
						Schedule(5000, OnTimer);
					}
				}
			}
		}


		/// <summary>
		/// Immediate transition used inside the main loop; with waiting false the next pass runs
		/// the new state without awaiting Wait().
		/// </summary>
		private void ChangeState(State gameState, bool waiting)
		{
			GameState = gameState;
			waitingFlag = waiting;
		}
		/// <summary>
		/// Deferred transition used by events and handlers; the loop applies one entry per pass,
		/// after the current state's code and any wait.
		/// </summary>
		private void ChangeState(State gameState)
		{
			asyncState.Enqueue(new Tuple<State, bool>(gameState, waitingFlag));
		}

		/// <summary>
		/// TurnOrderMode.None leaves FirstTurn unchanged.
		/// </summary>
		private void CalculateFirstTurn()
		{
			switch (FirstTurnMode)
			{
				case TurnOrderMode.Inviter:
					FirstTurn = true;
					break;
				case TurnOrderMode.Invitee:
					FirstTurn = false;
					break;
				// Next(0, 2) returns 0 or 1, so each side is equally likely to move first.
				case TurnOrderMode.Random:
					FirstTurn = randomGen.Next(0, 2) == 0;
					break;
			}
		}

		/// <summary>
		/// Creates the dispatcher client and the user-list cache and subscribes every dispatcher
		/// handler; must run before anything reads dAPI or userList.
		/// </summary>
		protected void ConnectDispatcher(string dispatcherName)
		{
			dAPI = new DispatcherAPI(this, dispatcherName);
			userList = new UserList(dAPI, this); //Cache user list. Query the dispatcher only when it is invalid

			dAPI.DialogInvite += new DialogInviteEvent(dAPI_DialogInvite);
			dAPI.DialogUserAdd += new DialogUserEvent(dAPI_InvitationAccepted);
			dAPI.DialogUserRemove += new DialogUserEvent(dAPI_RemovedFromDialog);
			dAPI.DialogRemove += new DialogEvent(dAPI_DialogRemove);
			dAPI.DialogReject += new DialogInviteEvent(dAPI_RejectInvitation);
			dAPI.MessageRecieve += new MessageEvent(dAPI_MessageRecieve);
		}

		/// <summary>
		/// Logs user name, current state and savedState when TraceFlag is set; dAPI.UserName is
		/// read, so it works only after ConnectDispatcher.
		/// </summary>
		protected void Trace()
		{
			if (TraceFlag)
				base.Trace(dAPI.UserName + " : <" + GameState.ToString() + " , " + savedState.ToString() + "> ");
		}

		protected void Trace(string txt)
		{
			if (TraceFlag)
				base.Trace(dAPI.UserName + " : " + txt);

		}

		/// <summary>
		/// True only on the first check after a state change, letting a state draw its screen once
		/// instead of on every pass.
		/// </summary>
		private bool FirstRun()
		{
			if (firstFlag)
			{
				firstFlag = false;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Clears waitingFlag so the next pass runs without awaiting Wait().
		/// </summary>
		private void NoWait()
		{
			waitingFlag = false;
		}


		/// <summary>
		/// Returns true only while the list is shown.
		/// </summary>
		private bool OnTimer()
		{
			if (GameState == State.ShowList)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Leaves the state once the peer's InitGame message is in the buffer, moving to whichever
		/// side has the first turn.
		/// </summary>
		private void WaitForPeerInitGame()
		{
			if (PeerMessageReady && PeerMessage.Type == GameMessageType.InitGame)
			{
				ChangeState(FirstTurn ? State.MyTurn : State.PeerTurn, false);
				EndPeerMessageProcessing();
			}
			else if (savedState == State.TryExit)
			{
				ChangeState(State.InitGame, false);
				RestoreSubState();
			}
		}

		/// <summary>
		/// Finishes a checked turn: CheckMyTurn goes to the first target, CheckPeerTurn clears the
		/// peer's message and goes to the second, and other states are left alone.
		/// </summary>
		private void TurnDone(State stateIfMyTurn, State stateIfPeerTurn)
		{
			if (GameState == State.CheckMyTurn)
			{
				ChangeState(stateIfMyTurn, false);
			}
			else if (GameState == State.CheckPeerTurn)
			{
				EndPeerMessageProcessing();
				ChangeState(stateIfPeerTurn, false);
			}
		}

		/// <summary>
		/// Setup order matters: sizes before settings, settings before connecting (DispatcherName),
		/// and the outgoing message before any send.
		/// </summary>
		protected sealed override async Task MainOverride()
		{
			Screen.Init();

			m = Screen.IsSmall ? 3 : Screen.NormalFontSize;
			p = Screen.IsSmall ? 1 : Screen.NormalFontSize;

			ConfigureSettings();
			
			InitValues(); //Client sides game state variables

			ConnectDispatcher(DispatcherName);

			// The only assignment that takes effect, since the MyMessage setter ignores later
			// ones.
			MyMessage = new GameMsg();

			while (true)
			{
				// Idling on the list would log every pass, so tracing is skipped once both current
				// and saved state are ShowList.
				if (GameState != State.ShowList || savedState != State.ShowList)
					Trace();

				switch (GameState)
				{
					case State.Init:
						ShowSplashScreen();
						break;
					case State.AutoPlay:
						AutoPlay();
						break;
					case State.Login:
					case State.LoginIncorrect:
						// Short-circuit evaluation means the nameless dAPI.Login() is tried only
						// when arriving straight from Init; any other route shows the login form.
						if (state == State.Login && savedState == State.Init && dAPI.Login())
						{
							dAPI.UpdateUserInfo(PlayerStatus.Available);
							ChangeState(State.ShowList, false);
						}
						else
						{
							ShowLogin(state);
						}
						break;
					case State.Register:
					case State.RegisterIncorrect:
						ShowRegister(state);
						break;
					case State.ShowList:
						if (savedState == State.Login || savedState == State.LoginIncorrect)
						{
							dAPI.UpdateUserInfo(PlayerStatus.Available); //Notify a dialog queue (processor) version of dispatcher that i'm not participaiting any dialog
						}

						// Marks the list as settled, so coming back to this case skips the status
						// update above.
						savedState = State.ShowList;

						// When the cache is invalid, List queries and redraws; otherwise
						// ListChanged queries and redraws only on a difference.
						if (userList.Invalid || userList.ListChanged())
						{
							ShowUserList(userList.List);
						}

						// peer becomes non-null once the player clicks a name, since entering
						// ShowList cleared it.
						if (peer.IsNotNull())
						{
							peerInfo = peer.Info;

							// A peer whose Info is not a PlayerStatus is treated as Available; a
							// peer known to be InGame or Disconnected is refused without
							// contacting the dispatcher.
							if (!(peerInfo is PlayerStatus?) ||
								(PlayerStatus?)peerInfo == PlayerStatus.Available)
							{
								CalculateFirstTurn();

								// The chosen first-turn flag travels with the invitation so the
								// invitee can take the opposite turn.
								dialogID = dAPI.InviteUser(peer.UserName, FirstTurn);
								
								// An id of -1 means the invitation could not be created, which is
								// reported as a rejection.
								if (dialogID != -1)
									ChangeState(State.AwaitingPeerInvitationResponse, false);
								else
									ChangeState(State.InvitationRejected, false);
							}
							else
							{
								ChangeState(State.InvitationRejected, false);
							}
						}

						break;
					case State.AwaitingPeerInvitationResponse:
						// Runs once per entry: marks the player busy so others see them as InGame,
						// then draws the waiting screen.
						if (FirstRun())
						{
							this.dAPI.UpdateUserInfo(PlayerStatus.InGame);
							ShowAwaitingPeerInvitationResponse();
						}
						break;
					case State.InvitationReceived:
						// The status update and invitation screen repeat on each pass while this
						// state lasts.
						if (peer.IsNotNull())
						{
							this.dAPI.UpdateUserInfo(PlayerStatus.InGame);
							ShowInvitation(peer);
						}
						break;
					case State.InvitationRejected:
						ShowRejectedInvitation(peer);

						break;
					case State.InitGame:
						// Without GameInitRequired no init data is exchanged and play starts at
						// once; with it the derived InitGame is expected to call X_InitGame.
						if ((Attrs & GameAttrs.GameInitRequired) == GameAttrs.GameInitRequired)
						{
							InitGame();
						}
						else
						{
							ChangeState(FirstTurn ? State.MyTurn : State.PeerTurn, false);
						}
						break;
					case State.PeerInitGame:
						// Without the attribute this state only waits until something else changes
						// it.
						if ((Attrs & GameAttrs.GameInitRequired) == GameAttrs.GameInitRequired)
						{
							WaitForPeerInitGame();
						}
						break;
					case State.MyTurn:
					case State.CheckMyTurn:
					case State.MyTurnDone:
						MakeMyTurn(GameState);
						break;
					case State.PeerTurn:
					case State.CheckPeerTurn:
					case State.PeerTurnDone:
						ShowPeerTurn(GameState);
						break;
					// The winner moves first in a rematch; the state changes immediately so the
					// next pass waits for the peer's request.
					case State.Won:
						ShowWin();

						FirstTurn = true;
                        ChangeState(State.AwaitingNewGameInvitation, false);
						break;
					case State.Lost:
						ShowLost();

                        // If the peer already left the dialog, the loser stays in Lost on its
                        // OK-only screen.
                        if (dialogID != -1)
                        {
							FirstTurn = false;
                            ChangeState(State.AwaitingNewGameInvitation, false);
                        }
						break;
					case State.AwaitingNewGameInvitation:
						// A NewGameRequest opens the invitation screen in its game-over wording;
						// any message is consumed so it cannot be seen twice.
						if (PeerMessageReady)
						{
							if (PeerMessage.Type == GameMessageType.NewGameRequest)
							{
								ShowInvitation(peer);
							}
							EndPeerMessageProcessing();
						}
						break;
					case State.AwaitingNewGameConfirmation:
						// The waiting screen is drawn on entry, and only later passes look at the
						// buffer for the peer's confirmation.
						if (FirstRun())
						{
							ShowAwaitingNewGameConfirmation();
						}
						else if (PeerMessageReady)
						{
							if (PeerMessage.Type == GameMessageType.NewGameRequestConfirmed)
							{
								ChangeState(State.InitGame, false);
							}
							EndPeerMessageProcessing();
						}
						break;
					case State.PeerCancelGame:
						peerInfo = PlayerStatus.Available; //To force to become different from current
						ShowPeerCancelGame();
						break;
					case State.TryExit:
						// Exit prompts from the login, register or list screens lead back to
						// Login, while prompts during a game lead to CancelGame.
						if(savedState == State.Login 
							|| savedState == State.LoginIncorrect
							|| savedState == State.Register
							|| savedState == State.RegisterIncorrect
							|| savedState == State.ShowList
							)
						{ 
							ShowExit(State.Login);
						}
						else
						{ 
							ShowExit(State.CancelGame);
						}
						break;
					case State.CancelGame:
						// Tells the peer the game is cancelled, using the reusable outgoing
						// message, then shows the local cancel screen.
						MyMessage.Type = GameMessageType.PeerCancelGame;
						SendMessage();
						ShowCancelGame();
						break;
					case State.Exit:
						// Draws the farewell text and flushes graphics before logging off; the 500
						// ms pause comes before MainOverride returns and the loop ends.
						ShowByeScreen() ;
						FlushGraphics();
						dAPI.Logoff();
						System.Threading.Thread.Sleep(500);
						return;
				}

				// Awaits the base class's Wait() only when the state asked for it.
				if (waitingFlag)
					await Wait();

				// Applies one queued transition per pass; an entry queued while waiting usually
				// carries waitingFlag true, so its state runs once and then waits again.
				if(asyncState.Count > 0)
				{ 
					var prev = asyncState.Dequeue();					
					GameState = prev.Item1;
					waitingFlag = prev.Item2;
				}
				else
				{
					// With nothing queued, the next pass awaits Wait() before running the state
					// again.
					waitingFlag = true;
				}
			}

		}


		#region Interface subroutins

		protected virtual void InitValues() { }

		/// <summary>
		/// Two nulls match; otherwise both values are cast to PlayerStatus?, so any two non-status
		/// objects also compare equal because each cast yields null.
		/// </summary>
		public virtual bool CompareInfo(object o1, object o2)
		{
			if (o1 == null && o2 == null) return true;

			PlayerStatus? s1 = o1 as PlayerStatus?;
			PlayerStatus? s2 = o2 as PlayerStatus?;

			return s1 == s2;
		}

		/// <summary>
		/// Called by the GameState setter with the state being entered and by X_ShowExit;
		/// RestoreSubState runs when initialization resumes after a declined exit.
		/// </summary>
		protected virtual void DropSubState(State state) { }
		protected virtual void RestoreSubState() { }

		/// <summary>
		/// Called by X_InitGame and X_Turn after the message type is set and before sending, so a
		/// derived game can fill MyMessage.Info.
		/// </summary>
		protected virtual void SendInitData() { }
		protected virtual void SendTurn() { }

		#endregion


		#region Showing screens

		/// <summary>
		/// The default skips any splash and moves to Login without waiting.
		/// </summary>
		protected virtual void ShowSplashScreen()
		{
			ChangeState(State.Login, false);
		}
		protected virtual void ShowAutoPlayMenu() { }
		protected virtual void AutoPlay() { }

		/// <summary>
		/// The state argument is captured by both button handlers so X_ShowExit knows where a
		/// confirmed exit leads.
		/// </summary>
		protected virtual void ShowExit(State state)
		{
			Button Yes = GameButton( YesButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Center, this );
			Yes.Pressed += (s, e) => X_ShowExit(true, state);
			Button No = GameButton( NoButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Center, this );
			No.Pressed += (s, e) => X_ShowExit(false, state);

			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					MultiStringMessage( ExitScreenText.Text ),
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						HorizontalAlignment = HorizontalAlignment.Center,
						Children =
						{
							new Cell{ Content = Yes},
							new Cell { Content = No}
						}
					}
				}
			};

			SetBackground(screen);

			// No is focused by default, so a stray confirm keeps the player where they were.
			Screen.Focus = No;

		}

		/// <summary>
		/// Text-only farewell screen used on the Exit path.
		/// </summary>
		protected void ShowByeScreen()
		{
			TextBlock bye = new TextBlock
			{
				Font = new Font(ScreenFontFamily, ScreenFontSize),
				Foreground = ScreenForeground,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Text = GoodByeScreenText.Line
			};

			SetBackground(bye);
		}

		protected virtual void ShowCancelGame()
		{
			ShowPeerOrMeCancelGame(InterruptGameScreenText.Text);
		}

		/// <summary>
		/// In Login the screen is drawn once per entry; in LoginIncorrect it is redrawn each pass
		/// so the error text X_Login put into loginTextLines1 shows up.
		/// </summary>
		protected virtual void ShowLogin(State state)
		{
			if (state == State.Login && !FirstRun())
			{
				return;
			}

			if (state == State.Login)
			{
				loginTextLines1 = MultiStringMessage(LoginScreenText1.Text);
			}
			// Drawn again, the error text from X_Login leaves the screen it was on before.
			StackPanel loginParent = loginTextLines1.Parent as StackPanel;
			if (loginParent != null)
			{
				loginParent.Children.Remove(loginTextLines1);
			}
			loginTextLines2 = MultiStringMessage(LoginScreenText2.Text);

			// Overwriting savedState means later Login passes no longer come from Init, so the
			// automatic login is not retried.
			savedState = GameState;

			Input loginInput = new Input
			{
				Height = 3.0 * ButtonFontSize,
				Font = new Font(ButtonFontFamily, ButtonFontSize),
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0, m, 2, m),
				Text = LastInputName
			};
			Button okButton = new Button
			{
				Margin = new Thickness(2, m, 0, m),
				Padding = new Thickness(p, 0, p, 0),
				Height = 3.0 * ButtonFontSize + 2,
				Text = OKButtonText.Line,
				WrapContentH = true,
				SingleLine = true,
				VerticalAlignment = VerticalAlignment.Center,
				Font = new Font(ButtonFontFamily, ButtonFontSize),
				Foreground = ButtonForeground,
				Background = ButtonBackground
			};


			Button registerButton = GameButton( RegisterButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );
			registerButton.Margin = new Thickness(2 * m);

			// Both handlers store the typed text first so the name survives the next redraw.
			okButton.Pressed += (s, e) => { LastInputName = loginInput.Text; X_Login(loginInput.Text); };

			registerButton.Pressed += (s, e) => { LastInputName = loginInput.Text; X_GoRegister(); };

			var screen = new StackPanel
			{
				Margin = new Thickness(m, 2.5*m, m, 3.5*m),
				Children =
				{
					loginTextLines1,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { loginInput, okButton }
					},
					loginTextLines2,
					registerButton
				}
			};

			SetBackground(screen);

			Screen.Focus = loginInput;
		}

		protected virtual void ShowRegister(State state)
		{
			// Same rule as ShowLogin: Register draws once per entry, while RegisterIncorrect
			// redraws with the error text.
			if (state == State.Register && !FirstRun())
			{
				return;
			}

			VisualElement reqText = state == State.Register ? MultiStringMessage(RegisterScreenText.Text) : MultiStringMessage(IncorrectRegisterScreenText.Text);

			Input loginInput = new Input
			{
				Height = 3.0 * ButtonFontSize,
				Font = new Font(ButtonFontFamily, ButtonFontSize),
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0, m, 2, m),
				Text = LastInputName
			};
			Button okButton = new Button
			{
				Margin = new Thickness(2, m, 0, m),
				Padding = new Thickness(p, 0, p, 0),
				Height = 3.0 * ButtonFontSize + 2,
				Text = OKButtonText.Line,
				WrapContentH = true,
				SingleLine = true,
				VerticalAlignment = VerticalAlignment.Center,
				Font = new Font(ButtonFontFamily, ButtonFontSize),
				Foreground = ButtonForeground,
				Background = ButtonBackground
			};

			Button exitButton = GameButton( ExitButtonText.Line, HorizontalAlignment.Right, VerticalAlignment.Center, this );

			okButton.Pressed +=(s, e) => { LastInputName = loginInput.Text; X_Register(loginInput.Text); };
			exitButton.Pressed +=(s, e) => { LastInputName = loginInput.Text; X_Cancel(); };

			var screen = new StackPanel
			{
				Margin = new Thickness(m, 2.5*m, m, 3.5*m),
				Children =
				{
					reqText,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { loginInput, okButton }
					},
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { new Cell { Content = exitButton } }
					}
				}
			};

			SetBackground(screen);

			Screen.Focus = loginInput;
		}

		/// <summary>
		/// Shows a greeting when nobody else is online, otherwise a clickable list whose click sets
		/// peer for the main loop.
		/// </summary>
		protected virtual void ShowUserList(List<UserInfo> userList)
		{
			Button exitButton = GameButton( ExitButtonText.Line, HorizontalAlignment.Right, VerticalAlignment.Bottom, this );

			StackPanel funcButtons = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				VerticalAlignment = VerticalAlignment.Bottom,
				Children = { new Cell { Content = exitButton } }
			};

			exitButton.Pressed += (s, e) => X_Cancel();

			if (userList.Count == 0)
			{
				funcButtons.WrapContentV = false;

				var screen0 = new StackPanel
				{
					Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
					Children =
					{
						MultiStringMessage(NoOtherPlayerScreenText1.Text, dAPI.UserName + "!", NoOtherPlayerScreenText2.Text ),
						funcButtons
					}
				};

				SetBackground(screen0);

				Screen.Focus = exitButton;

			}
			else
			{
				ListBox list = new ListBox
				{
					Clickable = true,
					Separator = true,
					Margin = new Thickness(0, 2.0 * ScreenFontSize, 0, 0)
				};

				foreach (UserInfo info in userList)
				{
					PlayerStatus? userStatus = info.Info as PlayerStatus?;
					string peerName = info.UserName;

					// Busy and disconnected players are marked in the list: Bob in a game shows as
					// "[Bob]", a disconnected Bob as "<Bob>".
					if (userStatus == PlayerStatus.InGame)
					{
						peerName = "[" + peerName + "]";
					}
					else if (userStatus == PlayerStatus.Disconnected)
					{
						peerName = "<" + peerName + ">";
					}

					list.Append(new TextBlock
					{
						Font = new Font(ScreenFontFamily, Screen.NormalFontSize),
						Foreground = ScreenForeground,
						Padding = new Thickness(m),
						Text = peerName
					});
				}
				// The ListBox focus index is one higher than the matching position in userList,
				// hence the subtraction.
				list.Clicked += (s, e) =>
				{
					peer = userList[list.Focus - 1];
				};

				funcButtons.WrapContentV = true;

				var screen = new StackPanel
				{
					Margin = new Thickness(m, 2.5*m, m, m),
					Children =
					{
						MultiStringMessage(new string[] {dAPI.UserName + ",", ChooseAPartnerScreenText.Line} ),
						list,
						funcButtons
					}
				};

				SetBackground(screen);
			}
		}

		/// <summary>
		/// Cancel goes through the exit prompt; confirming it while savedState is
		/// AwaitingPeerInvitationResponse removes the pending dialog.
		/// </summary>
		protected virtual void ShowAwaitingPeerInvitationResponse()
		{
			Button cancelButton = GameButton( CancelButtonText.Line, HorizontalAlignment.Right, VerticalAlignment.Bottom, this );

			cancelButton.Pressed += ( s, e ) => X_Cancel();

			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					MultiStringMessage(new string[] {WaitingForPartnerScreenText.Line, peer.UserName}),
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { new Cell { Content = cancelButton } }
					}
				}
			};

			SetBackground(screen);

			Screen.Focus = cancelButton;
		}

		/// <summary>
		/// Shared by a fresh invitation and a rematch offer; the current state picks the text, and
		/// both use the same accept and decline handlers.
		/// </summary>
		protected virtual void ShowInvitation(UserInfo inviter)
		{
			Button acceptButton = GameButton( AcceptButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );

			acceptButton.Pressed += ( s, e ) => X_AcceptInvitation();

			Button declineButton = GameButton( DeclineButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );

			declineButton.Pressed += ( s, e ) => X_RejectInvitation();

			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					(GameState == State.InvitationReceived) ? 
					MultiStringMessage(inviter.UserName, InvitationScreenText.Text) : 
					MultiStringMessage(GameOverScreenText.Text),
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						HorizontalAlignment = HorizontalAlignment.Center,
						WrapContentH = true,
						Children =
						{
							new Cell { Content = acceptButton },
							new Cell { Content = declineButton }
						}
					}
				}
			};

			SetBackground(screen);

			Screen.Focus = acceptButton;
		}



		/// <summary>
		/// Uses the peerInfo snapshot rather than invitee.Info, so the text reflects the status
		/// seen when the invite was attempted.
		/// </summary>
		protected virtual void ShowRejectedInvitation(UserInfo invitee)
		{
			Object info = peerInfo;

			VisualElement screenContent =
				(peerInfo is PlayerStatus? && (PlayerStatus?)info == PlayerStatus.InGame) ?
				MultiStringMessage(PeerRejectInvitationScreenText1.Text, invitee.UserName, PeerRejectInvitationScreenText3.Text) :
				MultiStringMessage(PeerRejectInvitationScreenText1.Text, invitee.UserName,PeerRejectInvitationScreenText2.Text);

			Button okButton = GameButton( OKButtonText.Line, HorizontalAlignment.Center, VerticalAlignment.Bottom, this );

			okButton.Pressed += ( s, e ) => X_ShowRejectedInvitation();

			screenContent.VerticalAlignment = VerticalAlignment.Center;

			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					screenContent,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						Children = { new Cell { Content = okButton } }
					}
				}
			};

			SetBackground(screen);

		}

		/// <summary>
		/// Runs on each pass through InitGame while GameInitRequired is set.
		/// </summary>
		protected virtual void InitGame() { }

		/// <summary>
		/// Runs on the dispatcher event path when an InitGame message arrives, before the main loop
		/// looks at the buffer.
		/// </summary>
		protected virtual void AcquirePeerInitialization(object info) { }

		/// <summary>
		/// Runs on every main-loop pass in MyTurn, CheckMyTurn and MyTurnDone, with the current one
		/// of these states.
		/// </summary>
		protected virtual void MakeMyTurn(State state) { }

		protected virtual void AcquirePeerTurn(object info, State globalState) { }

		/// <summary>
		/// Runs on every main-loop pass in PeerTurn, CheckPeerTurn and PeerTurnDone, with the
		/// current one of these states.
		/// </summary>
		protected virtual void ShowPeerTurn(State state) { }

		protected virtual void ShowWin()
		{
			ShowWinOrLost(YouWinScreenText.Line);
		}

		protected virtual void ShowLost()
		{
			Trace("ShowLost");

			ShowWinOrLost(YouLostScreenText.Line);
		}

		/// <summary>
		/// Cancel goes through the exit prompt; the confirmation itself is picked up by the
		/// AwaitingNewGameConfirmation case.
		/// </summary>
		protected virtual void ShowAwaitingNewGameConfirmation()
		{
			Button cancelButton = GameButton( CancelButtonText.Line, HorizontalAlignment.Right, VerticalAlignment.Bottom, this );
			cancelButton.Pressed += ( s, e ) => X_Cancel();

			var screen = new StackPanel
			{
				Margin = new Thickness(m, Screen.PhysicalHeight / 3.5, m, Screen.PhysicalHeight / 3.5),
				Children =
				{
					MultiStringMessage(PeerConfirmationGameOverScreenText.Text) ,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						VerticalAlignment = VerticalAlignment.Bottom,
						Children = { new Cell { Content = cancelButton } }
					}
				}
			};

			SetBackground(screen);
		}

		protected virtual void ShowPeerCancelGame()
		{
			ShowPeerOrMeCancelGame(PeerInterruptGameScreenText.Text);
		}

		#endregion

		/// <summary>
		/// Login text blocks kept between redraws so an error message set by X_Login can take the
		/// place of the greeting.
		/// </summary>
		private VisualElement loginTextLines1;
		private VisualElement loginTextLines2;

		#region Reaction on events

		/// <summary>
		/// Sets the state directly instead of queueing, and only while still in Init.
		/// </summary>
		protected void X_Splash()
		{
			if(GameState == State.Init)
			{
				GameState = State.Login;
			}
		}

		/// <summary>
		/// Every cancel and exit button ends here; the GameState setter records the current state
		/// as savedState so the prompt can return to it.
		/// </summary>
		protected void X_Cancel()
		{
			ChangeState(State.TryExit);
		}

		/// <summary>
		/// A confirmed exit logs off from the list or withdraws a pending invitation before moving
		/// on; declining queues savedState, the state before TryExit.
		/// </summary>
		protected void X_ShowExit(bool exit, State state)
		{
			if (exit)
			{
				if (dAPI.UserId != -1 && savedState == State.ShowList)
				{
					dAPI.Logoff();
				}
				else if (savedState == State.AwaitingPeerInvitationResponse)
				{
					dAPI.RemoveDialog(dialogID);
				}

				// Lets the derived game drop its sub-state before the exit target is queued.
				DropSubState(GameState);
				ChangeState(state);

			}
			else
			{
				ChangeState(savedState);
			}
		}

		protected void X_ChooseAutoPlay(bool auto)
		{
			if (auto)
				ChangeState(State.AutoPlay);
			else
				ChangeState(State.Login);
		}
		protected void X_AutoPlay()
		{
			ChangeState(State.Init);
		}

		/// <summary>
		/// Blank or whitespace-only names do nothing; success clears the remembered name, marks the
		/// player Available and queues the list.
		/// </summary>
		protected void X_Login(string nickName)
		{
			if (nickName.Trim().Length > 0)
			{
				if (dAPI.Login(nickName))
				{
					LastInputName = "";
					dAPI.UpdateUserInfo(PlayerStatus.Available);
					ChangeState(State.ShowList);

				}
				else
				{
					// The state change is only queued, so replacing loginTextLines1 below happens
					// before the LoginIncorrect screen is built.
					ChangeState(State.LoginIncorrect);

					// A duplicate login gets its own message; in Russian the trimmed name is
					// prepended as an extra line.
					if (dAPI._lastError.ErrorType == ErrorType.UserIsAlreadyActive)
					{
						if (LocalizedText.Loc == Locale.Russian)
						{
							loginTextLines1 = MultiStringMessage(nickName.Trim() + " уже есть!", DuplicateLoginScreenText.Text);
						}
						else
						{
							loginTextLines1 = MultiStringMessage(DuplicateLoginScreenText.Text);
						}
					}
					else
					{
						loginTextLines1 = MultiStringMessage(IncorrectLoginScreenText.Text);
					}
				}
			}
		}

		protected void X_GoRegister()
		{
			ChangeState(State.Register);
		}

		/// <summary>
		/// The name is trimmed before registration, and a failed attempt shows the register screen
		/// again with its error text.
		/// </summary>
		protected void X_Register(string nickName)
		{
			if (nickName.Trim().Length > 0)
			{
				if (dAPI.Register(nickName.Trim(), null))
				{
					ChangeState(State.ShowList);
					dAPI.UpdateUserInfo(PlayerStatus.Available);
					LastInputName = "";
				}
				else
				{
					ChangeState(State.RegisterIncorrect);
				}
			}
		}

		/// <summary>
		/// Accepting a first invitation joins the dialog, and a failed join is shown as the peer
		/// cancelling; accepting a rematch queues InitGame and confirms to the peer.
		/// </summary>
		protected void X_AcceptInvitation()
		{
			if (GameState == State.InvitationReceived)
			{
				if (dAPI.JoinDialog(dialogID))
				{
					ChangeState(State.InitGame);
				}
				else
				{
					ChangeState(State.PeerCancelGame);
				}
			}
			else if (GameState == State.AwaitingNewGameInvitation)
			{
				ChangeState(State.InitGame);

				MyMessage.Type = GameMessageType.NewGameRequestConfirmed;
				SendMessage();
			}
		}

		/// <summary>
		/// Rejects the open dialog, resets the status snapshot and own status to Available, and
		/// returns to the list.
		/// </summary>
		protected void X_RejectInvitation()
		{
			dAPI.RejectInvitation(dialogID, peer.UserId, null);
			peerInfo = PlayerStatus.Available;
			dAPI.UpdateUserInfo(PlayerStatus.Available);

			ChangeState(State.ShowList);
		}

		protected void X_ShowRejectedInvitation()
		{
			dAPI.UpdateUserInfo(PlayerStatus.Available);
			ChangeState(State.ShowList);
		}

		/// <summary>
		/// Called by the derived game from InitGame: marks the message InitGame, lets SendInitData
		/// fill it, sends it, then waits for the peer's init.
		/// </summary>
		protected void X_InitGame()
		{
			MyMessage.Type = GameMessageType.InitGame;

			SendInitData();
			SendMessage();
			ChangeState(State.PeerInitGame, false);
		}

		/// <summary>
		/// From MyTurn the turn is filled by SendTurn and sent before checking; from PeerTurn only
		/// the check state is entered, since the peer's move is already in the buffer.
		/// </summary>
		protected void X_Turn()
		{
			if (GameState == State.MyTurn)
			{
				MyMessage.Type = GameMessageType.Turn;

				SendTurn();
				SendMessage();
				ChangeState(State.CheckMyTurn, false);
			}
			else if (GameState == State.PeerTurn)
			{
				ChangeState(State.CheckPeerTurn, false);
			}
		}

		/// <summary>
		/// With InstantTurnFlip a checked turn passes straight to the other side; otherwise it
		/// steps through MyTurnDone or PeerTurnDone, one call per step.
		/// </summary>
		protected void X_FlipTurn()
		{
			if ((Attrs & GameAttrs.InstantTurnFlip) != 0)
			{
				TurnDone(State.PeerTurn, State.MyTurn);
				return;
			}

			// In any other state nextState stays the current one, and the call below only clears
			// waitingFlag.
			State nextState = GameState;
			switch (GameState)
			{
				case State.CheckMyTurn:
					nextState = State.MyTurnDone;
					break;
				case State.MyTurnDone:
					nextState = State.PeerTurn;
					break;
				case State.CheckPeerTurn:
					// The peer's turn message is consumed at this step so the next incoming
					// message can be recognised.
					EndPeerMessageProcessing();
					nextState = State.PeerTurnDone;
					break;
				case State.PeerTurnDone:
					nextState = State.MyTurn;
					break;
			}

			ChangeState(nextState, false);
		}

		/// <summary>
		/// Keeps the same side on move after a checked turn, for example an extra move.
		/// </summary>
		protected void X_RepeatTurn()
		{
			TurnDone(State.MyTurn, State.PeerTurn);
		}
		/// <summary>
		/// X_Won and X_Lost end the game from either check state.
		/// </summary>
		protected void X_Won()
		{
			TurnDone(State.Won, State.Won);
		}
		protected void X_Lost()
		{
			TurnDone(State.Lost, State.Lost);
		}

		/// <summary>
		/// Ignored while a peer message is still unprocessed; yes offers a rematch, no cancels and
		/// leaves the dialog.
		/// </summary>
		protected void X_PlayAgain(bool again)
		{
			if (!PeerMessageReady)
			{
				if (again)
				{
					MyMessage.Type = GameMessageType.NewGameRequest;
					SendMessage();

					ChangeState(State.AwaitingNewGameConfirmation, false);
				}
				else
				{
					MyMessage.Type = GameMessageType.CancelGame;
					SendMessage();

					// The state is set before leaving the dialog so entering ShowList clears peer
					// at once; dialogID is reset only after RemoveFromDialog has used it.
					ChangeState(State.ShowList, false);

					dAPI.RemoveFromDialog(dialogID);
					dAPI.UpdateUserInfo(PlayerStatus.Available);
					dialogID = -1;
				}
			}

		}

		/// <summary>
		/// Shared OK handler of both cancel screens: marks the player Available and returns to the
		/// list immediately.
		/// </summary>
		protected void X_PeerCancelGame()
		{
			//Update status
			dAPI.UpdateUserInfo(PlayerStatus.Available);
			ChangeState(State.ShowList, false);
		}
		#endregion


	}
}
