using System;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class VersusTests
    {
        [Fact]
        public void AMatchEndedByItsLivesLimitShowsTheWinner()
        {
            Isolated.Run(LivesLimit);
        }

        [Fact]
        public void TheTimeLimitEndsTheMatch()
        {
            Isolated.Run(TimeLimit);
        }

        /// <summary>
        /// Title › Versus › the settings screen, where rulesRow's value is stepped right once
        /// (no row: the defaults: death match, 5 lives), OK › the Guts Man arena (top left) ›
        /// MegaMan for player 1 and ProtoMan for player 2, until both stand in the arena.
        /// </summary>
        private static void ToGutsManArena(GameHarness game, int rulesRow)
        {
            game.ToTitleMenu();
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.Until(() => game.Top<VSSettingsScreen>() != null);
            game.Frames(30);
            for (int i = 0; i < rulesRow; i++)
                game.Press(Keys.Down);
            if (rulesRow > 0)
                game.Press(Keys.Right);
            for (int i = rulesRow; i < 8; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.Until(() => game.Top<StageSelectScreen>() != null);
            game.Frames(200);
            game.Press(Keys.Left);
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            game.Frames(150);
            game.Press(Keys.Enter);
            game.Until(() => game.Top<StageScreen>() != null && MM25DGame.Instance.Players.Count == 2
                && MM25DGame.Instance.Players[1].Robot != null && (MM25DGame.Instance.Players[1].Robot as ProtoMan).State == EnemyStates.Idle, 2400);
        }

        private static void LivesLimit()
        {
            using (GameHarness game = new GameHarness())
            {
                ToGutsManArena(game, 0);
                Assert.Equal(5, Configuration.Data.Save.lives2);
                // Player 2 keeps walking right into the pit by the wall: six falls use up five lives.
                game.Hold(Keys.D);
                game.Until(() => game.Top<VSResultsScreen>() != null, 4000);
                Assert.Equal("MegaMan", game.Top<VSResultsScreen>()._winner);
                game.Hold();
                game.Frames(90);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
            }
        }

        private static void TimeLimit()
        {
            using (GameHarness game = new GameHarness())
            {
                // TIME LIMIT (row 2) one step right: one minute.
                ToGutsManArena(game, 2);
                Assert.Equal(1, MM25DGame.Vsoptions.TimeLimit);
                game.Until(() => game.Top<VSResultsScreen>() != null, 4500);
                Assert.Equal("Draw", game.Top<VSResultsScreen>()._winner);
            }
        }
    }
}
