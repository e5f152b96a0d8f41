using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class BossStageTests
    {
        [Fact]
        public void ShadowManStagePlayedToTheBossDefeatGivesTheWeaponAndReturnsToStageSelect()
        {
            Isolated.Run(ShadowManDefeated);
        }

        /// <summary>
        /// Runs right, shooting, and jumps at the step, the pit and the lava pit of the ShadowMan
        /// stage until the boss room's walk-in brings ShadowMan in; watches him two seconds (his AI
        /// presses only the buttons it means to, so he does not turn back and forth each frame);
        /// then hits him as shots do, and follows the weapon-get scene back to stage select.
        /// </summary>
        private static void ShadowManDefeated()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(0, 0);
                float[] jumps = { 44, 132, 582 };
                for (int i = 0; i < 3000 && MM25DGame.Instance.Players.Count < 2; i++)
                {
                    float x = game.Player1.NewBody.Position.X;
                    bool jump = jumps.Any(j => x > j && x < j + 20);
                    bool shoot = i / 4 % 2 == 0;
                    game.Hold(new[] { Keys.Right, jump ? Keys.X : Keys.None, shoot ? Keys.Z : Keys.None });
                    game.Frames(1);
                }
                game.Hold();
                game.Until(() => MM25DGame.Instance.Players[1].Control is ShadowManAIControl, 600);
                Robot boss = MM25DGame.Instance.Players[1].Robot;
                Assert.IsType<ShadowMan>(boss);
                Assert.Equal(28, boss.Life);
                int turns = 0;
                for (int f = 0; f < 120; f++)
                {
                    bool facing = boss.Sprite.MirrorHz;
                    game.Frames(1);
                    turns += boss.Sprite.MirrorHz != facing ? 1 : 0;
                }
                Assert.True(turns < 5, turns + " turns in two seconds");

                game.Until(() => { boss.TakeDamage(damageID.MEGABUSTER, 4); return boss.Life <= 0; }, 600);
                game.Until(() => game.Top<StageScreen>() != null && game.Top<StageScreen>().GetStageName() == "BossDefeatedCutscene"
                    && game.Game.Components.OfType<CutSceneText>().Any(), 2400);
                Assert.IsType<ShadowBladeBuster>(game.Player1.Weapon);
                Assert.Equal("You got Shadow Blade!", game.Game.Components.OfType<CutSceneText>().First().Texts[0].text);
                game.Until(() => game.Game.Components.OfType<FlyDummy>().Any(), 600);

                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null, 1200);
                XElement defeated = XDocument.Load(Path.Combine(game.Folder, "MM25DConfig.xml")).Descendants("defeatedStages").First();
                Assert.Equal("true", defeated.Elements().First().Value);
            }
        }
    }
}
