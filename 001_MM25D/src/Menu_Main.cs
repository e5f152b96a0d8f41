/*
 * Builds three menu screens as static classes, each owning one Menu: the main menu, the options
 * hub and the video options. Init fills a menu with items whose OnKeyDown handlers read the input,
 * store an action and call Hide. When the Menu reports hidden, the class's state handler switches
 * on the stored action to show the next menu or start a game mode. Video options write the chosen
 * resolution and fullscreen setting to Configuration and the damage display choice to Globals.
 * Also defines the plain item type and the state event arguments used by these menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// Video settings menu with three list items that cycle with left and right; confirming applies
    /// the display mode, and Back returns to the options hub.
    /// </summary>
    public static class Menu_OptionsVideo
    {
        private enum Actions { nothing, back }
        /// <summary>
        /// The Menu constructor reads MM25DGame.Instance, so this class must first be touched after
        /// the game instance is set.
        /// </summary>
        static Menu _menu = new Menu();
        /// <summary>
        /// Set by the item handlers just before Hide and read once the menu reports hidden.
        /// </summary>
        static Actions _action = Actions.nothing;

        /// <summary>
        /// Subscribes the hidden handler and adds the items in display order. Resolution entries
        /// come separately through AddResolution. Show recomputes the size with the overlay scale.
        /// </summary>
        public static void Init()
        {
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menu_OnStateChanged); ;

            _mp_Resolution.TextDrawer.Text = "Resolution";
            _mp_Resolution.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Resolution_OnKeyDown);

            _menu.MenuPoints.Add(_mp_Resolution);

            _mp_FullScreen.TextDrawer.Text = "Fullscreen";
            _mp_FullScreen.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_mp_FullScreen_OnKeyDown);

            _menu.MenuPoints.Add(_mp_FullScreen);
            // Index 0 means fullscreen and 1 windowed; SelectFullscreen and ChangeResolution both
            // depend on this order.
            _mp_FullScreen.List.Add("Yes");
            _mp_FullScreen.List.Add("No");

            _mp_FlickerChoice.TextDrawer.Text = "Damage Display";
            _mp_FlickerChoice.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_mp_FlickerChoice_OnKeyDown);

            _menu.MenuPoints.Add(_mp_FlickerChoice);
            // Index 0 sets Globals.InvFlicker to true and index 1 sets it to false.
            _mp_FlickerChoice.List.Add("Flicker");
            _mp_FlickerChoice.List.Add("Transparent");

            _menu.CalcSize(680);
        }

        /// <summary>
        /// Static field initializers run before Init reads these fields, so the items exist when
        /// Init fills them.
        /// </summary>
        static MenuItemList _mp_Resolution = new MenuItemList();
        static MenuItemList _mp_FullScreen = new MenuItemList();
        static MenuItemList _mp_FlickerChoice = new MenuItemList();
        /// <summary>
        /// The position of each label in the list is what ChangeResolution stores as DisplayModeID,
        /// so modes must be added in display mode ID order.
        /// </summary>
        public static void AddResolution(string res)
        {
            _mp_Resolution.List.Add(res);
        }

        /// <summary>
        /// Does no range check, so the id must be a valid index into the added resolutions.
        /// </summary>
        public static void SelectResolution(int id)
        {
            _mp_Resolution.ListIndex = id;
        }

        public static void SelectFullscreen(bool fullscreen)
        {
            if(fullscreen)
            {
                _mp_FullScreen.ListIndex = 0;
            }
            else
            {
                _mp_FullScreen.ListIndex = 1;
            }
        }

        /// <summary>
        /// Cancel or jump leaves the menu; right and left cycle with wraparound (with 2 entries,
        /// right from index 1 gives 2, which becomes 0); start or shoot applies the display
        /// settings.
        /// </summary>
        static void _mp_FullScreen_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            PlayerIndex pidx;

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out pidx))
            {
                _mp_FullScreen.ListIndex++;

                if (_mp_FullScreen.ListIndex >= _mp_FullScreen.List.Count)
                {
                    _mp_FullScreen.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out pidx))
            {
                _mp_FullScreen.ListIndex--;

                if (_mp_FullScreen.ListIndex < 0)
                {
                    _mp_FullScreen.ListIndex = _mp_FullScreen.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                ChangeResolution();
            }
        }

        /// <summary>
        /// Same cycling as the fullscreen item. After applying, positions are recomputed because
        /// the panel is placed relative to the viewport size.
        /// </summary>
        static void mp_Resolution_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            PlayerIndex pidx;

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out pidx))
            {
                _mp_Resolution.ListIndex++;

                if (_mp_Resolution.ListIndex >= _mp_Resolution.List.Count)
                {
                    _mp_Resolution.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out pidx))
            {
                _mp_Resolution.ListIndex--;

                if (_mp_Resolution.ListIndex < 0)
                {
                    _mp_Resolution.ListIndex = _mp_Resolution.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                ChangeResolution();
                _menu.CalcPositions();
            }
        }

        /// <summary>
        /// The choice is written to Globals on every left or right step, so it takes effect without
        /// a confirm; start or shoot rewrites it and refreshes the layout.
        /// </summary>
        static void _mp_FlickerChoice_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            PlayerIndex pidx;

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out pidx))
            {
                _mp_FlickerChoice.ListIndex++;

                if (_mp_FlickerChoice.ListIndex >= _mp_FlickerChoice.List.Count)
                {
                    _mp_FlickerChoice.ListIndex = 0;
                }
                // Keeps Globals.InvFlicker matched to the index: 1 clears it and 0 sets it.
                if (_mp_FlickerChoice.ListIndex == 1 && Globals.InvFlicker)
                {
                    Globals.InvFlicker = false;
                }
                if (_mp_FlickerChoice.ListIndex == 0 && Globals.InvFlicker == false)
                {
                    Globals.InvFlicker = true;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out pidx) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out pidx))
            {
                _mp_FlickerChoice.ListIndex--;

                if (_mp_FlickerChoice.ListIndex < 0)
                {
                    _mp_FlickerChoice.ListIndex = _mp_FlickerChoice.List.Count - 1;
                }
                if (_mp_FlickerChoice.ListIndex == 1 && Globals.InvFlicker)
                {
                    Globals.InvFlicker = false;
                }
                if (_mp_FlickerChoice.ListIndex == 0 && Globals.InvFlicker == false)
                {
                    Globals.InvFlicker = true;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                if (_mp_FlickerChoice.ListIndex == 1 && Globals.InvFlicker)
                {
                    Globals.InvFlicker = false;
                }
                if (_mp_FlickerChoice.ListIndex == 0 && Globals.InvFlicker == false)
                {
                    Globals.InvFlicker = true;
                }
                _menu.CalcPositions();

            }
        }

        /// <summary>
        /// Does nothing unless the resolution index or fullscreen flag differs from the saved
        /// configuration. Otherwise it writes both values, asks the game to change resolution, and
        /// saves the configuration.
        /// </summary>
        static void ChangeResolution()
        {
            if (Configuration.Data.Graphics.DisplayModeID != _mp_Resolution.ListIndex || Configuration.Data.Graphics.FullScreen != (_mp_FullScreen.ListIndex == 0))
            {
                Configuration.Data.Graphics.DisplayModeID = (int)_mp_Resolution.ListIndex;
                Configuration.Data.Graphics.FullScreen = (_mp_FullScreen.ListIndex == 0);
                MM25DGame.Instance.ChangeResolution();
                Configuration.Save();
            }
        }

        /// <summary>
        /// Dereferences the parent, so it must not be null. The width is scaled by the overlay X
        /// scale, so 680 at scale 1.5 becomes 1020.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.StartX = parent.StartX;
            _menu.Centered = parent.Centered;
            _menu.CalcSize((int)((680f) * MM25DGame.Instance.OverlayScale.X));
            _menu.CalcPositions();
            _menu.Show(parent);
        }

        /// <summary>
        /// Acts only on the hidden notification; Back returns to the options hub with this menu as
        /// parent.
        /// </summary>
        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back:
                        _menu.CalcPositions();
                        Menu_OptionsMain.Show(_menu);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Options hub that opens the Audio, Video, Controls and Misc menus, or goes back to the menu
    /// it came from.
    /// </summary>
    public static class Menu_OptionsMain
    {
        public static Menu menu
        {
            get { return _menu; }
        }

        private enum Actions { nothing, video, audio, controls, misc, back }
        static Menu _menu = new Menu();
        static Actions _action = Actions.nothing;

        /// <summary>
        /// Items are added at fixed indices: Audio 0, Video 1, Controls 2, Misc 3. Show toggles
        /// index 3 directly. The size set here is replaced when Show runs.
        /// </summary>
        public static void Init()
        {
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menu_OnStateChanged);

            MenuItemSimple item_Audio = new MenuItemSimple();
            item_Audio.TextDrawer.Text = "Audio";
            item_Audio.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Audio_OnKeyDown);

            _menu.MenuPoints.Add(item_Audio);

            MenuItemSimple item_Video = new MenuItemSimple();
            item_Video.TextDrawer.Text = "Video";
            item_Video.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Video_OnKeyDown);

            _menu.MenuPoints.Add(item_Video);

            MenuItemSimple item_Controls = new MenuItemSimple();
            item_Controls.TextDrawer.Text = "Controls";
            item_Controls.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Controls_OnKeyDown);

            _menu.MenuPoints.Add(item_Controls);

            MenuItemSimple item_Misc = new MenuItemSimple();
            item_Misc.TextDrawer.Text = "Misc";
            item_Misc.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Misc_OnKeyDown);

            _menu.MenuPoints.Add(item_Misc);
            _menu.CalcSize(200);
        }

        /// <summary>
        /// If both the cancel and the confirm inputs are seen in one frame, the later assignment of
        /// video wins, and the second Hide returns early.
        /// </summary>
        static void mp_Video_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.video;
                _menu.Hide();
            }
        }

        static void mp_Misc_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.misc;
                _menu.Hide();
            }
        }

        static void mp_Audio_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.audio;
                _menu.Hide();
            }
        }

        static void mp_Controls_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.controls;
                _menu.Hide();
            }
        }

        /// <summary>
        /// Misc is enabled only when no screens are present or the top screen is the title screen.
        /// Because Misc is last, disabling it trims it cleanly from layout and selection. The
        /// enable step comes before CalcSize so the height counts only enabled items.
        /// </summary>
        public static void Show(Menu parent)
        {
            if (MM25DGame.ScreenManager.GetScreens().Length != 0 && MM25DGame.ScreenManager.Peek() is TitleScreen == false)
            {
                _menu.MenuPoints[3].Enabled = false;
            }
            else
            {
                _menu.MenuPoints[3].Enabled = true;
            }
            _menu.CalcSize(300);
            _menu.StartX = parent.StartX;
            _menu.Centered = parent.Centered;
            _menu.CalcPositions();
            _menu.Show(parent);
        }

        /// <summary>
        /// Back goes to the main menu when the top screen is the title screen, and otherwise to the
        /// in-game menu, passing it the top screen.
        /// </summary>
        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back:
                        if (MM25DGame.ScreenManager.Peek().GetType().Equals(typeof(TitleScreen)))
                        {
                            Menu_Main.Show(null);
                        }
                        else
                        {
                            Menu_IngameMain.Show(MM25DGame.ScreenManager.Peek());
                        }
                        break;
                    case Actions.audio:
                        Menu_OptionsAudio.Show(_menu);
                        break;
                    case Actions.video:
                        Menu_OptionsVideo.Show(_menu);
                        break;
                    case Actions.controls:
                        Menu_OptionsControlsMain.Show(_menu);
                        break;
                    case Actions.misc:
                        Menu_Misc.Show(_menu);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Title menu placed at a fixed left edge of 50 pixels; the rest of its layout is set in Show.
    /// </summary>
    public static class Menu_Main
    {
        public static Menu _menu = new Menu(50);
        private enum Actions { nothing, multi, showoptions, exit, single, achievements, versus, timed, extras }
        static Actions _action = Actions.nothing;

        /// <summary>
        /// Called on every Show after the items are cleared, so the item list reflects the current
        /// save data each time the menu opens.
        /// </summary>
        public static void Init()
        {
            MenuItemSimple item_Single = new MenuItemSimple();
            item_Single.TextDrawer.Text = "Single Player";
            item_Single.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Single_OnKeyDown);

            _menu.MenuPoints.Add(item_Single);

            MenuItemSimple item_Multi = new MenuItemSimple();
            item_Multi.TextDrawer.Text = "Cooperative";
            item_Multi.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Cooperative_OnKeyDown);

            _menu.MenuPoints.Add(item_Multi);

            // Time Attack appears only when save achievement flag 8 is set, so the positions of
            // the later items shift by one depending on that flag.
            if (Configuration.Data.Save.Achievements[8])
            {
                MenuItemSimple item_Time = new MenuItemSimple();
                item_Time.TextDrawer.Text = "Time Attack";
                item_Time.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_TimeAttack_OnKeyDown);
                _menu.MenuPoints.Add(item_Time);
            }

            MenuItemSimple item_Versus = new MenuItemSimple();
            item_Versus.TextDrawer.Text = "Versus";
            item_Versus.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Versus_OnKeyDown);

            _menu.MenuPoints.Add(item_Versus);

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);
            
            MenuItemSimple item_Options = new MenuItemSimple();
            item_Options.TextDrawer.Text = "Options";
            item_Options.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Options_OnKeyDown);

            _menu.MenuPoints.Add(item_Options);

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);

            MenuItemSimple item_Extras = new MenuItemSimple();
            item_Extras.TextDrawer.Text = "Extras";
            item_Extras.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Extras_OnKeyDown);

            _menu.MenuPoints.Add(item_Extras);

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);

            MenuItemSimple item_Quit = new MenuItemSimple();
            item_Quit.TextDrawer.Text = "Quit Game";
            item_Quit.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Exit_OnKeyDown);

            _menu.MenuPoints.Add(item_Quit);
        }

        /// <summary>
        /// Rebuilds the items before showing. Menu.Show sets MenuBorder from the parent, or to true
        /// when the parent is null, so setting it to false afterwards is what leaves this menu
        /// without a border.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.MenuPoints.Clear();
            Init();
            _menu.Show(parent);
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menuMain_OnStateChanged);
            _menu.offset -= Vector2.Zero;
            _menu.MenuBorder = false;
            Globals.ResetOneShotMan();

            if (Globals.AllTogether())
            {
                AchievementNotification.ShowNotification(18);
            }
        }

        /// <summary>
        /// Lets other code close the main menu; the stored action decides what happens once it is
        /// hidden.
        /// </summary>
        public static void Hide()
        {
            _menu.Hide();
        }

        /// <summary>
        /// Main menu items react only to start or shoot; the main menu has no cancel path.
        /// </summary>
        static void mp_Cooperative_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.multi;
                _menu.Hide();
            }
        }

        static void mp_TimeAttack_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.timed;
                _menu.Hide();
            }
        }

        static void mp_Single_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.single;
                _menu.Hide();
            }
        }

        static void mp_Options_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.showoptions;
                _menu.Hide();
            }
        }

        static void mp_Versus_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.versus;
                _menu.Hide();
            }
        }

        static void mp_Achievements_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.achievements;
                _menu.Hide();
            }
        }

        static void mp_Extras_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.extras;
                _menu.Hide();
            }
        }

        static void mp_Exit_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.exit;
                _menu.Hide();
            }
        }

        

        /// <summary>
        /// Starts the chosen mode or submenu once the fade-out ends. Resetting the action
        /// afterwards means a later hide, for example by HideAllMenusButThis when another menu
        /// opens, does not repeat the previous choice.
        /// </summary>
        static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.multi:
                        MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.MULTIPLAYER;
                        MM25DGame.Instance.Gametype = GameType.NORMAL;
                        Menu_NewLoad.Show(_menu, false);
                        break;
                    // Versus turns on friendly fire, forces normal difficulty, gives both players
                    // 4 lives, and loads the versus settings screen.
                    case Actions.versus:
                        MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.MULTIPLAYER;
                        MM25DGame.Instance.Gametype = GameType.VERSUS;
                        Globals.FriendlyFire = true;
                        MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.NORMAL;
                        Configuration.Data.Save.lives1 = 4;
                        Configuration.Data.Save.lives2 = 4;
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new VSSettingsScreen(MM25DGame.Instance));

                        break;
                
                    case Actions.timed:
                        MM25DGame.Instance.Gametype = GameType.NORMAL;
                        MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.NORMAL;
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new TimeAttackScreen(MM25DGame.Instance));

                        break;
                                
                    // Single player and cooperative both open the new or load menu; the flag
                    // passed is true for single player and false for cooperative.
                    case Actions.single:
                        MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.SINGLEPLAYER;
                        MM25DGame.Instance.Gametype = GameType.NORMAL;
                        Menu_NewLoad.Show(_menu, true);
                        break;
                    case Actions.showoptions:
                        Menu_OptionsMain.Show(_menu);
                        break;
                    case Actions.exit:
                        MM25DGame.Instance.Exit();
                        break;
                    case Actions.achievements:
                        LoadingScreen.Load(MM25DGame.ScreenManager , true, null, new AchievementsScreen(MM25DGame.Instance));
                        break;
                    case Actions.extras:
                        Menu_Extras.Show(_menu);
                        break;
                }
                _action = Actions.nothing;
            }
        }

        
    }


    /// <summary>
    /// Item without extra behaviour: drawing is forwarded to the base class, and actions come only
    /// from OnKeyDown subscribers.
    /// </summary>
    public class MenuItemSimple : MenuItemBase
    {
        public MenuItemSimple()
        {
        }

        public override void Draw(bool drawBorder, GameTime gameTime)
        {
            base.Draw(drawBorder, gameTime);
        }
    }

    /// <summary>
    /// Carries the state the Menu held when SetState raised OnStateChanged.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public Menu.State State;

        public StateChangedEventArgs()
        {
        }
    }
}
