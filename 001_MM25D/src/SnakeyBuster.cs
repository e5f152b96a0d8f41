/*
 * A weapon that fires SnakeyProjectile shots with 6 damage from an offset set by the owner's
 * facing. A shot needs the base check to pass and timeNeededToShootAgain to be at most zero. Shoot
 * reloads that value from timeToReload. UpdateByOwner stores the parent and offset that Shoot
 * uses, so it has to run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class SnakeyBuster : Weapon
    {
        private float timeToReload;
        private float timeNeededToShootAgain = 0f;
        private static Texture2D _icon;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
        public override Texture2D GetIcon()
        {
            return _icon;
        }
        public SnakeyBuster()
        {
            _maxShots = 3;
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            SnakeyProjectile proj;
            // Without a parent, the projectile's axis flag falls back to false.
            if(_parent != null)
                 proj = new SnakeyProjectile(Position + this._posToAdd, _parent.Sprite.RotateZ);
            else
                proj = new SnakeyProjectile(Position + this._posToAdd, false);
            proj.Damage = 6;
            // The same Position is passed on, but SnakeyProjectile.Shoot uses only the direction.
            proj.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(proj);

            return true;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0; 
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            this._parent = parent;
            _posToAdd = Vector3.Zero;
            if (!parent.Sprite.MirrorHz)
            {
                // An unmirrored sprite puts the spawn 20 units down and 2.5 along -Camera.Right. A
                // mirrored one puts it 2.5 along +Camera.Right with no vertical shift.
                _posToAdd += new Vector3(0, -20, 0) - (MM25DGame.Instance.Camera.Right(_parent) *
                    2.5f);
            }
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) *
                    2.5f;
        }
    }
}
