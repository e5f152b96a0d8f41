using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// Jobs in a stage: weapons, the quick menu and the E-tank; pick-ups and the letters.
    /// </summary>
    public class InStageTests
    {
        [Fact]
        public void WeaponsCycleTheQuickMenuFreezesTheStageAndAnETankRefillsLife()
        {
            Isolated.Run(WeaponsAndETank);
        }

        private static void WeaponsAndETank()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStageSelect();
                // ShadowMan beaten, one E-tank: the stage starts with the buster, Shadow Blade and the tank.
                Configuration.Data.Save.defeatedStages[0] = true;
                Configuration.Data.Save.etank1 = 1;
                game.ChooseStage(0, 1);
                Robot robot = game.Player1;
                Assert.IsType<ShadowBladeBuster>(robot.Weapons[1]);
                game.Press(Keys.C);
                Assert.Same(robot.Weapons[1], robot.Weapon);
                // Next skips the E-tank and wraps to the buster.
                game.Press(Keys.C);
                Assert.Same(robot.Weapons[0], robot.Weapon);

                game.Press(Keys.LeftControl);
                game.Frames(10);
                Assert.True(StageScreen.Instance.Paused());
                game.Press(Keys.LeftControl);
                game.Frames(10);
                Assert.False(StageScreen.Instance.Paused());

                robot.Life = 10;
                game.Press(Keys.Space);
                game.Frames(10);
                Assert.Equal(28, robot.Life);
                Assert.Equal(0, Configuration.Data.Save.etank1);
            }
        }

        [Fact]
        public void PickUpsRefillLifeAndTheFourLettersAreSavedWithTheirAchievement()
        {
            Isolated.Run(PickUps);
        }

        private static void PickUps()
        {
            using (GameHarness game = new GameHarness())
            {
                // TimeMan's stage has a small life energy on the floor just ahead of the start.
                game.ToStoryStage(0, 2);
                game.Player1.Life = 20;
                game.Hold(Keys.Right);
                game.Frames(45);
                game.Hold();
                Assert.True(game.Player1.Life > 20);

                // The letters B, O, N, D, dropped where the player stands, as enemies drop pick-ups.
                foreach (PowerUpType letter in new[] { PowerUpType.Special1, PowerUpType.Special2, PowerUpType.Special3, PowerUpType.Special4 })
                {
                    new PowerUp(game.Player1.NewBody.Position) { PowerUpType = letter };
                    game.Frames(30);
                }
                string config = System.IO.File.ReadAllText("MM25DConfig.xml");
                Assert.Contains("<Secrets><boolean>true</boolean><boolean>true</boolean><boolean>true</boolean><boolean>true</boolean>", config.Replace("\n", "").Replace(" ", ""));
                Assert.True(Configuration.Data.Save.Achievements[4]);
            }
        }
    }
}
