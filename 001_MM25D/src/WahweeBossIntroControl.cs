/*
 * Implements the activation and control interfaces under the unique name "WahweeBoss". Control
 * returns a newly built PlayerInput on every call, and activation, deactivation, Update and Remove
 * do nothing.
 */
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
namespace MM25D
{
    public class WahweeBossIntroControl : GameComponent, IActivatable, IControl
    {
        private Robot _boss;
        bool BossDestroyed;
        public Robot Boss
        {
            get { return _boss; }
            set { _boss = value; }
        }

        /// <summary>
        /// The AIControlBossRoom argument is not read or stored.
        /// </summary>
        public WahweeBossIntroControl(AIControlBossRoom param)
            : base(MM25DGame.Instance)
        {

        }

        public override void Update(GameTime gameTime)
        {
        }
        public string UniqueName
        {
            get { return "WahweeBoss"; }
        }

        #region IActivatable Members

        public void DoActivate(object sender)
        {
        }

        public void DoDeactivate(object sender)
        {
        }

        #endregion
        #region IControl Members

        public PlayerInput Control(GameTime gt, Player p)
        {
            PlayerInput pi = new PlayerInput();
            return pi;
        }
        public void Remove()
        {
        }
        #endregion
    }
}
