/*
 * Runs the pause menu shown during a stage, with four entries: options, back to stage or time
 * attack selection, self-destruct, and quit. Init builds the entries once, and Show relabels the
 * back entry, sizes the menu and records the calling screen. Each entry's key handler only stores
 * a chosen action in shared static state and starts hiding the menu. The real work happens later
 * in the state-changed handler, once the menu reports it is fully hidden. That handler runs the
 * stored action and then resets it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    public static class Menu_IngameMain
    {
        /// <summary>
        /// Only showoptions has an explicit value; exit, backtostage and restartstage follow it as
        /// 3, 4 and 5. The state-changed handler switches on names, so these values have no effect
        /// there.
        /// </summary>
        enum Actions
        {
            nothing = 0,
            showoptions = 2,
            exit,
            backtostage,
            restartstage,
        }

        static Menu _menu = new Menu ();
        /// <summary>
        /// Written by the key handlers just before they call Hide, and read by the state-changed
        /// handler once the menu reaches the hidden state. Leaving this as nothing makes that hide
        /// do no further work.
        /// </summary>
        static Actions _action = Actions.nothing;

        static GameScreen _parent;

        /// <summary>
        /// Returns false both while the menu is hiding and once it is hidden, so the menu counts as
        /// gone as soon as it starts to close.
        /// </summary>
        public static bool Visible
        {
            get 
            {
                return (_menu.CurrentState != Menu.State.hidden && _menu.CurrentState != Menu.State.hide);
            }
        }

        public static Menu Menu
        {
            get
            {
                return _menu;
            }
            
        }

        /// <summary>
        /// inital methode, die am Anfang aufgerufen wird. Hier werden Eigenschaften gesetzt, die sich später nicht mehr ändern.
        /// </summary>
        public static void Init()
        {
            // The handler must be attached before any entry can hide the menu, because every
            // chosen action is carried out from that handler.
            _menu.OnStateChanged += _menuMain_OnStateChanged;

            // Teil des Menus einfügen
            MenuItemSimple mp_Options = new MenuItemSimple();
            mp_Options.TextDrawer.Text = "Options";
            mp_Options.OnKeyDown += mp_Options_OnKeyDown;
            _menu.MenuPoints.Add(mp_Options);

            // Teil des Menus einfügen
            MenuItemSimple mp_Back_to_Stage_Select = new MenuItemSimple();
            mp_Back_to_Stage_Select.TextDrawer.Text = "Return to Stage Select";
            mp_Back_to_Stage_Select.OnKeyDown += mp_Back_OnKeyDown;
            _menu.MenuPoints.Add(mp_Back_to_Stage_Select);

            // Teil des Menus einfügen
            MenuItemSimple mp_Restart_Stage = new MenuItemSimple();
            mp_Restart_Stage.TextDrawer.Text = "Self-Destruct";
            mp_Restart_Stage.OnKeyDown += mp_Restart_OnKeyDown;
            _menu.MenuPoints.Add(mp_Restart_Stage);
            
            // Teil des Menus einfügen
            MenuItemSimple mp_Exit_Game = new MenuItemSimple();
            mp_Exit_Game.TextDrawer.Text = "Quit Game";
            mp_Exit_Game.OnKeyDown += mp_Exit_OnKeyDown;
            _menu.MenuPoints.Add(mp_Exit_Game);

            // The width is half the viewport width. Show calls CalcSize again, so the size follows
            // the viewport at the time the menu opens.
            _menu.CalcSize((int)(MM25DGame.Instance.Viewport.Width * 0.5f));
        }

        /// <summary>
        /// Index 1 is the back entry, because it is the second entry added in Init. Its label
        /// changes with the time attack flag, and CalcSize is called again after the label has been
        /// set.
        /// </summary>
        public static void Show(GameScreen parent)
        {
            if (Globals._TimeAttackSettings.IsTimeAttack == 1)
            {
                _menu.MenuPoints[1].TextDrawer.Text = "Return to Time Attack";
            }
            else
            {
                _menu.MenuPoints[1].TextDrawer.Text = "Return to Stage Select";
            }
            _menu.Centered = true;
            _menu.CalcSize((int)(MM25DGame.Instance.Viewport.Width * 0.5f));
            _parent = parent;
            // Show receives null for the parent here, unlike the submenus, which pass this menu
            // along to their own Show calls.
            _menu.Show(null);
        }

        public static void Hide()
        {
            _menu.Hide();
        }

        /// <summary>
        /// Each entry uses the same pattern. Confirm stores the entry's action, and cancel stores
        /// nothing. Both hide the menu, so cancel on any entry simply closes the pause menu.
        /// </summary>
        static void mp_Options_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.showoptions;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.nothing;
                _menu.Hide();
            }
        }
        static void mp_Back_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.backtostage;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.nothing;
                _menu.Hide();
            }
        }

        static void mp_Restart_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.restartstage;
                _menu.Hide();
                // Pops every PausePopUp screen on top of the screen stack, so that the screen
                // under the pause popups is on top when the restart runs.
                while (MM25DGame.ScreenManager.Peek().GetType() == typeof(PausePopUp))
                    MM25DGame.ScreenManager.Pop();

            }
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.nothing;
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
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.nothing;
                _menu.Hide();
            }
        }

        /// <summary>
        /// Acts only when the menu reaches the hidden state. Earlier state changes, such as the
        /// start of hiding, are ignored. The action is reset after the switch, so a later hide
        /// without a new choice does nothing.
        /// </summary>
        static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.showoptions:
                        
                        Menu_OptionsMain.Show(_menu);
                        break;
                    case Actions.exit:
                        Menu_ConfirmExitGame.Show (_menu);
                        break;
                    case Actions.restartstage:
                        // Self-destruct works by killing player 1's robot, and player 2's robot as
                        // well in multiplayer mode. It is done only when player 1's Control is
                        // null. Otherwise an error sound is played.
                        if (MM25DGame.Instance.Players[0].Control == null)
                        {
                            if (MM25DGame.Instance.Players[0].Robot is ProtoMan)
                            {
                                // For a ProtoMan robot, nothing is killed while it is in any of
                                // the four teleport states.
                                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.PreTeleport
                                    && (MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.Teleport
                                    && (MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.TeleportOutStart
                                    && (MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.TeleportOut
                                    )
                                {
                                    MM25DGame.Instance.Players[0].Robot.Kill();
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        MM25DGame.Instance.Players[1].Robot.Kill();
                                    }
                                }
                            } else
                            {
                                MM25DGame.Instance.Players[0].Robot.Kill();
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                {
                                    MM25DGame.Instance.Players[1].Robot.Kill();
                                }
                            }
                        }
                        else
                            AudioPlayer.PlaySfx("error_select");
                        break;
                    case Actions.backtostage:
                        // A stage whose name contains "Wily" asks for confirmation first, unless
                        // time attack is active. All other cases leave the stage at once.
                        if (StageScreen.Instance.GetStageName().Contains("Wily") && Globals._TimeAttackSettings.IsTimeAttack != 1)
                        {
                            Menu_ConfirmBackToStageSelect.Show(_menu);   
                        }
                        else
                        {
                            // ok, zurück zur Stage?
                            while (MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen))
                                MM25DGame.ScreenManager.Pop();

                            // evtl. MenuScreen noch da?
                            var menuscreen = MM25DGame.ScreenManager.Peek();

                            // ok jetzt zurück zum Stageselect
                            MM25DGame.ScreenManager.Pop();
                            // Every player is disposed and the list is cleared before the
                            // selection screen is added, so the new screen starts with no players.
                            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                                MM25DGame.Instance.Players[i].Dispose();
                            MM25DGame.Instance.Players.Clear();
                            if (Globals._TimeAttackSettings.IsTimeAttack == 1)
                            {
                                // In time attack the weapon flags are reset to None before the
                                // time attack screen is added again.
                                Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.None;
                                MM25DGame.ScreenManager.AddScreen(new TimeAttackScreen(MM25DGame.Instance));
                            }
                            else
                            {
                                MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                            }
                        }
                        break;
                }
                _action = Actions.nothing;
            }
        }
    }
}
