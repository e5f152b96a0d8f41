/*
 * Builds and runs a submenu of option switches, each a list item that steps through "Off"/"On" or,
 * for the graphics filter, three choices. Init must run before Show. Init rebuilds the items,
 * hooks up their key handlers and the menu's state-change handler, and adds the unlockable items
 * only when the save marks them unlocked. Show loads the stored configuration into each item's
 * list index and opens the menu under a parent. Key handlers move the index with wrap-around,
 * apply a value on confirm, and on cancel hide the menu, after which the state-change handler
 * applies every index and opens Menu_OptionsMain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    public static class Menu_Misc
    {
        #region Variables
        /// <summary>
        /// One static menu instance serves every Show, so its items, size and event subscriptions
        /// persist between visits.
        /// </summary>
        private static Menu _menu = new Menu();
        /// <summary>
        /// Records why the menu was hidden; cancel in any item handler sets it to back, and the
        /// state-change handler acts only on that value.
        /// </summary>
        private static Actions _action = Actions.nothing;
        private enum Actions { nothing, back };

        /// <summary>
        /// Init replaces each of these field-initialised items with a fresh instance, so Show and
        /// the handlers must not run before Init has stored the instances the menu really holds.
        /// </summary>
        private static MenuItemList _mp_FriendlyFire = new MenuItemList();

        private static MenuItemList QuickTank = new MenuItemList();

        private static MenuItemList _MegaBuster = new MenuItemList();

        private static MenuItemList _ProtoShield = new MenuItemList();

        private static MenuItemList _BassDash = new MenuItemList();

        private static MenuItemList _Equalizer = new MenuItemList();

        private static MenuItemList _ColorFilter = new MenuItemList();
        #endregion

        #region Init
        /// <summary>
        /// Resets the selection to the first entry and empties MenuPoints before adding items, so
        /// the order of the Add calls below is the on-screen order.
        /// </summary>
        public static void Init()
        {
            _menu.SelectedMenuPointIndex = 0;
            _menu.MenuPoints.Clear();
            // The state-change handler is what applies all values and returns to the options menu
            // once this menu finishes hiding.
            _menu.OnStateChanged += new Menu.StateChangedEventHandler(_menu_OnStateChanged);

            _mp_FriendlyFire = new MenuItemList();
            _mp_FriendlyFire.TextDrawer.Text = "Friendly Fire";
            _mp_FriendlyFire.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_mp_FriendlyFire_OnKeyDown);
            _menu.MenuPoints.Add(_mp_FriendlyFire);
            _mp_FriendlyFire.List.Clear();
            // Index 0 is Off and index 1 is On; every boolean handler and the hide handler turn
            // index 1 into true and any other index into false.
            _mp_FriendlyFire.List.Add("Off");
            _mp_FriendlyFire.List.Add("On");

            // Added unconditionally like Friendly Fire, so these two items are always the first
            // two entries.
            QuickTank = new MenuItemList();
            QuickTank.TextDrawer.Text = "Quick Select E-Tank";
            QuickTank.OnKeyDown += new MenuItemBase.KeyDownEventHandler(QuickTank_OnKeyDown);
            _menu.MenuPoints.Add(QuickTank);
            QuickTank.List.Clear();
            QuickTank.List.Add("Off");
            QuickTank.List.Add("On");

            _MegaBuster = new MenuItemList();
            _MegaBuster.TextDrawer.Text = "Mega Man Charge Shot";
            _MegaBuster.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_MegaBuster_OnKeyDown);
            // The item joins the menu only when this unlock flag is set, but it is still built and
            // its list filled, so Show and the hide handler can set and read its index even while
            // it is not displayed.
            if (Configuration.Data.Save.Unlockables[5])
            {
                _menu.MenuPoints.Add(_MegaBuster);
            }
            _MegaBuster.List.Clear();
            _MegaBuster.List.Add("Off");
            _MegaBuster.List.Add("On");

            _ProtoShield = new MenuItemList();
            _ProtoShield.TextDrawer.Text = "Proto Man Shield";
            _ProtoShield.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_ProtoShield_OnKeyDown);
            // Same gating as the charge shot item, using its own unlock flag.
            if (Configuration.Data.Save.Unlockables[6])
            {
                _menu.MenuPoints.Add(_ProtoShield);
            }
            _ProtoShield.List.Clear();
            _ProtoShield.List.Add("Off");
            _ProtoShield.List.Add("On");

            _BassDash = new MenuItemList();
            _BassDash.TextDrawer.Text = "Bass Dash";
            _BassDash.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_BassDash_OnKeyDown);
            // Same gating, using its own unlock flag.
            if (Configuration.Data.Save.Unlockables[10])
            {
                _menu.MenuPoints.Add(_BassDash);
            }
            _BassDash.List.Clear();
            _BassDash.List.Add("Off");
            _BassDash.List.Add("On");

            _Equalizer = new MenuItemList();
            _Equalizer.TextDrawer.Text = "Energy Balancer";
            _Equalizer.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_Equalizer_OnKeyDown);
            // Same gating, using its own unlock flag.
            if (Configuration.Data.Save.Unlockables[11])
            {
                _menu.MenuPoints.Add(_Equalizer);
            }
            _Equalizer.List.Clear();
            _Equalizer.List.Add("Off");
            _Equalizer.List.Add("On");

            _ColorFilter = new MenuItemList();
            _ColorFilter.TextDrawer.Text = "Graphics Filter";
            _ColorFilter.OnKeyDown += new MenuItemBase.KeyDownEventHandler(_ColorFilter_OnKeyDown);
            // Same gating, using its own unlock flag.
            if (Configuration.Data.Save.Unlockables[7])
            {
                _menu.MenuPoints.Add(_ColorFilter);
            }
            _ColorFilter.List.Clear();
            // The list position doubles as the stored filter number: 0 Normal, 1 Black and White,
            // 2 Sepia, matching the cases in SelectColorFilter.
            _ColorFilter.List.Add("Normal");
            _ColorFilter.List.Add("Black and White");
            _ColorFilter.List.Add("Sepia");

            // Computes the layout once the final item set is known; Show recomputes it with a
            // width scaled by the overlay.
            _menu.CalcSize(680);
        }

        /// <summary>
        /// Writes and saves the configuration only when the value differs, so confirming the
        /// current setting again causes no save, while the runtime Globals flag is set every time.
        /// </summary>
        public static void SelectFriendlyFire(bool f)
        {
            if (f != Configuration.Data.Misc.FriendlyFire)
            {
                Configuration.Data.Misc.FriendlyFire = f;
                Configuration.Save();
            }

            Globals.FriendlyFire = f;
        }

        public static void SelectQuickTank(bool f)
        {
            if (f != Configuration.Data.Misc.QuickTank)
            {
                Configuration.Data.Misc.QuickTank = f;
                Configuration.Save();
            }

            Globals.QuickTank = f;
        }

        /// <summary>
        /// Same compare-then-save pattern as SelectFriendlyFire, applied to the charge shot
        /// setting.
        /// </summary>
        public static void SelectMegaBuster(bool f)
        {
            if (f != Configuration.Data.Misc.MegaBuster)
            {
                Configuration.Data.Misc.MegaBuster = f;
                Configuration.Save();
            }

            Globals.MegaBuster = f;
        }

        public static void SelectProtoShield(bool f)
        {
            if (f != Configuration.Data.Misc.ProtoShield)
            {
                Configuration.Data.Misc.ProtoShield = f;
                Configuration.Save();
            }

            Globals.ProtoShield = f;
        }

        public static void SelectBassDash(bool f)
        {
            if (f != Configuration.Data.Misc.BassDash)
            {
                Configuration.Data.Misc.BassDash = f;
                Configuration.Save();
            }

            Globals.BassDash = f;
        }

        public static void SelectEqualizer(bool f)
        {
            if (f != Configuration.Data.Misc.Equalizer)
            {
                Configuration.Data.Misc.Equalizer = f;
                Configuration.Save();
            }

            Globals.Equalizer = f;
        }

        /// <summary>
        /// The option is stored and saved whenever it changes, but only 0, 1 and 2 select a shader;
        /// any other number is saved while shaderUsed keeps its previous value.
        /// </summary>
        public static void SelectColorFilter(int option)
        {
            if (option != Configuration.Data.Misc.Filter)
            {
                Configuration.Data.Misc.Filter = option;
                Configuration.Save();
            }

            switch (option)
            {
                case 0:
                    Globals.shaderUsed = Globals.shader1; break;
                case 1:
                    Globals.shaderUsed = Globals.shader2; break;
                case 2:
                    Globals.shaderUsed = Globals.shader3; break;
            }
        }

        /// <summary>
        /// Runs for key input on this item. Cancel hides the menu but does not return, so the
        /// direction and confirm checks below still run in the same call.
        /// </summary>
        static void _mp_FriendlyFire_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            // A step right is accepted from input1's mapped RIGHT button, input2's mapped RIGHT
            // for PlayerIndex.Two, or the Right arrow key read through input1.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _mp_FriendlyFire.ListIndex++;
                // Wraps past the end: with two entries, index 1 becomes 2, which is not less than
                // Count, so it returns to 0.
                if (_mp_FriendlyFire.ListIndex >= _mp_FriendlyFire.List.Count)
                {
                    _mp_FriendlyFire.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _mp_FriendlyFire.ListIndex--;
                // Wraps below the start: index 0 becomes -1 and is set to Count - 1, which is 1
                // for the two-entry lists.
                if (_mp_FriendlyFire.ListIndex < 0)
                {
                    _mp_FriendlyFire.ListIndex = _mp_FriendlyFire.List.Count - 1;
                }
            }

            // Confirm applies and saves the value at once; without it the value is still applied
            // when the menu is left with cancel.
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectFriendlyFire(_mp_FriendlyFire.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern as the friendly fire handler, driving the quick-select item and
        /// SelectQuickTank.
        /// </summary>
        static void QuickTank_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                QuickTank.ListIndex++;
                if (QuickTank.ListIndex >= QuickTank.List.Count)
                {
                    QuickTank.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                QuickTank.ListIndex--;
                if (QuickTank.ListIndex < 0)
                {
                    QuickTank.ListIndex = QuickTank.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectQuickTank(QuickTank.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern, driving the charge shot item and SelectMegaBuster.
        /// </summary>
        static void _MegaBuster_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _MegaBuster.ListIndex++;
                if (_MegaBuster.ListIndex >= _MegaBuster.List.Count)
                {
                    _MegaBuster.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _MegaBuster.ListIndex--;
                if (_MegaBuster.ListIndex < 0)
                {
                    _MegaBuster.ListIndex = _MegaBuster.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectMegaBuster(_MegaBuster.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern, driving the shield item and SelectProtoShield.
        /// </summary>
        static void _ProtoShield_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _ProtoShield.ListIndex++;
                if (_ProtoShield.ListIndex >= _ProtoShield.List.Count)
                {
                    _ProtoShield.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _ProtoShield.ListIndex--;
                if (_ProtoShield.ListIndex < 0)
                {
                    _ProtoShield.ListIndex = _ProtoShield.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectProtoShield(_ProtoShield.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern, driving the dash item and SelectBassDash.
        /// </summary>
        static void _BassDash_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _BassDash.ListIndex++;
                if (_BassDash.ListIndex >= _BassDash.List.Count)
                {
                    _BassDash.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _BassDash.ListIndex--;
                if (_BassDash.ListIndex < 0)
                {
                    _BassDash.ListIndex = _BassDash.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectBassDash(_BassDash.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern, driving the balancer item and SelectEqualizer.
        /// </summary>
        static void _Equalizer_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _Equalizer.ListIndex++;
                if (_Equalizer.ListIndex >= _Equalizer.List.Count)
                {
                    _Equalizer.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _Equalizer.ListIndex--;
                if (_Equalizer.ListIndex < 0)
                {
                    _Equalizer.ListIndex = _Equalizer.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                SelectEqualizer(_Equalizer.ListIndex == 1);
            }
        }

        /// <summary>
        /// Same pattern as the other handlers, but over three entries and passing the index itself
        /// rather than a boolean.
        /// </summary>
        static void _ColorFilter_OnKeyDown(object sender)
        {
            PlayerIndex player;

            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                _action = Actions.back;
                _menu.Hide();
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player))
            {
                _ColorFilter.ListIndex++;
                // With three entries, stepping right from 2 gives 3, which wraps to 0.
                if (_ColorFilter.ListIndex >= _ColorFilter.List.Count)
                {
                    _ColorFilter.ListIndex = 0;
                }
            }

            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(null, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player))
            {
                _ColorFilter.ListIndex--;
                // Stepping left from 0 gives -1, which wraps to 2.
                if (_ColorFilter.ListIndex < 0)
                {
                    _ColorFilter.ListIndex = _ColorFilter.List.Count - 1;
                }
            }

            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                // The list index is passed straight through as the filter number, so list order
                // must stay in step with the switch in SelectColorFilter.
                SelectColorFilter((int)_ColorFilter.ListIndex);
            }
        }
        #endregion

        #region Show
        /// <summary>
        /// Copies the parent's centring and start X so the submenu lines up with it, then sets each
        /// index from configuration before showing.
        /// </summary>
        public static void Show(Menu parent)
        {
            _menu.Centered = parent.Centered;
            // The width scales with the overlay's horizontal scale and the cast truncates: a scale
            // of 1.5 gives 1170, and 1.25 gives 975.
            _menu.CalcSize((int)(780 * MM25DGame.Instance.OverlayScale.X));
            _menu.StartX = parent.StartX;

            // Stored booleans map to list positions, true to 1 and false to 0, so the menu opens
            // on the saved values rather than on the last indexes left on screen.
            _mp_FriendlyFire.ListIndex = Configuration.Data.Misc.FriendlyFire == true ? 1 : 0;
            QuickTank.ListIndex = Configuration.Data.Misc.QuickTank == true ? 1 : 0;
            _MegaBuster.ListIndex = Configuration.Data.Misc.MegaBuster == true ? 1 : 0;
            _ProtoShield.ListIndex = Configuration.Data.Misc.ProtoShield == true ? 1 : 0;
            _BassDash.ListIndex = Configuration.Data.Misc.BassDash == true ? 1 : 0;
            _Equalizer.ListIndex = Configuration.Data.Misc.Equalizer == true ? 1 : 0;
            // The stored filter number is used as the index unchanged, with no range check against
            // the three entries.
            _ColorFilter.ListIndex = Configuration.Data.Misc.Filter;

            // Shown only after all indexes are set, so the first frame already displays the saved
            // values.
            _menu.Show(parent);
        }
        #endregion

        #region Events
        /// <summary>
        /// Reacts only to the hidden state, and only when cancel set the action to back.
        /// </summary>
        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back:
                        // Reapplies every item, including locked ones not in the menu; their
                        // indexes come from configuration in Show, so their Select calls find no
                        // change and skip the save.
                        SelectFriendlyFire(_mp_FriendlyFire.ListIndex == 1);

                        SelectQuickTank(QuickTank.ListIndex == 1);

                        SelectMegaBuster(_MegaBuster.ListIndex == 1);

                        SelectProtoShield(_ProtoShield.ListIndex == 1);

                        SelectBassDash(_BassDash.ListIndex == 1);

                        SelectEqualizer(_Equalizer.ListIndex == 1);

                        // The filter goes through the same compare-then-save path, so an unchanged
                        // filter is not written again.
                        SelectColorFilter((int)_ColorFilter.ListIndex);

                        // Positions are recalculated before handing this menu to
                        // Menu_OptionsMain.Show as its parent.
                        _menu.CalcPositions();
                        Menu_OptionsMain.Show(_menu);
                        break;
                }
            }
        }
        #endregion
    }
}
