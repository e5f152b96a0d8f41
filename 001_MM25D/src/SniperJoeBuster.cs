/*
 * Enemy weapon that spawns SniperJoeProjectile shots, keeps them in _projectiles and applies a 500
 * ms reload. The static Init must load the icon before GetIcon returns it. UpdateByOwner must run
 * before Shoot, because Shoot reads the parent that UpdateByOwner stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class SniperJoeBuster : Weapon
    {
        private static Texture2D _icon;
        private float timeNeededToShootAgain;

        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
        }

        /// <summary>
        /// Always returns Nothing, so no player input drives this weapon.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

        private float timeToReload = 500;

        public SniperJoeBuster()
            : base()
        {
            _maxShots = 3;
            this.Ammo = 28f;

            _barColor = Color.LightBlue;
        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The parent's RotateZ is passed as the projectile's axis flag.
            SniperJoeProjectile proj = new SniperJoeProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, this._parent);
            proj.Shoot(Position, Direction);
            // The reload timer is set here and counted down in UpdateByOwner.
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(proj);
            return true;
        }

        public override bool CanShoot()
        {
            // Firing needs both the base check and a reload timer that has run out.
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // The reload counts down in unscaled milliseconds, so slowed time does not lengthen
            // it.
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;

        }
    }
}
