/*
 * Lets a player rebind each game action to a keyboard key or a gamepad input. The bindings are
 * stored in Configuration.Data.Controls.Mapping, with one row per player and one column per
 * action. Menu_OptionsControlsPlayer lists the current binding for each action. Confirming a row
 * locks the menu and creates a Menu_InputReader, which adds itself to the game components and
 * polls the keyboard and eight gamepads every Update. The first new input it finds is written to
 * the selected slot after the same input is removed from any other slot. The reader then saves,
 * calls NotifyActionSet to unlock and refresh the menu, and removes itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Nuclex.Input;
using Nuclex.Input.Devices;
using PCInput;

namespace MM25D
{
    public class Menu_InputReader : GameComponent
    {
        /// <summary>
        /// These snapshots are taken in the constructor, so an input that is already held when the
        /// reader starts is not taken as a new press.
        /// </summary>
        KeyboardState _oldKbState;
        ExtendedGamePadState[] _oldGPStates;
        /// <summary>
        /// Once set, the pad loop stops and the end of Update saves the configuration and removes
        /// the reader.
        /// </summary>
        bool _jobDone;

        int _playerID;
        /// <summary>
        /// Column index into the player's mapping row. The menu passes its selected item index
        /// here, so the order of the menu items is the action order.
        /// </summary>
        int _actionID;

        public Menu_InputReader(int playerid, int actionid)
            : base(MM25DGame.Instance)
        {
            _playerID = playerid;
            _actionID = actionid;
            _oldKbState = Keyboard.GetState();


            // Pads 0 to 7 are polled through ExtendedPlayerIndex.
            _oldGPStates = new ExtendedGamePadState[8];
            for (int i = 0; i < 8; i++)
            {
                _oldGPStates[i] = PCGamepadManager.getInputManager().GetGamePad((ExtendedPlayerIndex)i).GetExtendedState();
            }

            // The reader is not kept anywhere else; this registration is what keeps Update running
            // each frame until the reader removes itself.
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            // Tastatur abfragen:
            KeyboardState kbState = Keyboard.GetState();
            // A key counts only if the keyboard state has changed and exactly one key is down,
            // with Enter and Escape ignored. For example, releasing B while A stays held binds A.
            if (kbState != _oldKbState)
            {
                if (kbState.GetPressedKeys().Length == 1)
                {
                    Keys key = kbState.GetPressedKeys()[0];
                    if (key != Keys.Enter && key != Keys.Escape)
                    {
                        // Belegung aktualisieren
                        // evtl. gleiche Taste deleten
                        for (int i = 0; i < Configuration.Data.Controls.Mapping.Count; i++)
                            for (int j = 0; j < Configuration.Data.Controls.Mapping[i].Count; j++)
                                if (Configuration.Data.Controls.Mapping[i][j] != null)
                                    if (Configuration.Data.Controls.Mapping[i][j].GetType() == typeof(Keys))
                                        if ((Keys)Configuration.Data.Controls.Mapping[i][j] == key)
                                            Configuration.Data.Controls.Mapping[i][j] = null;
                        // N E W 	K E Y
                        Configuration.Data.Controls.Mapping[_playerID][_actionID] = key;
                        _jobDone = true;
                    }
                }
            }
            // Pads abfragen:
            for (short i = 0; i < 8 && !_jobDone; i++)
            {
                ExtendedGamePadState pState = PCGamepadManager.getInputManager().GetGamePad((ExtendedPlayerIndex)i).GetExtendedState();
                // Ist wohl ein neuer Button gedrückt, der nicht von einer anderen Komponente gedrückt wurde?
                for (int j = 0; j < pState.ButtonCount; j++)
                {
                    // The button must be pressed now and released in the snapshot, so a button
                    // that stays held does not rebind again.
                    if (pState.GetButton(j) == ButtonState.Pressed && _oldGPStates[i].GetButton(j) == ButtonState.Released)
                    {
                        // alte belegung vorm ersetzen aufräumen
                        for (int k = 0; k < Configuration.Data.Controls.Mapping.Count; k++)
                            for (int l = 0; l < Configuration.Data.Controls.Mapping[k].Count; l++)
                                if (Configuration.Data.Controls.Mapping[k][l] != null)
                                    if (Configuration.Data.Controls.Mapping[k][l].GetType() == typeof(PadKey))
                                    {
                                        PadKey p = (PadKey)Configuration.Data.Controls.Mapping[k][l];
                                        if (p.PadID == i && p.ButtonID == j)
                                            Configuration.Data.Controls.Mapping[k][l] = null;
                                    }
                        // Any older binding of the same pad and button has just been cleared, so
                        // this button ends up bound only to the selected slot.
                        PadKey _newKey = new PadKey().Init(i, (short)j);
                        _newKey.PadID = i;
                        Configuration.Data.Controls.Mapping[_playerID][_actionID] = _newKey;
                        _jobDone = true;
                        // This break only leaves the button loop. The pad loop ends through its
                        // !_jobDone condition.
                        break;
                    }
                }
                if (!_jobDone)
                {
                    // Axis (+ und - states generieren)
                    for (int j = 1; j <= 8388608; j *= 2)
                    {
                        if (Math.Abs(pState.GetAxis((ExtendedAxes)j)) >= 0.5f)
                        {
                            // alte belegung vorm ersetzen aufräumen
                            for (int k = 0; k < Configuration.Data.Controls.Mapping.Count; k++)
                                for (int l = 0; l < Configuration.Data.Controls.Mapping[k].Count; l++)
                                    if (Configuration.Data.Controls.Mapping[k][l] != null)
                                        if (Configuration.Data.Controls.Mapping[k][l].GetType() == typeof(PadAxis))
                                        {
                                            PadAxis p = (PadAxis)Configuration.Data.Controls.Mapping[k][l];
                                            // Only the same pad, axis and direction is cleared, so
                                            // the opposite direction of the axis keeps its own
                                            // binding.
                                            if (p.PadID == i && p.AxisId == j && p.positive == pState.GetAxis((ExtendedAxes)j) > 0)
                                                Configuration.Data.Controls.Mapping[k][l] = null;
                                        }
                            PadAxis _newKey = new PadAxis().Init(i, j, pState.GetAxis((ExtendedAxes)j) > 0);
                            _newKey.PadID = i;
                            Configuration.Data.Controls.Mapping[_playerID][_actionID] = _newKey;
                            _jobDone = true;
                            break;
                        }
                    }
                }
                for (int j = 0; j < pState.ButtonCount; j++)
                    if (pState.GetButton(j) == ButtonState.Pressed)
                    {
                        if (_oldGPStates[i].GetButton(j) == ButtonState.Released)
                        {
                            for (int k = 0; k < Configuration.Data.Controls.Mapping.Count; k++)
                                for (int l = 0; l < Configuration.Data.Controls.Mapping[k].Count; l++)
                                    if (Configuration.Data.Controls.Mapping[k][l] != null)
                                        if (Configuration.Data.Controls.Mapping[k][l].GetType() == typeof(PadKey))
                                        {
                                            PadKey p = (PadKey)Configuration.Data.Controls.Mapping[k][l];
                                            if (p.PadID == i && p.ButtonID == j)
                                                Configuration.Data.Controls.Mapping[k][l] = null;
                                        }
                            PadKey _newKey = new PadKey().Init(i, (short)j);
                            _newKey.PadID = i;
                            Configuration.Data.Controls.Mapping[_playerID][_actionID] = _newKey;
                            _jobDone = true;
                            break;
                        }
                    }
                if (!_jobDone)
                {
                    // Slider (+ und - states generieren)
                    for (int j = 1; j <= 128; j *= 2)
                    {
                        if (Math.Abs(pState.GetSlider((ExtendedSliders)j)) >= 0.5f)
                        {
                            // alte belegung vorm ersetzen aufräumen:
                            for (int k = 0; k < Configuration.Data.Controls.Mapping.Count; k++)
                                for (int l = 0; l < Configuration.Data.Controls.Mapping[k].Count; l++)
                                    if (Configuration.Data.Controls.Mapping[k][l] != null)
                                        if (Configuration.Data.Controls.Mapping[k][l].GetType() == typeof(PadSlider))
                                        {
                                            PadSlider p = (PadSlider)Configuration.Data.Controls.Mapping[k][l];
                                            if (p.PadID == i && p.SliderID == j && p.positive == pState.GetSlider((ExtendedSliders)j) > 0)
                                                Configuration.Data.Controls.Mapping[k][l] = null;
                                        }
                            PadSlider _newKey = new PadSlider();
                            _newKey = _newKey.Init(i, (short)j, pState.GetSlider((ExtendedSliders)j) > 0);
                            _newKey.PadID = i;
                            Configuration.Data.Controls.Mapping[_playerID][_actionID] = _newKey;
                            _jobDone = true;
                            break;
                        }
                    }
                }
                if (!_jobDone)
                {
                    // Up to two POV hats are read, where -1 means centered. A hat counts only if
                    // it was centered in the snapshot and is now pushed, and its reported value
                    // becomes the binding.
                    int value = -1;
                    for (int p = 0; p < pState.PovCount && p < 2; p++)
                    {
                        if (p == 0)
                        {
                            value = pState.Pov1;
                            if (pState.Pov1 == -1 || _oldGPStates[i].Pov1 != -1)
                                continue;
                        }
                        if (p == 1)
                        {
                            value = pState.Pov2;
                            if (pState.Pov2 == -1 || _oldGPStates[i].Pov2 != -1)
                                continue;
                        }
                        // hab ihn :)
                        for (int k = 0; k < Configuration.Data.Controls.Mapping.Count; k++)
                            for (int l = 0; l < Configuration.Data.Controls.Mapping[k].Count; l++)
                                if (Configuration.Data.Controls.Mapping[k][l] != null)
                                    if (Configuration.Data.Controls.Mapping[k][l].GetType() == typeof(PadPov))
                                    {
                                        PadPov ped = (PadPov)Configuration.Data.Controls.Mapping[k][l];
                                        // Matching uses only the pad and the value, not which hat
                                        // produced it, so the same value from either hat of that
                                        // pad is cleared.
                                        if (ped.PadID == i && ped.value == value)
                                            Configuration.Data.Controls.Mapping[k][l] = null;
                                    }
                        PadPov newKey = new PadPov();
                        // The value and the hat index are cast to short when the binding is built.
                        newKey = newKey.Init(i, (short)value, (short)p);
                        Configuration.Data.Controls.Mapping[_playerID][_actionID] = newKey;
                        _jobDone = true;
                        break;
                    }
                }
                // Snapshots are refreshed per pad inside the loop, and the keyboard snapshot is
                // refreshed here as well.
                _oldKbState = kbState;
                _oldGPStates[i] = pState;
            }

            // Saving happens right away, so a new binding persists even if the menu is then left
            // without confirming again.
            if (_jobDone)
            {
                // save
                Configuration.Save();

                // NotifyActionSet must run before the reader is removed, because it unlocks the
                // menu and redraws the binding texts.
                Menu_OptionsControlsPlayer.NotifyActionSet();
                MM25DGame.Instance.Components.Remove(this);
            }
        }
    }

    public static class Menu_OptionsControlsPlayer
    {
        enum Actions
        {
            nothing = 0,
            player1,
            player2,
            back,
        }

        static Menu _menu = new Menu();
        static Actions _action = Actions.nothing;

        /// <summary>
        /// These are the twelve action rows. The order in which Init adds them, not the order of
        /// declaration, sets each action index: Up 0, Down 1, Left 2, Right 3, Shoot 4, Jump 5,
        /// Quickmenu 6, Next Wpn 7, Prev Wpn 8, Start 9, Cancel 10, Etank 11.
        /// </summary>
        static MenuItemList _mp_Up;
        static MenuItemList _mp_Down;
        static MenuItemList _mp_Left;
        static MenuItemList _mp_Right;
        static MenuItemList _mp_Shoot;
        static MenuItemList _mp_Jump;
        static MenuItemList _mp_Quickmenu;
        static MenuItemList _mp_NextWpn;
        static MenuItemList _mp_PrevWpn;
        static MenuItemList _mp_Etank;
        static MenuItemList _mp_Start;
        static MenuItemList _mp_Cancel;

        static MenuItemList mp_PressKey;

        /// <summary>
        /// Selects which row of the mapping table is shown and edited: 0 for player 1 and 1 for
        /// player 2. It is set by the controls menu before Show.
        /// </summary>
        public static int PlayerID = 0;

        /// <summary>
        /// inital methode, die am Anfang aufgerufen wird. Hier werden Eigenschaften gesetzt, die sich später nicht mehr ändern.
        /// </summary>
        public static void Init()
        {
            _menu.OnStateChanged += _menu_OnStateChanged;

            // Teil des Menus einfügen
            _mp_Up = new MenuItemList();
            _mp_Up.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Up.TextDrawer.Text = "Up";
            _menu.MenuPoints.Add(_mp_Up);

            _mp_Down = new MenuItemList();
            // Every row shares the mp_Up_OnKeyDown handler, which works from
            // SelectedMenuPointIndex rather than from the sender.
            _mp_Down.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Down.TextDrawer.Text = "Down";
            _menu.MenuPoints.Add(_mp_Down);


            _mp_Left = new MenuItemList();
            _mp_Left.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Left.TextDrawer.Text = "Left";
            _menu.MenuPoints.Add(_mp_Left);


            _mp_Right = new MenuItemList();
            _mp_Right.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Right.TextDrawer.Text = "Right";
            _menu.MenuPoints.Add(_mp_Right);

            
            _mp_Shoot = new MenuItemList();
            _mp_Shoot.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Shoot.TextDrawer.Text = "Shoot";
            _menu.MenuPoints.Add(_mp_Shoot);


            _mp_Jump = new MenuItemList();
            _mp_Jump.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Jump.TextDrawer.Text = "Jump";
            _menu.MenuPoints.Add(_mp_Jump);


            _mp_Quickmenu = new MenuItemList();
            _mp_Quickmenu.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Quickmenu.TextDrawer.Text = "Quickmenu";
            _menu.MenuPoints.Add(_mp_Quickmenu);


            _mp_NextWpn = new MenuItemList();
            _mp_NextWpn.OnKeyDown += mp_Up_OnKeyDown;
            _mp_NextWpn.TextDrawer.Text = "Next Wpn";
            _menu.MenuPoints.Add(_mp_NextWpn);


            _mp_PrevWpn = new MenuItemList();
            _mp_PrevWpn.OnKeyDown += mp_Up_OnKeyDown;
            _mp_PrevWpn.TextDrawer.Text = "Prev Wpn";
            _menu.MenuPoints.Add(_mp_PrevWpn);


            _mp_Start = new MenuItemList();
            _mp_Start.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Start.TextDrawer.Text = "Start";
            _menu.MenuPoints.Add(_mp_Start);


            _mp_Cancel = new MenuItemList();
            _mp_Cancel.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Cancel.TextDrawer.Text = "Cancel";
            _menu.MenuPoints.Add(_mp_Cancel);


            _mp_Etank = new MenuItemList();
            _mp_Etank.OnKeyDown += mp_Up_OnKeyDown;
            _mp_Etank.TextDrawer.Text = "Etank";
            _menu.MenuPoints.Add(_mp_Etank);

            _menu.CalcSize((int)(MM25DGame.Instance.Viewport.Width * 0.5f));

            // The binding texts are filled here so that each row's list already holds an entry
            // before the menu is first drawn.
            RefreshTexts();
        }

        /// <summary>
        /// While an input reader is running, the menu is locked, and cancel and confirm both return
        /// at once. Cancel saves the configuration and hides the menu. Confirm highlights the row
        /// and starts a reader for PlayerID and the selected index. Delete clears the selected
        /// slot, saves and redraws immediately.
        /// </summary>
        static void mp_Up_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                if (_menu.Locked) return;
                _action = Actions.back;
                Configuration.Save();  
                _menu.Hide();
            }
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                if (_menu.Locked) return;
                // The label and the list text are both highlighted as selected, and
                // NotifyActionSet clears both highlights again.
                _menu.MenuPoints[_menu.SelectedMenuPointIndex].TextDrawer.selected = true;
                (_menu.MenuPoints[_menu.SelectedMenuPointIndex] as MenuItemList).ListTextDrawer.selected = true;
                // The instance is not stored. Its constructor adds it to the game components,
                // which keeps it alive until it removes itself.
                new Menu_InputReader(PlayerID, _menu.SelectedMenuPointIndex);
                _menu.Locked = true;
            }
            PlayerIndex player;
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Delete, null, out player))
            {
                Configuration.Data.Controls.Mapping[PlayerID][_menu.SelectedMenuPointIndex] = null;
                Configuration.Save();
                RefreshTexts();
            }
        }

        public static void Show(Menu parent)
        {
            _menu.Centered = parent.Centered;
            // The width is 880 scaled by the horizontal overlay scale, instead of a fixed size.
            _menu.CalcSize((int)(880 * MM25DGame.Instance.OverlayScale.X));
            _menu.StartX = parent.StartX;
            // The texts are refreshed on every Show, because PlayerID may have changed since the
            // last time this menu was open.
            RefreshTexts();
            _menu.Show(parent);
        }

        /// <summary>
        /// Only back is handled here, and it returns to the controls menu with this menu's parent.
        /// </summary>
        static void _menu_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.back: Menu_OptionsControlsMain.Show(_menu.Parent); break;
                }
            }
        }

        /// <summary>
        /// Builds a row label from the exact runtime type of the binding. Null gives "N/A", and any
        /// type not listed gives "???". For example, a PadKey with pad 1 and button 3 gives "Pad1
        /// Btn3", Keys.A gives "KB: A", and an axis shows its id with + or -. The slider label
        /// shows no direction.
        /// </summary>
        static string GetControlText(object input)
        {
            if (input == null)
                return "N/A";
            if (input.GetType() == typeof(PadKey))
            {
                PadKey p = (PadKey)input;
                return "Pad" + p.PadID + " Btn" + p.ButtonID;
            }
            if (input.GetType() == typeof(Keys))
            {
                Keys k = (Keys)input;
                return "KB: " + k;
            }
            if (input.GetType() == typeof(PadAxis))
            {
                PadAxis p = (PadAxis)input;
                return "Stick:" + p.AxisId + (p.positive ? "+" : "-");
            }
            if (input.GetType() == typeof(PadPov))
            {
                PadPov p = (PadPov)input;
                return "Pad: " + p.value;
            }
            if (input.GetType() == typeof(PadSlider))
            {
                PadSlider p = (PadSlider)input;
                return "Slider:" + p.SliderID;
            }
            return "???";
        }

        /// <summary>
        /// Each row's list is cleared and given exactly one entry, so the row draws that entry.
        /// Columns 0 to 10 are read directly from the player's row. Column 11 is read only if the
        /// row has exactly 12 entries; otherwise Etank shows "N/A".
        /// </summary>
        static void RefreshTexts()
        {
            // list aktualisieren:
            _mp_Up.List.Clear();
            _mp_Up.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][0]));

            _mp_Down.List.Clear();
            _mp_Down.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][1]));

            _mp_Left.List.Clear();
            _mp_Left.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][2]));

            _mp_Right.List.Clear();
            _mp_Right.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][3]));

            _mp_Shoot.List.Clear();
            _mp_Shoot.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][4]));

            _mp_Jump.List.Clear();
            _mp_Jump.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][5]));

            _mp_Quickmenu.List.Clear();
            _mp_Quickmenu.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][6]));

            _mp_NextWpn.List.Clear();
            _mp_NextWpn.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][7]));

            _mp_PrevWpn.List.Clear();
            _mp_PrevWpn.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][8]));

            _mp_Start.List.Clear();
            _mp_Start.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][9]));

            _mp_Cancel.List.Clear();
            _mp_Cancel.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][10]));

            _mp_Etank.List.Clear();
            if (Configuration.Data.Controls.Mapping[PlayerID].Count == 12)
                _mp_Etank.List.Add(GetControlText(Configuration.Data.Controls.Mapping[PlayerID][11]));
            else
                _mp_Etank.List.Add("N/A");
        }

        /// <summary>
        /// Called by the reader once a binding is set. It removes the highlight from the selected
        /// row. It then takes a fresh keyboard snapshot for the menu and resets both input
        /// controllers, so keys still held from the binding press count as already down. Finally it
        /// refreshes the texts and unlocks the menu.
        /// </summary>
        public static void NotifyActionSet()
        {
            _menu.MenuPoints[_menu.SelectedMenuPointIndex].TextDrawer.selected = false;
            (_menu.MenuPoints[_menu.SelectedMenuPointIndex] as MenuItemList).ListTextDrawer.selected = false;
            _menu._oldKbState = Keyboard.GetState();
            MM25DGame.ScreenManager.input1.ResetControllers();
            MM25DGame.ScreenManager.input2.ResetControllers();
            RefreshTexts();
            _menu.Locked = false;
        }
    }
}
