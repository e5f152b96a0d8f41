/*
 * Drives a cooperative new game from the title menu into TornadoMan's stage and checks that the
 * stage is loaded under that name with MegaMan as player one and ProtoMan as player two. It then
 * checks that the two robots move independently. The test body runs through Isolated.Run, so the
 * game's static state starts fresh.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class CoopTests
    {
        [Fact]
        public void ACooperativeGameLoadsTheStageWithoutTheSuffixForTwoPlayers()
        {
            Isolated.Run(CooperativeStage);
        }

        private static void CooperativeStage()
        {
            using (GameHarness game = new GameHarness())
            {
                // Title › Cooperative › New game › Normal, then TornadoMan's cell (column 2, row 1).
                game.ToTitleMenu();
                // One Down moves the title cursor to the cooperative entry; the three Enters then
                // confirm it, New game and Normal, each followed by 100 frames.
                game.Press(Keys.Down);
                for (int i = 0; i < 3; i++)
                {
                    game.Press(Keys.Enter);
                    game.Frames(100);
                }
                game.Until(() => game.Top<StageSelectScreen>() != null);
                game.Frames(200);
                // From the centre cell (1, 1), ChooseStage presses Right once and no vertical key,
                // then confirms the cell and the first robot.
                game.ChooseStage(2, 1);
                Assert.Equal("TornadoMan", StageScreen.Instance.GetStageName());
                ProtoMan p2 = MM25DGame.Instance.Players[1].Robot as ProtoMan;
                // ChooseStage waits only for player one, so player two is awaited separately.
                game.Until(() => p2.State == EnemyStates.Idle);
                Assert.IsType<MegaMan>(game.Player1);
                Assert.IsType<ProtoMan>(p2);
                // Player 2 walks with D while player 1 stays.
                float start = p2.NewBody.Position.X, p1 = game.Player1.NewBody.Position.X;
                // Hold replaces the whole key set, so only D is down until Hold() releases it.
                game.Hold(Keys.D);
                game.Frames(30);
                game.Hold();
                Assert.True(p2.NewBody.Position.X > start + 10);
                // A precision of 1 compares to one decimal place, so player one must not have
                // moved.
                Assert.Equal(p1, game.Player1.NewBody.Position.X, 1);
            }
        }
    }
}
