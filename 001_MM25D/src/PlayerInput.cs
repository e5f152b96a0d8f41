using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
  /// <summary>
  /// Holds one player's state for each configured action; fields start Released so nothing reads as
  /// pressed before the first update.
  /// </summary>
  public class PlayerInput
  {

    public ButtonStatePlus Get(int i)
    {
      // The int is cast to Configuration.inputButtons, so callers index actions by that enum's
      // numeric values.
      switch ((Configuration.inputButtons)i)
      {
        case Configuration.inputButtons.Up: return Up;
        case Configuration.inputButtons.Down: return Down;
        case Configuration.inputButtons.Left: return Left;
        case Configuration.inputButtons.Right: return Right;
        case Configuration.inputButtons.Jump: return Jump;
        case Configuration.inputButtons.Shoot: return Shoot;
        case Configuration.inputButtons.Quickmenu: return Quickmenu;
        case Configuration.inputButtons.NextWeapon: return NextWeapon;
        case Configuration.inputButtons.PreviousWeapon: return PrevWeapon;
        case Configuration.inputButtons.ETank: return ETank;
        // Any value outside the ten listed actions falls back to Up rather than throwing, so a bad
        // index silently reads Up's state.
        default: { return Up; }
      }
    }

    public void Set(ButtonStatePlus bsp, int i)
    {
      // Unlisted values match no case and the call is ignored; nothing is stored.
      switch ((Configuration.inputButtons)i)
      {
        case Configuration.inputButtons.Up: Up = bsp; break;
        case Configuration.inputButtons.Down: Down = bsp; break;
        case Configuration.inputButtons.Left: Left = bsp; break;
        case Configuration.inputButtons.Right: Right = bsp; break;
        case Configuration.inputButtons.Jump: Jump = bsp; break;
        case Configuration.inputButtons.Shoot: Shoot = bsp; break;
        case Configuration.inputButtons.Quickmenu: Quickmenu = bsp; break;
        case Configuration.inputButtons.NextWeapon: NextWeapon = bsp; break;
        case Configuration.inputButtons.PreviousWeapon: PrevWeapon = bsp; break;
        case Configuration.inputButtons.ETank: ETank = bsp; break;
      }
    }

    public ButtonStatePlus Up = ButtonStatePlus.Released, Down = ButtonStatePlus.Released,
    Left = ButtonStatePlus.Released, Right = ButtonStatePlus.Released, Jump = ButtonStatePlus.Released,
    Shoot = ButtonStatePlus.Released, Quickmenu = ButtonStatePlus.Released, NextWeapon = ButtonStatePlus.Released,
    PrevWeapon = ButtonStatePlus.Released, ETank = ButtonStatePlus.Released;



  }
}
