/*
 * Starts a fresh harness, drives it to the title menu and checks that MM25DConfig.xml was created
 * in the harness folder.
 */
using System.IO;
using Xunit;

namespace MM25D.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartReachesTheTitleMenu()
        {
            Isolated.Run(ReachTitleMenu);
        }

        private static void ReachTitleMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToTitleMenu();
                Assert.True(File.Exists(Path.Combine(game.Folder, "MM25DConfig.xml")));
            }
        }
    }
}
