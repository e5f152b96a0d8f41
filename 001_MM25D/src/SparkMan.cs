/*
 * Drives one fighting character built on ProtoMan, with three weapons that it fires on its own
 * timers. Init must run first: it creates the character controller, sprite, plane joint, damage
 * multipliers and the three weapons, then registers the object with physics and the game
 * components. Update then runs once per frame in a fixed order: death check, gravity and airborne
 * state, invincibility flicker, teleport-in and teleport-out handling, landing, and the firing
 * branch picked by currentWeapon. The first two weapons fire once per attack and stay locked until
 * the matching resetAttack method clears their flag. TakeDamage and Kill feed back into Update
 * through _life and the _invSoFar window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using Microsoft.Xna.Framework;


using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.DataStructures;
using BEPUphysics.PositionUpdating;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;


namespace MM25D
{
    public class SparkMan : ProtoMan
    {
        private bool attacking;

        /// <summary>
        /// Index 0 to 2 that picks which firing branch in Update runs; changeWeapon keeps it in
        /// step with _weapon.
        /// </summary>
        private int currentWeapon = 2;

        /// <summary>
        /// Countdowns in milliseconds that run only while attacking with the matching weapon and
        /// reload from their Total after each shot; with 16 ms frames, 600 ms reaches zero on the
        /// 38th frame.
        /// </summary>
        private float timerWeapon1 = 600f, timerWeapon1Total = 600f;

        private float timerWeapon2 = 1330f, timerWeapon2Total = 1330f;

        private float timerWeapon3 = 600f, timerWeapon3Total = 600f;

        /// <summary>
        /// Set when weapon 1 or 2 has fired; those branches stay locked until resetAttack1 or
        /// resetAttack2 clears the flag. Weapon3Shoot is set but not read here.
        /// </summary>
        private bool Weapon1Shoot, Weapon2Shoot, Weapon3Shoot;

        /// <summary>
        /// Stays true only while every damaging hit came from MEGABUSTER or PROTOBUSTER; TakeDamage
        /// reads it on death for the buster-only achievement.
        /// </summary>
        private bool justbuster = true;

        /// <summary>
        /// Shots fired by the third weapon in the current attack; after the third shot it returns
        /// to 0 and the attack ends.
        /// </summary>
        private int attacks;

        /// <summary>
        /// Latest hurt explosion; Update moves it onto the body every frame so it follows the
        /// character.
        /// </summary>
        private ExplosionEffect e;

        public SparkMan()
        {
            // Subtracted from the body's linear velocity on every Update call, so this extra pull
            // is applied per frame, not per second.
            AdditionalGravity = new Vector3(0, 10, 0);

            this.damageID = damageID.SPARKMAN;
            damageVal = 4f;

            SlidingSpeed = 0;
            PreWalkSpeed = 48f;
            _shootTimeAnim = 800f;
            _shootTimeShotPressed = 950f;
            _shootTimeAirAnim = 999f;
            _life = 1;
            _walkingSpeed = 70;
            _invTime = 500;

            JumpSpeed = 192.5f;

            // Init loads this texture again and recolours it, so the value set here gets replaced.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");


        }

        /// <summary>
        /// Updates the active weapon object and its index together, so the firing branch in Update
        /// matches the weapon that Shoot is called on.
        /// </summary>
        public void changeWeapon(int weaponIdx)
        {
            _weapon = Weapons[weaponIdx];
            currentWeapon = weaponIdx;
        }

        public bool justPressedShot()
        {
            return justpressedShoot;
        }
        /// <summary>
        /// Unlocks weapon 1 for its next shot; until this runs, its branch in Update cannot fire
        /// again.
        /// </summary>
        public void resetAttack1()
        {
            Weapon1Shoot = false;
        }

        public void resetAttack2()
        {
            Weapon2Shoot = false;
        }

        public void resetAttack3()
        {
            Weapon3Shoot = false;
        }


        /// <summary>
        /// Order matters here: a dead character returns before anything else, and the teleport
        /// states return early so they skip movement and firing.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
            {
                Kill();
                return;
            }

            _weapon.UpdateByOwner(this, gameTime);

            MakeDamage();
               // Applied before the state checks, so the extra downward velocity also acts during
               // teleport frames.
               NewBody.Body.LinearVelocity -= AdditionalGravity;
            // Walking off a ledge while idle, sliding or jumping switches to Jump, unless the
            // controller is crouching.
            if ((State == EnemyStates.Idle || State == EnemyStates.Sliding || State == EnemyStates.Jump))
            {
                if (!IsOnGround() && _newbody.StanceManager.CurrentStance != Stance.Crouching)
                {
                    State = EnemyStates.Jump;
                }
            }
#region AnimationChangesPerWeapon
            
            
             if (_weapon != null)
             {
                 _sprite.CurrentSet = 0;
             }
             else
             {
                _sprite.CurrentSet = 0;
            }
#endregion
            //Invincible count
            if (_invSoFar > 0)
            {
                // Counts the invincibility window down by frame time and toggles visibility each
                // frame for a flicker. Once the window runs out the sprite is forced visible, so
                // it never stays hidden.
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0) Sprite.toDraw = true;
                else Sprite.toDraw = !Sprite.toDraw;
            }
            if (e != null)
            {
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            }

            // While teleporting in, nothing else runs until the controller touches the ground;
            // then the character becomes Idle and the frame ends.
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround()) return;

            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
            {
                State = EnemyStates.Idle;
                return;
            }

            if (state == EnemyStates.TeleportL)
            {
                // The sound plays while the sprite reports an empty sequence name for the
                // TeleportL state.
                if (Sprite.GetAnimSequence().Equals(""))
                {
                    AudioPlayer.PlaySfx("player_materialize");
                }
            }
            // On frame 2 of the start animation the teleport-out sound plays once, because the
            // state changes right away.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                State = EnemyStates.TeleportOut;
            }
            if (state == EnemyStates.TeleportOut)
            {
                // Pushes the end-of-level fade only once, after the sprite leaves the screen and
                // only if a StageScreen is on top; finishedlevel keeps the fade from being pushed
                // again.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen)) return;
                    MM25DGame.ScreenManager.AddScreen(new FadeToBlackPopUp(USE.ENDOFLEVEL), null);
                    finishedlevel = true;
                }
                // Removing the body from broad-phase collision lets it rise at a constant 200
                // upward through any geometry.
                NewBody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                NewBody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }

            /*Prevent beam from looping*/
            if (state == EnemyStates.TeleportL) return;

            // Any other grounded state that loses ground contact becomes Jump, except Ladder and
            // attacks in progress.
            if (!_newbody.isTouchingGround() && State != EnemyStates.Idle && State != EnemyStates.Jump &&
            State != EnemyStates.Ladder && !Attacking)
            {
                State = EnemyStates.Jump;
            }

            // Landing resets the shoot timer and the second-press flag, so each jump starts fresh.
            if (State == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0;
                State = EnemyStates.Idle;
                pressedagain = false;
            }

            if (_weapon != null)
            {
                _weapon.UpdateByOwner(this, gameTime);
 
            }
        
            if (Attacking && currentWeapon == 0)
            {
                // The countdown keeps going below zero when the sprite is not in StandShoot1, so
                // the shot fires on the first frame that animation shows.
                timerWeapon1 -= gameTime.ElapsedGameTime.Milliseconds;
                if (timerWeapon1 <= 0 && !Weapon1Shoot && Sprite.GetAnimSequence().Equals("StandShoot1"))
                {
                    Sprite.setAnimationSequence("DischargeA", true);
                    Weapon1Shoot = true;
                    Weapon.Shoot(NewBody.Position, Vector3.Right);
                    timerWeapon1 = timerWeapon1Total;
                    _attacking = false;
                    
                }

            }
            else if (Attacking && currentWeapon == 1)
            {
                // Once the timer expires, the discharge animation is set again each frame until
                // frame 5. The shot then aims at the closest player's current sprite position and
                // Idle is queued.
                timerWeapon2 -= gameTime.ElapsedGameTime.Milliseconds;
                if (timerWeapon2 <= 0 && !Weapon2Shoot)
                {

                    Sprite.setAnimationSequence("StandShoot2Discharge", false);
                }
                if (timerWeapon2 <= 0 && !Weapon2Shoot && Sprite.currentFrame >= 5)
                {
                    Sprite.setNextAnimationSequence("Idle");
                    Weapon2Shoot = true;
                    (Weapon as SparkManBuster2).ShootTarget(NewBody.Position, this.ClosestPlayer().Robot.Sprite.Body.Position);
                    timerWeapon2 = timerWeapon2Total;
                    _attacking = false;
                    
                }

            }
            else if (Attacking && currentWeapon == 2)
            {
                // Fires up to three shots from 4 units above the body, one per 600 ms while the
                // sprite shows ChargeThird or DischargeThird. For example, an attack that starts
                // at 0 ms fires at about 600, 1200 and 1800 ms, then ends.
                timerWeapon3 -= gameTime.ElapsedGameTime.Milliseconds;
                if (timerWeapon3 <= 0 && attacks < 3)
                {
                    if (Sprite.GetAnimSequence().Equals("ChargeThird") || Sprite.GetAnimSequence().Equals("DischargeThird"))
                    {
                        attacks++;
                        Sprite.setAnimationSequence("DischargeThird", true);
                        Weapon3Shoot = true;
                        Weapon.Shoot(NewBody.Position + Vector3.Up * 4f, Vector3.Right);
                        timerWeapon3 = timerWeapon3Total;
                        if (attacks >= 3)
                        {
                            _attacking = false;
                            attacks = 0;
                        }
                    }
                }
            }

            #region Camera
            // A camera right vector with any Z component means the view runs along depth, so the
            // sprite is held to the YZ plane; otherwise it is held to XY.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
            {
                Sprite.enableYZConstraint();
            }
            else
            {
                Sprite.enableXYConstraint();
            }
            #endregion

            #region Ladder
            if (State == EnemyStates.Ladder)
            {
                Ladder();
            }
            #endregion
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            _className = "SparkMan";
            // Init overrides the constructor's _life of 1 with 28.
            _life = 28;
            Vector3 spawn = Vector3.Zero;
            // Only player spawn parameters carry a position; any other kind spawns the character
            // at the origin.
            if(parameters is MM25DContentLibBase.SpawnableParameters_Player){
                spawn = (parameters as MM25DContentLibBase.SpawnableParameters_Player).Position;
            }

            _newbody = new CharacterController(spawn, 15f, 8f, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            // Per-weapon multipliers used by TakeDamage; any damage id not listed here uses 1. For
            // example, 4 damage from TORNADOSHOT becomes ceil(4 × 0.25) = 1.
            damageChart.Add(damageID.SEARCHSNAKE, 1f);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1f);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.32f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(damageID.SHADOWBLADE, 2.5f);
            damageChart.Add(damageID.STARCRASH, 0f);
            damageChart.Add(damageID.TIMEBUSTER, 1f);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.CurrentSet = 0;

            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;

            _newbody.Body.Tag = tag;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _newbody.Body.Position = spawn;

            // Starting in Teleport makes Update wait until the body lands before normal behaviour
            // begins.
            State = EnemyStates.Teleport;
            _sprite.setAnimationSequence("Teleport", false);

            // Pins the body to the plane through the spawn point with a Z normal, so it cannot
            // drift in depth.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0,0,1), _newbody.Body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);
            // The list order must match currentWeapon: index 0, 1 and 2 are the branches in Update
            // for weapons 1, 2 and 3.
            _weapons.Add(new SparkManBuster(false));
            _weapons.Add(new SparkManBuster2(false));
            _weapons.Add(new SparkManBuster3(false));

            _weapons[2].Parent = this;
            Weapon = _weapons[1];

            // Time slow, TimeMan and time stop effects leave this character, its sprite and its
            // body running at normal speed.
            AffectedByTimeSlow = false;

            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;

            MM25DGame.Instance.Components.Add(this);


            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            // Recolours the pure red and white pixels of the health bar element into this
            // character's bar colours.
            Dictionary<Color, Color> mshealthpallete = new Dictionary<Color, Color>();
            mshealthpallete.Add(new Color(255, 0, 0), new Color(252, 116, 95));
            mshealthpallete.Add(new Color(255, 255, 255), new Color(252, 252, 252));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, mshealthpallete);
        }
        /// <summary>
        /// Returns -1 when a hit is ignored, otherwise the remaining life. The invincibility window
        /// starts before the multiplier is applied, so a hit that rounds to 0 damage still starts
        /// it.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            Globals.AIBUTTONS[0] = damage.ToString();
            // No damage is taken while the end-of-level fade is on top.
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp) return -1f;

            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL ||
                damage < 0 || did == damageID.STARCRASH) return -1f;

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                damage *= 1f;
            }
            if (_invSoFar > 0) return -1f;
            _invSoFar = _invTime;
            float a = damageChart.ContainsKey(did) ? damageChart[did] : 1f;
            int fd = (int)Math.Ceiling(damage * a);

            // The clamp keeps life between 0 and its old value. For example, 28 life hit by 3 ×
            // 0.5 gives ceil(1.5) = 2, leaving 26.
            _life = MathHelper.Clamp(_life - fd, 0, _life);
            if (fd <= 0) return -1f;

            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
            {
                //got hurt by a weapon, not the buster
                justbuster = false;
            }

            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation(), 0);
            }
            else
            {
                // Records buster-only status for slot 0 only if it is not already true, then
                // checks the achievement.
                if (!Globals.busteronly[0]) Globals.busteronly[0] = justbuster;
                if (Globals.BusterOnly()) AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);
            }

            return _life;
        }

        public override void Kill()
        {
            // All three weapons are reset before removal, so their projectiles and state do not
            // outlive the character.
            _weapons[0].Reset();
            _weapons[1].Reset();
            _weapons[2].Reset();
            ExplosionEffect f = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation(), 0);
            AudioPlayer.PlaySfx("player_die");
            Remove();
        }
    }
}
