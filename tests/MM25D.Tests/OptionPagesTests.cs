using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// The Video, Controls and Misc pages of Options on the title (Audio: OptionsTests).
    /// </summary>
    public class OptionPagesTests
    {
        [Fact]
        public void FullscreenChosenInVideoIsAppliedAndSaved()
        {
            Isolated.Run(Fullscreen);
        }

        [Fact]
        public void AKeyAndAPadButtonBoundInControlsWorkAtOnce()
        {
            Isolated.Run(Rebind);
        }

        [Fact]
        public void FriendlyFireTurnedOnInMiscIsSaved()
        {
            Isolated.Run(FriendlyFire);
        }

        /// <summary>
        /// From the title menu to Options, then down to the page and confirm it.
        /// </summary>
        private static void Open(GameHarness game, int page)
        {
            game.ToTitleMenu();
            foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
                game.Press(key);
            game.Frames(90);
            for (int i = 0; i < page; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.Frames(90);
        }

        private static string Settings(GameHarness game)
        {
            return File.ReadAllText(Path.Combine(game.Folder, "MM25DConfig.xml"));
        }

        private static void Fullscreen()
        {
            using (GameHarness game = new GameHarness())
            {
                Open(game, 1);
                // Fullscreen: No › Yes, confirmed.
                foreach (Keys key in new[] { Keys.Down, Keys.Right, Keys.Enter })
                    game.Press(key);
                Assert.True(game.Game.GraphicsDevice.PresentationParameters.IsFullScreen);
                Assert.Contains("<FullScreen>true</FullScreen>", Settings(game));
            }
        }

        private static void Rebind()
        {
            using (GameHarness game = new GameHarness())
            {
                Open(game, 2);
                game.Press(Keys.Enter);
                game.Frames(90);
                Menu player = game.Game.Components.OfType<Menu>().First(m => m.MenuPoints.Count == 12);
                // Shoot › the key A; Jump › button A of the first pad.
                foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.A, Keys.Down, Keys.Enter })
                    game.Press(key);
                PressPadButton(game, VirtualPad());
                Assert.Equal(Keys.A, (Keys)Configuration.Data.Controls.Mapping[0][4]);
                Assert.Contains("<ButtonID>0</ButtonID>", Settings(game));
                // Delete alone on the row below (Quick menu, Left Ctrl) clears it, shown and saved.
                game.Press(Keys.Down);
                game.Press(Keys.Delete);
                Assert.Equal("N/A", ((MenuItemList)player.MenuPoints[6]).List[0]);
                Assert.DoesNotContain("LeftControl", Settings(game));
                // The pad button backs out (Jump), the key confirms Player 1 again (Shoot).
                PressPadButton(game, VirtualPad());
                game.Until(() => player.CurrentState == Menu.State.hidden, 120);
                game.Frames(60);
                game.Press(Keys.A);
                game.Until(() => player.CurrentState == Menu.State.ready, 120);
            }
        }

        private static void FriendlyFire()
        {
            using (GameHarness game = new GameHarness())
            {
                Open(game, 3);
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                Assert.True(Globals.FriendlyFire);
                Assert.Contains("<FriendlyFire>true</FriendlyFire>", Settings(game));
            }
        }

        private const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)]
        private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);

        [DllImport(Sdl)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Sdl)]
        private static extern void SDL_JoystickUpdate();

        private static IntPtr _pad;

        /// <summary>
        /// A game controller plugged into SDL and announced to MonoGame's GamePad as SDL's event
        /// loop does (the harness drives frames without that loop).
        /// </summary>
        private static IntPtr VirtualPad()
        {
            if (_pad == IntPtr.Zero)
            {
                int device = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                _pad = SDL_JoystickOpen(device);
                typeof(GamePad).GetMethod("AddDevice", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { device });
            }
            return _pad;
        }

        private static void PressPadButton(GameHarness game, IntPtr pad)
        {
            foreach (byte down in new byte[] { 1, 0 })
            {
                SDL_JoystickSetVirtualButton(pad, 0, down);
                SDL_JoystickUpdate();
                game.Frames(3);
            }
        }
    }
}
