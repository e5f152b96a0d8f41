/*
 * Tracks input edges for one player: Update, called once per frame, shifts the current keyboard
 * and pad button arrays into the last-frame arrays. It then reads fresh keyboard states, reads pad
 * buttons from PCInput.PCGamepadManager through the control mapping, and turns each last/current
 * pair into a ButtonStatePlus in GamePads. The query methods read those arrays, resolving a
 * Configuration.inputButtons action through the mapping table to either a keyboard key or a pad
 * slot. GamePads is indexed as [pad id][input slot], and the action's integer value serves as the
 * slot. Queries reflect the state as of the last Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using static MM25D.ConfigData;

namespace MM25D
{
  public class InputState
  {

    /// <summary>
    /// Player this instance answers for; the mapped-action IsNewKeyPress returns false for any
    /// other explicit player.
    /// </summary>
    public readonly PlayerIndex player;
    /// <summary>
    /// Mapping table used for lookups, read when the object is built; RefreshInputs reads
    /// Configuration.Data.Controls again.
    /// </summary>
    public ConfigData_Controls _kbMapping = Configuration.Data.Controls;

    /// <summary>
    /// Slots per pad row and the size of the keyboard arrays; an action's integer value must stay
    /// below this to index a pad row.
    /// </summary>
    public const int MaxInputs = 12;
    /// <summary>
    /// Number of pad rows; Update walks this many keyboard slots and pads.
    /// </summary>
    public const int MaxControllers = 8;

    /// <summary>
    /// Allocates every jagged row up front so Update and ResetControllers can index [i][j]
    /// directly; the keyboard arrays get MaxInputs slots while Update fills the first
    /// MaxControllers of them.
    /// </summary>
    public InputState(PlayerIndex player)
    {
      this.player = player;
      CurrentKeyboardStates = new KeyboardState[InputState.MaxInputs];
      CurrentGamePads = new ButtonState[InputState.MaxControllers][];
      LastGamePads = new ButtonState[InputState.MaxControllers][];
      GamePads = new ButtonStatePlus[InputState.MaxControllers][];
      for (int i = 0; i < InputState.MaxControllers; i++)
      {
        GamePads[i] = new ButtonStatePlus[InputState.MaxInputs];
        CurrentGamePads[i] = new ButtonState[InputState.MaxInputs];
        LastGamePads[i] = new ButtonState[InputState.MaxInputs];
      }
      LastKeyboardStates = new KeyboardState[InputState.MaxInputs];
    }

    public readonly KeyboardState[] CurrentKeyboardStates;
    private bool buttonPressed = false;
    public readonly ButtonState[][] CurrentGamePads;
    /// <summary>
    /// Edge state per pad and slot from the last/current pair: Pressed→Pressed gives Pressed,
    /// Pressed→Released JustReleased, Released→Pressed JustPressed, Released→Released Released.
    /// </summary>
    public readonly ButtonStatePlus[][] GamePads;

    public readonly KeyboardState[] LastKeyboardStates;
    public readonly ButtonState[][] LastGamePads;

    public void Update()
    {
      // Because this comes before the activity check, WasSomethingPressed is false while the game
      // is inactive, and the arrays keep their last-frame values, so a JustPressed from the last
      // active frame is still seen by queries.
      buttonPressed = false;
      if (!MM25DGame.Instance.IsActive)
        return;
      for (int i = 0; i < InputState.MaxControllers; i++)
      {
        LastKeyboardStates[i] = CurrentKeyboardStates[i];
        // Array reference assignment: the last-frame row becomes the row object that was current,
        // and the current row is then replaced with what getState returns.
        LastGamePads[i] = CurrentGamePads[i];
        CurrentKeyboardStates[i] = Microsoft.Xna.Framework.Input.Keyboard.GetState((PlayerIndex)i);
        // Only a changed keyboard state with at least one key down counts as activity; releasing
        // the last key changes the state but sets nothing.
        if (CurrentKeyboardStates[i] != LastKeyboardStates[i])
        {
          if (CurrentKeyboardStates[i].GetPressedKeys() != null
          && CurrentKeyboardStates[i].GetPressedKeys().Length > 0)
          {
            buttonPressed = true;
          }
        }

        for (int j = 0; j < InputState.MaxInputs; j++)
        {
          CurrentGamePads[i] = PCInput.PCGamepadManager.getState(_kbMapping,i,player);

          if (LastGamePads[i][j] == ButtonState.Pressed && CurrentGamePads[i][j] == ButtonState.Pressed)
          {
            GamePads[i][j] = ButtonStatePlus.Pressed;

            // Holding a pad input keeps the activity flag set every frame, unlike the keyboard
            // check, which fires only on a change.
            buttonPressed = true;
          }

          if (LastGamePads[i][j] == ButtonState.Pressed && CurrentGamePads[i][j] == ButtonState.Released)
          {
            GamePads[i][j] = ButtonStatePlus.JustReleased;
          }
          if (LastGamePads[i][j] == ButtonState.Released && CurrentGamePads[i][j] == ButtonState.Pressed)
          {
            PCInput.PCGamepadManager.getState(_kbMapping, i, player);

            GamePads[i][j] = ButtonStatePlus.JustPressed;
            buttonPressed = true;
          }
          if (LastGamePads[i][j] == ButtonState.Released && CurrentGamePads[i][j] == ButtonState.Released)
          {
            GamePads[i][j] = ButtonStatePlus.Released;
          }
        }
      }
    }

    /// <summary>
    /// Marks every pad slot as held in both frames and as JustReleased, so the next Update yields
    /// Pressed for an input still held and JustReleased for one let go, never JustPressed; an input
    /// held across the reset must be released and pressed again to count as new.
    /// </summary>
    public void ResetControllers()
    {
      for (int i = 0; i < MaxControllers; i++)
      {
        for (int j = 0; j < InputState.MaxInputs; j++)
        {
          CurrentGamePads[i][j] = ButtonState.Pressed;
          LastGamePads[i][j] = ButtonState.Pressed;
          GamePads[i][j] = ButtonStatePlus.JustReleased;
        }
      }
    }


    /// <summary>
    /// The flag is cleared at the start of each Update and set there when input is seen that frame.
    /// </summary>
    public bool WasSomethingPressed()
    {
      return buttonPressed;
    }


    /// <summary>
    /// Returns the PadID of the pad mapping for this player and action, or 0 when the entry is
    /// null, a keyboard key or any other type; matching uses the exact GetType, so a subclass of a
    /// pad type falls through to 0, and a 0 result cannot tell pad 0 from no pad.
    /// </summary>
    public int GetControllerId(PlayerIndex player, Configuration.inputButtons button)
    {
      if (_kbMapping.Mapping[(int)player][(int)button] == null)
        return 0;

      if (_kbMapping.Mapping[(int)player][(int)button].GetType() == typeof(PadKey))
      {
        return ((PadKey)_kbMapping.Mapping[(int)player][(int)button]).PadID;
      }
      if (_kbMapping.Mapping[(int)player][(int)button].GetType() == typeof(PadPov))
      {
        return ((PadPov)_kbMapping.Mapping[(int)player][(int)button]).PadID;
      }
      if (_kbMapping.Mapping[(int)player][(int)button].GetType() == typeof(PadAxis))
      {
        return ((PadAxis)_kbMapping.Mapping[(int)player][(int)button]).PadID;
      }
      if (_kbMapping.Mapping[(int)player][(int)button].GetType() == typeof(PadSlider))
      {
        return ((PadSlider)_kbMapping.Mapping[(int)player][(int)button]).PadID;
      }
      return 0;
    }


    /// <summary>
    /// Edge test on one player's keyboard slot: down now and up in the previous Update. With no
    /// player given, One to Four are tried in order and the first match sets playerIndex; if none
    /// match, playerIndex ends as Four because each failed call writes it.
    /// </summary>
    public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
      if (controllingPlayer.HasValue)
      {
        playerIndex = controllingPlayer.Value;
        int i = (int)playerIndex;
        return (CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key));
      }
      else
      {
        return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
      }
    }

    /// <summary>
    /// True if any keyboard slot has a key down now that was not down in the previous Update, found
    /// by searching each current key in the last key list, or if any pad slot is JustPressed;
    /// holding an input without a new press returns false, unlike WasSomethingPressed.
    /// </summary>
    public bool IsThereANewKeyPress()
    {
      for (int i = 0; i < MaxInputs; i++)
      {
        Keys[] lastPressed = LastKeyboardStates[i].GetPressedKeys();
        Keys[] curPressed = CurrentKeyboardStates[i].GetPressedKeys();
        for (int j = 0; j < curPressed.Length; j++)
        {
          bool _found = false;
          foreach (Keys k in lastPressed)
          {
            if (curPressed[j] == k)
            {
              _found = true;
            }
          }
          if (!_found)
            return true;
        }
      }
      for (int i = 0; i < GamePads.Length; i++)
      {
        for (int j = 0; j < MaxInputs; j++)
        {
          if (GamePads[i][j] == ButtonStatePlus.JustPressed)
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Call after Configuration.Data.Controls is replaced so Update, GetControllerId and the mapped
    /// IsNewKeyPress use the new table; IsKeyPressed already reads Configuration.Data.Controls
    /// directly.
    /// </summary>
    public void RefreshInputs()
    {
      _kbMapping = Configuration.Data.Controls;
    }

    /// <summary>
    /// Edge test for a mapped action. With no player given, One then Two are tried; an explicit
    /// player other than this instance's player returns false with playerIndex One. A keyboard
    /// mapping defers to the key overload, and a pad mapping checks GamePads[PadID][action] for
    /// JustPressed.
    /// </summary>
    public bool IsNewKeyPress(PlayerIndex? controllingPlayer, Configuration.inputButtons button, out PlayerIndex playerIndex)
    {

      var one = Configuration.Data.Controls.Mapping[(int)PlayerIndex.One][(int)button];
      var two = Configuration.Data.Controls.Mapping[(int)PlayerIndex.Two][(int)button];

      if (!controllingPlayer.HasValue)
      {
        return IsNewKeyPress(PlayerIndex.One, button, out playerIndex) ||
        IsNewKeyPress(PlayerIndex.Two, button, out playerIndex);
      }
      else if (controllingPlayer != player)
      {
        playerIndex = PlayerIndex.One;
        return false;
      }


      // Mapping rows: One uses row 0 and every other player row 1; for example, PlayerIndex.Three
      // reads row 1 and reports playerIndex Two through the pad branches.
      int index = (controllingPlayer == PlayerIndex.One ? 0 : 1);
      if (_kbMapping.Mapping[index][(int)button] == null)
      {
        playerIndex = PlayerIndex.One;
        return false;
      }
      // Exact type checks on the boxed entry: a Keys value goes to the keyboard path, each pad
      // type reads its PadID row, and anything else returns false.
      if (_kbMapping.Mapping[index][(int)button].GetType().Equals(typeof(Keys)))
      {
        return IsNewKeyPress((Keys)Configuration.Data.Controls.Mapping[index][(int)button], controllingPlayer, out playerIndex);
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadKey)))
      {
        playerIndex = (PlayerIndex)index;
        PadKey b = (PadKey)Configuration.Data.Controls.Mapping[index][(int)button];

        return GamePads[(int)b.PadID][(int)button] == ButtonStatePlus.JustPressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadSlider)))
      {
        playerIndex = (PlayerIndex)index;
        PadSlider b = (PadSlider)Configuration.Data.Controls.Mapping[index][(int)button];

        return GamePads[(int)b.PadID][(int)button] == ButtonStatePlus.JustPressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadPov)))
      {
        playerIndex = (PlayerIndex)index;
        PadPov b = (PadPov)Configuration.Data.Controls.Mapping[index][(int)button];

        return GamePads[(int)b.PadID][(int)button] == ButtonStatePlus.JustPressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadAxis)))
      {
        playerIndex = (PlayerIndex)index;
        PadAxis b = (PadAxis)Configuration.Data.Controls.Mapping[index][(int)button];

        return GamePads[(int)b.PadID][(int)button] == ButtonStatePlus.JustPressed;
      }
      else
      {
        playerIndex = PlayerIndex.One;
        return false;
      }
    }


    /// <summary>
    /// Level test: true while the key is down as of the latest Update; the null-player form tries
    /// One to Four in order, as IsNewKeyPress does.
    /// </summary>
    public bool IsKeyPressed(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
      if (controllingPlayer.HasValue)
      {
        playerIndex = controllingPlayer.Value;
        int i = (int)playerIndex;
        return CurrentKeyboardStates[i].IsKeyDown(key);
      }
      else
      {
        return (IsKeyPressed(key, PlayerIndex.One, out playerIndex) ||
        IsKeyPressed(key, PlayerIndex.Two, out playerIndex) ||
        IsKeyPressed(key, PlayerIndex.Three, out playerIndex) ||
        IsKeyPressed(key, PlayerIndex.Four, out playerIndex));
      }
    }

    /// <summary>
    /// Level test for a mapped action, reading Configuration.Data.Controls rather than _kbMapping.
    /// Only ButtonStatePlus.Pressed counts, so the frame an input goes down (JustPressed) returns
    /// false, and true follows from the next frame while it is held. Any explicit player is
    /// accepted here.
    /// </summary>
    public bool IsKeyPressed(PlayerIndex? controllingPlayer, Configuration.inputButtons button, out PlayerIndex playerIndex)
    {

      var one = Configuration.Data.Controls.Mapping[(int)PlayerIndex.One][(int)button];
      var two = Configuration.Data.Controls.Mapping[(int)PlayerIndex.Two][(int)button];

      if (!controllingPlayer.HasValue)
      {
        return IsKeyPressed(PlayerIndex.One, button, out playerIndex) ||
        IsKeyPressed(PlayerIndex.Two, button, out playerIndex);
      }

      int index = (controllingPlayer == PlayerIndex.One ? 0 : 1);
      if (Configuration.Data.Controls.Mapping[index][(int)button] == null)
      {
        playerIndex = PlayerIndex.One;
        return false;
      }
      if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(Keys)))
      {
        return IsKeyPressed((Keys)Configuration.Data.Controls.Mapping[index][(int)button], controllingPlayer, out playerIndex);
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(Buttons)))
      {
        playerIndex = (PlayerIndex)index;

        // A Buttons entry carries no PadID, so the pad row is the mapping row index itself.
        return GamePads[index][(int)button] == ButtonStatePlus.Pressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadAxis)))
      {
        playerIndex = (PlayerIndex)index;
        PadAxis pad = Configuration.Data.Controls.Mapping[index][(int)button] as PadAxis;
        return GamePads[(int)pad.PadID][(int)button] == ButtonStatePlus.Pressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadSlider)))
      {
        playerIndex = (PlayerIndex)index;
        PadSlider pad = Configuration.Data.Controls.Mapping[index][(int)button] as PadSlider;
        return GamePads[(int)pad.PadID][(int)button] == ButtonStatePlus.Pressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadKey)))
      {
        playerIndex = (PlayerIndex)index;
        PadKey pad = Configuration.Data.Controls.Mapping[index][(int)button] as PadKey;
        return GamePads[(int)pad.PadID][(int)button] == ButtonStatePlus.Pressed;
      }
      else if (Configuration.Data.Controls.Mapping[index][(int)button].GetType().Equals(typeof(PadPov)))
      {
        playerIndex = (PlayerIndex)index;
        PadPov pad = Configuration.Data.Controls.Mapping[index][(int)button] as PadPov;
        return GamePads[(int)pad.PadID][(int)button] == ButtonStatePlus.Pressed;
      }
      else
      {
        playerIndex = PlayerIndex.One;
        return false;
      }
    }

    /// <summary>
    /// True on the frame the key goes up: down in the previous Update and up now; the null-player
    /// form tries One to Four like the other key overloads.
    /// </summary>
    public bool IsKeyReleased(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
    {
      if (controllingPlayer.HasValue)
      {
        playerIndex = controllingPlayer.Value;
        int i = (int)playerIndex;
        return ((!CurrentKeyboardStates[i].IsKeyDown(key))
        && (LastKeyboardStates[i].IsKeyDown(key)));
      }
      else
      {
        return (IsKeyReleased(key, PlayerIndex.One, out playerIndex) ||
        IsKeyReleased(key, PlayerIndex.Two, out playerIndex) ||
        IsKeyReleased(key, PlayerIndex.Three, out playerIndex) ||
        IsKeyReleased(key, PlayerIndex.Four, out playerIndex));
      }
    }


  }

}
