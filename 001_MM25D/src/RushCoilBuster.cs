/*
 * Lets a robot summon a spring helper at the top of the screen, and falls back to the robot's
 * first weapon whenever the helper is already out or ammo is gone. Shoot either delegates to
 * Weapons[0] or creates a RushCoil above the robot, at the top plane of the camera frustum.
 * CanShoot clears the helper reference once the helper is removed, which re-enables summoning.
 * UpdateByOwner must run to record the owner, tick the cooldown, forward the update to Weapons[0]
 * and compute the muzzle offset. Reset removes the helper and the primary weapon's shots.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class RushCoilBuster : Weapon
    {
        Texture2D _icon;
        Texture2D _overlay;
        float timeToReload = 0;
        float timeNeededToShootAgain = 0;

        /// <summary>
        /// Non-null while a summoned coil exists; together with empty ammo it decides RushActive.
        /// </summary>
        RushCoil _rc;

        #region Rush Stuff

        /// <summary>
        /// Also true when Ammo is zero or negative, so Shoot falls back to the primary weapon once
        /// ammo runs out.
        /// </summary>
        public bool RushActive() { return _rc != null || Ammo <= 0; }

        public static void Init()
        {
        }

        #endregion

        public override Texture2D GetIcon()
        {
            if (_icon == null)
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/RushCoil");
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/RushCoil_QuickMenu");
            return _overlay;
        }

        public RushCoilBuster()
        {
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
            // A dead or unattached owner cannot fire on either path.
            if (_parent == null || _parent.Life <= 0)
                return false;

            if (RushActive() || Ammo == 0)
            {
                // The fallback is bound by the primary weapon's own limits; only the three listed
                // buster types fire, and the method returns true whenever Weapons[0] can shoot.
                if (_parent.Weapons[0].CanShoot())
                {
                    if (_parent.Weapons[0] is MegaBuster)
                        (_parent.Weapons[0] as MegaBuster).ShootFroomADifWeapon(Position, Direction);
                    else if (_parent.Weapons[0] is GenericBuster)
                        (_parent.Weapons[0] as GenericBuster).ShootFroomADifWeapon(Position, Direction);
                    else if (_parent.Weapons[0] is BassBuster)
                        (_parent.Weapons[0] as BassBuster).ShootFroomADifWeapon(Position, Direction);

                    return true;
                }
                else
                    return false;
            }
            else
            {
                _rc = new RushCoil(_parent);
                _rc.Rushcoilbuster = this;

                // Casts a ray upward from the owner's body to the top plane of the camera frustum;
                // top is that distance, so the coil spawns at the top edge of the view directly
                // above the robot. If the ray misses, nothing is placed and Shoot returns false.
                Ray ray = new Ray(_parent.Sprite.Body.Position, Vector3.Up);
                float? top;
                top = ray.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);
                if (top.HasValue == false)
                    return false;

                // In horizontal orientation the two steps reduce to the sprite's MirrorHz: with
                // InvertMovement false the XOR is MirrorHz, and with it true the XOR is !MirrorHz,
                // which the flip turns back. In depth orientation the result is MirrorHz XOR
                // InvertMovement, flipped when the sprite uses FullRotateZ.
                bool mirrorHz = _parent.InvertMovement() ? _parent.Sprite.MirrorHz : !_parent.Sprite.MirrorHz;
                if (_parent.GetOrientation() == Orientation.HORIZONTAL)
                {
                    mirrorHz = (_parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!_parent.Sprite.MirrorHz && _parent.InvertMovement()));
                    if (_parent.InvertMovement())
                        mirrorHz = !mirrorHz;

                }
                else if(_parent.GetOrientation() == Orientation.DEPTH)
                {
                    mirrorHz = (_parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!_parent.Sprite.MirrorHz && _parent.InvertMovement()));
                    if (_parent.Sprite.FullRotateZ)
                        mirrorHz = !mirrorHz;
                }

                // A true result places the coil 10 units along the camera's right vector;
                // otherwise it goes 10 units the other way.
                if (mirrorHz == true)
                    _rc.Init(_parent.Sprite.Body.Position + new Vector3(0,(float)top,0)+ MM25DGame.Instance.Camera.Right(_parent) * 10, "RushCoilX", _parent.GetOrientation() == Orientation.HORIZONTAL, _parent.Sprite.Body.Position.Y, _parent.Sprite.MirrorHz);
                else
                    _rc.Init(_parent.Sprite.Body.Position + new Vector3(0, (float)top, 0) - MM25DGame.Instance.Camera.Right(_parent) * 10, "RushCoilX", _parent.GetOrientation() == Orientation.HORIZONTAL, _parent.Sprite.Body.Position.Y, _parent.Sprite.MirrorHz);

            }

            // timeToReload is zero, so no cooldown follows a shot unless that field changes.
            timeNeededToShootAgain = timeToReload;
            return true;
        }

        public override bool CanShoot()
        {
            // Dropping the reference to a removed coil makes RushActive false again, so the next
            // Shoot summons a new one.
            if (_rc != null && _rc.IsRemoved())
                _rc = null;

            int c = 0;
            for (int i = 0; i < _projectiles.Count; i++)
            {
                // Destroyed projectiles are pruned and taken off _shotsFired; the i-- re-checks
                // the element that shifted into this index.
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
            // At most _maxShots (3) projectiles may be active at once.
            if (c >= _maxShots)
                return false;

            return timeNeededToShootAgain <= 0;
        }

        public void RushWasUsed()
        {
            // Each use costs 2 ammo, so the starting 28 allows 14 uses before RushActive stays
            // true.
            Ammo -= 2;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // Forwarding the update keeps the primary weapon's cooldown and shots advancing while
            // this weapon is selected, since the fallback path fires through it.
            parent.Weapons[0].UpdateByOwner(parent, gameTime);
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;


            _posToAdd = Vector3.Zero;
            bool mirrorHz = parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            // Here horizontal orientation reduces to !MirrorHz: the XOR gives MirrorHz when
            // InvertMovement is false and is then flipped, and gives !MirrorHz when it is true.
            // Depth reduces to !(MirrorHz XOR InvertMovement), the same value as the default
            // before the branches.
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
            // The muzzle offset is 11 units along the camera's right vector, on the side chosen
            // above.
            if (mirrorHz == true)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;

                // ProtoMan gets a height offset: none when grounded and off a ladder, 3 on a
                // ladder, and 3.9 in the air.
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
                // Only Bass passes input through to the primary weapon; other owners get no state
                // change from this weapon.
                if (_parent is Bass)
                    return _parent.Weapons[0].SolveInput(pinput);
                else
                    return EnemyStates.Nothing;
            }
            else
                return EnemyStates.Nothing;
        }

        public override void Reset()
        {
            // Clears the summoned coil and the primary weapon's projectiles, since fallback shots
            // go through Weapons[0].
            if (_rc != null)
                _rc.Remove();
            if (_parent != null)
                _parent.Weapons[0].DeleteAllProjectiles();
            base.Reset();
        }
    }
}
