/*
 * Lets a robot summon a flying platform above itself and drains ammo as fuel while a robot rides
 * it. It falls back to the robot's first weapon when the platform is out, ammo is empty or the
 * owner is dead. Shoot either delegates to Weapons[0] or creates a RushJet at the top plane of the
 * camera frustum, and CanShoot clears the reference once the jet is removed. StartRushJet and
 * StopRushJet switch the riding flag that UpdateByOwner reads to burn fuel and to set the
 * fuel-empty flag that RJFuel reports. UpdateByOwner also records the owner, ticks the cooldown,
 * forwards the update to Weapons[0] and computes the muzzle offset.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;

namespace MM25D
{
    public class RushJetBuster : Weapon
    {
        #region Rush

        Texture2D _icon;
        Texture2D _overlay;
        float timeToReload = 0;
        float timeNeededToShootAgain = 0;
        /// <summary>
        /// Milliseconds of riding not yet charged as fuel; the remainder is kept when riding stops.
        /// </summary>
        public float elapsed = 0;

        RushJet _rj;
        /// <summary>
        /// Set and cleared only through StartRushJet and StopRushJet; fuel burns while it is true.
        /// </summary>
        bool _robotOnTop = false;
        /// <summary>
        /// Becomes true once Ammo reaches zero or below, and false again at 1 or more.
        /// </summary>
        bool _FuelLess = false;

        /// <summary>
        /// True while a jet exists or ammo is empty; in either case Shoot uses the primary weapon.
        /// </summary>
        public bool RushJetActive() { return _rj != null || Ammo <= 0; }

        public static void Init()
        {
        }

        public void StartRushJet() { _robotOnTop = true; }
        public void StopRushJet() { _robotOnTop = false; }
        public bool RJFuel() { return _FuelLess; }

        #endregion

        public override Texture2D GetIcon()
        {
            if (_icon == null)
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/RushJet");
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/RushJet_QuickMenu");
            return _overlay;
        }

        public RushJetBuster()
        {
            // One ammo is charged per 500 ms of riding, so the full 28 gives 14 seconds of flight.
            _ammoConsumption = 1;
            _maxShots = 3;
            Ammo = 28;
            _barColor = Color.IndianRed;

            _useBusterAnim = true;
            _spriteSetID = 12;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> palleteSwaps = new Dictionary<Color, Color>();
            palleteSwaps.Add(new Color(255, 0, 0), new Color(216, 40, 0));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, palleteSwaps);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, palleteSwaps);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            if (_parent == null)
                return false;

            // Unlike the summon path, a dead owner is sent to the fallback; the method returns
            // true whenever Weapons[0] can shoot.
            if (RushJetActive() || Ammo == 0 || _parent.Life <= 0)
            {
                if (_parent.Weapons[0].CanShoot())
                {
                    if (_parent.Weapons[0] is MegaBuster)
                        (_parent.Weapons[0] as MegaBuster).ShootFroomADifWeapon(Position, Direction);
                    else if (_parent.Weapons[0] is GenericBuster)
                        (_parent.Weapons[0] as GenericBuster).ShootFroomADifWeapon(Position, Direction);
                    else if (_parent.Weapons[0] is BassBuster)
                        (_parent.Weapons[0] as BassBuster).ShootFroomADifWeapon(Position, Direction);
                }
                else
                    return false;
            }
            else
            {
                _rj = new RushJet(_parent);
                _rj.Rushweapon = this;

                // The spawn height is the distance from the owner's body straight up to the camera
                // frustum's top plane, so the jet appears at the top edge of the view. If the ray
                // misses, Shoot returns false without placing the jet.
                Ray ray = new Ray(_parent.Sprite.Body.Position, Vector3.Up);
                float? top;
                top = ray.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);
                if (top.HasValue == false)
                    return false;

                // Horizontal orientation reduces to the sprite's MirrorHz, because the flip undoes
                // the XOR with InvertMovement when InvertMovement is true; depth uses the XOR,
                // flipped under FullRotateZ.
                bool mirrorHz = _parent.InvertMovement() ? _parent.Sprite.MirrorHz : !_parent.Sprite.MirrorHz;
                if (_parent.GetOrientation() == Orientation.HORIZONTAL)
                {
                    mirrorHz = (_parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!_parent.Sprite.MirrorHz && _parent.InvertMovement()));
                    if (_parent.InvertMovement())
                        mirrorHz = !mirrorHz;

                }
                else if (_parent.GetOrientation() == Orientation.DEPTH)
                {
                    mirrorHz = (_parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!_parent.Sprite.MirrorHz && _parent.InvertMovement()));
                    if (_parent.Sprite.FullRotateZ)
                        mirrorHz = !mirrorHz;
                }

                // The jet is offset 10 units along or against the camera's right vector and
                // receives the owner's height and MirrorHz.
                if (mirrorHz == true)
                    _rj.Init(_parent.Sprite.Body.Position + new Vector3(0, (float)top, 0) + MM25DGame.Instance.Camera.Right(_parent) * 10, "RushCoilX", _parent.GetOrientation() == Orientation.HORIZONTAL, _parent.Sprite.Body.Position.Y, _parent.Sprite.MirrorHz);
                else
                    _rj.Init(_parent.Sprite.Body.Position + new Vector3(0, (float)top, 0) - MM25DGame.Instance.Camera.Right(_parent) * 10, "RushCoilX", _parent.GetOrientation() == Orientation.HORIZONTAL, _parent.Sprite.Body.Position.Y, _parent.Sprite.MirrorHz);

                timeNeededToShootAgain = timeToReload;
            }
            
            return true;
        }

        public override bool CanShoot()
        {
            // Clearing the reference to a removed jet re-enables summoning on the next Shoot.
            if (_rj != null && _rj.IsRemoved())
                _rj = null;

            int c = 0;
            for (int i = 0; i < _projectiles.Count; i++)
            {
                // Removes destroyed projectiles and keeps _shotsFired in step; the i-- revisits
                // the index that the removal shifted into.
                if (_projectiles[i].IsDestroyed)
                {
                    _projectiles.RemoveAt(i);
                    _shotsFired--;
                    i--;
                    continue;
                }
            }
            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].isActive == true)
                    c++;
            }
            // No more than _maxShots (3) projectiles may be active at once, and then the cooldown
            // must also be spent.
            if (c >= _maxShots)
                return false;

            return timeNeededToShootAgain <= 0;
        }

        public override void Reset()
        {
            if (_parent != null)
                _parent.Weapons[0].DeleteAllProjectiles();
            if (_rj != null)
            {
                _rj.Remove();
                // Stopping the ride here keeps fuel from draining after the jet is gone.
                StopRushJet();
            }
            base.Reset();
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // Keeps the primary weapon updated, since the fallback path fires through it.
            parent.Weapons[0].UpdateByOwner(parent, gameTime);
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;

            _posToAdd = Vector3.Zero;
            if (_robotOnTop)
                elapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Subtracting 500 rather than zeroing carries the excess: 520 ms charges 1 ammo and
            // leaves 20 toward the next. Only one ammo is charged per update, even if elapsed is
            // over 1000.
            if (elapsed >= 500)
            {
                elapsed -= 500;
                Ammo -= _ammoConsumption;
            }

            // These thresholds at 0 and 1 set the flag that RJFuel returns; a refill to 1 or more
            // clears it.
            if (Ammo <= 0)
                _FuelLess = true;
            if (Ammo >= 1)
                _FuelLess = false;

            bool mirrorHz = parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            // Horizontal orientation reduces to !MirrorHz, and depth to !(MirrorHz XOR
            // InvertMovement), since both depth branches flip.
            if (_parent.GetOrientation() == Orientation.HORIZONTAL)
            {
                mirrorHz = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (!_parent.InvertMovement())
                    mirrorHz = !mirrorHz;

            }
            else if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                mirrorHz = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (_parent.InvertMovement())
                    mirrorHz = !mirrorHz;
                else
                    mirrorHz = !mirrorHz;
            }

            // The muzzle offset is 11 units toward the side chosen above.
            if (mirrorHz == true)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;

            // ProtoMan's muzzle is raised 3 on a ladder and 3.9 in the air, with no change when
            // grounded.
            if (parent is ProtoMan)
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    _posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y += 3;
                else
                    _posToAdd.Y += 3.9f; 
            }


        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent != null)
            {
                // Only Bass hands input to its primary weapon; every other owner gets
                // EnemyStates.Nothing.
                if (_parent is Bass)
                    return _parent.Weapons[0].SolveInput(pinput);
                else
                    return EnemyStates.Nothing;
            }
            else
                return EnemyStates.Nothing;
        }
    }
}
