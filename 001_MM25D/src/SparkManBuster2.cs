/*
 * Fires one SparkProjectileBig per shot, either along a given direction or, through ShootTarget,
 * aimed at a target point. UpdateByOwner must run each frame to store the owner in _parent,
 * advance the short cooldown that CanShoot checks, and set the horizontal spawn offset. Shoot then
 * reads both _parent and that offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.MathExtensions;
namespace MM25D
{
    public class SparkManBuster2 : Weapon
    {
        bool _facingright = false;        
        protected static Dictionary<Type, int> damageChart;
        static Texture2D _icon;

        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/ShadowBlade");
        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }

        Vector3 _lastDir = Vector3.Zero;
        float _cooldownT = 10;
        float _elapsedT = -1;

        public SparkManBuster2(bool player)
            : base()
        {
            _ammoConsumption = 0;
            _spriteSetID = 0;
            _player = player;
            _maxShots = 10;
            Ammo = 28f;
            _barColor = Color.DarkViolet;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            Dictionary<Color, Color> colors = new Dictionary<Color, Color>();
            colors.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, colors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, colors);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Create a new projectile object            
            SparkProjectileBig growProjectile = new SparkProjectileBig(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            // SparkProjectileBig.Shoot ignores the position passed here, so only Direction sets
            // the course. Its Update multiplies that direction by speed, so a non-unit Direction
            // changes how fast the projectile flies.
            growProjectile.Shoot(growProjectile.Body.Position,Direction);
            
            _shotsFired++;
            _projectiles.Add(growProjectile);
            
            Ammo -= _ammoConsumption;
            // Starting the cooldown at 0 blocks CanShoot until UpdateByOwner has added at least
            // 10.
            _elapsedT = 0;

            return true;
        }

        /// <summary>
        /// Aims from the muzzle, Position + _posToAdd, rather than from Position: a muzzle at
        /// (0,0,0) and a target at (3,4,0) give Direction (0.6,0.8,0). XNA's Normalize divides by
        /// the length, so a target exactly at the muzzle yields NaN components.
        /// </summary>
        public bool ShootTarget(Vector3 Position, Vector3 PositionTarget)
        {            
            Vector3 Direction = PositionTarget - (Position + _posToAdd);            
            Direction.Normalize();
            return this.Shoot(Position, Direction);
        }


        public override bool CanShoot()
        {
            return base.CanShoot() && _elapsedT == -1;
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (_elapsedT != -1)
                _elapsedT += (float)gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsedT >= _cooldownT)
                _elapsedT = -1;

            _posToAdd = Vector3.Zero;
            _facingright = !parent.Sprite.MirrorHz;
            // The spawn point shifts 26 units along X, toward -X when _facingright is true and
            // toward +X otherwise, with no vertical offset.
            if (_facingright) {
                this._posToAdd.X -= 26;
            } else {
                this._posToAdd.X += 26;
            }
            this._posToAdd.Y += 0f;
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // Up sets Y before the owner check, Left and Right add the camera's right axis, and an
            // all-zero result falls back to the facing side.
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed)
                _lastDir.Y++;

            if (_parent == null)
                return EnemyStates.Nothing;
            if (pinput.Left == ButtonStatePlus.Pressed)
                _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            if (pinput.Right == ButtonStatePlus.Pressed)
                _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            if (_lastDir == Vector3.Zero)
                _lastDir = _facingright ? -MM25DGame.Instance.Camera.Right(_parent) : MM25DGame.Instance.Camera.Right(_parent);            
            return EnemyStates.Nothing;
        }
    }
}
