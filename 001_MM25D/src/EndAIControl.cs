using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class EndAIControl : GameComponent, IControl, IActivatable
    {
        public EndAIControl(Game game) : base(game)
        {

        }

        #region IControl Members

        public string UniqueName
        {
            get { return "endaicontrol"; }
        }

        public PlayerInput Control(GameTime gt, Player p)
        {
            // Projectiles are cleared, stun is cancelled and the quick menu is hidden on every
            // call, not just the first.
            if(p.Robot != null && (p.Robot.Weapon != null)) {
                p.Robot.Weapon.DeleteAllProjectiles();
            }
            if(p.Robot is ProtoMan && (p.Robot as ProtoMan).Stunned) {
                (p.Robot as ProtoMan).Stunned = false;
            }

            p.HideQuickMenu();

            // Copies ammo by weapon index. TempEnergy must be at least as long as _weapons. A null
            // robot skips the loop.
            for (int i = 0; p.Robot != null && i < p.Robot._weapons.Count; i++)
            {
                p.TempEnergy[i] = p.Robot._weapons[i].Ammo;
            }
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[1].Robot != null)
            {
                for (int i = 0; i < MM25DGame.Instance.Players[1].Robot._weapons.Count; i++)
                {
                    MM25DGame.Instance.Players[1].TempEnergy[i] = MM25DGame.Instance.Players[1].Robot._weapons[i].Ammo;
                }
            }

            if (MM25DGame.Instance.Players[0].Robot != null ||
                (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[1].Robot != null))
            {
                // Achievement 10 needs a Life of exactly 1f for player 0, or otherwise for player
                // 1 when there is more than one player.
                if (MM25DGame.Instance.Players[0].Robot != null && MM25DGame.Instance.Players[0].Robot.Life == 1f)
                {
                    AchievementNotification.ShowNotification(10);
                }
                else if (MM25DGame.Instance.Players.Count > 1 && MM25DGame.Instance.Players[1].Robot != null && MM25DGame.Instance.Players[1].Robot.Life == 1f)
                {
                    AchievementNotification.ShowNotification(10);
                }
            }

            // Achievement 15 needs the boss-damage flag to still be false and a stage name without
            // "Wily". This check is case-sensitive, unlike AIControl's lower-cased one. It
            // requires StageScreen.Instance to be set.
            if (!StageScreen.Instance.stage.TookDamageBoss && !StageScreen.Instance.GetStageName().Contains("Wily"))
            {
                AchievementNotification.ShowNotification(15);
            }
            // Holds Up while on a ladder, so the robot keeps climbing. Otherwise no button is
            // held.
            if (p.Robot is ProtoMan && (p.Robot as ProtoMan).State == EnemyStates.Ladder)
            {
                return new PlayerInput() { Up = ButtonStatePlus.Pressed };
            }

            return new PlayerInput();
        }

        public void DoActivate(object sender)
        {
        }

        public void DoDeactivate(object sender)
        {
        }

        #region IControl Members


        public void Remove()
        {
        }
        #endregion


        #endregion
    }
}
