/*
 * Each fact reaches the title menu in a fresh harness, then feeds it key presses. It waits with
 * Until on the main menu's state, on the top screen or on a flag, and gives a frame limit where
 * the wait is bounded.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// The jobs of the title screen itself: the attract video, the codes, quitting, and coming
    /// back from stage select.
    /// </summary>
    public class TitleTests
    {
        [Fact]
        public void IdleOnTheTitleMenuPlaysTheIntroAndAKeyBringsTheMenuBack()
        {
            Isolated.Run(AttractVideo);
        }

        [Fact]
        public void ACodeEnteredOnTheTitleTogglesItsCheat()
        {
            Isolated.Run(TitleCode);
        }

        [Fact]
        public void QuitGameOnTheTitleMenuEndsTheProgram()
        {
            Isolated.Run(QuitGame);
        }

        [Fact]
        public void BackOnStageSelectConfirmedReturnsToTheTitle()
        {
            Isolated.Run(LeaveStageSelect);
        }

        private static void AttractVideo()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToTitleMenu();
                // Leaving the menu untouched for up to 2000 frames must hide it, and it must still
                // be hidden 30 frames later. Pressing B must then bring the menu back to ready
                // within 60 frames.
                game.Until(() => Menu_Main._menu.CurrentState == Menu.State.hidden, 2000);
                game.Frames(30);
                Assert.Equal(Menu.State.hidden, Menu_Main._menu.CurrentState);
                game.Press(Keys.B);
                game.Until(() => Menu_Main._menu.CurrentState == Menu.State.ready, 60);
            }
        }

        private static void TitleCode()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToTitleMenu();
                foreach (Keys key in new[] { Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.Down, Keys.Up })
                    game.Press(key);
                // The six-key sequence on the title menu sets the flag at index 3 of KhatCheats.
                Assert.True(Globals.KhatCheats[3]);
            }
        }

        private static void QuitGame()
        {
            using (GameHarness game = new GameHarness())
            {
                bool exiting = false;
                // Subscribed before any input, so the Exiting event cannot be missed.
                game.Game.Exiting += (sender, e) => exiting = true;
                game.ToTitleMenu();
                // Single Player, Cooperative, Versus, Options, Extras, Quit Game.
                foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
                    game.Press(key);
                game.Until(() => exiting, 120);
            }
        }

        private static void LeaveStageSelect()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToTitleMenu();
                // Three Enters, each followed by 100 frames, go through Single Player › New game ›
                // the difficulty that is already highlighted.
                for (int i = 0; i < 3; i++)
                {
                    game.Press(Keys.Enter);
                    game.Frames(100);
                }
                game.Until(() => game.Top<StageSelectScreen>() != null);
                game.Frames(200);
                game.Press(Keys.Escape);
                game.Until(() => Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.ready, 120);
                // Right moves the confirmation off its default before Enter. The wait requires
                // both the title screen on top and a ready main menu.
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<TitleScreen>() != null && Menu_Main._menu.CurrentState == Menu.State.ready);
            }
        }
    }
}
