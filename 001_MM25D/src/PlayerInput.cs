/*
 * Holds one player's ButtonStatePlus value for each action as named fields, all starting Released.
 * Get and Set reach them by the integer value of a Configuration.inputButtons action, so the
 * states can be filled or read in a loop over action indices below PI.NUMINPUTS.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
  public class PlayerInput
  {
    /// <summary>
    /// NUMINPUTS is the number of Configuration.inputButtons.
    /// </summary>
    public enum PI { NUMINPUTS = (int)Configuration.inputButtons.ETANK + 1 }

    /// <summary>
    /// Casts the index to an action and returns the matching field; an index with no matching case
    /// returns Up rather than failing, so a bad index reads as the Up state.
    /// </summary>
    public ButtonStatePlus Get(int i)
    {
      switch ((Configuration.inputButtons)i)
      {
        case Configuration.inputButtons.UP: return Up;
        case Configuration.inputButtons.DOWN: return Down;
        case Configuration.inputButtons.LEFT: return Left;
        case Configuration.inputButtons.RIGHT: return Right;
        case Configuration.inputButtons.JUMP: return Jump;
        case Configuration.inputButtons.SHOOT: return Shoot;
        case Configuration.inputButtons.QUICKMENU: return Quickmenu;
        case Configuration.inputButtons.NEXTWPN: return NextWeapon;
        case Configuration.inputButtons.PREVWPN: return PrevWeapon;
        case Configuration.inputButtons.ETANK: return ETank;
        default: { return Up; }
      }
    }

    /// <summary>
    /// Mirror of Get; an index with no matching case is ignored and no field changes.
    /// </summary>
    public void Set(ButtonStatePlus bsp, int i)
    {
      switch ((Configuration.inputButtons)i)
      {
        case Configuration.inputButtons.UP: Up = bsp; break;
        case Configuration.inputButtons.DOWN: Down = bsp; break;
        case Configuration.inputButtons.LEFT: Left = bsp; break;
        case Configuration.inputButtons.RIGHT: Right = bsp; break;
        case Configuration.inputButtons.JUMP: Jump = bsp; break;
        case Configuration.inputButtons.SHOOT: Shoot = bsp; break;
        case Configuration.inputButtons.QUICKMENU: Quickmenu = bsp; break;
        case Configuration.inputButtons.NEXTWPN: NextWeapon = bsp; break;
        case Configuration.inputButtons.PREVWPN: PrevWeapon = bsp; break;
        case Configuration.inputButtons.ETANK: ETank = bsp; break;
      }
    }

    /// <summary>
    /// One field per action; Get and Set need a case for any action added here, or that action
    /// reads as Up and cannot be written.
    /// </summary>
    public ButtonStatePlus Up = ButtonStatePlus.Released, Down = ButtonStatePlus.Released,
    Left = ButtonStatePlus.Released, Right = ButtonStatePlus.Released, Jump = ButtonStatePlus.Released,
    Shoot = ButtonStatePlus.Released, Quickmenu = ButtonStatePlus.Released, NextWeapon = ButtonStatePlus.Released,
    PrevWeapon = ButtonStatePlus.Released, ETank = ButtonStatePlus.Released;



  }
}
