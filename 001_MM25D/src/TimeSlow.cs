/*
 * Runs a toggled slow-motion weapon that shares its owner's first weapon (Weapons[0]) as its
 * buster. The first Shoot with ammo turns it on. That scales Globals.speedPlayer (halved, or
 * doubled for BadBoxArtMegaMan) and tells every Robot and Projectile component to start time slow.
 * While it is on, or once ammo is gone, Shoot fires the buster instead. UpdateByOwner drains ammo
 * while active and switches the effect off at zero. Reset, DeActivate and the drain path each undo
 * exactly the factor Shoot applied, so Globals.speedPlayer returns to its starting value.
 * UpdateByOwner must run before Shoot, because it sets _parent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using MM25D;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;

namespace MM25D
{
    public class TimeSlow : Weapon
    {
        public float consumptionpersecond = 1f;
        /// <summary>
        /// Setting this only flips the flag; it does not change Globals.speedPlayer or notify
        /// components, so callers must pair it with the speed change themselves.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        Texture2D _icon;
        Texture2D _overlay;
        /// <summary>
        /// Cooldown in milliseconds, counted down in UpdateByOwner; CanShoot requires it to be at
        /// or below zero.
        /// </summary>
        float timeNeededToShootAgain;
        bool active;
        /// <summary>
        /// Milliseconds gathered while active; each full 500 is taken off and charged as one ammo
        /// unit.
        /// </summary>
        public float elapsed;
        SoundEffectInstance _soundE;

        public static void Init()
        {
            
        }

        /// <summary>
        /// Loads the quick-menu overlay on first request and caches it for later calls.
        /// </summary>
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/TimeSlow_QuickMenu");
            return _overlay;
        }

        /// <summary>
        /// Speed is restored before Active is cleared, because the Active check decides whether
        /// there is a factor to undo. Example: a normal owner runs at 0.5 while active, and
        /// multiplying by 2 brings it back to 1.
        /// </summary>
        public override void Reset()
        {
            if(_parent!=null)
                _parent.Weapons[0].DeleteAllProjectiles();
            if (_soundE != null)
                _soundE.Stop();
            base.Reset();
            if (Active)
            {
                if (_parent is BadBoxArtMegaMan)
                    Globals.speedPlayer /= 2;
                else
                    Globals.speedPlayer *= 2;
                NotifyTimeStop();
            }
            Active = false;
        }

        /// <summary>
        /// Ammo 28 at one unit per 500 ms gives 14 seconds of slow time. The palette swap turns the
        /// bar texture's pure red and white pixels into this weapon's purple tones.
        /// </summary>
        public TimeSlow(bool player)
        {
            _ammoConsumption = 1;
            _spriteSetID = 11;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(154, 0, 154);
            _useBusterAnim = false;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> changeColors = new Dictionary<Color, Color>();

            changeColors.Add(new Color(255, 0, 0), new Color(160, 26, 204));
            changeColors.Add(new Color(255, 255, 255), new Color(252, 116, 180));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, changeColors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, changeColors);
            
        }

        /// <summary>
        /// Icon texture is loaded once on first use and cached.
        /// </summary>
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TimeSlow");
            }
            return _icon;
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Both when active and when empty, the button fires the buster through
            // ShootFroomADifWeapon, which uses its own projectile limit. If the buster can't fire,
            // this returns false. An owner whose first weapon is none of the three buster types
            // gets true with nothing fired.
            if (Active || Ammo == 0)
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
                // Activation path, reached only when inactive with ammo left. Example: speedPlayer
                // 1 becomes 0.5 for a normal owner, or 2 for BadBoxArtMegaMan.
                Active = true;
                if (_parent is BadBoxArtMegaMan)
                    Globals.speedPlayer *= 2;
                else
                    Globals.speedPlayer *= .5f;
                NotifyTimeStart();
            }
            return true;
        }

        /// <summary>
        /// Undoes the activation only if it is on, so calling it twice does not scale speed twice.
        /// </summary>
        public void DeActivate()
        {
            if (Active)
            {
                Active = false;
                if (_parent is BadBoxArtMegaMan)
                    Globals.speedPlayer /= 2;
                else
                    Globals.speedPlayer *= 2;
                NotifyTimeStop();
            }
        }
        /// <summary>
        /// Forces player speed back to 1 outright rather than undoing a factor, whatever state the
        /// effect was in.
        /// </summary>
        public override void Remove()
        {
            Globals.speedPlayer = 1;
            if (_soundE != null)
                _soundE.Dispose();
            base.Remove();
        }

        /// <summary>
        /// Says if it needs to recharge, erases all bullets that don't exist, and finally checks for the remaining ones.
        /// </summary>
        /// <returns>True if can produce another bullet</returns>
        public override bool CanShoot()
        {
            // First pass drops destroyed projectiles and lowers _shotsFired for each one. The
            // second pass counts only the active projectiles left. Example: with _maxShots 3 and
            // three active projectiles, the result is false.
            int amountShotsFire = 0;
            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].IsDestroyed)
                {
                    _projectiles.RemoveAt(i);
                    _shotsFired--;
                    // Stepping back keeps the element that shifted into slot i from being skipped
                    // after RemoveAt.
                    i--;
                    continue;
                }
            }
            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].isActive)
                    amountShotsFire++;
            }
            if (amountShotsFire >= _maxShots)
                return false;
            return timeNeededToShootAgain <= 0;
        }

        /// <summary>
        /// Updates the weapon cooldown and energy drain. Tracks if it can shoot again in the immediate frames
        /// </summary>
        /// <param name="parent"> Weapon owner, for tracking purpouses </param>
        /// <param name="gameTime"> Gametime, ofcourse. </param>

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            // The owner is captured here each frame; Shoot, Reset and SolveInput read _parent and
            // depend on this having run.
            _parent = parent;
            // Forwards the frame to the buster, so its cooldown and projectiles keep updating
            // while this weapon is selected.
            parent.Weapons[0].UpdateByOwner(parent, gameTime);



            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }
  
            if (Active)
            {
                elapsed += gameTime.ElapsedGameTime.Milliseconds;
            }
            // This check runs even when inactive, so a leftover remainder under 500 is not charged
            // until elapsed grows again.
            if (elapsed >= 500)
            {
                elapsed -= 500;
                Ammo -= _ammoConsumption;
            }
            // At zero, an active effect is undone and notified before the flag is cleared. Ammo is
            // clamped to 0 so Shoot's Ammo == 0 test routes presses to the buster.
            if (Ammo <= 0 )
            {
                if (Active)
                {
                    if (_parent is BadBoxArtMegaMan)
                        Globals.speedPlayer /= 2;
                    else
                        Globals.speedPlayer *= 2;
                    NotifyTimeStop();
                }
                Active = false;
                Ammo = 0;
            }

            // Spawn offset is 11 units along the camera's right axis, flipped by the sprite's
            // mirroring. The owner's InvertMovement decides which mirror state counts as facing
            // left.
            _posToAdd = Vector3.Zero;
            if ((parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz))
            {
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            }
            else
            {
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;
            }
            // ProtoMan gets extra height: 0 on the ground, 3 on a ladder, 3.9 in the air.
            if (parent is ProtoMan )
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    _posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y += 3;
                else
                    _posToAdd.Y += 3.9f;
          }
        }

        /// <summary>
        /// Notify all the robots in the stage that a game time reduction has been made. So it slows down animations and physics
        /// </summary>
        /// 

        public void NotifyTimeStart()
        {
            // Walks every game component. A component that is a Robot gets the Robot call;
            // otherwise a Projectile gets the Projectile call; any other component is skipped.
            for (int i = 0; i < MM25DGame.Instance.Components.Count; i++)
            {
                if (MM25DGame.Instance.Components[i] as Robot != null)
                    (MM25DGame.Instance.Components[i] as Robot).StartTimeSlow();
                else if (MM25DGame.Instance.Components[i] as Projectile != null)
                    (MM25DGame.Instance.Components[i] as Projectile).StartTimeSlow();
            }
        }

            /// <summary>
            /// Notify all the robots in the stage that a game time reduction has been made. So it undies it. 
            /// </summary>
            /// 


        public void NotifyTimeStop()
        {
            // Mirror of NotifyTimeStart with the same type checks, calling StopTimeSlow instead.
            for (int i = 0; i < MM25DGame.Instance.Components.Count; i++)
            {
                if (MM25DGame.Instance.Components[i] as Robot != null)
                (MM25DGame.Instance.Components[i] as Robot).StopTimeSlow();
                else if (MM25DGame.Instance.Components[i] as Projectile != null)
                    (MM25DGame.Instance.Components[i] as Projectile).StopTimeSlow();
            }
        }



        /// <summary>
        /// Only a Bass owner passes input through to its buster; every other owner, or no owner
        /// yet, yields Nothing.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent != null)
            {
                if (_parent is Bass)
                {
                    return _parent.Weapons[0].SolveInput(pinput);
                }
                else
                    return EnemyStates.Nothing;
            }
            else
                return EnemyStates.Nothing;
        }


    }
}
