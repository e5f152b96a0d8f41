using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// Dying, losing lives and the game over (J15), and the lives each difficulty starts with (J04).
    /// </summary>
    public class DeathTests
    {
        [Fact]
        public void ADeathCostsALifeAndRestartsTheSectionAndWithNoneLeftTheGameIsOver()
        {
            Isolated.Run(DeathAndGameOver);
        }

        [Fact]
        public void EasyStartsWithNineLives()
        {
            Isolated.Run(Easy);
        }

        [Fact]
        public void HardStartsWithTwoLives()
        {
            Isolated.Run(Hard);
        }

        /// <summary>
        /// Walks right from the section start into the TimeMan stage's first pit and waits until
        /// the player stands at the start again or the game-over menu is up.
        /// </summary>
        private static void FallIntoThePit(GameHarness game)
        {
            game.Hold(Keys.Right);
            game.Until(() => game.Top<FadeToBlackPopUp>() != null, 600);
            game.Hold();
            game.Until(() => Menu_GameOver.Menu.CurrentState == Menu.State.ready
                || (game.Top<StageScreen>() != null && game.Player1 != null && game.Player1.State == EnemyStates.Idle), 1200);
        }

        private static void DeathAndGameOver()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(0, 2);
                Assert.Equal(4, Configuration.Data.Save.lives1);
                float start = game.Player1.NewBody.Position.X;

                // Outside versus one death takes a life from both counters; the section restarts.
                FallIntoThePit(game);
                Assert.Equal(3, Configuration.Data.Save.lives1);
                Assert.Equal(3, Configuration.Data.Save.lives2);
                Assert.Equal(start, game.Player1.NewBody.Position.X, 1);
                Assert.True(game.Player1.Life > 0);

                // The "no life lost" title code keeps the count, even on the last life.
                Configuration.Data.Save.lives1 = Configuration.Data.Save.lives2 = 0;
                Globals.KhatCheats[3] = true;
                FallIntoThePit(game);
                Assert.NotNull(game.Top<StageScreen>());
                Assert.Equal(0, Configuration.Data.Save.lives1);

                // A death on the last life: the game-over screen, its menu, and lives refilled
                // for the difficulty.
                Globals.KhatCheats[3] = false;
                FallIntoThePit(game);
                Assert.NotNull(game.Top<GameOverScreen>());
                Assert.Equal(new[] { "Continue", "Stage Select", "Title Screen" },
                    Menu_GameOver.Menu.MenuPoints.ConvertAll(p => p.TextDrawer.Text));
                Assert.Equal(4, Configuration.Data.Save.lives1);
                Assert.Equal(4, Configuration.Data.Save.lives2);
            }
        }

        private static void Easy()
        {
            NewGameLives(Keys.Up, 9);
        }

        private static void Hard()
        {
            NewGameLives(Keys.Down, 2);
        }

        /// <summary>
        /// Single Player › New game › the difficulty the key moves to from Normal (whose 4 lives
        /// the death test starts with): the lives at stage select.
        /// </summary>
        private static void NewGameLives(Keys choice, short lives)
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStageSelect(choice);
                Assert.Equal(lives, Configuration.Data.Save.lives1);
                Assert.Equal(lives, Configuration.Data.Save.lives2);
            }
        }
    }
}
