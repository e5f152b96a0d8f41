/*
 * Buster weapons and the projectiles they fire. MegaBuster adds charging on top of the Weapon
 * base. SolveInput starts and ends a charge from the shoot button. UpdateByOwner adds up charge
 * time, runs a two-part charging sound and recomputes the muzzle offset each frame. Shoot picks a
 * normal, mid or max projectile from the charge. GenericBuster fires only uncharged shots and
 * takes its ammo from its owner's life. Each projectile spawns at the shooter position plus the
 * weapon's _posToAdd and moves at a base speed of 145, scaled by Globals.speedEnemy while active.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    /// <summary>
    /// Chargeable buster. The charge lives in timeCharged, which UpdateByOwner grows while charging
    /// is true, and in finalChargingTime, which Shoot reads to pick the shot tier. Three sound
    /// flags track the intro-then-loop charging sound.
    /// </summary>
    public class MegaBuster : Weapon
    {
        /// <summary>
        /// Charge thresholds in milliseconds, the same unit that UpdateByOwner adds from
        /// ElapsedGameTime. A value of 500 or more fires a mid shot, 1500 or more a max shot, and
        /// 499 still gives a normal shot.
        /// </summary>
        public static int TIMEMIDBUSTER = 500, TIMEMAXBUSTER = 1500;
        /// <summary>
        /// Looped charge sound and its intro, created once per weapon and later restarted with Play
        /// rather than recreated.
        /// </summary>
        private SoundEffectInstance _megaSound, _megaSoundStart;
        private static Texture2D _icon;
        private static Texture2D _overlay;
        /// <summary>
        /// timeNeededToShootAgain is a cooldown in milliseconds: each shot sets it to timeToReload,
        /// UpdateByOwner counts it down, and CanShoot refuses while it is above zero.
        /// </summary>
        private float timeToReload = 0, timeNeededToShootAgain = 0;
        private float timeCharged;
        /// <summary>
        /// Loads the static icon and overlay that all instances share; until this runs, GetIcon and
        /// GetOverlay return null.
        /// </summary>
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
            _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/Buster_QuickMenu");
        }
        public override Texture2D GetIcon()
        {
            
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            return _overlay;
        }
        /// <summary>
        /// Clears the charge after the base reset, so a reset weapon starts with no charge and with
        /// both charge sounds stopped.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ResetCharge();
        }
        /// <summary>
        /// Milliseconds charged in the current hold; zeroed on a new press, on release and after
        /// every shot.
        /// </summary>
        public float ChargedTime
        {
            get { return timeCharged; }
        }
        private bool charging;
        /// <summary>
        /// Value that Shoot uses to pick the tier. This class only ever zeroes it (in ResetCharge
        /// and on a new press), so a charged tier depends on a caller setting it through this
        /// property before Shoot.
        /// </summary>
        public float FinalChargingTime
        {
            get { return finalChargingTime; }
            set { finalChargingTime = value; }
        }
        /// <summary>
        /// chargingSoundPlaying turns the charge sound on; chargingSoundStarted means the intro has
        /// been played; chargingSoundLooped means the intro has finished and the loop should be
        /// kept playing.
        /// </summary>
        private bool chargingSoundPlaying, chargingSoundLooped, chargingSoundStarted;
        private float finalChargingTime;
        public MegaBuster()
        {
            // A shot limit of three and 28 ammo, which matches the 28 energy-bar elements that
            // UpdateByOwner counts.
            _maxShots = 3;
            this.Ammo = 28;
            _barColor = Color.LightBlue;
            _useBusterAnim = true;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            
            // Recolours the energy-bar element: pure red becomes blue (0,115,247) and pure white
            // becomes cyan.
            Dictionary<Color, Color> palleteChange = new Dictionary<Color, Color>();

            palleteChange.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            palleteChange.Add(new Color(255,255, 255), new Color(0, 255, 255));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, palleteChange);
            // The map is cleared so the quick-menu texture gets only its own red replacement, not
            // the white-to-cyan entry.
            palleteChange.Clear();
            palleteChange.Add(new Color(255, 0, 0), new Color(247, 216, 165));
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, palleteChange);
            // Fetches both charge sound instances and stops them at once; UpdateByOwner later
            // calls Play on these same instances while charging.
            _megaSound = AudioPlayer.PlayLoopedSfx("chargeshot_loop");
            _megaSoundStart = AudioPlayer.PlayNonLoopedSfx("chargeshot_intro");
            _megaSound.Stop();
            _megaSoundStart.Stop();
            DefaultWeapon = true;
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
           
            // Tiers are tested from highest to lowest. Because && binds tighter than ||, the max
            // shot also fires whenever Globals.KhatCheats[5] and Globals.MegaBuster are both set,
            // whatever the charge. Example: finalChargingTime 800 gives a mid shot, 1500 a max
            // shot, 300 a normal shot.
            if (this.finalChargingTime >= MegaBuster.TIMEMAXBUSTER || Globals.KhatCheats[5] && Globals.MegaBuster)
            {
                // The spawn point is Position plus _posToAdd, the muzzle offset from the last
                // UpdateByOwner; the projectile's Shoot only sets its direction and speed.
                MegaBusterChargedShotMaxProjectile p = new MegaBusterChargedShotMaxProjectile(Position + this._posToAdd, 1, true,this._parent.Sprite.RotateZ, _parent);
                p.Shoot(Position, Direction);
                this.timeNeededToShootAgain = timeToReload;
                this._projectiles.Add(p);
                AudioPlayer.PlaySfx("chargeshot_discharge");
            }
            else if (this.finalChargingTime >= MegaBuster.TIMEMIDBUSTER)
            {
                MegaBusterChargedShotMidProjectile p = new MegaBusterChargedShotMidProjectile(Position + this._posToAdd, 1, true, this._parent.Sprite.RotateZ, _parent);
                p.Shoot(Position, Direction);
                this.timeNeededToShootAgain = timeToReload;
                this._projectiles.Add(p);
                AudioPlayer.PlaySfx("chargeshot_discharge");
            }
            else
            {
                // Only the normal shot takes _damageProjectiles; the charged projectiles set their
                // own damage of 2 and 3 in their constructors.
                MegaBusterProjectile p = new MegaBusterProjectile(Position + this._posToAdd, 1, true, this._parent.Sprite.RotateZ, _parent);
                p.Damage = this._damageProjectiles;
                p.Shoot(Position, Direction);
                 this.timeNeededToShootAgain = timeToReload;
                this._projectiles.Add(p);
                AudioPlayer.PlaySfx("weapon_buster");
            }
            // Every tier clears the running charge; finalChargingTime is left as it was.
            timeCharged = 0;
            
           
            return true;
        }
        public override bool CanShoot()
        {
            // Both the base check and the cooldown must pass.
            return base.CanShoot() && this.timeNeededToShootAgain <= 0;
        }
        /// <summary>
        /// Only enables the charge sound; the charge time itself grows only after SolveInput sets
        /// charging.
        /// </summary>
        public void StartCharging()
        {
            chargingSoundPlaying = true;
        }
        /// <summary>
        /// Returns the charge and sound state to idle. The Stop calls have no null checks, so this
        /// relies on the constructor having created both instances.
        /// </summary>
        public void ResetCharge()
        {
            timeCharged = 0;
            finalChargingTime = 0;
            chargingSoundPlaying = false;
            chargingSoundLooped = false;
            chargingSoundStarted = false;
            _megaSound.Stop();
            _megaSoundStart.Stop();
        }
        /// <summary>
        /// Stops the charge sounds, skipping instances that are null or already disposed.
        /// </summary>
        public void StopSfx()
        {
            if (_megaSound != null && _megaSoundStart != null)
            {
                if (!_megaSound.IsDisposed) _megaSound.Stop();
                if (!_megaSoundStart.IsDisposed) _megaSoundStart.Stop();
            }
        }
        /// <summary>
        /// Per-frame update from the owning robot. When this is not the owner's current weapon, it
        /// only resets the charge and returns, so ammo, cooldown and muzzle offset stay unchanged
        /// while another weapon is equipped.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            if (parent.Weapon != this)
            {
                ResetCharge();
                return;
            }
                // Ammo mirrors player 0's energy display: it counts the leading elements in state
                // Full and stops at the first one that is not. Example: elements 0-19 Full and
                // element 20 not Full gives Ammo 20; all 28 Full gives 28.
                int i = 0;
                for (; i < 28; ++i)
                {
                    if (MM25DGame.Instance.Players[0]._overlayEnergyDisplay.ElementsHealth[i].State != PlayerEnergyDisplay.EnergyBarElementState.Full)
                        break;

                }

                this.Ammo = i;
                // Charging and its sound run only while Globals.MegaBuster is set.
                if (Globals.MegaBuster)
                {
                    if (charging)
                    {
                        // A charge is cancelled when the owner is on a tornado platform, has no
                        // life left, or the top screen is not a StageScreen; this stops charging
                        // and both sounds but keeps timeCharged. Otherwise timeCharged grows by
                        // the frame's elapsed milliseconds: at 16 ms per frame it passes
                        // TIMEMIDBUSTER after 32 frames.
                        if ((_parent as ProtoMan).IsOnTornadoPlatform() || _parent.Life <= 0 || !(MM25DGame.ScreenManager.Peek() is StageScreen))
                        {
                            charging = false;
                            chargingSoundPlaying = false;
                            if (_megaSound != null && !_megaSound.IsDisposed) _megaSound.Stop();
                            if (_megaSoundStart != null && !_megaSoundStart.IsDisposed) _megaSoundStart.Stop();
                        }
                        else
                            this.timeCharged += gameTime.ElapsedGameTime.Milliseconds;
                    }

                    // Charge sound sequence: the first pass plays the intro and sets
                    // chargingSoundStarted. Once the intro reports Stopped, chargingSoundLooped is
                    // set and the started flag cleared. From then on the loop instance is played
                    // whenever it is stopped, so the loop begins on the update after the intro
                    // ends.
                    if (chargingSoundPlaying)
                    {
                        if (_megaSound.State == SoundState.Stopped && chargingSoundLooped)
                        {
                            _megaSound.Play();
                        }
                        else if (!chargingSoundLooped)
                        {
                            if (chargingSoundStarted && _megaSoundStart.State == SoundState.Stopped)
                            {
                                chargingSoundLooped = true;
                                chargingSoundStarted = false;

                            }
                            else
                            {
                                chargingSoundStarted = true;
                                _megaSoundStart.Play();
                            }
                        }

                    }
                }

            
            // The offset code below reads _parent, so this assignment must stay ahead of it; the
            // charging block above still saw the previous value.
            _parent = parent;
            
            // The countdown can go below zero, which CanShoot treats the same as zero.
            if (this.timeNeededToShootAgain > 0)
                this.timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            this._posToAdd = Vector3.Zero;
            // Decides which side of the sprite the muzzle is on. By default flip follows MirrorHz
            // when movement is inverted and its negation otherwise.
            bool flip = (parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz);
            // For LEFT the two steps always give !MirrorHz. With inversion off, MirrorHz is
            // negated; with it on, MirrorHz XOR true is already !MirrorHz.
            if (_parent.GetOrientation() == Orientation.LEFT)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (!_parent.InvertMovement())
                    flip = !flip;

            }

            // For DEPTH both branches negate MirrorHz XOR InvertMovement, which yields the same
            // value as the default expression above.
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (_parent.InvertMovement())
                {
                    flip = !flip;
                }
                else
                {
                    flip = !flip;
                }

            }
            // Places the muzzle 11 units along the camera's right vector for the owner, negated
            // when flip is true.
            if (flip)
                this._posToAdd += -MM25DGame.Instance.Camera.Right(this._parent) * 11;
            else
                this._posToAdd += MM25DGame.Instance.Camera.Right(this._parent) * 11;
            // Vertical raise for a ProtoMan owner: none on the ground off a ladder, 3 on a ladder,
            // 2.8 in the air. CalculatePosToAdd uses 3.9 for the airborne case.
            if(parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    this._posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    this._posToAdd.Y += 3;
                else
                    this._posToAdd.Y += 2.8f;
            }
                
        }
        /// <summary>
        /// Same muzzle rules as UpdateByOwner, run on demand. Orientation and inversion come from
        /// _parent and mirroring from the parent argument; airborne shots are raised by 3.9.
        /// </summary>
        private void CalculatePosToAdd(Robot parent)
        {
            this._posToAdd = Vector3.Zero;
            bool flip = (parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz);
            if (_parent.GetOrientation() == Orientation.LEFT)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (!_parent.InvertMovement())
                    flip = !flip;

            }

            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (_parent.InvertMovement())
                {
                    flip = !flip;
                }
                else
                {
                    flip = !flip;
                }

            }

            if (flip)
                this._posToAdd += -MM25DGame.Instance.Camera.Right(this._parent) * 11;
            else
                this._posToAdd += MM25DGame.Instance.Camera.Right(this._parent) * 11;
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    this._posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    this._posToAdd.Y += 3;
                else
                    this._posToAdd.Y += 3.9f;
            }
        }
        /// <summary>
        /// Fires a normal buster shot whatever the charge. It recomputes the offset first because
        /// UpdateByOwner leaves _posToAdd untouched while this is not the owner's current weapon.
        /// _parent must already be set.
        /// </summary>
        public void ShootFroomADifWeapon(Vector3 Position, Vector3 Direction)
        {
            CalculatePosToAdd(this._parent);
            MegaBusterProjectile p = new MegaBusterProjectile(Position + this._posToAdd, 1, true, this._parent.Sprite.RotateZ, _parent);
            p.Damage = this._damageProjectiles;
            p.Shoot(Position, Direction);
            this.timeNeededToShootAgain = timeToReload;
            this._projectiles.Add(p);
            AudioPlayer.PlaySfx("weapon_buster");
            timeCharged = 0;
        }
        
        /// <summary>
        /// Turns the shoot button into charge state. It always returns EnemyStates.Nothing and does
        /// nothing while _parent is null.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            
            if (_parent == null)
                return EnemyStates.Nothing;
            // A press restarts the charge from zero and clears the stored tier. Charging is only
            // enabled for a ProtoMan owner that is not on a tornado platform.
            if (pinput.Shoot == ButtonStatePlus.Pressed)
            {
                timeCharged = 0;
                finalChargingTime = timeCharged;
                if ((_parent is ProtoMan && !(_parent as ProtoMan).IsOnTornadoPlatform()))
                    charging = true;
            }
            // On release, a charge strictly above 500 ms calls shoot(true) on the ProtoMan owner,
            // and that call happens before the charge fields are cleared below. Either way, the
            // charge, its flags and both sounds are then reset.
            if(pinput.Shoot == ButtonStatePlus.JustReleased || pinput.Shoot == ButtonStatePlus.Released)
            {
                if (timeCharged > MegaBuster.TIMEMIDBUSTER)
                {
                    (_parent as ProtoMan).shoot(true);
                }
                else
                {
                    timeCharged = 0;
                }
                charging = false;
                    timeCharged = 0;
                    chargingSoundPlaying = false;
                    chargingSoundLooped = false;
                    chargingSoundStarted = false;
                    _megaSound.Stop();
                    _megaSoundStart.Stop();
                
            }
            return EnemyStates.Nothing;
        }

       
    }
    /// <summary>
    /// Buster without charging: SolveInput ignores input, ammo tracks the owner's Life, and every
    /// shot is a MegaBusterProjectile.
    /// </summary>
    public class GenericBuster : Weapon
    {
        private static Texture2D _icon;
        private static Texture2D _overlay1;
        private static Texture2D _overlay2, _overlay3;
        private float timeToReload = 0, timeNeededToShootAgain = 0;
        private float timeCharged;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
            _overlay1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/PBuster_QuickMenu");
            _overlay2 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/LGun_QuickMenu");
            _overlay3 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/RGun_QuickMenu");
        }
        public override Texture2D GetIcon()
        {
            return _icon;
        }
        /// <summary>
        /// The overlay depends on the current owner: DrLight and Roll each get their own bar, and
        /// any other owner gets the default one.
        /// </summary>
        public override Texture2D GetOverlay()
        {
            if (_parent is DrLight)
                return _overlay2;
            else if(_parent is Roll)
                return _overlay3;
            return _overlay1;
        }
        public float ChargedTime
        {
            get { return timeCharged; }
        }
        /// <summary>
        /// Unlike MegaBuster, both energy-bar textures get the same red-to-blue and white-to-cyan
        /// map.
        /// </summary>
        public GenericBuster()
        {
            _maxShots = 3;
            this.Ammo = 28;
            _barColor = Color.LightBlue;
            _useBusterAnim = true;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> palleteChange = new Dictionary<Color, Color>();

            palleteChange.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            palleteChange.Add(new Color(255, 255, 255), new Color(0, 255, 255));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, palleteChange);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, palleteChange);
            DefaultWeapon = true;
        }
        /// <summary>
        /// A SpaceShip owner gets the larger variant (init 2, radius 3, spacebuster animation) with
        /// its own sound and MirrorHz set on the projectile; any other owner gets the normal shot.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
           
            MegaBusterProjectile p;
            if(this._parent != null && _parent is SpaceShip)
            {
                AudioPlayer.PlaySfx("shipbuster");
                 p = new MegaBusterProjectile(Position + this._posToAdd, 2,true, this._parent.Sprite.RotateZ, _parent);
                p.MirrorHz = true; // Fix sprite
            }
            else
            {
                AudioPlayer.PlaySfx("weapon_buster");
                 p = new MegaBusterProjectile(Position + this._posToAdd, 1, true, this._parent.Sprite.RotateZ,_parent);
            }
            p.Damage = this._damageProjectiles;
            p.Shoot(Position, Direction);
            this.timeNeededToShootAgain = timeToReload;
            this._projectiles.Add(p);
            return true;
        }
        
        /// <summary>
        /// On-demand muzzle offset for ShootFroomADifWeapon, using the same orientation rules as
        /// MegaBuster's version, including the 3.9 airborne raise.
        /// </summary>
        private void CalculatePosToAdd(Robot parent)
        {
            this._posToAdd = Vector3.Zero;
            bool flip = (parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz);
            if (_parent.GetOrientation() == Orientation.LEFT)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (!_parent.InvertMovement())
                    flip = !flip;

            }

            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                flip = (parent.Sprite.MirrorHz && !_parent.InvertMovement() || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
                if (_parent.InvertMovement())
                {
                    flip = !flip;
                }
                else
                {
                    flip = !flip;
                }

            }

            if (flip)
                this._posToAdd += -MM25DGame.Instance.Camera.Right(this._parent) * 11;
            else
                this._posToAdd += MM25DGame.Instance.Camera.Right(this._parent) * 11;
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    this._posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    this._posToAdd.Y += 3;
                else
                    this._posToAdd.Y += 3.9f;
            }
        }
        /// <summary>
        /// Fires a normal shot with a freshly computed offset; _parent must already be set.
        /// </summary>
        public void ShootFroomADifWeapon(Vector3 Position, Vector3 Direction)
        {
            CalculatePosToAdd(this._parent);
            MegaBusterProjectile p = new MegaBusterProjectile(Position + this._posToAdd, 1, true, this._parent.Sprite.RotateZ, _parent);
            p.Damage = this._damageProjectiles;
            p.Shoot(Position, Direction);
            this.timeNeededToShootAgain = timeToReload;
            this._projectiles.Add(p);
            AudioPlayer.PlaySfx("weapon_buster");
            timeCharged = 0;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && this.timeNeededToShootAgain <= 0;
        }

        /// <summary>
        /// Ammo follows the owner's Life directly. The muzzle side here uses only the simple mirror
        /// rule, without the LEFT and DEPTH cases that CalculatePosToAdd applies.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            
            this.Ammo = parent.Life;
            
            _parent = parent;
           
            if (this.timeNeededToShootAgain > 0)
                this.timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            this._posToAdd = Vector3.Zero;
            if (parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz)
                this._posToAdd += -MM25DGame.Instance.Camera.Right(this._parent) * 11;
            else
                this._posToAdd += MM25DGame.Instance.Camera.Right(this._parent) * 11;

            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    this._posToAdd.Y += 0;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    this._posToAdd.Y += 3;
                else
                    this._posToAdd.Y += 3.9f;
            }
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
    }
    /// <summary>
    /// Normal buster shot. The sphere radius is 1.5 for a Bass owner, 3 when init is 2, and 1.5
    /// otherwise; the Bass test comes first, so a Bass owner keeps 1.5 even with init 2.
    /// </summary>
    public class MegaBusterProjectile : Projectile
    {
        private bool player;
        private Vector3 startpos;
        private Vector3 InitialDir;
        private Vector3 endpos = Vector3.Zero;
        /// <summary>
        /// Base speed, multiplied by Globals.speedEnemy on every active update.
        /// </summary>
        private float BULLETSPEED = 145f;
        public MegaBusterProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, owner is Bass ? 1.5f : (init == 2 ? 3f : 1.5f)), damageID.MEGABUSTER, ZAxis, owner)
        {
            AlwaysVisible = false;
            // Lifetime limit in seconds, counted by Update scaled by Globals.speedPlayer.
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            CenterOffsetY = -15;
            CenterOffsetX = 0;
            TextureResizeFactor = 0.25f;
            this.AnimationSet = Globals.AnimationSets["MegaBuster"];
            FullRotateZ = owner.Sprite.FullRotateZ;
            // Animation and sprite centring depend on the owner. The init 2 check runs last, so
            // the spacebuster animation and offsets override either earlier choice.
            if (owner is Bass)
            {
                setAnimationSequence("bassbuster", false, 0, 0, -1, true);
                CenterOffsetY = -7;
                CenterOffsetX = 0;
            }
            else
            {
                setAnimationSequence("buster", false, 0, 0, -1, true);
                CenterOffsetY = -10;
                CenterOffsetX = 0;
            }
            if (init == 2)
            {
                setAnimationSequence("spacebuster", false, 0, 0, -1, true);
                CenterOffsetY = -14;
                CenterOffsetX = -1;
            }
            // Links the physics body back to this projectile through an EntityTag.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }
        /// <summary>
        /// Sets only direction and starting velocity; the spawn point was fixed by the
        /// constructor's sphere, so Position is not read.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = InitialDir * BULLETSPEED;
        }
        public override void Update(GameTime gameTime)
        {
            // While physics is paused, nothing advances, including lifetime.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            // If the last player slot holds a charging Enker that lies ahead of the shot along X,
            // the shot is re-aimed every update at the Enker raised 14 units. Example: shot at
            // (0,0,0) heading +X and Enker at (30,0,0) give direction (30,14,0), which normalises
            // to about (0.906,0.423,0), a velocity of about (131,61,0).
            Robot lastRobot = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
            if (lastRobot is Enker)
            {
                Enker enker = lastRobot as Enker;
                if (enker.Charging())
                {
                    if (InitialDir.X > 0 && enker.NewBody.Body.Position.X > Body.Position.X)
                    {
                        Vector3 offset = new Vector3(0, 14, 0);
                        Vector3 direction = enker.NewBody.Body.Position + offset - Body.Position;
                        direction.Normalize();
                        InitialDir = direction;
                        _body.LinearVelocity = direction * BULLETSPEED;
                    }
                    else if (InitialDir.X < 0 && enker.NewBody.Body.Position.X < Body.Position.X)
                    {
                        Vector3 offset = new Vector3(0, 14, 0);
                        Vector3 direction = enker.NewBody.Body.Position + offset - Body.Position;
                        direction.Normalize();
                        InitialDir = direction;
                        _body.LinearVelocity = direction * BULLETSPEED;
                    }
                }
            }
            // Velocity is rebuilt from InitialDir each update, so the re-aim above carries over
            // into it.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_active)
                _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
            // && binds tighter than ||, so removal happens whenever _terminate is set or the
            // projectile is not Visible.
            if (_lifeTime >= _maxLifeTime && !Visible || (_terminate || !Visible))
                Remove();
            base.Update(gameTime);
        }
        /// <summary>
        /// Also drops the projectile from the owner's MegaBuster list, but only while the owner's
        /// current weapon is a MegaBuster.
        /// </summary>
        public override void Remove()
        {
            if (owner.Weapon is MegaBuster)
                (owner.Weapon as MegaBuster).removeProjectile(this);
            base.Remove();
        }
    }
    /// <summary>
    /// Mid-charge shot with a 4.5-radius sphere and damage 2, mirrored when the owner's sprite is
    /// not. Movement, lifetime and removal follow MegaBusterProjectile without the Enker re-aim.
    /// </summary>
    public class MegaBusterChargedShotMidProjectile : Projectile
    {
        private bool player;
        private Vector3 startpos;
        private Vector3 InitialDir;
        private Vector3 endpos = Vector3.Zero;
        private float BULLETSPEED = 145f;
        public MegaBusterChargedShotMidProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 4.5f), damageID.MEGABUSTER, ZAxis, owner)
        {
            if (!owner.Sprite.MirrorHz)
                MirrorHz = true;
            Damage = 2;
            AlwaysVisible = false;
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            CenterOffsetY = -1;
            CenterOffsetX = 2.5f;
            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["MegaBuster"];
            setAnimationSequence("chargeMid", false, 0, 0, -1, true);
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = InitialDir * BULLETSPEED;
        }
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_active)
                _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
            if (_lifeTime >= _maxLifeTime && !Visible || (_terminate || !Visible))
                Remove();
            base.Update(gameTime);
        }
    }
    /// <summary>
    /// Max-charge shot. Subtracting (0,-0.5,0) centres its 5.5-radius sphere 0.5 above the spawn
    /// point. It has damage 3 and sets DoNotDestroyIfKills and GetsDestroyed; its Update matches
    /// the mid shot.
    /// </summary>
    public class MegaBusterChargedShotMaxProjectile : Projectile
    {
        private bool player;
        private Vector3 startpos;
        private Vector3 InitialDir;
        private Vector3 endpos = Vector3.Zero;
        private float BULLETSPEED = 145f;
        public MegaBusterChargedShotMaxProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position - new Vector3(0, -0.5f, 0), 5.5f), damageID.MEGABUSTER, ZAxis, owner)
        {
            if (!owner.Sprite.MirrorHz)
                MirrorHz = true;
            _damage = 3;
            AlwaysVisible = false;
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            DoNotDestroyIfKills = true;
            GetsDestroyed = true;
            CenterOffsetY = -0.5f;
            CenterOffsetX = 2.75f;
            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["MegaBuster"];
            setAnimationSequence("chargeMax", false, 0, 0, -1, true);
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = InitialDir * BULLETSPEED;
        }
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_active)
                _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
            if (_lifeTime >= _maxLifeTime && !Visible || (_terminate || !Visible))
                Remove();
            base.Update(gameTime);
        }
    }
}
