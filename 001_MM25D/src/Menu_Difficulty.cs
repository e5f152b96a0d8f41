/*
 * Lets the player pick Easy, Normal or Hard from the title screen and starts a new game at that
 * setting. Show aligns the menu with its parent and preselects Normal, and moving the cursor
 * mirrors the index into the title screen's difficulty display. Each item's key handler stores a
 * pending action and hides the menu. Once the menu is fully hidden, the state handler applies that
 * action: it sets the difficulty and lives and loads stage select, or it returns to the main menu
 * on back. Every callback casts the top screen to TitleScreen, so the code relies on a TitleScreen
 * being on top of the screen stack.
 */
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_Difficulty
    {
        public static Menu _menu = new Menu();
        /// <summary>
        /// Pending choice; it is consumed and reset when the menu reaches the hidden state.
        /// </summary>
        private static Actions _action = Actions.nothing;

        public static void CalcPosition()
        {
            _menu.CalcPositions();
        }

        private enum Actions
        {
            nothing,
            startEasy,
            startNormal,
            startHard,
            back
        }

        public static void Init()
        {
            // Items are added as Easy, Normal, Hard, so menu indexes 0, 1 and 2 follow that order;
            // Show and SetDifficulty rely on these indexes.
            MenuItemSimple mp_Easy = new MenuItemSimple();
            mp_Easy.TextDrawer.Text = "Easy";
            mp_Easy.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Easy_OnKeyDown);
            _menu.MenuPoints.Add(mp_Easy);
            _menu.CalcSize(250);

            MenuItemSimple mp_Normal = new MenuItemSimple();
            mp_Normal.TextDrawer.Text = "Normal";
            mp_Normal.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Normal_OnKeyDown);
            _menu.MenuPoints.Add(mp_Normal);
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);

            _menu.OnCursorChanged += new Menu.CursorMovedEventHandler(_menu_OnCursorChanged);

            MenuItemSimple mp_Hard = new MenuItemSimple();
            mp_Hard.TextDrawer.Text = "Hard";
            mp_Hard.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Hard_OnKeyDown);
            _menu.MenuPoints.Add(mp_Hard);
        }

        /// <summary>
        /// Keeps the title screen's difficulty display in step with the highlighted item index.
        /// </summary>
        private static void _menu_OnCursorChanged(object sender)
        {
            (MM25DGame.ScreenManager.Peek() as TitleScreen).SetDifficulty(_menu.SelectedMenuPointIndex);
        }

        public static void Show(Menu parent)
        {
            // parent must not be null, because its StartX is copied so this menu lines up with the
            // menu that opened it.
            _menu.StartX = parent.StartX;
            _menu.CalcPositions();
            _menu.Show(parent);
            // Selects index 1, Normal, after showing, so each opening starts on the middle
            // setting.
            _menu.SelectedMenuPointIndex = 1;
        }

        public static void Hide()
        {
            (MM25DGame.ScreenManager.Peek() as TitleScreen).ShowDifficulty(false);
            _menu.Hide();
        }

        private static void mp_Normal_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.startNormal;
                _menu.Hide();
            }

            // Checked after the confirm branch, so if both inputs register in one call the back
            // action wins.
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
        }
        private static void mp_Easy_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.startEasy;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
        }
        private static void mp_Hard_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.startHard;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
        }

        private static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            // On ready, the difficulty display is turned on and synced to the current index; on
            // hide, it is turned off before the hide transition finishes.
            if (e.State == Menu.State.ready)
            {
                (MM25DGame.ScreenManager.Peek() as TitleScreen).ShowDifficulty(true);
                (MM25DGame.ScreenManager.Peek() as TitleScreen).SetDifficulty(_menu.SelectedMenuPointIndex);
            }
            if (e.State == Menu.State.hide)
            {
                (MM25DGame.ScreenManager.Peek() as TitleScreen).ShowDifficulty(false);
            }
            if (e.State == Menu.State.hidden)
            {
                // Before any outcome, even back, the buster-only state is reset and the noetanks
                // flag is set.
                Globals.ResetBusterOnly();
                Globals.noetanks = true;
                switch (_action)
                {
                    case Actions.startEasy:
                        MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.EASY;
                        // Lives per difficulty: Easy gives 9, Normal 4 and Hard 2, written to both
                        // player slots even in single-player.
                        Configuration.Data.Save.lives1 = 9;
                        Configuration.Data.Save.lives2 = 9;

                        // With KhatCheats[1] set, every difficulty overrides the lives to 30.
                        if (Globals.KhatCheats[1])
                        {
                            Configuration.Data.Save.lives1 = 30;
                            Configuration.Data.Save.lives2 = 30;
                        }
                        // Loads a StageSelectScreen in the game's current multiplayer mode through
                        // the loading screen.
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                        break;
                    case Actions.startNormal:
                        MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.NORMAL;
                        Configuration.Data.Save.lives1 = 4;
                        Configuration.Data.Save.lives2 = 4;

                        if (Globals.KhatCheats[1])
                        {
                            Configuration.Data.Save.lives1 = 30;
                            Configuration.Data.Save.lives2 = 30;
                        }
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                        break;
                    case Actions.startHard:
                        MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.HARD;
                        Configuration.Data.Save.lives1 = 2;
                        Configuration.Data.Save.lives2 = 2;

                        if (Globals.KhatCheats[1])
                        {
                            Configuration.Data.Save.lives1 = 30;
                            Configuration.Data.Save.lives2 = 30;
                        }
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                        break;
                    case Actions.back:
                        Menu_Main.Show(null);
                        break;
                }
                // Cleared so that a later hide not caused by a choice does nothing.
                _action = Actions.nothing;
            }
        }
    }
}
