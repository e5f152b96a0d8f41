/*
 * Implements the tornado weapon: each shot spawns one tornado blow next to the owner, takes ammo
 * and plays a sound. UpdateByOwner must run before Shoot. It stores the owning robot and computes
 * the spawn offset that Shoot adds to the owner's body position. It also counts down the refire
 * delay that CanShoot checks. The icon and overlay textures are static, so all instances share
 * them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class BBAMTornadoBuster : Weapon
    {
        /// <summary>
        /// Shared by all instances; filled by Init, or on first use by GetIcon.
        /// </summary>
        private static Texture2D _icon;
        /// <summary>
        /// Remaining refire delay in milliseconds; CanShoot allows a shot only once it is at or
        /// below zero.
        /// </summary>
        float timeNeededToShootAgain;
        float timeToReload;
        private static Texture2D _overlay;
        public bool active;
        public Vector3 posToAdd;

        public BBAMTornadoBuster(bool player)
            : base()
        {
            // Each shot takes 3 of the 28 starting ammo, so nine shots bring it down to 1.
            _ammoConsumption = 3;
            _spriteSetID = 10;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(176, 252, 204);
            _useBusterAnim = false;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            // Recolors the energy bar textures: pure red becomes green and white becomes the same
            // pale green as _barColor.
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            dict.Add(new Color(255, 0, 0), new Color(0, 172, 26));
            dict.Add(new Color(255, 255, 255), new Color(176, 252, 204));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, dict);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, dict);
        }
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");
            _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/TornadoBlow_QuickMenu");
        }

        public override Texture2D GetIcon()
        {
            // Loads the texture here if Init has not been called yet.
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");
            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/TornadoBlow_QuickMenu");
            }
            return _overlay;
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The spawn point is the owner's body position plus the offset from UpdateByOwner, not
            // Position. The bool tells the blow whether the owner faces along the depth axis.
            BBAMTMBlow pro = new BBAMTMBlow(_parent.Sprite.Body.Position + this._posToAdd, _parent.GetOrientation() == Orientation.DEPTH, this, _parent);
            Ammo -= _ammoConsumption;
            pro.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(pro);
            AudioPlayer.PlaySfx("weapon_tornado_blow");
            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0; 
        }

        public bool IsActive()
        {
            return active;
        }

        public void SetActive(bool act)
        {
            active = act;
        }

        public override void Remove()
        {
            // Resets the global player speed factor to 1 before the base removal.
            Globals.speedPlayer = 1;

            base.Remove();
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // The refire delay counts down by the elapsed milliseconds of each frame.
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            _posToAdd = Vector3.Zero;
            // mirrored is the XOR of the sprite's horizontal mirror flag and InvertMovement. In
            // DEPTH orientation it is flipped again when movement is not inverted, and once more
            // when the sprite is fully rotated on Z.
            bool mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                
                mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
                if (!_parent.InvertMovement())
                    mirrored = !mirrored;
                if (parent.Sprite.FullRotateZ)
                    mirrored = !mirrored;
            }
            Vector3 posToAdd = Vector3.Zero;
            // Requires the owner to be a ProtoMan: otherwise the as-cast gives null and the member
            // access throws. Every branch gives a 16-unit offset along the camera's right vector,
            // positive when mirrored and negative otherwise, so the ground and ladder tests do not
            // change the result.
            if (mirrored && (this._parent as ProtoMan).NewBody.isTouchingGround() && (this._parent as ProtoMan).State != EnemyStates.Ladder)
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 16;
            else if ((this._parent as ProtoMan).NewBody.isTouchingGround() && (this._parent as ProtoMan).State != EnemyStates.Ladder)
                posToAdd = -MM25DGame.Instance.Camera.Right(_parent) * 16;
            else if (mirrored && (this._parent as ProtoMan).State == EnemyStates.Ladder)
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 16;
            else if ((this._parent as ProtoMan).State == EnemyStates.Ladder)
                posToAdd = -MM25DGame.Instance.Camera.Right(_parent) * 16;
            else if (mirrored)
                posToAdd = MM25DGame.Instance.Camera.Right(_parent) * 16;
            else
                posToAdd = -MM25DGame.Instance.Camera.Right(_parent) * 16;
            if (mirrored)
                this._posToAdd += posToAdd;
            else
                this._posToAdd += posToAdd;

            // The spawn point is raised by 2 units unless the body is supported and not on a
            // ladder.
            if ((this._parent as ProtoMan).NewBody.IsSupported && (this._parent as ProtoMan).State != EnemyStates.Ladder)
            {
                _posToAdd.Y += 0f;
            }
            else if ((this._parent as ProtoMan).State == EnemyStates.Ladder)
                _posToAdd.Y += 2f;
            else
                _posToAdd.Y += 2f;

        }
        /// <summary>
        /// Returns Nothing for any input, so this weapon asks for no state change.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
    }
}
