/*
 * Checks that a settings change made through the menus reaches the settings file and is read back
 * by a later start. It makes two runs in order. The first goes through Options › Audio, switches
 * Music Mode and asserts on the written file. The second starts a new harness and asserts the
 * loaded setting.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    public class OptionsTests
    {
        private static string _folder;

        [Fact]
        public void AnOptionChangedInItsMenuIsSavedAndReadBackAtTheNextStart()
        {
            Isolated.Run(ChooseOriginalMusic);
            Isolated.Run(StartAgain);
        }

        private static void ChooseOriginalMusic()
        {
            using (GameHarness game = new GameHarness())
            {
                _folder = game.Folder;
                game.ToTitleMenu();
                // Main menu: Single Player, Cooperative, Versus, Options; then Options › Audio.
                foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
                    game.Press(key);
                game.Frames(90);
                game.Press(Keys.Enter);
                game.Frames(90);
                // Music Mode: Remix (the default) › Original, confirmed.
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                Assert.Contains("<Remix>false</Remix>", File.ReadAllText(Path.Combine(_folder, "MM25DConfig.xml")));
            }
        }

        private static void StartAgain()
        {
            // Built on the current directory, so the assertion holds only if this start reads the
            // file that the first run wrote.
            using (GameHarness game = new GameHarness(Directory.GetCurrentDirectory()))
            {
                Assert.False(Configuration.Data.Audio.Remix);
                game.ToTitleMenu();
            }
        }
    }
}
