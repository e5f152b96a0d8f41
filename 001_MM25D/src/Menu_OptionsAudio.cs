/*
 * Builds and runs a static audio options menu with three entries, in this order: a two-choice
 * music mode list, then music and SFX volume lists labeled 0 to 100. Init must run once to wire
 * the item handlers and fill the volume labels. Show then places the menu after its parent and
 * syncs the mode choice from the saved configuration. While the menu is open, left and right input
 * moves a volume index in tenth steps and writes both volumes into Configuration.Data.Audio at
 * once, while the mode list changes on new presses and is applied through SelectRemix. Hiding
 * records its cause in _action, which the state handler reads to save the volumes and reopen the
 * main options menu.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

#endregion

namespace MM25D
{
    public static class Menu_OptionsAudio
    {
        /// <summary>
        /// Shared by every handler here; its items are added in Init in the same order they appear.
        /// </summary>
        private static Menu _menu = new Menu();
        /// <summary>
        /// Set just before _menu.Hide so that _menu_OnStateChanged, which runs when the menu
        /// becomes hidden, knows why it closed; only back triggers the save and return.
        /// </summary>
        private static Actions _action = Actions.nothing;
        private static MenuItemList _mp_Music = new MenuItemList();
        private static MenuItemList _mp_SFX = new MenuItemList();
        /// <summary>
        /// Index 0 holds "Original" and index 1 holds "Remix"; SelectRemix treats index 1 as remix
        /// on.
        /// </summary>
        private static MenuItemList _mp_Remix = new MenuItemList();

        /// <summary>
        /// Calling this a second time would subscribe every handler again and append the three
        /// items and all 101 labels a second time.
        /// </summary>
        public static void Init()
        {
            _menu.OnStateChanged += _menu_OnStateChanged;

            /*
             * MENU POINT: Music Mode
             */
            _mp_Remix.TextDrawer.Text = "Music Mode";
            _mp_Remix.OnKeyDown += _mp_Remix_OnKeyDown;
            _menu.MenuPoints.Add(_mp_Remix);

            _mp_Remix.List.Add("Original");
            _mp_Remix.List.Add("Remix");

            /*
             * MENU POINT: Music Volume
             */
            _mp_Music.TextDrawer.Text = "Music";
            _mp_Music.OnKeyPressedDown += mp_Music_OnKeyPressedDown;
            _mp_Music.OnKeyDown += _mp_Music_OnKeyDown;
            _menu.MenuPoints.Add(_mp_Music);

            /*
             * MENU POINT: SFX Volume
             */
            _mp_SFX.TextDrawer.Text = "SFX";
            _mp_SFX.OnKeyPressedDown += _mp_SFX_OnKeyPressedDown;
            _mp_SFX.OnKeyDown += _mp_SFX_OnKeyDown;
            _menu.MenuPoints.Add(_mp_SFX);

            // Initial width only; Show recomputes it from the parent's scale each time the menu
            // opens.
            _menu.CalcSize(680);

            // The bound is inclusive, so each list gets 101 labels and index i shows the label i;
            // the largest index, List.Count - 1, is 100.
            for (int i = 0; i <= 100; ++i)
            {
                AddMusicVolume(i.ToString());
                AddSFXVolume(i.ToString());
            }

        }
        private static void _mp_SFX_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
        }

        private static void _mp_Music_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
        }

        public static void SelectRemix(bool f)
        {
            // Only a real change saves the configuration and restarts the music, so reselecting
            // the current mode does nothing.
            if (f != Configuration.Data.Audio.Remix)
            {
                Configuration.Data.Audio.Remix = f;

                // Persists at once, so the mode survives even if the menu is later closed without
                // back.
                Configuration.Save();

                // Change music in the screen before the pause menu
                if (MM25DGame.ScreenManager.GetScreens().Length >= 2)
                    MM25DGame.ScreenManager.GetScreens()[MM25DGame.ScreenManager.GetScreens().Length - 2].ChangeMusic();
                else
                    MM25DGame.ScreenManager.Peek().ChangeMusic();
            }
        }

        private static void _mp_Remix_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                // Apply Music Mode selection
                SelectRemix(_mp_Remix.ListIndex == 1);

                // Set before Hide so the state handler that Hide triggers already sees back and
                // saves.
                _action = Actions.back;
                _menu.Hide();
            }

            // Accepts Right from either input's mapped button or the keyboard; the index wraps, so
            // with two entries 1 + 1 = 2 is reset to 0.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out PlayerIndex _) || MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out PlayerIndex _) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right, null, out PlayerIndex _))
            {
                _mp_Remix.ListIndex++;
                if (_mp_Remix.ListIndex >= _mp_Remix.List.Count)
                    _mp_Remix.ListIndex = 0;
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out PlayerIndex _) || MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out PlayerIndex _) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left, null, out PlayerIndex _))
            {
                // Wraps the other way: 0 - 1 = -1 is reset to Count - 1, which is 1.
                _mp_Remix.ListIndex--;
                if (_mp_Remix.ListIndex < 0)
                    _mp_Remix.ListIndex = _mp_Remix.List.Count - 1;
            }

            // Applies the choice without closing the menu, unlike cancel.
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectRemix(_mp_Remix.ListIndex == 1);
            }
        }

        public static void AddMusicVolume(string res)
        {
            _mp_Music.List.Add(res);
        }
        /// <summary>
        /// The value equals the shown percentage because labels are 0 to 100; no range check is
        /// made here.
        /// </summary>
        public static void SetMusicVolume(int i)
        {
            _mp_Music.ListIndex = i;
        }

        public static void SetSFXVolume(int i)
        {
            _mp_SFX.ListIndex = i;
        }
        public static void AddSFXVolume(string res)
        {
            _mp_SFX.List.Add(res);
        }

        /// <summary>
        /// Each call in which IsKeyPressed reports Right or Left moves the index by 0.1, so ten
        /// such calls advance one label.
        /// </summary>
        private static void _mp_SFX_OnKeyPressedDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.input1.IsKeyPressed(PlayerIndex.One, Configuration.inputButtons.RIGHT, out PlayerIndex _)
                        || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out PlayerIndex _)
                        || MM25DGame.ScreenManager.input1.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Right, null, out PlayerIndex _))
            {
                // The index is fractional, so it can sit at values such as 42.3 between labels.
                _mp_SFX.ListIndex += 0.1f;
                // Caps at the last label, index 100; the Clamp that follows also holds it within 0
                // to 100 whatever the list length.
                if (_mp_SFX.ListIndex >= _mp_SFX.List.Count)
                    _mp_SFX.ListIndex = _mp_SFX.List.Count - 1;
                _mp_SFX.ListIndex = MathHelper.Clamp(_mp_SFX.ListIndex, 0, 100);

                // Both volumes are recomputed from their indices, not only the one that changed:
                // an index of 42.3 gives 42.3 / 100 = 0.423, then each is clamped to 0 to 1.
                Configuration.Data.Audio.MusicVolume = _mp_Music.ListIndex / 100;
                Configuration.Data.Audio.SoundVolume = _mp_SFX.ListIndex / 100;
                Configuration.Data.Audio.MusicVolume = MathHelper.Clamp(Configuration.Data.Audio.MusicVolume, 0, 1);
                Configuration.Data.Audio.SoundVolume = MathHelper.Clamp(Configuration.Data.Audio.SoundVolume, 0, 1);

                // Passes the music volume to AudioPlayer, the same value the music handler passes.
                AudioPlayer.ChangeVolume(Configuration.Data.Audio.MusicVolume);
            }
            if (MM25DGame.ScreenManager.input1.IsKeyPressed(PlayerIndex.One, Configuration.inputButtons.LEFT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.LEFT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Left, null, out PlayerIndex _))

            {
                // Floors the index at 0 so the derived volume cannot go negative.
                _mp_SFX.ListIndex -= 0.1f;
                if (_mp_SFX.ListIndex < 0)
                    _mp_SFX.ListIndex = 0;
                _mp_SFX.ListIndex = MathHelper.Clamp(_mp_SFX.ListIndex, 0, 100);

                Configuration.Data.Audio.MusicVolume = _mp_Music.ListIndex / 100;
                Configuration.Data.Audio.SoundVolume = _mp_SFX.ListIndex / 100;
                Configuration.Data.Audio.MusicVolume = MathHelper.Clamp(Configuration.Data.Audio.MusicVolume, 0, 1);
                Configuration.Data.Audio.SoundVolume = MathHelper.Clamp(Configuration.Data.Audio.SoundVolume, 0, 1);

                AudioPlayer.ChangeVolume(Configuration.Data.Audio.MusicVolume);
            }
        }

        /// <summary>
        /// Mirrors the SFX handler, but moves _mp_Music and rewrites both stored volumes the same
        /// way.
        /// </summary>
        private static void mp_Music_OnKeyPressedDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsKeyPressed(PlayerIndex.One, Configuration.inputButtons.RIGHT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Right, null, out PlayerIndex _))
            {
                // From 99.95, one step gives 100.05, which the check below caps to 100, a volume
                // of 1.0.
                _mp_Music.ListIndex += 0.1f;
                if (_mp_Music.ListIndex >= _mp_Music.List.Count)
                    _mp_Music.ListIndex = _mp_Music.List.Count - 1;
                _mp_Music.ListIndex = MathHelper.Clamp(_mp_Music.ListIndex, 0, 100);

                Configuration.Data.Audio.MusicVolume = _mp_Music.ListIndex / 100;
                Configuration.Data.Audio.SoundVolume = _mp_SFX.ListIndex / 100;
                Configuration.Data.Audio.MusicVolume = MathHelper.Clamp(Configuration.Data.Audio.MusicVolume, 0, 1);
                Configuration.Data.Audio.SoundVolume = MathHelper.Clamp(Configuration.Data.Audio.SoundVolume, 0, 1);

                AudioPlayer.ChangeVolume(Configuration.Data.Audio.MusicVolume);
            }
            if (MM25DGame.ScreenManager.input1.IsKeyPressed(PlayerIndex.One, Configuration.inputButtons.LEFT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.LEFT, out PlayerIndex _)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Left, null, out PlayerIndex _))
            {
                _mp_Music.ListIndex -= 0.1f;
                if (_mp_Music.ListIndex < 0)
                    _mp_Music.ListIndex = 0;
                _mp_Music.ListIndex = MathHelper.Clamp(_mp_Music.ListIndex, 0, 100);

                Configuration.Data.Audio.MusicVolume = _mp_Music.ListIndex / 100;
                Configuration.Data.Audio.SoundVolume = _mp_SFX.ListIndex / 100;
                Configuration.Data.Audio.MusicVolume = MathHelper.Clamp(Configuration.Data.Audio.MusicVolume, 0, 1);
                Configuration.Data.Audio.SoundVolume = MathHelper.Clamp(Configuration.Data.Audio.SoundVolume, 0, 1);

                AudioPlayer.ChangeVolume(Configuration.Data.Audio.MusicVolume);
            }
        }

        /// <summary>
        /// Must run after Init, since it reuses the items built there.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.StartX = parent.StartX;
            _menu.Centered = parent.Centered;
            // The width scales with the overlay: an OverlayScale.X of 1.5 gives 600 * 1.5 = 900.
            _menu.CalcSize((int)(600 * MM25DGame.Instance.OverlayScale.X));

            // Select currently used music mode
            _mp_Remix.ListIndex = Configuration.Data.Audio.Remix ? 1 : 0;
            // Handing over the parent lets the main options menu be reopened from its stored
            // Parent when this menu closes.
            _menu.Show(parent);
        }
        /// <summary>
        /// Acts only when the menu reaches hidden and _action is back; it rewrites both volumes
        /// from the indices, saves, pushes the music volume to AudioPlayer, then returns to the
        /// main options menu.
        /// </summary>
        private static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back:
                        {
                            Configuration.Data.Audio.MusicVolume = _mp_Music.ListIndex / 100;
                            Configuration.Data.Audio.SoundVolume = _mp_SFX.ListIndex / 100;
                            Configuration.Save();

                            AudioPlayer.ChangeVolume(Configuration.Data.Audio.MusicVolume);

                            Menu_OptionsMain.Show(Menu_OptionsMain.menu.Parent);
                        } break;
                }
            }
        }

        /// <summary>
        /// Records how the menu closed; nothing is the starting value and back is set by every
        /// cancel path.
        /// </summary>
        private enum Actions
        {
            nothing,
            back
        }
    }
}
