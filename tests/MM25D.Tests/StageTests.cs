using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class StageTests
    {
        [Fact]
        public void APlayerStandsWalksAndJumpsInAStage()
        {
            Isolated.Run(StandWalkJump);
        }

        private static void StandWalkJump()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(0, 0);
                Assert.True(game.Player1.NewBody.SupportFinder.HasSupport);
                float start = game.Player1.NewBody.Position.X, floor = game.Player1.NewBody.Position.Y;
                game.Hold(Keys.Right);
                game.Frames(60);
                Assert.True(game.Player1.NewBody.Position.X > start + 20);
                game.Hold(Keys.X);
                game.Frames(15);
                Assert.True(game.Player1.NewBody.Position.Y > floor + 10);
                game.Hold();
                game.Until(() => game.Player1.State == EnemyStates.Idle);
                Assert.Equal(floor, game.Player1.NewBody.Position.Y, 1);
            }
        }
    }
}
