using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// The rules a boss fight rests on: a robot's damage chart scales the damage of the weapon
    /// that hits it, and a beaten stage's weapon is the player's at the next stage start (in time
    /// attack also a weapon switched on in its settings).
    /// </summary>
    public class BossWeaponRulesTests
    {
        [Fact]
        public void QuickMansDamageChartScalesEachBusterHit()
        {
            Isolated.Run(DamageChart);
        }

        private static void DamageChart()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(2, 0);
                // From the hallway before the boss door the player walks into QuickMan's room.
                game.Player1.NewBody.Body.Position = new Vector3(1400, 10, 0);
                game.Hold(Keys.Right);
                game.Until(() => MM25DGame.Instance.Players.Count == 2 && MM25DGame.Instance.Players[1].Control is AIControl);
                game.Hold();
                Robot boss = MM25DGame.Instance.Players[1].Robot;
                Assert.IsType<QuickMan>(boss);
                Assert.Equal(28, boss.Life);
                // Buster shots (1 damage each) until one reaches him: QuickMan's chart has the
                // buster at 2.5, rounded up to 3.
                for (int i = 0; i < 50 && boss.Life == 28; i++)
                    game.Press(Keys.Z);
                Assert.Equal(25, boss.Life);
            }
        }

        [Fact]
        public void ABeatenStagesWeaponIsThePlayersAtTheNextStageStart()
        {
            Isolated.Run(WeaponGrant);
        }

        private static void WeaponGrant()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStageSelect();
                // QuickMan's stage (index 6) is beaten.
                Configuration.Data.Save.defeatedStages[6] = true;
                game.ChooseStage(1, 2);
                Assert.Contains(game.Player1.Weapons, w => w is QuickBoomerangBuster);
                Assert.DoesNotContain(game.Player1.Weapons, w => w is StarCrashBuster);
                game.Press(Keys.C);
                Assert.IsType<QuickBoomerangBuster>(game.Player1.Weapon);
            }
        }
        [Fact]
        public void PracticeTimeAttackGivesItsChosenWeaponAndRunsTheTimer()
        {
            Isolated.Run(TimeAttackWeapon);
        }

        private static void TimeAttackWeapon()
        {
            using (GameHarness game = new GameHarness())
            {
                Configuration.Data.Save.Achievements[8] = true;
                game.ToTitleMenu();
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<TimeAttackScreen>() != null);
                game.Frames(30);
                // Practice; stage row: StarMan (7th); weapons row: Star Crash (5th) switched on; OK.
                for (int i = 0; i < 3; i++)
                    game.Press(Keys.Down);
                for (int i = 0; i < 6; i++)
                    game.Press(Keys.Right);
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                for (int i = 0; i < 4; i++)
                    game.Press(Keys.Right);
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageScreen>() != null && game.Player1 != null && game.Player1.State == EnemyStates.Idle, 2400);
                Assert.Equal("StarMan_singleplayer", StageScreen.Instance.GetStageName());
                Assert.False(Configuration.Data.Save.defeatedStages[5]);
                Assert.Contains(game.Player1.Weapons, w => w is StarCrashBuster);
                Assert.DoesNotContain(game.Player1.Weapons, w => w is QuickBoomerangBuster);

                // The run's timer counts in the stage, and the pause menu leads back to time attack.
                float time = Globals.timeInStage;
                game.Frames(30);
                Assert.True(Globals.timeInStage > time);
                game.Press(Keys.Escape);
                game.Frames(60);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<TimeAttackScreen>() != null);
            }
        }
    }
}
