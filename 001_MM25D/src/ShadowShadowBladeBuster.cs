/*
 * A weapon that fires two blades per shot from a point 11 units above its owner: one level along
 * the given direction and one tilted upward. A cooldown in _elapsedT gates firing. Shoot sets it
 * to 0, UpdateByOwner advances it by elapsed milliseconds and resets it to -1 once it reaches
 * _cooldownT, and CanShoot allows a shot only while it is -1. UpdateByOwner stores the parent and
 * spawn offset that Shoot reads, so it has to run before Shoot.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MM25D
{
    public class ShadowShadowBladeBuster : Weapon
    {
        private Vector3 _lastDir = Vector3.Zero;
        private bool _facingright;
        /// <summary>
        /// This is in milliseconds because UpdateByOwner adds ElapsedGameTime.Milliseconds. At 60
        /// frames per second (16 ms per frame), a single update already passes it.
        /// </summary>
        private float _cooldownT = 10.0f;
        /// <summary>
        /// The exact value -1 means ready, and CanShoot compares against it with ==. Any other
        /// value is milliseconds since the last shot.
        /// </summary>
        private float _elapsedT = -1.0f;
        protected static Dictionary<Type, int> damageChart;
        private static Texture2D _icon;
        public static void Init()
        {
            // The icon is a static shared by every instance, so GetIcon returns null until this
            // has run once.
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/ShadowBlade");
        }
        public override Texture2D GetIcon()
        {
            return _icon;
        }
        public ShadowShadowBladeBuster(bool player)
        {
            _ammoConsumption = 0;
            _spriteSetID = 0;
            _player = player;
            _maxShots = 10;
            Ammo = 28;
            _barColor = Color.DarkViolet;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            var pallete = new Dictionary<Color, Color>();
            pallete.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            // Both energy bar textures are recoloured by mapping every (255, 0, 0) pixel to (0,
            // 115, 247).
            _energyElement = SpriteObject.PalleteSwap(_energyElement, pallete);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, pallete);
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Both blades spawn at the same point. The parent sprite's RotateZ is passed as the
            // projectile's axis flag, and the parent becomes the owner.
            ShadowShadowBlade proj = new ShadowShadowBlade(Position + this._posToAdd, 0, _player, this._parent.Sprite.RotateZ, this._parent);
            ShadowShadowBlade proj2 = new ShadowShadowBlade(Position + this._posToAdd, 0, _player, this._parent.Sprite.RotateZ, this._parent);
            // dir1 drops the vertical part so the first blade flies level. dir2 replaces it with
            // 0.8, so a Direction of (1, 0, 0) yields (1, 0, 0) and (1, 0.8, 0).
            Vector3 dir1 = new Vector3(Direction.X, 0, Direction.Z);
            Vector3 dir2 = new Vector3(Direction.X, 0.8f, Direction.Z);
            proj.Shoot(Vector3.Zero, dir1);
            proj2.Shoot(Vector3.Zero, dir2);
            // Each shot adds two to _shotsFired, one for each blade.
            _shotsFired += 2;
            _projectiles.Add(proj);
            _projectiles.Add(proj2);
            Ammo -= _ammoConsumption;
            AudioPlayer.PlaySfx("weapon_shadow_blade");
            _elapsedT = 0.0f;
            return true;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && _elapsedT == -1.0f;
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            this._parent = parent;
            if (_elapsedT != -1.0f)
            {
                _elapsedT += gameTime.ElapsedGameTime.Milliseconds;
            }
            if (_elapsedT >= _cooldownT)
            {
                _elapsedT = -1.0f;
            }
            _posToAdd = Vector3.Zero;
            _facingright = !parent.Sprite.MirrorHz;


            if (parent.OnGround)
            {
                _posToAdd += Vector3.Up * 11.0f;
            }
            else
            {
                _posToAdd += Vector3.Up * 11.0f;
            }
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed) _lastDir.Y += 1;

            // Without a parent, only the Up check has run, because the side vectors need
            // Camera.Right(_parent).
            if (_parent == null)
            {
                return EnemyStates.Nothing;
            }
            if (pinput.Left == ButtonStatePlus.Pressed) _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            if (pinput.Right == ButtonStatePlus.Pressed) _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            // With no side key pressed, _lastDir defaults to -Camera.Right when _facingright is
            // true and +Camera.Right otherwise.
            if (_lastDir == Vector3.Zero)
            {
                _lastDir = this._facingright? -MM25DGame.Instance.Camera.Right(_parent) : MM25DGame.Instance.Camera.Right(_parent);
            }
            return EnemyStates.Nothing;
        }
    }
}
