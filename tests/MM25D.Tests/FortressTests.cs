using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class FortressTests
    {
        [Fact]
        public void TheCentreCellLeadsThroughTheCutSceneToWily1AndAWilyStageEndToTheNext()
        {
            Isolated.Run(CentreCellToWily2);
        }

        [Fact]
        public void BeatingWilyCapsuleRecordsTheWinAndTheEndingFollows()
        {
            Isolated.Run(FinalBossDefeated);
        }

        /// <summary>
        /// With the eight stages marked beaten, the centre cell plays the Rush hand-over, which two
        /// presses skip, then the castle video and Wily1; Wily1's end (the players teleporting out,
        /// as after a boss) fades through FadeToBlackPopUp to the next video and Wily2, with the
        /// weapon energy Wily1 left; leaving Wily2 for stage select is confirmed first.
        /// </summary>
        private static void CentreCellToWily2()
        {
            using (GameHarness game = new GameHarness())
            {
                ToFortress(game);
                Assert.True(game.Game.Components.OfType<RushCoil>().Any());
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<WahweeCutsceneScreen>() != null, 600);
                StandIn(game, "Wily1_singleplayer");
                Assert.Contains(game.Player1.Weapons, w => w is RushCoilBuster);
                Assert.Contains(game.Player1.Weapons, w => w is RushJetBuster);
                game.Player1._weapons[1].Ammo = 10f;

                EndStage(game);
                game.Until(() => game.Top<FadeToBlackPopUp>() != null, 600);
                game.Until(() => game.Top<WahweeCutsceneScreen>() != null, 600);
                StandIn(game, "Wily2_singleplayer");
                Assert.Equal(10f, game.Player1._weapons[1].Ammo);

                // Return to Stage Select asks first on a Wily stage; Yes leaves the fortress.
                game.Press(Keys.Escape);
                game.Until(() => game.Top<PausePopUp>() != null);
                game.Frames(60);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Frames(60);
                Assert.Equal(Menu.State.ready, Menu_ConfirmBackToStageSelect.GetMenu().CurrentState);
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
            }
        }

        /// <summary>
        /// From Wily1 each stage's end leads on to Wily5; there Door1 plays the rescue scene to its
        /// end, then the player stands in WilyCapsule's arena, hits it until it falls, and the win
        /// is in MM25DConfig.xml (MegaMan's ending, achievement 8); Wahwee's escape scene then
        /// sends the player out to the ending.
        /// </summary>
        private static void FinalBossDefeated()
        {
            using (GameHarness game = new GameHarness())
            {
                ToFortress(game);
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                StandIn(game, "Wily1_singleplayer");
                for (int n = 2; n <= 5; n++)
                {
                    EndStage(game);
                    StandIn(game, "Wily" + n + "_singleplayer");
                    if (n == 3)
                        Wily3Enemies(game);
                }

                // Door1's trigger starts the rescue scene, which gives control back at its end.
                game.Player1.NewBody.Body.Position = new Vector3(1080, 140, 0);
                game.Until(() => MM25DGame.Instance.Players[0].Control is Wahwee5CutScene1, 120);
                game.Until(() => MM25DGame.Instance.Players[0].Control == null, 6000);

                game.Player1.NewBody.Body.Position = new Vector3(1750, 1110, 0);
                game.Until(() => game.Game.Components.OfType<WilyCapsule>().Any(c => c.Sprite != null && c.Sprite.Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies), 1200);
                WilyCapsule boss = game.Game.Components.OfType<WilyCapsule>().First();
                game.Until(() => { boss.TakeDamage(damageID.MEGABUSTER, 4); return boss.Life <= 0; }, 1200);
                game.Frames(5);

                XElement save = XDocument.Load(Path.Combine(game.Folder, "MM25DConfig.xml")).Descendants("defeatedTheGameWith").First();
                Assert.Equal("true", save.Elements().ElementAt(3).Value);
                XElement achievements = XDocument.Load(Path.Combine(game.Folder, "MM25DConfig.xml")).Descendants("Achievements").First();
                Assert.Equal("true", achievements.Elements().ElementAt(8).Value);

                game.Until(() => game.Game.Components.OfType<Wahwee5CutScene2>().Any(), 600);
                game.Until(() => game.Top<EndingScreen>() != null, 2400);
            }
        }

        /// <summary>
        /// From the title: Single Player › New game › Normal; at stage select the eight stages are
        /// marked beaten; the centre cell and the first robot, until the player stands in the
        /// cut scene before the fortress.
        /// </summary>
        private static void ToFortress(GameHarness game)
        {
            game.ToTitleMenu();
            for (int i = 0; i < 3; i++)
            {
                game.Press(Keys.Enter);
                game.Frames(100);
            }
            game.Until(() => game.Top<StageSelectScreen>() != null);
            for (int i = 0; i < 9; i++)
                Configuration.Data.Save.defeatedStages[i] = i != 4;
            game.Frames(200);
            game.Press(Keys.Enter);
            game.Frames(150);
            game.Press(Keys.Enter);
            StandIn(game, "BeforeFortressCutscene");
        }

        /// <summary>
        /// What a boss's AIControl does once the boss is beaten and the clear jingle is over: the
        /// players get EndAIControl and teleport out.
        /// </summary>
        private static void EndStage(GameHarness game)
        {
            MM25DGame.Instance.Players[0].Control = new EndAIControl(game.Game);
            game.Player1.State = EnemyStates.TeleportOutStart;
        }

        /// <summary>
        /// On Wily3 a ladder press whose run is longer than one idle period still gets back to its
        /// start, and a quarter in Ballade's damage chart takes one point from a 2-damage hit.
        /// </summary>
        private static void Wily3Enemies(GameHarness game)
        {
            Vector3 start = game.Player1.NewBody.Position + new Vector3(40, 20, 0), end = start + new Vector3(0, 50, 0);
            LadderPress press = new LadderPress();
            press.Init(new MM25DContentLibBase.SpawnableParameters_Jamacy { startPos = start, endPos = end, UniqueName = "press" });
            game.Until(() => { game.Player1.Life = 28; return Vector3.Distance(press.Sprite.Body.Position, end) < 2; }, 900);
            game.Until(() => { game.Player1.Life = 28; return Vector3.Distance(press.Sprite.Body.Position, start) < 2; }, 900);
            press.Remove();

            Ballade ballade = new Ballade();
            ballade.Init(new MM25DContentLibBase.SpawnableParameters_Player { Position = start });
            ballade.State = EnemyStates.Idle;
            Assert.Equal(27, ballade.TakeDamage(damageID.PHARAOHSHOTL, 2));
            ballade.Remove();
        }

        private static void StandIn(GameHarness game, string stage)
        {
            game.Until(() => game.Top<StageScreen>() != null && game.Top<StageScreen>().StageName() == stage
                && game.Player1 != null && game.Player1.State == EnemyStates.Idle, 2400);
        }
    }
}
