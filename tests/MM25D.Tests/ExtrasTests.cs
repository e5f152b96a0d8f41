/*
 * Walks from the title menu into Extras and its screens. Each test first sets fields of
 * Configuration.Data.Save, then acts through key presses and checks either the top screen or what
 * was written to MM25DConfig.xml in the harness's own folder. Open and BackToExtras are shared by
 * the tests: Open moves from the title menu to an Extras item, and BackToExtras leaves a screen
 * with Escape. Each test body runs through Isolated.Run, so the saved state one test sets does not
 * reach another.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// The Extras menu and its screens, and the achievements whose points they spend.
    /// </summary>
    public class ExtrasTests
    {
        [Fact]
        public void TheAchievementsScreenScrollsAndBackReturnsToExtras()
        {
            Isolated.Run(Achievements);
        }

        [Fact]
        public void AnAchievementEarnedShowsItsPopUpAndSavesItsPoint()
        {
            Isolated.Run(EarnAchievement);
        }

        [Fact]
        public void PointsBuyACharacterInTheUnlockablesShop()
        {
            Isolated.Run(BuyCharacter);
        }

        [Fact]
        public void TheGalleryBrowsesAndBackReturnsToExtras()
        {
            Isolated.Run(Gallery);
        }

        [Fact]
        public void CreditsFromExtrasEndAndReturnToExtras()
        {
            Isolated.Run(Credits);
        }

        /// <summary>
        /// From the title menu to Extras, then down to the item and confirm it.
        /// </summary>
        private static void Open(GameHarness game, int item)
        {
            game.ToTitleMenu();
            // Four Downs from the top of the main menu reach Extras; Enter opens it.
            foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
                game.Press(key);
            // The item presses wait until the Extras menu reports ready, within 120 frames.
            game.Until(() => Menu_Extras._menu.CurrentState == Menu.State.ready, 120);
            for (int i = 0; i < item; i++)
                game.Press(Keys.Down);
            // The item index is counted from the top of the Extras menu: 0 gives achievements, 1
            // the unlockables shop, and 2 the gallery or the credits, depending on the saved
            // state.
            game.Press(Keys.Enter);
        }

        private static void BackToExtras(GameHarness game)
        {
            game.Press(Keys.Escape);
            // Escape must end on the title screen with the Extras menu ready again, within 300
            // frames.
            game.Until(() => game.Top<TitleScreen>() != null && Menu_Extras._menu.CurrentState == Menu.State.ready, 300);
        }

        private static void Achievements()
        {
            using (GameHarness game = new GameHarness())
            {
                Open(game, 0);
                game.Until(() => game.Top<AchievementsScreen>() != null, 300);
                // One Down scrolls the achievements list before leaving it.
                game.Press(Keys.Down);
                BackToExtras(game);
            }
        }

        private static void EarnAchievement()
        {
            using (GameHarness game = new GameHarness())
            {
                // A saved game that has seen the ending with five single-player characters.
                foreach (int robot in new[] { 0, 2, 3, 4, 5 })
                    Configuration.Data.Save.defeatedTheGameWith[robot] = true;
                // The flags are set before the title screen appears, and by then exactly one
                // achievement pop-up exists, achievement 18 is set, and one point is written to
                // the file.
                game.Until(() => game.Top<TitleScreen>() != null);
                Assert.Single(game.Game.Components.OfType<AchievementNotification>());
                Assert.True(Configuration.Data.Save.Achievements[18]);
                Assert.Contains("<points>1</points>", File.ReadAllText(Path.Combine(game.Folder, "MM25DConfig.xml")));
            }
        }

        private static void BuyCharacter()
        {
            using (GameHarness game = new GameHarness())
            {
                // One point is exactly enough for the first shop entry; after buying it, DrLight
                // is available and zero points are saved.
                Configuration.Data.Save.points = 1;
                Open(game, 1);
                game.Until(() => game.Top<UnlockablesScreen>() != null, 300);
                game.Press(Keys.Enter);
                Assert.Contains("DrLight", Configuration.Data.Save.availableRobots);
                Assert.Contains("<points>0</points>", File.ReadAllText(Path.Combine(game.Folder, "MM25DConfig.xml")));
            }
        }

        private static void Gallery()
        {
            using (GameHarness game = new GameHarness())
            {
                // Unlockables[4] is set before the gallery opens, and Right then browses within
                // it.
                Configuration.Data.Save.Unlockables[4] = true;
                Open(game, 2);
                game.Until(() => game.Top<GalleryScreen>() != null, 300);
                game.Press(Keys.Right);
                BackToExtras(game);
            }
        }

        private static void Credits()
        {
            using (GameHarness game = new GameHarness())
            {
                // With no Unlockables entry set, the same item index as Gallery leads to
                // CreditsScreen. The credits end without any key, and the second wait allows them
                // 900 frames to return to a ready Extras menu.
                Open(game, 2);
                game.Until(() => game.Top<CreditsScreen>() != null, 900);
                game.Until(() => game.Top<TitleScreen>() != null && Menu_Extras._menu.CurrentState == Menu.State.ready, 900);
            }
        }
    }
}
