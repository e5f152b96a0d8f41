/*
 * Fires a ring of eight SparkProjectile objects from one point on its owning robot, one along each
 * 45-degree step in the X-Y plane. The owner calls UpdateByOwner every frame, which stores the
 * owner in _parent, advances the cooldown and sets the spawn offset. CanShoot gates on that
 * cooldown, and Shoot builds the ring and adds all eight projectiles to _projectiles. Shoot reads
 * _parent, so UpdateByOwner must run before the first shot. SolveInput turns the pressed
 * directions into _lastDir and falls back to the facing side when none are pressed.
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
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
namespace MM25D
{
    public class SparkManBuster : Weapon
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
        /// <summary>
        /// -1 means ready: Shoot sets 0 and UpdateByOwner counts up from there by the millisecond
        /// component of each frame's elapsed time. A frame of about 16 ms adds 16, which passes the
        /// 10 in _cooldownT, so the weapon is ready again after a single update.
        /// </summary>
        float _elapsedT = -1;

        public SparkManBuster(bool player)
            : base()
        {
            _useBusterAnim = true;
            _ammoConsumption = 0;
            _spriteSetID = 0;
            _player = player;
            _maxShots = 10;
            Ammo = 28f;
            _barColor = Color.DarkViolet;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            // Pure red is mapped to a blue tone in both the bar element and its quick-menu
            // variant.
            Dictionary<Color, Color> colors = new Dictionary<Color, Color>();
            colors.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, colors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, colors);
            // Field initializers run before the constructor body, so the eight vectors already
            // hold their values here. Normalizing makes the diagonals unit length too: (1,1,0)
            // becomes about (0.707,0.707,0), so every spark's velocity has the same magnitude.
            dirs1.Normalize(); dirs2.Normalize(); dirs3.Normalize(); dirs4.Normalize(); dirs5.Normalize(); dirs6.Normalize(); dirs7.Normalize(); dirs8.Normalize();
        }
        /// <summary>
        /// Eight headings stepping 45 degrees counterclockwise from +X, each with Z at 0.
        /// </summary>
        Vector3 dirs1 = new Vector3(1, 0, 0);       
        Vector3 dirs2 = new Vector3(1, 1, 0);       
        Vector3 dirs3 = new Vector3(0, 1, 0);      
        Vector3 dirs4 = new Vector3(-1, 1, 0);
        Vector3 dirs5 = new Vector3(-1, 0, 0);        
        Vector3 dirs6 = new Vector3(-1, -1, 0);
        Vector3 dirs7 = new Vector3(0, -1, 0);
        Vector3 dirs8 = new Vector3(1, -1, 0);
        /// <summary>
        /// The Direction argument does not affect the ring; the eight headings are fixed.
        /// SparkProjectile.Shoot only stores the direction, so passing Vector3.Zero as the position
        /// has no effect, and every spark starts at Position + _posToAdd.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {        
            // Create a new projectile object
            SparkProjectile p1 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p2 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p3 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p4 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p5 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p6 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p7 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
            SparkProjectile p8 = new SparkProjectile(Position + _posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);
           
            p1.Shoot(Vector3.Zero, dirs1);
            p2.Shoot(Vector3.Zero, dirs2);
            p3.Shoot(Vector3.Zero, dirs3);
            p4.Shoot(Vector3.Zero, dirs4);
            p5.Shoot(Vector3.Zero, dirs5);
            p6.Shoot(Vector3.Zero, dirs6);
            p7.Shoot(Vector3.Zero, dirs7);
            p8.Shoot(Vector3.Zero, dirs8);

            _shotsFired += 2;
            _projectiles.Add(p1);
            _projectiles.Add(p2);
            _projectiles.Add(p3);
            _projectiles.Add(p4);
            _projectiles.Add(p5);
            _projectiles.Add(p6);
            _projectiles.Add(p7);
            _projectiles.Add(p8);
            
            // _ammoConsumption is 0, so firing leaves Ammo unchanged. Resetting _elapsedT to 0
            // makes CanShoot false until UpdateByOwner moves it past _cooldownT.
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
            if(_elapsedT != -1)
                _elapsedT += (float)gameTime.ElapsedGameTime.Milliseconds;
            if(_elapsedT >= _cooldownT)
                _elapsedT = -1;

            _posToAdd = Vector3.Zero;
            _facingright = !parent.Sprite.MirrorHz;            
            // Both branches raise the spawn point by 11 units, so the offset is (0,11,0) whether
            // or not the owner is on the ground.
            if (parent.OnGround)
            {                                                
                this._posToAdd.Y += 11f;
            }
            else
            {                 
                this._posToAdd.Y += 11f;
            }

            
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // Up is applied before the owner check, so when no owner has been set yet, _lastDir
            // can hold (0,1,0) alone.
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed)
                _lastDir.Y++;

            if (_parent == null)
                return EnemyStates.Nothing;
            if (pinput.Left == ButtonStatePlus.Pressed)
                _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            if (pinput.Right == ButtonStatePlus.Pressed)
                _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            // When only Up is pressed, _lastDir already has Y 1 and is kept. Only a fully zero
            // vector is replaced by the camera's right axis, negated when _facingright is true.
            if (_lastDir == Vector3.Zero)
                _lastDir = _facingright ? -MM25DGame.Instance.Camera.Right(_parent) : MM25DGame.Instance.Camera.Right(_parent);            
            return EnemyStates.Nothing;
        }
    }
}
