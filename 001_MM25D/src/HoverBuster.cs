/*
 * An enemy weapon for Hover that ignores player input and spawns one HoverProjectile per Shoot
 * call, at the given position plus _posToAdd. Each shot starts a 10 ms reload that UpdateByOwner
 * counts down in whole milliseconds, and CanShoot also requires that reload to have reached zero.
 */
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class HoverBuster : Weapon
    {
        static Texture2D _icon;
        float timeNeededToShootAgain = 0;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>
                ("Content/Sprites/Weapons/Icons/Buster");
        }

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }

        float timeToReload = 10;

        public HoverBuster()
        {
            _maxShots = 3;
            Ammo = 28;
            _barColor = Color.LightBlue;
        }
#region IWeapon
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Shoot does not check CanShoot, so Hover's two back-to-back calls both fire. It reads
            // _parent, which UpdateByOwner assigns.
            HoverProjectile _projectile = new HoverProjectile(Position + _posToAdd, 1.0f, true, _parent.Sprite.RotateZ, _parent);
            _projectile.Shoot(Position, Direction);
            // Sets a reload delay, counted down in UpdateByOwner.
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(_projectile);
            return true;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            // _parent is taken from the caller each frame, so new projectiles are built with the
            // most recent owner.
            _parent = parent;
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
        }
#endregion
    }
}
