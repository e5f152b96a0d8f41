/*
 * Plays the first story stage with held keys and checks basic movement against the robot's physics
 * body. It covers standing on support, walking right, jumping and landing back at the same floor
 * height. It then crosses to a ladder and stops at its top.
 */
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
                // Landing is judged by the return to the Idle state, and the floor comparison uses
                // one decimal place of precision.
                game.Until(() => game.Player1.State == EnemyStates.Idle);
                Assert.Equal(floor, game.Player1.NewBody.Position.Y, 1);

                // On to the ladder (over the step and the pit, shooting), up to its top, where the
                // robot stands for a second.
                for (int i = 0; i < 600 && game.Player1.NewBody.Position.X < 243; i++)
                {
                    float x = game.Player1.NewBody.Position.X;
                    // X is held only inside the two ranges before the step and the pit. Z is held
                    // for four frames and released for four, so shots fire repeatedly instead of
                    // once.
                    bool jump = (x > 44 && x < 64) || (x > 132 && x < 152);
                    game.Hold(Keys.Right, jump ? Keys.X : Keys.None, i / 4 % 2 == 0 ? Keys.Z : Keys.None);
                    game.Frames(1);
                }
                game.Hold(Keys.Up);
                game.Until(() => game.Player1.State == EnemyStates.Idle && game.Player1.NewBody.SupportFinder.OnTopLadder(), 600);
                game.Hold();
                float top = game.Player1.NewBody.Position.Y;
                game.Frames(60);
                Assert.Equal(EnemyStates.Idle, game.Player1.State);
                Assert.Equal(top, game.Player1.NewBody.Position.Y, 1);
            }
        }
    }
}
