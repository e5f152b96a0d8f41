/*
 * Implements the boomerang weapon. Each shot spawns one boomerang projectile at the given position
 * plus an offset, fires it, counts the shot, takes a small amount of ammo and keeps the sound
 * instance it started. UpdateByOwner stores the owner, counts down a refire delay scaled by the
 * global enemy speed, and recomputes the spawn offset from the facing and from whether the owner
 * is on the ground, on a ladder or in the air. Reset stops the last shot's sound and Remove
 * disposes it before the base class runs.
 */
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using MM25D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace MM25D
{
    public class BelmontBoomerang : Weapon
    {
        public override void Reset()
        {
            if (_soundE != null)
                _soundE.Stop();
            base.Reset();
        }
        /// <summary>
        /// Holds only the most recent shot's sound; each Shoot replaces it.
        /// </summary>
        SoundEffectInstance _soundE;
        Vector3 _parentPosition;
        private Texture2D _icon;
        private Texture2D _overlay;
        float timeNeededToShootAgain;
        /// <summary>
        /// Refire delay in milliseconds. It counts down by elapsed time times Globals.speedEnemy,
        /// so at a speed of 0.5 it lasts 380 real milliseconds.
        /// </summary>
        float timeToReload = 190;
        public BelmontBoomerang(bool player)
            : base()
        {
            // At 0.125 per shot, one unit of ammo pays for eight shots, so the full 28 covers 224
            // shots.
            _ammoConsumption = 0.125f;
            _spriteSetID = 4;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(255, 119, 183);
            _useBusterAnim = false;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            dict.Add(new Color(255, 0, 0), new Color(255, 110, 204));
            dict.Add(new Color(255, 255, 255), new Color(250, 194, 255));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, dict);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, dict);
        }
        public static void Init()
        {
        }
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/QuickBoomerang");
            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/QuickBoomerang_QuickMenu");
            }
            return _overlay;
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The projectile takes this weapon's _player flag and the owner's Z rotation. Position
            // comes from the caller, with the offset from the last UpdateByOwner added.
            BelmontBoomerangProjectile pro = new BelmontBoomerangProjectile(Position + this._posToAdd, 0f, _player, _parent.Sprite.RotateZ, _parent);
            pro.Shoot(Position, Direction);
            this._shotsFired += 1;
            _projectiles.Add(pro);
            Ammo -= _ammoConsumption;
            timeNeededToShootAgain = timeToReload;
            _soundE = AudioPlayer.PlayNonLoopedSfx("weapon_buster");
            return true;
        }

        public override void Remove()
        {
            if (_soundE != null)
                _soundE.Dispose();
            base.Remove();
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0; 
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            this._parentPosition = parent.Sprite.Body.Position;
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedEnemy;
            _posToAdd = Vector3.Zero;
            // Both branches give !MirrorHz, so outside LATERAL and DEPTH orientation mirrored is
            // simply the inverse of the sprite's mirror flag.
            bool mirrored = parent.InvertMovement() ? !parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            if (_parent.GetOrientation() == Orientation.LATERAL)
            {
                // In LATERAL, mirrored is the XOR of the mirror flag and InvertMovement, negated
                // when movement is not inverted. In DEPTH the XOR is negated in both cases.
                mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
                if (!_parent.InvertMovement())
                    mirrored = !mirrored;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
                if (_parent.InvertMovement())
                    mirrored = !mirrored;
                else
                    mirrored = !mirrored;
            }
            Vector3 posToAdd;
            // Requires a ProtoMan owner, since the as-casts otherwise give null. Mirrored shots
            // are offset along the camera's negative right vector and others along its positive
            // right vector: 16 units on the ground off a ladder, 14 otherwise.
            if (mirrored && (this._parent as ProtoMan).NewBody.isTouchingGround() && (this._parent as ProtoMan).State != EnemyStates.Ladder)
                posToAdd = -MM25DGame.Instance.Camera.Right(this._parent) * 16;
            else if ((parent as ProtoMan).NewBody.isTouchingGround() && (_parent as ProtoMan).State != EnemyStates.Ladder)
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 16;
            else if (mirrored && (_parent as ProtoMan).State == EnemyStates.Ladder)
                posToAdd = -MM25DGame.Instance.Camera.Right(_parent) * 14;
            else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 14;
            else if (mirrored)
                posToAdd = -MM25DGame.Instance.Camera.Right(_parent) * 14;
            else
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 14;
            if (mirrored)
                this._posToAdd += posToAdd;
            else
                this._posToAdd += posToAdd;
            // Ground contact is tested before the ladder state here, so a grounded owner on a
            // ladder gets +2 rather than +3.5; in the air the lift is 2.7.
            if ((parent as ProtoMan).NewBody.isTouchingGround())
                _posToAdd.Y += 2;
            else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                _posToAdd.Y += 3.5f;
            else
                _posToAdd.Y += 2.7f;

        }
        /// <summary>
        /// Ignores input and asks for no state change.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
    }
}
