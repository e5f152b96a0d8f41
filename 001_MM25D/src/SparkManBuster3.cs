/*
 * Fires a pair of SparkManProjectile3 objects from one spawn point in opposite directions,
 * Direction and -Direction. UpdateByOwner runs each frame to store the owner, advance the cooldown
 * that CanShoot checks, and set a Y offset of -10. Shoot relies on the _parent and _posToAdd left
 * by that call. The energy bar textures are recoloured with two colour mappings.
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
    public class SparkManBuster3 : Weapon
    {
        bool _facingright = false;        
        protected static Dictionary<Type, int> damageChart;
        static Texture2D _icon;

        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/SearchSnake");
        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }

        Vector3 _lastDir = Vector3.Zero;
        float _cooldownT = 10;
        float _elapsedT = -1;

        public SparkManBuster3(bool player)
            : base()
        {
            _useBusterAnim = true;
            _ammoConsumption = 0;
            _spriteSetID = 0;
            _player = player;
            _maxShots = 10;
            Ammo = 28f;
            _barColor = Color.DarkGreen;
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            Dictionary<Color, Color> colors = new Dictionary<Color, Color>();
            // Pure red and pure white each get their own replacement colour in both bar textures.
            colors.Add(new Color(255, 0, 0), new Color(153, 78, 00));
            colors.Add(new Color(255, 255, 255), new Color(188, 190, 00));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, colors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, colors);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Create a new projectile object            
            SparkManProjectile3 SparkProjectile = new SparkManProjectile3(Position + _posToAdd, 0, _player, _parent);
            SparkProjectile.Shoot(Vector3.Zero, Direction);
            SparkManProjectile3 SparkProjectile2 = new SparkManProjectile3(Position + _posToAdd, 0, _player, _parent);
            // Negating Direction sends the second projectile the opposite way, so (1,0,0) pairs
            // with (-1,0,0). The pair counts as one shot in _shotsFired.
            SparkProjectile2.Shoot(Vector3.Zero, -Direction);
            
            _shotsFired++;
            _projectiles.Add(SparkProjectile);
            _projectiles.Add(SparkProjectile2);
            
            Ammo -= _ammoConsumption;
            _elapsedT = 0;
            return true;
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

            // The offset is cleared before the owner check, so with no owner it stays zero.
            _posToAdd = Vector3.Zero;

            if (_parent == null)
                return;
            // && binds tighter than ||, so this is true exactly when MirrorHz equals
            // InvertMovement(): the sprite is unmirrored and movement is not inverted, or the
            // sprite is mirrored and movement is inverted.
            _facingright = !parent.Sprite.MirrorHz && !_parent.InvertMovement() || parent.Sprite.MirrorHz && _parent.InvertMovement();
            // The value is assigned rather than added, so Y is -10 after every update.
            this._posToAdd.Y = -10;
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // The owner check comes first here, so without an owner _lastDir keeps its previous
            // value.
            if (_parent == null)
                return EnemyStates.Nothing;
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed)
                _lastDir.Y++;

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
