/*
 * A yes/no confirmation menu, built once by Init and reused through Show. Its single list item
 * toggles between "No" and "Yes" with left and right. Choosing "Yes" unwinds the screen stack down
 * to and including the StageScreen, disposes and clears every player, and pushes either the time
 * attack screen or stage select. Cancel, or confirming "No", records back and hides the menu. The
 * hidden-state handler then reopens the in-game main menu while a StageScreen instance exists.
 * _action carries the choice from the key handler to that handler.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_ConfirmBackToStageSelect
    {
        private enum Actions { nothing, back }
        public static Menu GetMenu()
        {
            return _menu;
        }

        /// <summary>
        /// Call once. Each call subscribes the state handler again and adds the item to the menu
        /// again.
        /// </summary>
        public static void Init()
        {
            _menu.PlaySfx = true;

            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menu_OnStateChanged);

            _menu.Centered = true;
            exit.TextDrawer.Text = "This will restart Wily Fortress, Ok?";
            exit.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_mp_Confirm_OnKeyDown);
            _menu.MenuPoints.Add(exit);
            exit.List.Add("No");
            exit.List.Add("Yes");
            // The width starts at half the viewport; Show recomputes it.
            _menu.CalcSize((int)(MM25DGame.Instance.Viewport.Width * 0.5f));
        }

        static void _mp_Confirm_OnKeyDown(object sender)
        {
            // Cancel leaves without choosing. Marking back makes the hidden handler reopen the
            // in-game menu.
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Menu_ConfirmBackToStageSelect.Actions.back;
                _menu.Hide();
            }

            PlayerIndex playerI1;
            // Right comes from either pad's configured button or the keyboard Right key on input1.
            // It wraps around, so index 1 + 1 = 2 reaches Count and becomes 0.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out playerI1) ||
                MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out playerI1) ||
                 MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right, null, out playerI1))
            {
                exit.ListIndex++;
                if (exit.ListIndex >= exit.List.Count)
                {
                    exit.ListIndex = 0;
                }
                AudioPlayer.PlaySfx("menu_select");
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out playerI1) ||
                MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out playerI1) ||
                 MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left, null, out playerI1))
            {
                exit.ListIndex--;
                // Left wraps the other way: 0 - 1 = -1 becomes Count - 1, which is 1.
                if (exit.ListIndex < 0)
                {
                    exit.ListIndex = exit.List.Count - 1;
                }
                AudioPlayer.PlaySfx("menu_select");
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                // Index 1 is "Yes", matching the order of the List.Add calls in Init.
                if (exit.ListIndex == 1)
                {
                    // Pops every screen above the StageScreen; the StageScreen itself is popped
                    // right after.
                    while (MM25DGame.ScreenManager.Peek().GetType() != typeof(MM25D.StageScreen))
                    {
                        MM25DGame.ScreenManager.Pop();
                    }

                    GameScreen gs = MM25DGame.ScreenManager.Peek();
                    MM25DGame.ScreenManager.Pop();

                    // Players are disposed before the list is cleared, so the next screen starts
                    // with none.
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        MM25DGame.Instance.Players[i].Dispose();
                    }
                    MM25DGame.Instance.Players.Clear();
                    if (Globals._TimeAttackSettings.IsTimeAttack == 1)
                    {
                        MM25DGame.ScreenManager.AddScreen(new TimeAttackScreen(MM25DGame.Instance));
                    }
                    else
                    {
                        MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                    }
                    // Setting nothing keeps the hidden handler from reopening the in-game menu
                    // over the new screen.
                    _action = Menu_ConfirmBackToStageSelect.Actions.nothing;
                    _menu.Hide();
                }
                else
                {
                    _action = Menu_ConfirmBackToStageSelect.Actions.back;
                    _menu.Hide();
                }
            }
        }

        public static void Show(Menu parent)
        {
            // The width is 850 scaled by the overlay's horizontal scale.
            _menu.CalcSize((int)(850 * MM25DGame.Instance.OverlayScale.X));
            _menu.Show(parent);
            // Reset after showing, so "No" is the default each time the menu opens.
            exit.ListIndex = 0;
        }

        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Menu_ConfirmBackToStageSelect.Actions.back:
                        _menu.CalcPositions();
                        // The in-game main menu comes back only while a StageScreen instance
                        // exists.
                        if (StageScreen.Instance != null)
                        {
                            Menu_IngameMain.Show(null);
                        }
                        break;
                }
            }
        }

        private static Menu _menu = new Menu();

        private static Menu_ConfirmBackToStageSelect.Actions _action = Menu_ConfirmBackToStageSelect.Actions.nothing;

        private static MenuItemList exit = new MenuItemList();


    }
}
