/*
 * Proto Man's Quick Boomerang weapon. It fires QuickBoomerang projectiles from an offset that
 * UpdateByOwner recomputes every frame from the owner's facing, plane and ground or ladder state.
 * Each Shoot spends ammo and restarts a reload countdown that UpdateByOwner runs down, and
 * CanShoot waits for it to reach zero. SolveInput turns a shoot press into KeepAttacking when the
 * owner can shoot and is neither sliding nor on a tornado platform. The owner is cast to ProtoMan
 * throughout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    //--*-- Quick Boomerang del Proto Man --*--
    public class QuickBoomerangBuster : Weapon
    {
        Vector3 _parentPosition; // Referencia a la posicion del padre
        Texture2D _icon;
        Texture2D _overlay;

        /// <summary>
        /// Reload in milliseconds scaled by Globals.speedEnemy: at speed 1 a new shot is allowed
        /// 190 ms after the last.
        /// </summary>
        float timeToReload = 190;
        public static void Init()
        {
        }
        /// <summary>
        /// Stops the last shot sound if it still exists, then resets the base weapon.
        /// </summary>
        public override void Reset() {

            if (_soundE != null && !_soundE.IsDisposed)
            {
                _soundE.Stop();
            }
                base.Reset(); 
        }

        public QuickBoomerangBuster(bool player)
        {
            // 28 ammo at 0.125 per shot allows 224 shots.
            _ammoConsumption = .125f;
            _spriteSetID = 4;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(255, 119, 183);
            _useBusterAnim = true;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            // Energy bar textures are recoloured: red to pink and white to pale pink.
            Dictionary<Color, Color> CS = new Dictionary<Color, Color>();
            CS.Add(new Color(255, 0, 0), new Color(255,110,204));
            CS.Add(new Color(255,255,255), new Color(250,194,255));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, CS);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, CS);
        }
        /// <summary>
        /// Icon and overlay textures load on first request and are cached.
        /// </summary>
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
        float timeNeededToShootAgain=0;
        Microsoft.Xna.Framework.Audio.SoundEffectInstance _soundE;
        /// <summary>
        /// The projectile starts at the owner position plus the offset from the last UpdateByOwner,
        /// on the owner sprite's plane; the shot is counted and tracked, ammo drops by 0.125 and
        /// the reload restarts.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            QuickBoomerang bp = new QuickBoomerang(Position + this._posToAdd, 0, _player, _parent.Sprite.RotateZ, _parent);            
            bp.Shoot(Position, Direction);
            _shotsFired += 1;
            _projectiles.Add(bp);
            Ammo -= _ammoConsumption;            
            timeNeededToShootAgain = timeToReload;
            _soundE=AudioPlayer.PlayNonLoopedSfx("weapon_buster");
            return true;
        }
        
        /// <summary>
        /// On weapon changed
        /// </summary>
        public override void Remove()
        {
            // Disposes the last shot sound; Reset checks IsDisposed before stopping it.
            if (_soundE != null)
            {
                _soundE.Dispose();
            }
        }
        /// <summary>
        /// Can Shoot- max shots on screen with ownership
        /// </summary>
        /// <returns></returns>
        public override bool CanShoot()
        {
            // Base limits plus the reload countdown.
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        /// <summary>
        /// Actualizar la posicion del arma de acuerdo a la posicion del parent
        /// </summary>
        /// <param name="parent">Padre del arma</param>
        public override void UpdateByOwner(Robot parent,GameTime gameTime)
        {
            
            _parent = parent;
            _parentPosition = parent.Sprite.Body.Position;
            // Counts the reload down by elapsed ms times Globals.speedEnemy; at speed 0.5 the 190
            // ms reload takes 380 ms.
            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= (gameTime.ElapsedGameTime.Milliseconds * Globals.speedEnemy);
            }
            _posToAdd = Vector3.Zero;
            // Tracing the branches below, LATERAL always yields !MirrorHz, and DEPTH yields
            // !MirrorHz normally but MirrorHz when InvertMovement is true.
            bool orientationinvert = (parent.InvertMovement()) ? !parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            if (parent.GetOrientation() == Orientation.LATERAL)
            {
                orientationinvert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (!_parent.InvertMovement()) {
                    orientationinvert = !orientationinvert;
                }
            }
            if (parent.GetOrientation() == Orientation.DEPTH)
            {
                orientationinvert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (_parent.InvertMovement())
                {
                    orientationinvert = !orientationinvert;
                }
                else {
                    orientationinvert = !orientationinvert;
                }
            }
            // Side offset along the camera's right axis, negated when facing is inverted: 16 units
            // on the ground, 14 on a ladder or in the air.
            Vector3 CenterToShootLaterally;
            if (orientationinvert && (parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
            {
                CenterToShootLaterally = -MM25DGame.Instance.Camera.Right(_parent) * 16;
            }
            else
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
            {
                CenterToShootLaterally = MM25DGame.Instance.Camera.Right(_parent) * 16;
            }
            else
                if (orientationinvert && (parent as ProtoMan).State == EnemyStates.Ladder)
            {
                CenterToShootLaterally = -MM25DGame.Instance.Camera.Right(_parent) * 14;
            }
            else
                    if ((parent as ProtoMan).State == EnemyStates.Ladder)
            {
                CenterToShootLaterally = MM25DGame.Instance.Camera.Right(_parent) * 14;
            }
            else
                        if (orientationinvert)
            {
                CenterToShootLaterally = -MM25DGame.Instance.Camera.Right(_parent) * 14;
            }
            else
            {
                CenterToShootLaterally = MM25DGame.Instance.Camera.Right(_parent) * 14;
            }
            // The sign is already in the offset, so both branches add it unchanged.
            if (orientationinvert)
            {
                _posToAdd += CenterToShootLaterally;
            }
            else
            {
                _posToAdd += CenterToShootLaterally;
            }
            // Height offset: 2 on the ground, 3.5 on a ladder, 2.7 in the air.
            if ((parent as ProtoMan).NewBody.isTouchingGround())
            {
                _posToAdd.Y += 2;
            }
            else if ((parent as ProtoMan).State == EnemyStates.Ladder)
            {
                _posToAdd.Y += 3.5f;
            }
            else {
                _posToAdd.Y += 2.7f;
            }
        }
        
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent != null)
            {
                // A press only starts an attack if CanShoot passes and the owner is neither
                // sliding nor on a tornado platform.
                if (pinput.Shoot == ButtonStatePlus.Pressed && CanShoot() && !((_parent as ProtoMan).Sliding) && !(_parent as ProtoMan).IsOnTornadoPlatform())
                {
                    // If the previous shot sound has finished, the buster sound plays again on the
                    // press.
                    if (_soundE != null && !_soundE.IsDisposed && _soundE.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                    {
                        AudioPlayer.PlayNonLoopedSfx("weapon_buster");
                    }

                    return EnemyStates.KeepAttacking;

                }
                else
                {
                    return EnemyStates.Nothing;
                }
            }
            else
            {
                return EnemyStates.Nothing;
            }
        }

    }
}
