using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using MM25D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MM25D.Tests
{
    /// <summary>
    /// Starts the game as Program does, in its own working directory, and drives it frame by
    /// frame; keys reach it through MonoGame's keyboard state, as a player's do.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        private static readonly MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);

        public readonly MM25DGame Game;
        public readonly string Folder;

        public GameHarness(string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("mm25d").FullName;
            Directory.SetCurrentDirectory(Folder);
            Game = new MM25DGame();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after maxFrames.
        /// </summary>
        public void Until(Func<bool> condition, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Game.RunOneFrame();
            Assert.True(condition(), "the game did not get there in " + maxFrames + " frames");
        }

        /// <summary>
        /// Holds the key for a few frames, then lets it go.
        /// </summary>
        public void Press(Keys key)
        {
            Hold(key);
            Frames(3);
            Hold();
            Frames(3);
        }

        /// <summary>
        /// From now on these keys are down, and no others.
        /// </summary>
        public void Hold(params Keys[] keys)
        {
            SetKeys.Invoke(null, new object[] { new List<Keys>(keys) });
        }

        public ProtoMan Player1
        {
            get { return MM25DGame.Instance.Players[0].Robot as ProtoMan; }
        }

        /// <summary>
        /// From the title: Single Player › New game › Normal, then the stage-select cell (column,
        /// row; the cursor starts at the centre, 1, 1), then the first robot, until the player
        /// stands in the stage.
        /// </summary>
        public void ToStoryStage(int column, int row)
        {
            ToStoryStageSelect();
            ChooseStage(column, row);
        }

        /// <summary>
        /// From the title: Single Player › New game › Normal, or the difficulty the key moves the
        /// cursor to from Normal (Up: Easy, Down: Hard), until stage select.
        /// </summary>
        public void ToStoryStageSelect(Keys difficulty = Keys.None)
        {
            ToTitleMenu();
            for (int i = 0; i < 3; i++)
            {
                if (i == 2 && difficulty != Keys.None)
                    Press(difficulty);
                Press(Keys.Enter);
                Frames(100);
            }
            Until(() => Top<StageSelectScreen>() != null);
            Frames(200);
        }

        /// <summary>
        /// On stage select: the cell, then the first robot, until the player stands in the stage.
        /// </summary>
        public void ChooseStage(int column, int row)
        {
            for (int x = 1; x != column; x += column > 1 ? 1 : -1)
                Press(column > 1 ? Keys.Right : Keys.Left);
            for (int y = 1; y != row; y += row > 1 ? 1 : -1)
                Press(row > 1 ? Keys.Down : Keys.Up);
            Press(Keys.Enter);
            Frames(150);
            Press(Keys.Enter);
            Until(() => Top<StageScreen>() != null && Player1 != null && Player1.State == EnemyStates.Idle, 2400);
        }

        public T Top<T>() where T : GameScreen
        {
            GameScreen[] screens = MM25DGame.ScreenManager.GetScreens();
            return screens.Length == 0 ? null : screens[screens.Length - 1] as T;
        }

        /// <summary>
        /// From the start to the title screen's main menu, skipping the intro video with a key.
        /// </summary>
        public void ToTitleMenu()
        {
            Until(() => Top<IntroVideoScreen>() != null || Top<TitleScreen>() != null);
            Press(Keys.Enter);
            Until(() => Top<TitleScreen>() != null && Menu_Main._menu.CurrentState == Menu.State.ready);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }
}
