using System;
using System.Linq;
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
                // Player 2 keeps walking right into the pit by the wall: six falls use up five lives,
                // while both keep firing, so shots are in flight when the match ends.
                FireUntilResults(game, 4000, Keys.D);
                Assert.Equal("MegaMan", game.Top<VSResultsScreen>()._winner);
                game.Hold();
                game.Frames(90);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
            }
        }

        /// <summary>
        /// Holds the keys and taps both players' Shoot every few frames until VSResultsScreen.
        /// </summary>
        private static void FireUntilResults(GameHarness game, int maxFrames, params Keys[] keys)
        {
            Keys[] firing = keys.Concat(new[] { Keys.Z, Keys.F }).ToArray();
            for (int i = 0; i < maxFrames && game.Top<VSResultsScreen>() == null; i++)
            {
                game.Hold(i % 6 < 3 ? firing : keys);
                game.Frames(1);
            }
            Assert.NotNull(game.Top<VSResultsScreen>());
        }

        private static void TimeLimit()
        {
            using (GameHarness game = new GameHarness())
            {
                // TIME LIMIT (row 2) one step right: one minute.
                ToGutsManArena(game, 2);
                Assert.Equal(1, MM25DGame.Vsoptions.TimeLimit);
                FireUntilResults(game, 4500);
                Assert.Equal("Draw", game.Top<VSResultsScreen>()._winner);
            }
        }
    }
}
