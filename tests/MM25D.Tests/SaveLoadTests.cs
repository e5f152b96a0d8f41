/*
 * Walks the save and load screens end to end across two runs. The first starts a Hard
 * single-player game, marks a stage defeated in memory and saves to slot 0 through the
 * stage-select save button, including the overwrite prompt. The second loads slot 0 from the title
 * menu and checks the restored state.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void AGameSavedFromStageSelectLoadsBackFromTheTitle()
        {
            Isolated.Run(SaveFromStageSelect);
            Isolated.Run(LoadFromTitle);
        }

        private static void SaveFromStageSelect()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToTitleMenu();
                // Single Player › New game › Hard.
                game.Press(Keys.Enter);
                game.Frames(100);
                game.Press(Keys.Enter);
                game.Frames(100);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
                game.Frames(200);
                // Set directly instead of by playing a stage, so the test covers only how the flag
                // is saved.
                Configuration.Data.Save.defeatedStages[3] = true;
                // Below the grid's bottom row stands the save button.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<SaveLoadScreen>() != null);
                game.Frames(30);
                game.Press(Keys.Enter);
                Assert.Contains("<difficulty>HARD</difficulty>", File.ReadAllText("saveS0"));

                // An occupied slot asks before it is overwritten: NO keeps it, YES writes.
                Configuration.Data.Save.defeatedStages[5] = true;
                // Enter on the now occupied slot opens the prompt, and a second Enter takes its
                // default NO; reading slot 0 with LoadFileSingle shows that stage 5 was not
                // written.
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                Assert.False(Configuration.LoadFileSingle(0).defeatedStages[5]);
                // The same prompt again, but Left moves to YES before confirming, so the reloaded
                // slot now has stage 5.
                game.Press(Keys.Enter);
                game.Press(Keys.Left);
                game.Press(Keys.Enter);
                Assert.True(Configuration.LoadFileSingle(0).defeatedStages[5]);
            }
        }

        private static void LoadFromTitle()
        {
            // Uses the current directory so that the slot written by the first run is found.
            using (GameHarness game = new GameHarness(Directory.GetCurrentDirectory()))
            {
                game.ToTitleMenu();
                // Single Player › Load › slot 0.
                game.Press(Keys.Enter);
                game.Frames(100);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<SaveLoadScreen>() != null);
                game.Frames(30);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
                Assert.True(Configuration.Data.Save.defeatedStages[3]);
                Assert.Equal(StageSelectScreen.Difficulty.HARD, game.Game.Difficulty);
            }
        }
    }
}
