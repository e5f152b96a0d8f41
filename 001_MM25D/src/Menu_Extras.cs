/*
 * The extras menu, kept as static state. Init clears the menu and rebuilds its items:
 * Achievements, Unlockables and Credits always appear. Challenge stage, Spark Man stage and
 * Gallery appear only when save unlock flags 3, 9 and 4 are set. The flags are read only when Init
 * runs, so later unlocks show up only after Init runs again. Each item's key handler stores a
 * choice in _action and hides the menu. The hidden-state handler acts on that choice and then
 * resets it: it loads a screen, starts a scenario stage select, exits, or returns to the main
 * menu.
 */
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_Extras
    {

        private enum Actions { exit, nothing, unlockables, challengemap, sparkman, gallery, achievements, credits, back }

        public static Menu _menu = new Menu(50);

        private static Menu_Extras.Actions _action = Menu_Extras.Actions.nothing;

        public static void Init()
        {

            // Selection goes back to the first item, and the list is cleared so a second Init
            // rebuilds the items instead of appending to them.
            _menu.SelectedMenuPointIndex = 0;
            _menu.MenuPoints.Clear();

            MenuItemSimple item0 = new MenuItemSimple();
            item0.TextDrawer.Text = "Achievements";
            item0.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Achievements_OnKeyDown);
            _menu.MenuPoints.Add(item0);

            MenuItemSimple item1 = new MenuItemSimple();
            item1.TextDrawer.Text = "Unlockables";
            item1.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Unlockables_OnKeyDown);
            _menu.MenuPoints.Add(item1);


            MenuItemSimple item3 = new MenuItemSimple();
            item3.TextDrawer.Text = "Challenge stage";
            item3.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Challenges_OnKeyDown);
            // Item3 is always created but added only when unlock flag 3 is set.
            if (Configuration.Data.Save.Unlockables[3])
            {
                _menu.MenuPoints.Add(item3);
            }


            MenuItemSimple item4 = new MenuItemSimple();
            item4.TextDrawer.Text = "Spark Man stage";
            item4.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_SparkMan_OnKeyDown);
            if (Configuration.Data.Save.Unlockables[9])
            {
                _menu.MenuPoints.Add(item4);
            }

            // The handler is subscribed here, twice more below and once on every Show. Each hide
            // runs it once per subscription. The first run acts and resets _action to nothing, so
            // the later runs match no case.
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);


            MenuItemSimple item5 = new MenuItemSimple();
            item5.TextDrawer.Text = "Gallery";
            item5.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Gallery_OnKeyDown);
            if (Configuration.Data.Save.Unlockables[4])
            {
                _menu.MenuPoints.Add(item5);
            }
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);



            MenuItemSimple item7 = new MenuItemSimple();
            item7.TextDrawer.Text = "Credits";
            item7.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Credits_OnKeyDown);
            _menu.MenuPoints.Add(item7);
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);
        }

        /// <summary>
        /// The menu is shown before MenuBorder is cleared.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.Show(parent);
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);
            _menu.offset -= new Vector2(0, 0);
            _menu.MenuBorder = false;
        }

        public static void Hide()
        {
            _menu.Hide();
        }

        /// <summary>
        /// Confirm is checked before cancel. If both register in the same frame, back overwrites
        /// the confirmed choice.
        /// </summary>
        static void mp_Unlockables_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.unlockables;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }

        static void mp_Challenges_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.challengemap;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }
        static void mp_SparkMan_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.sparkman;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }


        static void mp_Gallery_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.gallery;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }
        static void mp_Credits_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.credits;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }

        static void mp_Achievements_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Menu_Extras.Actions.achievements;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_Extras.Actions.back;
                _menu.Hide();
            }
        }


        static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    // Both challenge and Spark Man start a scenario game with lives1 and lives2
                    // set to 4, then load the stage select in the matching mode.
                    case Menu_Extras.Actions.challengemap:
                        MM25DGame.Instance.Gametype = GameType.SCENARIO;
                        Configuration.Data.Save.lives1 = 4;
                        Configuration.Data.Save.lives2 = 4;
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new StageSelectScreen(StageSelectScreen.Mode.CHALLENGE) });
                        break;
                    case Menu_Extras.Actions.sparkman:
                        MM25DGame.Instance.Gametype = GameType.SCENARIO;
                        Configuration.Data.Save.lives1 = 4;
                        Configuration.Data.Save.lives2 = 4;
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new StageSelectScreen(StageSelectScreen.Mode.SPARKMAN) });
                        break;
                    case Menu_Extras.Actions.credits:
                        // CreditsScreen is given the name "TitleScreen".
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new CreditsScreen(MM25DGame.Instance, "TitleScreen") });
                        break;
                    case Menu_Extras.Actions.gallery:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new GalleryScreen(MM25DGame.Instance) });
                        break;
                    case Menu_Extras.Actions.unlockables:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new UnlockablesScreen(MM25DGame.Instance) });
                        break;
                    case Menu_Extras.Actions.exit:
                        MM25DGame.Instance.Exit();
                        break;
                    case Menu_Extras.Actions.achievements:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new GameScreen[] { new AchievementsScreen(MM25DGame.Instance) });
                        break;
                    case Menu_Extras.Actions.back:
                        // Back opens the main menu with no parent.
                        Menu_Main.Show(null);
                        break;

                }
                // Cleared after every hide, so a later hide with no choice does nothing.
                _action = Menu_Extras.Actions.nothing;
            }
        }
    }
}
