/*
 * Implements the Shadow Blade weapon, which fires one ShadowBlade at a time. SolveInput builds an
 * aim direction from held keys, and Shoot prefers that over the caller's direction. UpdateByOwner
 * stores the owner, steps a short cooldown and sets the spawn offset. It must run before
 * SolveInput and Shoot, which read _parent. Icons load lazily, and the energy bar textures are
 * palette-swapped to purple.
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

namespace MM25D
{
    public class ShadowBladeBuster : Weapon
    {
        /// <summary>
        /// Aim built by SolveInput; Zero means no direction key was held.
        /// </summary>
        Vector3 _lastDir = Vector3.Zero;

        bool _facingright;
        protected static Dictionary<Type, int> damageChart = null;
        /// <summary>
        /// Cooldown in milliseconds; _elapsedT of -1 means ready, and any other value is time since
        /// the last shot.
        /// </summary>
        private float _cooldownT = 10.0f;
        private float _elapsedT = -1.0f;

        Texture2D _icon = null;
        Texture2D _overlay = null;


        public static void Init()
        {
        }

        /// <summary>
        /// Loads the icon on first request and reuses the cached texture afterwards.
        /// </summary>
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/ShadowBlade");
            }
                return _icon;   
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/ShadowBlade_QuickMenu");
            }
                return _overlay;
        }
        public ShadowBladeBuster(bool player)
        {
            // At 0.5 per shot, the 28 units of ammo give 56 shots.
            _ammoConsumption = 0.5f;
            _spriteSetID = 2;
            _player = player;
            _maxShots = 1;
            Ammo = 28.0f;
            _barColor = new Color(191, 0, 191);


            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            

            // Red pixels in the bar become purple and white pixels become light pink.
            Dictionary<Color, Color> replace = new Dictionary<Color, Color>
                {
                    { new Color(255, 0, 0), new Color(160, 26, 204) },
                    { new Color(255, 255, 255), new Color(250, 194, 255) }
                };
            _energyElement = SpriteObject.PalleteSwap(_energyElement, replace);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, replace);           

        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {

            // The Z-axis flag for the blade comes from the owner sprite's RotateZ.
            ShadowBlade projectile = new ShadowBlade(Position + _posToAdd, 0.0f, _player, _parent.Sprite.RotateZ, _parent);
            if (_lastDir != Vector3.Zero)
            {
                projectile.Shoot(Vector3.Zero, _lastDir);
            }
            else
            {
                projectile.Shoot(Vector3.Zero, Direction);
            }
            _shotsFired++;

            _projectiles.Add(projectile);
            Ammo -= _ammoConsumption;

            AudioPlayer.PlaySfx("weapon_shadow_blade");
            // Starting the timer at 0 blocks CanShoot until UpdateByOwner has counted past the
            // cooldown.
            _elapsedT = 0.0f;
            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && _elapsedT == -1.0f;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;

            
            // Adds whole milliseconds per update; at 60 fps each frame adds 16, which already
            // exceeds 10, so the weapon is ready again after one update.
            if (_elapsedT != -1.0f)
            {
                _elapsedT += gameTime.ElapsedGameTime.Milliseconds;
            }
            if (_elapsedT >= _cooldownT)
            {
                _elapsedT = -1.0f;
            }
            

            _posToAdd = new Vector3(0.0f, 0.0f, 0.0f);

            _facingright = !((parent.Sprite.MirrorHz));
            // The owner must be a ProtoMan here. The spawn offset stays zero when it stands on
            // supported ground off a ladder, and is raised 2 units on ladders or in the air.
            if ((parent as ProtoMan).NewBody.IsSupported && (parent as ProtoMan).State != EnemyStates.Ladder)
            {
                _posToAdd.Y += 0.0f;
                return;
            }
            if ((parent as ProtoMan).State == EnemyStates.Ladder)
            {
                _posToAdd.Y += 2.0f;
                return;
            }
            _posToAdd.Y += 2.0f;


        }
        /// <summary>
        /// Rebuilds _lastDir each call from held keys: Up adds +Y and Left or Right add the
        /// camera's right vector, so Up with Right gives the right vector plus (0, 1, 0) and Left
        /// with Right cancel.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent == null)
            {
                return EnemyStates.Nothing;
            }
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed)
            {
                _lastDir.Y++;
            }
            if (pinput.Left == ButtonStatePlus.Pressed)
            {
                _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            }
            if (pinput.Right == ButtonStatePlus.Pressed)
            {
                _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            }
            return EnemyStates.Nothing;
        }
    }
}
