/*
 * Holds the NeoMetall boss without giving it any input: Update runs the base update and calls
 * OnDestroyUpdate once the boss is missing, not a NeoMetall, or out of life, while Control returns
 * null until the player list is large enough for the game mode and after that a new, empty
 * PlayerInput on every call.
 */
using System;
using Microsoft.Xna.Framework;
namespace MM25D
{
    public class NeoMetallAIControl : AIControl
    {
        public NeoMetallAIControl()
        {
            _uniqueName = "NeoMetall AI";
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);  

            NeoMetall NM = Boss as NeoMetall;
            Robot r = Boss;

            if (NM == null || NM.Life <= 0)
            {
                OnDestroyUpdate(gameTime);
                return;
            }
        }


        PlayerInput pi = new PlayerInput();
        public override PlayerInput Control(GameTime gt, Player pl)
        {
            if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
            {
                return null;
            }
            Robot r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot; // just to shorten the code a little bit :)

            return new PlayerInput();
        }
    }

}
