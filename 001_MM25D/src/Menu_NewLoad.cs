/*
 * A two-item menu offering "New game" and "Load". Show lines it up with the parent's StartX, opens
 * it and remembers whether the game is single player. When the menu hides, the state handler
 * follows the stored choice. New game opens the difficulty menu as a child of this one. Load opens
 * the SaveLoadScreen in single player or multiplayer mode, based on that flag. Back returns to the
 * main menu.
 */
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_NewLoad
    {
        /// <summary>
        /// Set by Show and read only when Load is chosen, to pick the SaveLoadScreen mode.
        /// </summary>
        static bool single = false;
        private enum Actions { nothing, load, newg, back }

        public static Menu _menu = new Menu();

        private static Menu_NewLoad.Actions _action = Menu_NewLoad.Actions.nothing;


        public static void CalcPosition()
        {
            _menu.CalcPositions();
        }
        public static void Init()
        {
            MenuItemSimple item0 = new MenuItemSimple();
            item0.TextDrawer.Text = "New game";
            item0.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_New_OnKeyDown);
            _menu.MenuPoints.Add(item0);
            // The size is computed while only "New game" is in the list.
            _menu.CalcSize(250);

            MenuItemSimple item1 = new MenuItemSimple();
            item1.TextDrawer.Text = "Load";
            item1.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Load_OnKeyDown);
            _menu.MenuPoints.Add(item1);

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);
        }

        /// <summary>
        /// parent must not be null, because its StartX is read first.
        /// </summary>
        public static void Show(Menu parent, bool single)
        {
            _menu.StartX = parent.StartX;
            _menu.CalcPositions();
            _menu.Show(parent);
            // Selection resets to "New game" on every Show.
            _menu.SelectedMenuPointIndex = 0;
            Menu_NewLoad.single = single;
        }

        public static void Hide()
        {
            _menu.Hide();
        }

        static void mp_Load_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_NewLoad.Actions.load;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_NewLoad.Actions.back;
                _menu.Hide();
            }
        }


        static void mp_New_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_NewLoad.Actions.newg;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_NewLoad.Actions.back;
                _menu.Hide();
            }
        }

        /// <summary>
        /// Runs each time the menu hides and acts on the choice the key handlers stored in _action.
        /// </summary>
        static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Menu_NewLoad.Actions.newg:
                        Menu_Difficulty.Show(_menu);
                        break;
                    case Menu_NewLoad.Actions.load:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new SaveLoadScreen(MM25DGame.Instance, false, single ? MM25D.StageSelectScreen.Mode.SINGLEPLAYER : MM25D.StageSelectScreen.Mode.MULTIPLAYER) });
                        break;
                    case Menu_NewLoad.Actions.back:
                        Menu_Main.Show(null);
                        break;

                }
                // Cleared after every hide, so a later hide with no choice does nothing.
                _action = Menu_NewLoad.Actions.nothing;
            }
        }
    }
}
