/*
 * Calls game and settings code directly, without the menus. Each fact runs its check through
 * Isolated.Run in a fresh GameHarness, changes the shared Configuration.Data in place and asserts
 * what Save, Load and the slot methods make of it.
 */
using System.IO;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the difficulty filter of stage content, the settings file and
    /// the save slots.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void DifficultyFilterKeepsUntaggedNamesAndThoseOfTheCurrentDifficulty()
        {
            Isolated.Run(DifficultyFilter);
        }

        private static void DifficultyFilter()
        {
            using (GameHarness game = new GameHarness())
            {
                game.Game.Difficulty = StageSelectScreen.Difficulty.EASY;
                Assert.True(game.Game.ShouldBeIncluded("Block"));
                Assert.True(game.Game.ShouldBeIncluded(null));
                // A name may carry several tags after its base: Block_easy_normal is kept at EASY
                // and NORMAL but dropped at HARD, while Block_hard is kept only at HARD.
                Assert.True(game.Game.ShouldBeIncluded("Block_easy_normal"));
                Assert.False(game.Game.ShouldBeIncluded("Block_hard"));
                game.Game.Difficulty = StageSelectScreen.Difficulty.NORMAL;
                Assert.True(game.Game.ShouldBeIncluded("Block_easy_normal"));
                Assert.False(game.Game.ShouldBeIncluded("Block_easy"));
                game.Game.Difficulty = StageSelectScreen.Difficulty.HARD;
                Assert.False(game.Game.ShouldBeIncluded("Block_easy_normal"));
                Assert.True(game.Game.ShouldBeIncluded("Block_hard"));
                // Matching is case-sensitive.
                Assert.True(game.Game.ShouldBeIncluded("Block_EASY"));
            }
        }

        [Fact]
        public void SettingsSurviveASaveAndAnUnreadableOrOlderFileIsMended()
        {
            Isolated.Run(SettingsFile);
        }

        private static void SettingsFile()
        {
            using (GameHarness game = new GameHarness())
            {
                // Values are set on the shared Configuration.Data, saved and then loaded again, so
                // the equality shows that the volume survives a round trip through the file.
                Configuration.Data.Audio.MusicVolume = 0.25f;
                Configuration.Data.Save.Achievements[3] = true;
                Configuration.Save();
                Configuration.Load();
                Assert.Equal(0.25f, Configuration.Data.Audio.MusicVolume);

                // A file from before there were 20 achievements grows and keeps its flags.
                string text = File.ReadAllText("MM25DConfig.xml");
                int start = text.IndexOf("<Achievements>"), end = text.IndexOf("</Achievements>");
                // Replaces the stored achievements list with four entries, of which only index 3
                // is true, and keeps the rest of the file as written.
                File.WriteAllText("MM25DConfig.xml", text.Substring(0, start)
                    + "<Achievements><boolean>false</boolean><boolean>false</boolean><boolean>false</boolean><boolean>true</boolean>"
                    + text.Substring(end));
                Configuration.Load();
                // Load must pad the short array out to 20 entries without resetting the flag
                // already stored at index 3.
                Assert.Equal(20, Configuration.Data.Save.Achievements.Length);
                Assert.True(Configuration.Data.Save.Achievements[3]);

                // Unparseable text makes Load fall back to defaults, so the music volume is 0.5
                // instead of the saved 0.25, and the file itself is rewritten with those defaults.
                File.WriteAllText("MM25DConfig.xml", "not a settings file");
                Configuration.Load();
                Assert.Equal(0.5f, Configuration.Data.Audio.MusicVolume);
                Assert.Contains("<MusicVolume>0.5</MusicVolume>", File.ReadAllText("MM25DConfig.xml"));
            }
        }

        [Fact]
        public void ASaveSlotRestoresTheRunWithLivesCappedAtNine()
        {
            Isolated.Run(SaveSlot);
        }

        private static void SaveSlot()
        {
            using (GameHarness game = new GameHarness())
            {
                // Sets a defeated stage, etank1, lives and difficulty, then saves them to
                // single-player slot 1. Each is overwritten in memory afterwards, so the later
                // load has to bring them back.
                Configuration.Data.Save.defeatedStages[2] = true;
                Configuration.Data.Save.etank1 = 3;
                Configuration.Data.Save.lives1 = 7;
                game.Game.Difficulty = StageSelectScreen.Difficulty.HARD;
                Configuration.SaveFileSinglePlayer(1);
                Assert.True(Configuration.FileExists(1, StageSelectScreen.Mode.SINGLEPLAYER));
                // Slots are kept per mode: after this save, slot 1 exists for single player but
                // not for multiplayer.
                Assert.False(Configuration.FileExists(1, StageSelectScreen.Mode.MULTIPLAYER));

                Configuration.Data.Save.defeatedStages = new bool[9];
                Configuration.Data.Save.etank1 = 0;
                game.Game.Difficulty = StageSelectScreen.Difficulty.EASY;
                Assert.True(Configuration.LoadSaveFileSingle(1));
                Assert.True(Configuration.Data.Save.defeatedStages[2]);
                Assert.Equal(3, Configuration.Data.Save.etank1);
                Assert.Equal(7, Configuration.Data.Save.lives1);
                Assert.Equal(StageSelectScreen.Difficulty.HARD, game.Game.Difficulty);

                // Edits the slot file saveS1 by hand to hold 12 lives; loading it yields 9, so the
                // cap applies when a slot is read.
                File.WriteAllText("saveS1", File.ReadAllText("saveS1").Replace("<lives>7</lives>", "<lives>12</lives>"));
                Assert.True(Configuration.LoadSaveFileSingle(1));
                Assert.Equal(9, Configuration.Data.Save.lives1);
                // A slot that was never written returns false instead of loading.
                Assert.False(Configuration.LoadSaveFileSingle(5));
            }
        }
    }
}
