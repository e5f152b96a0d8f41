/*
 * Turns configured player mappings into per-slot button states and drives XNA gamepad rumble.
 * PCGamepadManager creates one Nuclex InputManager on first request. Update polls it, and getState
 * reads the extended state of the pad at controlindex. getState checks each mapped slot's runtime
 * type: pad button, POV direction, slider, axis direction or keyboard key. Rumble looks only at
 * the player's first mapping slot to find the pad id. PCGamepad only allocates an 11-entry mapping
 * array, separate from the manager's 12 slots.
 */
using System;
using Nuclex.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
 
using Nuclex.Input.Devices;
using MM25D;
using Nuclex.Input;
using Nuclex.Input.Devices;
using static MM25D.ConfigData;

 
 
namespace PCInput
{
    public class PCGamepad
    {
        private int[] Mappings;

        public static int BUTTONS = 11;
        
        public PCGamepad()
        {
            this.Mappings = new int[BUTTONS]; 
        }

    }



    public static class PCGamepadManager
    {
        /// <summary>
        /// Created on the first getInputManager call. Update does nothing until then.
        /// </summary>
        private static InputManager inputManager;

        public static int BUTTONS = 12;

        public static InputManager getInputManager()
        {
            if(inputManager == null)
                inputManager = new InputManager();
            return inputManager;
        }


        /// <summary>
        /// PlayerIndex.One uses mapping row 0 and any other index uses row 1. Only slot 0 is
        /// checked. If it is a PadPov, PadAxis or PadSlider, the pad id is cast to uint so only 0–3
        /// pass, and that XNA pad vibrates at the global motor strengths. A key mapping in slot 0
        /// gives no rumble.
        /// </summary>
        public static void StartRumble(PlayerIndex play)
        {
            int i = (play == PlayerIndex.One) ? 0 : 1;
            // GetType().Equals matches the exact type only, so subclasses of these mapping types
            // are not recognised.
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadPov)))
            {
                PadPov p = (PadPov)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, Globals.RumbleLeftMotor, Globals.RumbleRightMotor);
            }
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadAxis)))
            {
                PadAxis p = (PadAxis)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, Globals.RumbleLeftMotor, Globals.RumbleRightMotor);
            }
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadSlider)))
            {
                PadSlider p = (PadSlider)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, Globals.RumbleLeftMotor, Globals.RumbleRightMotor);
            }
        }
        /// <summary>
        /// Finds the pad in the same way as StartRumble and sets both motors to 0.
        /// </summary>
        public static void StopRumble(PlayerIndex play)
        {
            int i = (play == PlayerIndex.One) ? 0 : 1;
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadPov)))
            {
                PadPov p = (PadPov)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, 0, 0);
            }
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadAxis)))
            {
                PadAxis p = (PadAxis)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, 0, 0);
            }
            if (Configuration.Data.Controls.Mapping[i][0] != null && Configuration.Data.Controls.Mapping[i][0].GetType().Equals(typeof(PadSlider)))
            {
                PadSlider p = (PadSlider)Configuration.Data.Controls.Mapping[i][0];
                uint j = (uint)p.PadID;
                if (j < 4)
                    GamePad.SetVibration((PlayerIndex)j, 0, 0);
            }
        }


        /// <summary>
        /// The player argument selects the config row, while controlindex selects the physical
        /// device that is read. Each slot starts as Released and is set to Pressed only when its
        /// mapping is active.
        /// </summary>
        public static ButtonState[] getState(ConfigData_Controls controls, int controlindex, PlayerIndex player)
        {
            ExtendedGamePadState p = getInputManager().GetGamePad((ExtendedPlayerIndex)controlindex).GetExtendedState();
            ButtonState[] states = new ButtonState[BUTTONS];
            for (int i = 0; i < BUTTONS; i++)
            {
                states[i] = ButtonState.Released;
                if (controls.Mapping[(int)player][i] != null)
                {
                    if (controls.Mapping[(int)player][i].GetType() == typeof(PadKey))
                    {
                        PadKey key = (PadKey)controls.Mapping[(int)player][i];
                        if (p.GetButton((int)key.ButtonID) == ButtonState.Pressed)
                        {
                            states[i] = ButtonState.Pressed;
                        }
                    }
                    else if (controls.Mapping[(int)player][i].GetType() == typeof(PadPov))
                    {
                       
                        PadPov pov = (PadPov)controls.Mapping[(int)player][i];
                      
                        // Hat 0 reads -1 as centred. Otherwise both values are divided by 100 and
                        // compared as degrees, with the gap folded into 0–180. It counts as
                        // pressed within 45°. Example: mapped 31500 and reading 0 give 315, which
                        // folds to 45, so pressed.
                        if (pov.pov == 0 && p.Pov1 != -1)
                        { 
                            float f = pov.value / 100;
                            float o = p.Pov1 / 100;
                            float diff = Math.Abs(f - o)  % 360;       
                            if (diff > 180)        
                                diff = 360 - diff; 
                            if (diff <= 45)
                            {
                                
                                states[i] = ButtonState.Pressed;
                            }
                            
                        }
                        if (pov.pov == 1 && p.Pov2 != -1)
                        {

                            // 4500 % 36000 is 4500, so hat 1 counts as pressed when the mapped
                            // value is strictly within 4500 of the reading. Example: a reading of
                            // 9000 presses mapped values 4501 to 13499.
                            if(   pov.value > p.Pov2-4500%36000 &&
                                       pov.value < p.Pov2+4500%36000) 
                            {
                                
                                states[i] = ButtonState.Pressed;
                            }
                        }
                       
                    }
                    else if (controls.Mapping[(int)player][i].GetType() == typeof(PadSlider))
                    {
                        PadSlider slider = (PadSlider)controls.Mapping[(int)player][i];
                        double value = p.GetSlider((ExtendedSliders)(uint)slider.SliderID);
                        // A slider counts as pressed only above 0.5.
                        if (p.GetSlider((ExtendedSliders)(uint)slider.SliderID) > .5)
                        {
                            states[i] = ButtonState.Pressed;
                            
                        }
                        else
                        {
                            states[i] = ButtonState.Released;
                        }
                    }
                    else if (controls.Mapping[(int)player][i].GetType() == typeof(PadAxis))
                    {
                        PadAxis axis = (PadAxis)controls.Mapping[(int)player][i];
                        float value = p.GetAxis((ExtendedAxes)(uint)axis.AxisId);
                        // An axis past +0.5 presses a positive mapping, and past −0.5 presses a
                        // negative one. Between those it stays Released.
                        if (p.GetAxis((ExtendedAxes)(uint)axis.AxisId) > .5f)
                        {
                            if (axis.positive)
                                states[i] = ButtonState.Pressed;
                            else
                                states[i] = ButtonState.Released;
                        }
                        else if (p.GetAxis((ExtendedAxes)(uint)axis.AxisId) < -.5f)
                        {
                            if (!axis.positive)
                                states[i] = ButtonState.Pressed;
                            else
                                states[i] = ButtonState.Released;
                        }
                    }
                    else if (controls.Mapping[(int)player][i].GetType() == typeof(Keys))
                    {
                        PlayerIndex playIn = player;
                        Keys key = (Keys)controls.Mapping[(int)player][i];

                        // Keyboard keys are read from input1 for player One and from input2 for
                        // any other player.
                        if (playIn == PlayerIndex.One)
                        {
                            if (MM25DGame.ScreenManager.input1.IsKeyPressed(key, player, out playIn))
                            {
                                states[i] = ButtonState.Pressed;
                            }
                        }
                        else
                        {
                            if (MM25DGame.ScreenManager.input2.IsKeyPressed(key, player, out playIn))
                            {                                
                                states[i] = ButtonState.Pressed;
                            }
                        }
                    }
                }
             }
            return states;
        }

        

        /// <summary>
        /// Polls the manager if it exists. Any exception from polling is swallowed, so the caller
        /// always returns normally.
        /// </summary>
        public static void Update()
        {
            try
            {
                if (inputManager != null)
                {

                    inputManager.Update();
                }
            }
            catch (Exception)
            {
                
            }
            
        }

    }
}
