/*
 * A weapon that launches one SnakeSearchSnake per shot from beside and slightly below its owner.
 * Each shot costs half an ammo unit. Shoot sets _elapsedT to 0, UpdateByOwner counts it up in
 * milliseconds and returns it to -1 at 10, and CanShoot requires -1. UpdateByOwner also stores the
 * parent and the spawn offset that Shoot reads, so it must run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MM25D
{
    public class SnakeSearchSnakeBuster : Weapon
    {
        private Vector3 _lastDir = Vector3.Zero;
        private bool _facingright;
        private float _cooldownT = 10.0f;
        private float _elapsedT = -1.0f;
        protected static Dictionary<Type, int> damageChart;
        private static Texture2D _icon;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/SearchSnake");
        }
        public override Texture2D GetIcon()
        {
            return _icon;
        }
        public SnakeSearchSnakeBuster(bool player)
        {
            // Starting from 28 ammo at 0.5 per shot gives 56 shots from a full bar.
            _ammoConsumption = 0.5f;
            _spriteSetID = 1;
            _player = player;
            _maxShots = 1;
            Ammo = 28;
            _barColor = Color.DarkGreen;
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            SnakeSearchSnake proj = new SnakeSearchSnake(Position + this._posToAdd, 0, _player, this._parent);
            proj.Shoot(Vector3.Zero, Direction);
            _shotsFired ++;
            _projectiles.Add(proj);
            Ammo -= _ammoConsumption;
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

            // The offset stays zero without a parent, since the side vector is built from
            // Camera.Right(_parent).
            if (_parent == null)
            {
                return;
            }

            // True when the sprite is unmirrored and movement is not inverted, or when both hold.
            // Inverted movement therefore flips the meaning of MirrorHz.
            _facingright = !parent.Sprite.MirrorHz && !_parent.InvertMovement() ||
                parent.Sprite.MirrorHz && _parent.InvertMovement();


            if (_facingright)
            {
                // Facing right shifts the spawn 4.5 units along -Camera.Right, otherwise along
                // +Camera.Right.
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 4.5f;    
            }
            else
            {
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 4.5f;
            }

            // The spawn is lowered 0.9 on the ground and 3.0 in the air.
            if (parent.OnGround)
            {
                _posToAdd.Y -= 0.9f;
            }
            else
            {
                _posToAdd.Y -= 3.0f;
            }
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // This only refreshes _lastDir from Up, Left and Right, falling back to the facing
            // side when nothing is pressed. The returned state is Nothing on every path.
            if (_parent == null)
            {
                return EnemyStates.Nothing;
            }
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed) _lastDir.Y += 1;

            if (pinput.Left == ButtonStatePlus.Pressed) _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            if (pinput.Right == ButtonStatePlus.Pressed) _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            if (_lastDir == Vector3.Zero)
            {
                _lastDir = this._facingright ? -MM25DGame.Instance.Camera.Right(_parent) : MM25DGame.Instance.Camera.Right(_parent);
            }
            return EnemyStates.Nothing;
        }
    }
}
