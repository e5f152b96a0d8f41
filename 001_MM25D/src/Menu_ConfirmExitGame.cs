/*
 * Runs an in-game No/Yes prompt for leaving the current stage. Init builds a one-item menu whose
 * list value the player cycles with left and right. Show relabels that item, sizes and shows the
 * menu, then resets the choice to No. Confirming Yes tears down the stage and players and pushes
 * the title or time attack screen at once. Cancelling, or confirming No, records a back action
 * that the hidden-state handler turns into reopening the in-game main menu. Init must run before
 * Show, because Show relabels MenuPoints[0].
 */
using System;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_ConfirmExitGame
    {
        private static Menu _menu = new Menu();
        /// <summary>
        /// Set by the key handler before Hide and read when the menu reports hidden, so a choice
        /// takes effect only after the hide transition ends.
        /// </summary>
        private static Actions _action = Actions.nothing;
        private enum Actions
        {
            nothing,
            back
        }

        public static Menu GetMenu()
        {
            return _menu;
        }

        public static void Init()
        {
            _menu.PlaySfx = true;
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menu_OnStateChanged);

            _menu.Centered = true;

            // Placeholder label; Show overwrites it on every opening, depending on whether a time
            // attack is running.
            exit.TextDrawer.Text = "Go to title screen?";
            exit.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_mp_Confirm_OnKeyDown);
            _menu.MenuPoints.Add(exit);
            // Order matters: index 0 is No and index 1 is Yes, which the confirm branch tests.
            exit.List.Add("No");
            exit.List.Add("Yes");
            _menu.CalcSize((int)(MM25DGame.Instance.Viewport.Width * .5f));
        }

        private static MenuItemList exit = new MenuItemList();

        private static void _mp_Confirm_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out PlayerIndex side) || MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out side) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right, null, out side))
            {
                // Wraps around: with two entries, index 1 plus one is 2, which is reset to 0.
                exit.ListIndex++;
                if (exit.ListIndex >= exit.List.Count)
                    exit.ListIndex = 0;
                AudioPlayer.PlaySfx("menu_select");
            }
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out side) || MM25DGame.ScreenManager.input2.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out side) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left, null, out side))
            {
                // Wraps the other way: 0 minus one is -1, which becomes Count - 1, here 1.
                exit.ListIndex--;
                if (exit.ListIndex < 0)
                    exit.ListIndex = exit.List.Count - 1;
                AudioPlayer.PlaySfx("menu_select");
            }
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                if(exit.ListIndex == 1)
                {
                    // Pops every screen above the StageScreen, or all screens if none is a
                    // StageScreen, so the stage can be unloaded next.
                    while (MM25DGame.ScreenManager.GetScreens().Length != 0 && MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen))
                    {
                        MM25DGame.ScreenManager.Pop();
                    }
                    if (MM25DGame.ScreenManager.GetScreens().Length != 0 && MM25DGame.ScreenManager.Peek() is StageScreen)
                    {
                        (MM25DGame.ScreenManager.Peek() as StageScreen).stage.Unload();
                        for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                            MM25DGame.Instance.Players[i].Dispose();
                        // Each player is disposed and then dropped from the list, so the next
                        // screen starts with no players.
                        MM25DGame.Instance.Players.Clear();
                        MM25DGame.ScreenManager.Pop();
                    }
                    AudioPlayer.Stop();
                    if (MM25DGame.Instance.Gametype == GameType.VERSUS)
                        Globals.FriendlyFire = false;
                    if (Globals._TimeAttackSettings.IsTimeAttack != 0)
                    {
                        Globals._TimeAttackSettings.IsTimeAttack = 0;
                        Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.None;
                        Globals._TimeAttackSettings.ETankCount = 0;
                        MM25DGame.ScreenManager.AddScreen(new TimeAttackScreen(MM25DGame.Instance), null);
                    }
                    else
                        MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
                    // Leaves nothing for the hidden handler to do, because the next screen has
                    // already been pushed.
                    _action = Actions.nothing;
                    _menu.Hide();
                }
                else
                {
                    _action = Actions.back;
                    _menu.Hide();
                }
            }
        }

        public static void Show(Menu parent)
        {
            if (Globals._TimeAttackSettings.IsTimeAttack != 0)
                _menu.MenuPoints[0].TextDrawer.Text = "Return to Time Attack";
            else
                _menu.MenuPoints[0].TextDrawer.Text = "Return to Title Screen";
            // Width scales with the overlay: an OverlayScale.X of 0.5 sizes the menu to 425.
            _menu.CalcSize((int)(850 * MM25DGame.Instance.OverlayScale.X));
            _menu.Show(parent);

            // Set after Show, so every opening starts on No.
            exit.ListIndex = 0;
        }
        private static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back:
                        // Only the back action reacts here. It recalculates the menu positions
                        // and, if a stage is still active, shows the in-game main menu again.
                        _menu.CalcPositions();
                        if (StageScreen.Instance != null)
                            Menu_IngameMain.Show(null);
                        break;
                }
            }
        }
    }
}
