/*
 * Plays one scripted session with three TestClients inside the GameRun fixture's constructor and
 * keeps each screen reached under the name of its step. GameTests then only look up those screens
 * and check texts on them. Each step acts on a player's last screen and reads frames until one
 * shows all the expected texts, within 30 seconds. An exception during play is stored rather than
 * thrown, so the fixture still builds, and every test that asks for a step never reached reports
 * that exception along with the engine output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ObdeNix;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// ConsoleServer with GameTemplate.dll and the test game (a subclass of MGameApp that makes the
    /// moves, which the base leaves to subclasses) in the sandbox "demo" and the three services in
    /// Library. The stand-in gets the login screen; three test clients then play through the
    /// game's own screens (texts in Russian, the template's default): "cid" on the template meets
    /// the error paths and goes offline, "ann" and "bob" on the test game register, invite,
    /// decline, accept, play twice and log off. Each screen is kept under the name of its step.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// Filled by Step in play order; a step name used twice keeps the last screen.
        /// </summary>
        private readonly Dictionary<string, byte[]> _screens = new Dictionary<string, byte[]>();
        /// <summary>
        /// Kept only so that Dispose can close every client, including one whose step failed.
        /// </summary>
        private readonly List<Player> _players = new List<Player>();
        /// <summary>
        /// Null when play finished; otherwise it holds the exception text that Screen reports.
        /// </summary>
        private readonly string _failure;

        internal EngineRun Run { get; } = new EngineRun("demo", new[] { "GameTemplate.dll", "Pelredex.GameTestApp.dll" },
            new[] { "DBService.dll", "protobuf-net.dll", "Authentification.dll", "DispatcherService.dll" });

        public GameRun()
        {
            try
            {
                // Exceptions are caught so xUnit still gets a fixture, and tests whose steps were
                // reached can still pass.
                Play();
            }
            catch (Exception e)
            {
                _failure = e.ToString();
            }
        }

        private void Play()
        {
            Run.WaitFor("KCmdScreen", 120);
            // template is the GameTemplate app and game is the test game; cid plays on the
            // template, while ann and bob play on the game.
            uint template = Run.AppId("Game Template"), game = Run.AppId("Count To Three");

            var ann = Open("ann", game);
            Press(ann, 1, "ann register", "Как к Вам обращаться?");
            Enter(ann, "ann", "ann alone", "ann!", "Других игроков пока нет...");

            // cid meets each refusal in turn: a name never registered, a name already logged in on
            // ann's client, and a name taken at registration.
            var cid = Open("cid", template);
            Enter(cid, "nobody", "unknown name", "не удалось Вас узнать.");
            Enter(cid, "ann", "name logged in", "ann уже есть!");
            Press(cid, 1, "cid register", "Как к Вам обращаться?");
            Enter(cid, "ann", "name taken", "такое имя уже есть.");
            Enter(cid, "cid", "cid list", "Выберите противника", "ann");
            // The list is read again every 5 seconds: cid goes offline right after ann's list
            // shows cid, and ann picks cid before the next reading.
            Expect(ann, "ann sees cid", "cid");
            // cid presses exit and then confirms, so cid is offline when ann's invitation goes
            // out.
            Press(cid, 0, "cid exit", "Хотите выйти из игры?");
            Press(cid, 0, "cid logged off", "Напомните Ваше имя:");
            // Picking entry 1 of ann's list invites the offline cid, so ann is told cid isn't
            // ready.
            Pick(ann, 1, "offline invitation", "не готов с Вами играть");
            Press(ann, 0, "ann back", "Других игроков пока нет...");

            var bob = Open("bob", game);
            Press(bob, 1, "bob register", "Как к Вам обращаться?");
            Enter(bob, "bob", "bob list", "Выберите противника", "ann");
            Expect(ann, "ann sees bob", "bob");
            Pick(ann, 1, "invitation sent", "Ждем партнера:", "bob");
            Expect(bob, "invitation", "приглашает Вас сыграть");
            // bob declines with button 1, after which ann is told and goes back to the list.
            Press(bob, 1, "bob declined", "Выберите противника");
            Expect(ann, "declined", "не готов с Вами играть");
            // A custom fit: the list must name bob but not "[bob]", so a list that still marks bob
            // in brackets isn't taken for this step.
            Step(ann, "ann list", PressOn(0), screen => Texts(new[] { "Выберите противника", "bob" })(screen) && !TestClient.HasText(screen, "[bob]"));
            Pick(ann, 1, "invitation sent again", "Ждем партнера:", "bob");
            Expect(bob, "invitation again", "приглашает Вас сыграть");
            // bob accepts with button 0 and waits while ann moves first.
            Press(bob, 0, "bob waits 1", "Счёт: 0", "Ход партнёра");

            // Each press adds one to the score: ann takes it from 0 to 1, bob from 1 to 2, and
            // ann's next press wins; both rounds run this way because the winner starts again.
            for (int round = 1; round <= 2; round++)
            {
                Expect(ann, "ann starts " + round, "Счёт: 0", "Ваш ход");
                Press(ann, 0, "ann moved " + round, "Счёт: 1", "Ход партнёра");
                Expect(bob, "bob's move " + round, "Счёт: 1", "Ваш ход");
                Press(bob, 0, "bob moved " + round, "Счёт: 2", "Ход партнёра");
                Expect(ann, "ann's move " + round, "Счёт: 2", "Ваш ход");
                Press(ann, 0, "ann won " + round, "Вы победили!", "Сыграем еще?");
                Expect(bob, "bob lost " + round, "Вы проиграли.", "Сыграем еще?");
                // Only after round 1 does ann ask for another game, which bob's button 0 accepts;
                // after round 2 bob declines below.
                if (round == 1)
                {
                    Press(ann, 0, "ann asks again", "Ждем согласия партнера");
                    Expect(bob, "bob asked again", "Сыграем еще?", "Принять");
                    Press(bob, 0, "bob waits 2", "Счёт: 0", "Ход партнёра");
                }
            }
            // bob's button 1 on the result screen ends play: bob goes to the list, and ann is told
            // the partner left.
            Press(bob, 1, "bob says no", "Выберите противника", "ann");
            Expect(ann, "partner left", "решил прервать игру");
            Press(ann, 0, "ann list after game", "Выберите противника", "bob");

            // bob logs off, and once ann is alone again, bob logs back in by name.
            Press(bob, 0, "bob exit", "Хотите выйти из игры?");
            Press(bob, 0, "bob logged off", "Напомните Ваше имя:");
            Expect(ann, "ann alone again", "Других игроков пока нет...");
            Enter(bob, "bob", "bob logged in", "Выберите противника", "ann");
        }

        /// <summary>
        /// Per-client state for Step: the last screen acted on and the fit of the step that
        /// produced it, used to recognise that screen when it is drawn again.
        /// </summary>
        private sealed class Player
        {
            internal readonly TestClient Client = new TestClient();
            internal byte[] Screen;
            internal Func<byte[], bool> Fits;
        }

        /// <summary>
        /// A client logged in to an app, showing the login screen.
        /// </summary>
        private Player Open(string name, uint appId)
        {
            var player = new Player();
            _players.Add(player);
            player.Client.Login(1, appId);
            // The first frame is the login reply, and 0 at byte 4 of its first section is required
            // before the login screen is awaited.
            Assert.Equal(0, TestClient.Sections(player.Client.Read())[0].Value[4]);
            Expect(player, name + " login", "Напомните Ваше имя:");
            return player;
        }

        /// <summary>
        /// A screen fits when every text is on it, so an empty list fits any screen.
        /// </summary>
        private static Func<byte[], bool> Texts(string[] texts) => screen => texts.All(text => TestClient.HasText(screen, text));

        /// <summary>
        /// With no action, Step only reads until the screen comes, as when another player's move
        /// changes this player's screen.
        /// </summary>
        private void Expect(Player player, string step, params string[] texts) => Step(player, step, null, Texts(texts));

        private void Press(Player player, int button, string step, params string[] texts) => Step(player, step, PressOn(button), Texts(texts));

        private void Enter(Player player, string text, string step, params string[] texts) => Step(player, step, EnterText(text), Texts(texts));

        private void Pick(Player player, int entry, string step, params string[] texts) => Step(player, step, PickEntry(entry), Texts(texts));

        /// <summary>
        /// Acts on the player's screen and reads the screens until one fits, which is kept under
        /// the step's name. The game draws some screens again on each wake, with new control ids:
        /// when the screen acted on comes again, the action is repeated on its last drawing once
        /// no screen has come for a second.
        /// </summary>
        private void Step(Player player, string step, Action<TestClient, byte[]> act, Func<byte[], bool> fits)
        {
            // act is null for Expect; every player's first step is Open's Expect, which sets Fits
            // before any step with an action reads it.
            act?.Invoke(player.Client, player.Screen);
            bool redrawn = false;
            var end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                byte[] frame;
                try
                {
                    // The usual wait is 30; right after a redraw of the acted-on screen it is 1,
                    // and only that short wait's timeout leads to the retry below.
                    frame = player.Client.Read(redrawn ? 1 : 30);
                }
                catch (IOException) when (redrawn)
                {
                    redrawn = false;
                    // The action is replayed on the newest drawing, whose control ids are current,
                    // and reading goes on with the long wait.
                    act(player.Client, player.Screen);
                    continue;
                }
                catch (IOException e)
                {
                    throw new Exception("No screen for \"" + step + "\"", e);
                }
                // Only KCmdPic frames are screens; other frames, such as pings, are skipped.
                if (frame[3] != (byte)PelredexCode.KCmdPic)
                    continue;
                if (fits(frame))
                {
                    player.Screen = _screens[step] = frame;
                    player.Fits = fits;
                    return;
                }
                // A frame that fits the previous step is that screen drawn again: it becomes the
                // screen to act on, and a retry is armed.
                if (act != null && player.Fits(frame))
                {
                    player.Screen = frame;
                    redrawn = true;
                }
            }
            // Reached when 30 seconds pass with frames arriving but none of them fitting.
            throw new Exception("No screen for \"" + step + "\"");
        }

        /// <summary>
        /// Button n is the nth KCmdButton on the screen, counting from 0; its id is read from the
        /// screen passed in, so acting on a redraw uses that drawing's new ids.
        /// </summary>
        private static Action<TestClient, byte[]> PressOn(int button) => (client, screen) =>
            client.Send(client.Event(PelredexCode.KCmdControlEvent, 1, (ushort)TestClient.ControlId(screen, PelredexCode.KCmdButton, button)));

        /// <summary>
        /// Types the text into the screen's text field and presses OK, its first button.
        /// </summary>
        private static Action<TestClient, byte[]> EnterText(string text) => (client, screen) =>
        {
            var message = client.Event(PelredexCode.KCmdControlEvent, 2, (ushort)TestClient.ControlId(screen, PelredexCode.KCmdButton));
            message.StartNewSection(PelredexCode.KCmdControlData);
            // One entry: the text field's id, its length in characters and its UTF-16 bytes; for
            // example 3, then 6 bytes, for "ann".
            message.Add16(1);
            message.Add16((ushort)TestClient.ControlId(screen, PelredexCode.KCmdTextField));
            message.Add16((ushort)text.Length);
            message.AddData(Encoding.Unicode.GetBytes(text));
            client.Send(message);
        };

        /// <summary>
        /// Clicks the nth entry (from 1) of the screen's list.
        /// </summary>
        private static Action<TestClient, byte[]> PickEntry(int entry) => (client, screen) =>
        {
            ushort list = (ushort)TestClient.ControlId(screen, PelredexCode.KCmdList);
            var message = client.Event(PelredexCode.KCmdControlEvent, 1, list);
            message.StartNewSection(PelredexCode.KCmdControlData);
            // One entry: the list's id and the picked entry number; the list is also the control
            // the event names.
            message.Add16(1);
            message.Add16(list);
            message.Add16((ushort)entry);
            client.Send(message);
        };

        /// <summary>
        /// The screen of a step; the test fails with what stopped the play when there is none.
        /// </summary>
        internal byte[] Screen(string step)
        {
            byte[] screen;
            // A missing step fails with the stored play exception and the engine output, so the
            // first failure during play explains all the later ones.
            Assert.True(_screens.TryGetValue(step, out screen), "No screen \"" + step + "\": " + _failure + "\n" + Run.Output);
            return screen;
        }

        public void Dispose()
        {
            // Clients are closed before the engine run is disposed.
            _players.ForEach(player => player.Client.Dispose());
            Run.Dispose();
        }
    }

    public class GameTests : IClassFixture<GameRun>
    {
        private readonly GameRun _run;

        public GameTests(GameRun run)
        {
            _run = run;
        }

        private void Shows(string step, params string[] texts)
        {
            // Fails through Screen, with the play's failure, when the step was never reached.
            byte[] screen = _run.Screen(step);
            foreach (var text in texts)
                Assert.True(TestClient.HasText(screen, text), "\"" + text + "\" is not on the screen \"" + step + "\"");
        }

        [Fact]
        public void TheStandInFindsTheGameAndGetsItsLoginScreen()
        {
            // Asking for the first screen fails early, with the play's failure, if the login
            // screen never appeared.
            _run.Screen("ann login");
            string output = _run.Run.Output;
            // The remaining checks look at the engine's logged output: the pipe command, a
            // successful five-byte login response, the Game Template app, and the login screen's
            // three texts.
            Assert.Contains("Pipe command: -connect 0", output);
            Assert.Contains("KCmdLoginResponse (5 bytes): Success", output);
            Assert.Contains(": Game Template", output);
            Assert.Contains("\"Приветствуем Вас!\"", output);
            Assert.Contains("\"Напомните Ваше имя:\"", output);
            Assert.Contains("\"Регистрация\"", output);
        }

        [Fact]
        public void RegisterLogsTheNewPlayerIn()
        {
            // The register step's screen must have a text field for typing the new name.
            Assert.True(TestClient.ControlId(_run.Screen("ann register"), PelredexCode.KCmdTextField) > 0);
            Shows("ann alone", "Здравствуйте,", "ann!", "Других игроков пока нет...");
        }

        [Fact]
        public void ANameAlreadyRegisteredIsRefused()
        {
            Shows("name taken", "К сожалению,", "такое имя уже есть.", "Введите другое имя:");
            // cid's list greets cid by name, so the registration that followed the refusal went
            // through.
            Shows("cid list", "cid,");
        }

        [Fact]
        public void AnUnknownNameIsRefused()
        {
            Shows("unknown name", "К сожалению,", "не удалось Вас узнать.", "Попробуйте еще раз...");
        }

        [Fact]
        public void ANameLoggedInOnAnotherClientIsRefused()
        {
            Shows("name logged in", "ann уже есть!", "У Вас есть другое имя?..");
        }

        [Fact]
        public void AnInvitationToAnOfflinePlayerIsRejected()
        {
            Shows("ann sees cid", "cid");
            Shows("offline invitation", "К сожалению,", "cid", "не готов с Вами играть");
        }

        [Fact]
        public void PlayersSeeEachOtherInTheList()
        {
            Shows("bob list", "bob,", "Выберите противника", "ann");
            Shows("ann sees bob", "ann,", "bob");
        }

        [Fact]
        public void AnInvitationIsDeclinedThenAccepted()
        {
            Shows("invitation sent", "Ждем партнера:", "bob");
            Shows("invitation", "ann", "приглашает Вас сыграть", "Принять", "Отклонить");
            Shows("declined", "К сожалению,", "bob", "не готов с Вами играть");
            // After declining, bob's list shows ann in brackets.
            Shows("bob declined", "[ann]");
            Shows("invitation again", "ann", "приглашает Вас сыграть");
            // "+1" must be on the screen of the player whose move it is.
            Shows("ann starts 1", "Счёт: 0", "Ваш ход", "+1");
            Shows("bob waits 1", "Счёт: 0", "Ход партнёра");
        }

        [Fact]
        public void MovesTravelAsGameMessagesUntilOneWins()
        {
            Shows("bob's move 1", "Счёт: 1", "Ваш ход");
            Shows("ann's move 1", "Счёт: 2", "Ваш ход");
            Shows("ann won 1", "Вы победили!", "Сыграем еще?", "Да", "Нет");
            Shows("bob lost 1", "Вы проиграли.", "Сыграем еще?", "Да", "Нет");
        }

        [Fact]
        public void PlayAgainStartsANewGameWithTheWinnerFirstOrEndsIt()
        {
            Shows("ann asks again", "Ждем согласия партнера", "сыграть еще раз");
            Shows("bob asked again", "Сыграем еще?", "Принять", "Отклонить");
            Shows("ann starts 2", "Счёт: 0", "Ваш ход");
            Shows("ann won 2", "Вы победили!");
            Shows("partner left", "Ваш партнер", "решил прервать игру");
            // After the partner left, ann's list shows bob again.
            Shows("ann list after game", "bob");
        }

        [Fact]
        public void LogOffLeavesTheListAndLogInReturns()
        {
            Shows("bob exit", "Хотите выйти из игры?", "Да", "Нет");
            // Logging off brings bob back to the login screen with its greeting and registration
            // button.
            Shows("bob logged off", "Приветствуем Вас!", "Регистрация");
            Shows("ann alone again", "Других игроков пока нет...");
            Shows("bob logged in", "bob,", "ann");
        }
    }
}
