/*
 * Boss control for the multiplayer BlueDevil; it only waits 3500 ms after the boss is destroyed
 * and runs the base destroy handling.
 */
namespace MM25D
{
  public class BlueDevilMPAIControl : AIControl
  {
    public BlueDevilMPAIControl()
    {
      _uniqueName = "BlueDevilMP AI";
      timeAfterDestroyed = 3500f;
      SetTimeAfterDestroyed(timeAfterDestroyed);
    }

    public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
      base.Update(gameTime);

      if (Boss == null || Boss.Life <= 0)
      {
        OnDestroyUpdate(gameTime);
        return;
      }
    }
  }
}
