/*
 * Drives a story stage into the pause menu and follows two of its paths: Quit Game answered No
 * returns to the pause pop-up, and Return to Stage Select leaves the stage. Screens that appear
 * after a transition are awaited with Until, while menus get fixed frame counts to settle.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class PauseTests
    {
        [Fact]
        public void PauseOpensTheInGameMenuWhichLeadsBackToStageSelectOrTheTitle()
        {
            Isolated.Run(PauseMenu);
        }

        private static void PauseMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(0, 0);
                game.Press(Keys.Escape);
                game.Until(() => game.Top<PausePopUp>() != null);
                game.Frames(60);
                // Quit Game › "Return to Title Screen?" No goes back to the in-game menu.
                game.Press(Keys.Up);
                game.Press(Keys.Enter);
                game.Frames(60);
                // The confirmation is found by the text of its first menu point, and it counts
                // only once it is in the ready state.
                Assert.Contains(game.Game.Components.OfType<Menu>(), m => m.CurrentState == Menu.State.ready && m.MenuPoints[0].TextDrawer.Text == "Return to Title Screen");
                game.Press(Keys.Enter);
                game.Frames(60);
                Assert.NotNull(game.Top<PausePopUp>());
                // Return to Stage Select.
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Top<StageSelectScreen>() != null);
                Assert.DoesNotContain(game.Game.Components, c => c is Player);
            }
        }
    }
}
