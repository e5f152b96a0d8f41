/*
 * Fires SearchSnake projectiles from an offset muzzle position, charging half an ammo unit per
 * shot and enforcing a per-shot cooldown in milliseconds. UpdateByOwner records the owner, counts
 * the cooldown down and recomputes the muzzle offset and the facing, which Shoot and SolveInput
 * then read. SolveInput turns the pressed up, left and right buttons into an aim direction, and
 * defaults to the facing side when none of them is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class SearchSnakeBuster : Weapon
    {
        bool _facingright;
        protected static Dictionary<Type, int> damageChart;
        /// <summary>
        /// Milliseconds left before CanShoot allows another shot; Shoot sets it and UpdateByOwner
        /// counts it down.
        /// </summary>
        float timeNeededToShootAgain = 0;
        Texture2D _icon;
        Texture2D _overlay;

        public static void Init()
        {
        }

        public override Texture2D GetIcon()
        {
            if (_icon == null)
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/SearchSnake");
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/SearchSnake_QuickMenu");
            return _overlay;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        private Vector3 _lastDir = Vector3.Zero;

        /// <summary>
        /// _elapsedT uses -1 to mean idle; otherwise UpdateByOwner adds milliseconds to it and
        /// resets it to -1 once it reaches _cooldownT.
        /// </summary>
        private float _cooldownT = 300 / 1000f; //current cooldown before you can fire again
        private float _elapsedT = -1;

        public SearchSnakeBuster(bool player)
        {
            // Half an ammo per shot, so 28 ammo gives 56 shots.
            _ammoConsumption = 0.5f;
            _spriteSetID = 9;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(8, 160, 0);
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> palleteSwaps = new Dictionary<Color, Color>();
            palleteSwaps.Add(new Color(255, 0, 0), new Color(8, 160, 0));
            palleteSwaps.Add(new Color(255, 255, 255), new Color(250, 255, 255));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, palleteSwaps);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, palleteSwaps);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The snake starts at the muzzle offset from the last UpdateByOwner; its own Shoot
            // receives a zero position and the aim direction.
            SearchSnake ss = new SearchSnake(Position + _posToAdd, 0, _player, _parent);
            ss.Shoot(Vector3.Zero, Direction);

            _shotsFired++;
            _projectiles.Add(ss);
            Ammo -= _ammoConsumption;

            // A player waits 1000 / 10 = 100 ms between shots; other owners wait 700 ms.
            if (_player)
                timeNeededToShootAgain = 1000 / 10;
            else
                timeNeededToShootAgain = 700;

            return true;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;

            _parent = parent;
            if (_elapsedT != -1)
                _elapsedT += gameTime.ElapsedGameTime.Milliseconds;

            if (_elapsedT >= _cooldownT)
                _elapsedT = -1;

            _posToAdd = Vector3.Zero;
            if (_parent == null)
                return;

            // Facing right when MirrorHz and InvertMovement agree, that is, both false or both
            // true.
            _facingright = (parent.Sprite.MirrorHz == false && _parent.InvertMovement() == false || (parent.Sprite.MirrorHz == true && _parent.InvertMovement() == true));

            if (_facingright)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 0; //Offsets sprite from correct positions
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 0;

            if (parent.Sprite.FullRotateZ)
            {
                if (_facingright)
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 0;
                else
                    _posToAdd -= MM25DGame.Instance.Camera.Right(_parent) * 0;
            }

            // The muzzle is lowered 0.9 on the ground and 3 in the air.
            if (parent.OnGround)
                _posToAdd.Y -= 0.9f; //Set heigh of sprite by offsetting to downwards
            else
                _posToAdd.Y -= 3; //Set heigh of sprite by offsetting to downwards
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent == null)
                return EnemyStates.Nothing;

            // Rebuilt on each call: Up adds 1 to Y, and Left and Right subtract or add the
            // camera's right vector. Up plus Right gives camera right plus (0,1,0); Left plus
            // Right alone cancel to zero and fall through to the default below.
            _lastDir = Vector3.Zero;

            if (pinput.Up == ButtonStatePlus.Pressed)
                _lastDir.Y += 1;
            if (pinput.Left == ButtonStatePlus.Pressed)
                _lastDir -= MM25DGame.Instance.Camera.Right(_parent);
            if (pinput.Right == ButtonStatePlus.Pressed)
                _lastDir += MM25DGame.Instance.Camera.Right(_parent);

            // With no usable input the aim falls back to the facing side, taken as the negated
            // camera right vector when _facingright is true.
            if (_lastDir == Vector3.Zero)
                _lastDir = _facingright ? -MM25DGame.Instance.Camera.Right(_parent) : MM25DGame.Instance.Camera.Right(_parent);

            return EnemyStates.Nothing;
        }
    }
}
