/*
 * Weapon that fires TimeBusterProjectiles from a point beside its owner, gated by a millisecond
 * cooldown. UpdateByOwner has to run before Shoot, because it records the owner, counts the
 * cooldown down and recomputes the offset that Shoot adds to the firing position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class TimeBuster : Weapon
    {
        private Texture2D _icon;
        private Texture2D _overlay;

        private float timeToReload;

        public override Texture2D GetIcon()
        {
            // Each texture loads on first request and is cached in its field.
            if (_icon == null)
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/TimeSlow_QuickMenu");
            return _overlay;
        }
        /// <summary>
        /// Starts at 1000 ms, so CanShoot refuses until about a second of updates has passed. Each
        /// shot resets it to timeToReload, which this class leaves at its default of 0.
        /// </summary>
        float timeNeededToShootAgain = 1000;

        public TimeBuster()
        {
            _damageProjectiles = 4;
            _maxShots = 8;
            Ammo = 28;
            _barColor = Color.LightPink;

            _useBusterAnim = true;

            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> colors = new Dictionary<Color, Color>();

            // Recolours the energy bar textures by mapping pure red (255,0,0) to the blue
            // (0,115,247).
            colors.Add(new Color(255, 0, 0), new Color(0, 115, 247));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, colors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, colors);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The projectile gets the offset from UpdateByOwner and uses the owner sprite's
            // RotateZ as its axis flag.
            TimeBusterProjectile projectile = new TimeBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent);
            projectile.Damage = _damageProjectiles;
            projectile.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(projectile);

            AudioPlayer.PlaySfx("time_slow_projectile_boss");

            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // Uses the Milliseconds component of the elapsed time, so a 16 ms frame lowers 1000 to
            // 984.
            if (timeNeededToShootAgain > 0) timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            // The offset is rebuilt from zero on every call, so the side and height offsets never
            // pile up.
            _posToAdd = Vector3.Zero;
            // Shifts 11 units along the camera's right, or to the left when the sprite faces the
            // other way. InvertMovement swaps which mirror state counts as left.
            if((parent.InvertMovement() ) ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;
            // ProtoMan owners get a height offset of 0 on the ground, 3 on a ladder and 3.9 in the
            // air.
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                {
                    _posToAdd.Y += 0;
                }
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                {
                    _posToAdd.Y += 3;
                }
                else
                    _posToAdd.Y += 3.9f;
            }
        }

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // The weapon requests no state change from player input.
            return EnemyStates.Nothing;
        }
    }
}
