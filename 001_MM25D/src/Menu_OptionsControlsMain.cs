/*
 * Shows a small options submenu for choosing whose controls to edit, player 1 or player 2, and
 * then hands off to the per-player binding menu. The key handlers only store the choice and hide
 * the menu. Once it is hidden, the state-changed handler sets the player ID and opens the next
 * menu, or goes back to the options menu. The parent menu passed to Show is kept by the menu and
 * forwarded to whichever menu opens next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    public static class Menu_OptionsControlsMain
    {
        enum Actions
        {
            nothing = 0,
            player1,
            player2,
            back,
        }

        static Menu _menu = new Menu ();
        static Actions _action = Actions.nothing;



        /// <summary>
        /// inital methode, die am Anfang aufgerufen wird. Hier werden Eigenschaften gesetzt, die sich später nicht mehr ändern.
        /// </summary>
        public static void Init()
        {
            _menu.OnStateChanged += _menu_OnStateChanged;

            // Teil des Menus einfügen
            MenuItemSimple mp_Player1 = new MenuItemSimple();
            mp_Player1.TextDrawer.Text = "Player 1";
            mp_Player1.OnKeyDown += mp_Player1_OnKeyDown;
            _menu.MenuPoints.Add(mp_Player1);


            
            MenuItemSimple mp_Player2 = new MenuItemSimple();
            mp_Player2.TextDrawer.Text = "Player 2";
            mp_Player2.OnKeyDown += mp_Player2_OnKeyDown;
            _menu.MenuPoints.Add(mp_Player2);

            // The width is a fixed 200 and is not scaled by the viewport.
            _menu.CalcSize(200);
        }

        /// <summary>
        /// Cancel is checked before confirm. If both report a press in the same call, confirm wins,
        /// because it overwrites the stored action.
        /// </summary>
        static void mp_Player1_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.player1;
                _menu.Hide();
            }
        }
        static void mp_Player2_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.player2;
                _menu.Hide();
            }
        }

        /// <summary>
        /// Copies the layout of the parent menu so that this submenu lines up with it, and passes
        /// the parent along so the later menus can reach it through _menu.Parent.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.Centered = parent.Centered;
            _menu.StartX = parent.StartX;
            _menu.Show(parent);
        }

        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    // Back reopens the options menu with the same parent this menu was shown with.
                    case Actions.back: Menu_OptionsMain.Show(_menu.Parent); break;
                    case Actions.player1:
                    {
                        // PlayerID has to be set before Show, because Show refreshes the binding
                        // texts from that player's row of the mapping table.
                        Menu_OptionsControlsPlayer.PlayerID = 0;
                        Menu_OptionsControlsPlayer.Show(_menu.Parent);
                        break;
                    }
                    case Actions.player2:
                    {
                        Menu_OptionsControlsPlayer.PlayerID = 1;
                        Menu_OptionsControlsPlayer.Show(_menu.Parent);
                        break;
                    }
                }
            }
        }		
    }
}
