/*
 * Holds the BondMan boss's input and runs its defeat handling. Most of the time the boss goes
 * through the normal destroy update. In a stage whose name contains "Wily4", defeat instead drops
 * a big life energy pickup, removes this control and the last player, and switches teleporter 19
 * to broken and teleporter 20 to enabled. Control hands back one PlayerInput that this class only
 * ages and never presses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
 
namespace MM25D {

    public class BondManAIControl : AIControl {

        PlayerInput pi = new PlayerInput();

        public BondManAIControl() {
            _uniqueName = "BondMan AI";
        }

        public override void Update(GameTime gameTime) {

            base.Update(gameTime);

            if(Boss == null || Boss.Life <= 0) {
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    // Reads Boss.Sprite, so the power-up is only dropped when Boss is non-null,
                    // since the check above also accepts null.
                    if (Boss != null)
                    {
                        PowerUp power = new PowerUp(Boss.Sprite.Body.Position);
                        power.PowerUpType = PowerUpType.LifeEnergyBig;
                    }
                    MM25DGame.Instance.Components.Remove(this);
                    // The boss is taken to be the last player; it is removed with Remove and then
                    // dropped from the list.
                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                    foreach (DynamicMeshObjectInitializer_Teleporter Tele in StageScreen.Instance.stage.Teleporters)
                    {
                        if (Tele.Idx == 19)
                            Tele.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                        if (Tele.Idx == 20)
                            Tele.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                    }
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }

            // Ages each of the nine buttons one step per tick, PressedZero to Pressed to
            // JustReleased to Released.
            for(int i = 0; i < 9; i++) {

                ButtonStatePlus bsp = pi.Get(i);

                if(bsp == ButtonStatePlus.PressedZero) {
                    bsp = ButtonStatePlus.Pressed;
                } else if(bsp == ButtonStatePlus.Pressed) {
                    bsp = ButtonStatePlus.JustReleased;
                } else if(bsp == ButtonStatePlus.JustReleased) {
                    bsp = ButtonStatePlus.Released;
                }

                pi.Set( bsp , i);
            }
        }

        public override PlayerInput Control(GameTime gt, Player p) {
            return pi;
        }

    }

}
