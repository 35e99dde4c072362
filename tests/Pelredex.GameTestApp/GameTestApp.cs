/*
 * Implements a two-player counting game on a turn-based base class through its override hooks.
 * SendTurn increments the count and puts it in the outgoing message, and AcquirePeerTurn
 * overwrites the local count with the partner's value, so both sides hold the same number after
 * each move. In the check states each side compares the count with 3: the side that moved decides
 * it won, the waiting side that it lost, and otherwise X_FlipTurn is called. _shown keeps the
 * screen from being rebuilt within one sub-state and is cleared whenever a sub-state is dropped.
 */
using GameTemplate;
using Pelredex.Attributes;
using Pelredex.Graphics;

[assembly: PelredexUID("34c1c618-1203-4a07-9311-39a1d7269a58")]

namespace Pelredex.GameTestApp
{
    /// <summary>
    /// A game as an author writes one on MGameApp, which leaves the moves to its subclasses: the
    /// players count in turn, each move adds one, and the player who says three wins. A move
    /// travels to the partner as the game message Turn with the count.
    /// </summary>
    [AppDescription("Count To Three")]
    public class CountToThree : MGameApp
    {
        private static readonly LocalizedText ScoreText = new LocalizedText("Счёт: ", "Score: ");
        private static readonly LocalizedText MyTurnText = new LocalizedText("Ваш ход", "Your move");
        private static readonly LocalizedText PeerTurnText = new LocalizedText("Ход партнёра", "Partner's move");

        private int _count;
        private bool _shown;

        protected override void ConfigureSettingsOverride()
        {
            Attrs = GameAttrs.InstantTurnFlip;
            TraceFlag = true;
        }

        /// <summary>
        /// Resetting _count only on InitGame keeps the count across turns but starts every new game
        /// at zero.
        /// </summary>
        protected override void DropSubState(State state)
        {
            _shown = false;
            if (state == State.InitGame)
                _count = 0;
        }

        protected override void MakeMyTurn(State state)
        {
            if (state == State.MyTurn && !_shown)
            {
                Button move = GameButton("+1", HorizontalAlignment.Center, VerticalAlignment.Bottom, this);
                move.Pressed += (s, e) => X_Turn();
                Show(MyTurnText, move);
            }
            else if (state == State.CheckMyTurn)
            {
                if (_count == 3)
                    X_Won();
                else
                    X_FlipTurn();
            }
        }

        protected override void SendTurn()
        {
            // Pre-increment stores the new count both locally and in the message: from 2, both
            // become 3, so this side's check then finds 3.
            MyMessage.Info = ++_count;
        }

        protected override void AcquirePeerTurn(object info, State globalState)
        {
            // The cast assumes the partner's Info is the boxed int that SendTurn set.
            _count = (int)info;
        }

        protected override void ShowPeerTurn(State state)
        {
            if (state == State.PeerTurn)
            {
                // A Turn already waiting from the partner is taken at once instead of drawing the
                // waiting screen.
                if (PeerMessageReady && PeerMessage.Type == GameMessageType.Turn)
                    X_Turn();
                else if (!_shown)
                    Show(PeerTurnText, null);
            }
            else if (state == State.CheckPeerTurn)
            {
                if (_count == 3)
                    X_Lost();
                else
                    X_FlipTurn();
            }
        }

        private void Show(LocalizedText turn, Button move)
        {
            _shown = true;
            // With _count at 2 on this side's turn, the message shows the score line ending in 2,
            // then the move line, and the +1 button is appended below.
            var screen = new StackPanel { Children = { MultiStringMessage(new[] { ScoreText.Line + _count, turn.Line }) } };
            if (move != null)
                screen.Children.Add(move);
            Screen.Content = screen;
        }
    }
}
