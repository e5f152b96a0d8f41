/*
 * A boss robot built on the ProtoMan player base whose signature move toggles a global time slow:
 * SlowTime flips a shared flag, shows or hides a flash overlay, sets Globals.speedEnemy to 0.4 or
 * 1 and tells the player robots they are slowed or released. Init must run before Update, because
 * it creates the physics body, sprite, weapon and damage chart that every other method reads. Each
 * Update reads the body's vertical speed, hurts players on contact, runs the teleport-in and
 * teleport-out sequence, handles landing, shooting and slide cancelling, and may trigger SlowTime
 * at the top of a high jump. TakeDamage scales hits through the damage chart and records
 * achievement flags on death, and Kill and Remove clean up the overlay and restore normal enemy
 * speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUCollisionSystem = BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25DContentLibBase;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    public class TimeMan : ProtoMan
    {
        /// <summary>
        /// Overlay component created hidden in the constructor and shown only while the time slow
        /// is active; Remove takes it back out of the game components.
        /// </summary>
        TimeManStopFlash _flash = null;

        /// <summary>
        /// The two jump heights ChangeJumpSpeed chooses between; Update compares the body's
        /// JumpSpeed with them to pick the air walking speed, and only the JumpSpeed2 jump can
        /// trigger SlowTime at its peak.
        /// </summary>
        private float JumpSpeed1 = 150;
        private float JumpSpeed2 = 300;

        /// <summary>
        /// Set by the constructor's scan of the game components and left null when no TimeHands
        /// exists, which Kill checks before reading it.
        /// </summary>
        private TimeHands th;
        /// <summary>
        /// Most recent hurt explosion; Update keeps its first sprite on the body position every
        /// frame so the effect follows the robot.
        /// </summary>
        private ExplosionEffect e;
        /// <summary>
        /// Stays true only while every hit has come from MEGABUSTER or PROTOBUSTER, and is copied
        /// into the buster-only achievement slot on death.
        /// </summary>
        private bool justbuster = true;
        public TimeMan()
            : base()
        {
            // If several TimeHands components exist, the last one found is kept.
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is TimeHands)
                {
                    th = (TimeHands)gc;
                }
            }
            _flash = new TimeManStopFlash();
            MM25DGame.Instance.Components.Add(_flash);
            _flash.Show = false;
            // Update subtracts this from the linear velocity on every frame that is neither
            // hovering nor playing SlowTime, so the extra fall speed grows with the frame count,
            // not with elapsed time.
            AdditionalGravity = new Vector3(0, 10, 0);
            this.damageID = MM25D.damageID.TIMEMAN;
            base.damageVal = 4;
            AffectedByTimeSlow = false;
            _shootTimeAnim = 150;
            _shootTimeShotPressed = 50;
            _shootTimeAirAnim = 999;
            // Placeholder until Init sets the real life of 28.
            _life = 1;
            _invTime = 500;
            JumpSpeed = 150;
            WalkingSpeed = 130.0f;
            PreWalkSpeed = 0.0f;
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            // Palette swap that turns the red pixels of the energy bar purple and leaves white
            // ones white.
            Dictionary<Color, Color> colorMap = new Dictionary<Color, Color>();
            colorMap.Add(new Color(255, 0, 0), new Color(145, 6, 137));
            colorMap.Add(new Color(255, 255, 255), new Color(255, 255, 255));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, colorMap);
        }

        /// <summary>
        /// Shared on/off flag of the time slow; SlowTime toggles it and Update reads it at the jump
        /// peak.
        /// </summary>
        bool SlowingTime=false;
        public bool SlowedTime()
        {
            return SlowingTime;
        }
        /// <summary>
        /// Each call toggles the slow and always returns true. The speedEnemy checks apply
        /// HitByTimeSlow or UnHitByTimeSlow only when the global is not already at the target
        /// value, so the players are not slowed or released twice. Players[0] is always affected
        /// and Players[1] only in multiplayer; both robots must be ProtoMan or the casts throw.
        /// Both branches freeze the body in mid-air and queue the Jump animation after SlowTime,
        /// and Update turns gravity back on once Jump is playing.
        /// </summary>
        public bool SlowTime()
        {
            if (SlowingTime)
            {
                _flash.Show = false;
                SlowingTime = false;
                if (Globals.speedEnemy != 1)
                {
                    Globals.speedEnemy = 1;
                    ((ProtoMan)MM25DGame.Instance.Players[0].Robot).UnHitByTimeSlow();
                    //in Multiplayer mode both players are hit
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        ((ProtoMan)MM25DGame.Instance.Players[1].Robot).UnHitByTimeSlow();
                }
                MM25D.AudioPlayer.PlaySfx("time_slow_boss");
            }
            else
            {
                _flash.Show = true;
                MM25D.AudioPlayer.PlaySfx("time_slow_boss");
                
                if (Globals.speedEnemy != 0.4f)
                {
                    Globals.speedEnemy = 0.4f;
                    ((ProtoMan)MM25DGame.Instance.Players[0].Robot).HitByTimeSlow();
                    //in Multiplayer mode both players are hit
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        ((ProtoMan)MM25DGame.Instance.Players[1].Robot).HitByTimeSlow();
                }
                SlowingTime = true;
            }
            NewBody.Body.LinearVelocity = Vector3.Zero;
            NewBody.Body.IsAffectedByGravity = false;
            Sprite.setAnimationSequence("SlowTime", false, 0, 0.0f, -1, true);
            Sprite.setNextAnimationSequence("Jump");
            return true;
        }
        bool hover = false;
        /// <summary>
        /// Freezes the body; while the flag is set, Update zeroes the velocity on every frame and
        /// skips the extra gravity, until CancelHover turns gravity back on.
        /// </summary>
        public void Hover()
        {
            hover = true;
            NewBody.Body.LinearVelocity = Vector3.Zero;
            NewBody.Body.IsAffectedByGravity = false;
        }
        public bool IsHover()
        {
            return hover;
        }
        public void CancelHover()
        {
            hover = false;
            NewBody.Body.IsAffectedByGravity = true;
        }
        /// <summary>
        /// Set from outside; a slide ends once the body has come within 5 units of this point on
        /// the XZ plane and then moved more than 10 units away from it.
        /// </summary>
        public Vector3 slideTarget;
        bool InTheSlideTargetZone;
        float oldYspeed;
        float currentYspeed;
       
        /// <summary>
        /// The order of the steps matters: death is handled first, the teleport states return early
        /// and skip all movement logic, and the apex test at the end relies on the speeds stored at
        /// the start of this frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Keeps the last two vertical speeds so that a sign change marks the jump's peak, for
            // example 12 on the previous frame and -3 now.
            oldYspeed = currentYspeed;
            currentYspeed = _newbody.Body.LinearVelocity.Y;
            gt = gameTime;
            // Kill removes the robot, so nothing else runs on the frame it dies.
            if (_life <= 0)
            {
                Kill();
                return;
            }
            _weapon.UpdateByOwner(this, gameTime);
            //damage from BBC
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler collidablePair in NewBody.Body.CollisionInformation.Pairs)
            {
                if (collidablePair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)
                    || collidablePair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {

                }
                else
                    continue;
                BEPUphysics.Collidables.Collidable otherWall = (collidablePair.BroadPhaseOverlap.EntryA == (NewBody.Body).CollisionInformation
                    ? collidablePair.BroadPhaseOverlap.EntryB : collidablePair.BroadPhaseOverlap.EntryA) as BEPUphysics.Collidables.Collidable;
                if (otherWall is EntityCollidable)
                {
                    EntityCollidable otherCollid = otherWall as EntityCollidable;
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherCollid.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(MM25D.damageID.TIMEMAN, 4);
                        }
                    }
                }
            }

            if (!Sprite.GetAnimSequence().Equals("SlowTime") && !hover)
                NewBody.Body.LinearVelocity -= AdditionalGravity;
            if (hover)
                NewBody.Body.LinearVelocity = Vector3.Zero;

            // The empty statement leaves every other state alone; only Idle, Sliding or Jump
            // switch to Jump when airborne, and a crouching stance is kept.
            if (!(state == EnemyStates.Idle || state == EnemyStates.Sliding || state == EnemyStates.Jump))//NOT Standing, jumping or sliding 
                ;
            else
            {
                if (!IsOnGround())//falling down
                {
                    if (_newbody.StanceManager.CurrentStance != Stance.Crouching)
                        this.State = EnemyStates.Jump;
                }
            }

            if (state == EnemyStates.Sliding && _newbody.StanceManager.CurrentStance == Stance.Standing)
            {
                InTheSlideTargetZone = false;
                CancelSlide();
            }

            if (state == EnemyStates.Sliding)
            {
                // The facing direction comes from MirrorHz, reversed when InvertMovement is true,
                // and becomes the camera's right vector or its negation; a wall within 5 units
                // ends the slide.
                if (_newbody.rayCastLowerWall(5, ((InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this)),true))
                {
                    CancelSlide();
                    InTheSlideTargetZone = false;
                }
            }


            if (_weapon != null)
                _sprite.CurrentSet = _weapon.SpriteSetID;
            else
                _sprite.CurrentSet = 0;

            //When hit by Enemy fists, flash on and off
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;

                if (_invSoFar <= 0)
                    Sprite.toDraw = true;
                else
                    Sprite.toDraw = !Sprite.toDraw;
            }
            if (e != null)
            {
                e.GetSprites()[0].Body.Position = _newbody.Body.Position;
            }
            /*             
               +teleportstart
               -T
               -L
               -idle
             */
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround())
            {
                return;
            }
            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
            {
                this.State = EnemyStates.TeleportL;
                return;
            }
            if (state == EnemyStates.TeleportL && Sprite.GetAnimSequence().Equals(""))
            {
                //play sound
                AudioPlayer.PlaySfx("player_materialize");
                this.State = EnemyStates.Idle;
            }
            // Teleport-out begins on the third frame of the start animation.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                this.State = EnemyStates.TeleportOut;
            }
            if (state == EnemyStates.TeleportOut)
            {
                // Once off screen, the end-of-level fade is pushed only while a StageScreen is on
                // top, and finishedlevel keeps it from being pushed again; otherwise the frame
                // returns before the body is moved.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (MM25DGame.ScreenManager.Peek() is StageScreen)
                    {
                        FadeToBlackPopUp fade = new FadeToBlackPopUp(MM25D.USE.ENDOFLEVEL);
                        MM25DGame.ScreenManager.AddScreen(fade);
                        finishedlevel = true;
                    }
                    else
                        return;
                }
                // Broad phase is turned off so the body rises at 200 without hitting anything.
                _newbody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                _newbody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }
            if (state == EnemyStates.TeleportL)//char is going through the floor
            {
                return;
            }
            if (!_newbody.isTouchingGround() && State != EnemyStates.Idle)
            {
                if (state == EnemyStates.Sliding)
                    return;
                if (state != EnemyStates.Jump && state != EnemyStates.Ladder && !Attacking) //not jumping not climbing
                    this.State = EnemyStates.Jump;

            }
            // This restores the gravity that SlowTime switched off, once the queued Jump animation
            // has taken over.
            if (State == EnemyStates.Jump && Sprite.GetAnimSequence().Equals("Jump"))
            {
                _newbody.Body.IsAffectedByGravity = true;
            }
            // Landing resets the shot timer and the repeat-press flag.
            if (State == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0;
                this.State = EnemyStates.Idle;
                pressedagain = false;
            }
            if (_weapon != null)
            {
                _weapon.UpdateByOwner(this, gameTime);
            }
            if (Attacking && justpressedShoot)
            {
                shoot(false);
                if (State != EnemyStates.Jump)
                    this.State = EnemyStates.Idle;
                else
                    this.State = EnemyStates.Jump;
            }
            // The attack ends when the timer reaches 0, or earlier if the shot is released; with
            // the constructor's values that earlier test needs 50 - 150 = -100 or less, so in
            // practice the attack ends at 0.
            if (Attacking)
            {
                _shootTimeSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (((_shootTimeSoFar <= _shootTimeShotPressed - _shootTimeAnim && !_shotpressed) || _shootTimeSoFar <= 0))
                {
                    Attacking = false;
                }
            }

            // The sprite is held to the plane facing the camera: a camera right vector with a Z
            // part uses the YZ plane, otherwise XY.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
                Sprite.enableYZConstraint();
            else
                Sprite.enableXYConstraint();
            if (state == EnemyStates.Sliding)
            {
                //start point constrained in radius of fire point
                //disable reverse direction near end of slide (>fire point)
                if (Vector3.Distance(slideTarget,
                    new Vector3(_newbody.Body.Position.X, 0.0f, _newbody.Body.Position.Z)) < 5.0f)
                    InTheSlideTargetZone = true;
                if (Vector3.Distance(slideTarget, new Vector3(_newbody.Body.Position.X, 0.0f, _newbody.Body.Position.Z)) > 10.0f
                    && InTheSlideTargetZone)
                {
                    InTheSlideTargetZone = false;
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    if (CancelSlide())
                        _newbody.Body.LinearVelocity = Vector3.Zero;
                }
                // Same facing test as above, but with a 15-unit reach, checked on every sliding
                // frame.
                if (_newbody.rayCastLowerWall(15, ((InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this)),true))
                {
                    InTheSlideTargetZone = false;
                    CancelSlide();
                }
            }
            if (State == EnemyStates.Ladder)
                Ladder();

            // Horizontal speed is given only in the air: 60 for the low jump, 130 for the high
            // one, and 0 on the ground or while SlowTime plays.
            if (state == EnemyStates.Jump && !Sprite.GetAnimSequence().Equals("SlowTime"))
            {
                if (_newbody.JumpSpeed == JumpSpeed1)
                    WalkingSpeed = 60.0f;
                else
                    WalkingSpeed = 130.0f;
            }
            else
                WalkingSpeed = 0.0f;
            // At the peak of a high jump an active slow is always switched off; otherwise Next(0,
            // 2) returns 0 or 1, giving an even chance to switch it on.
            if (state == EnemyStates.Jump)
            {
                if (oldYspeed > 0 && currentYspeed < 0)
                {
                    if (_newbody.JumpSpeed == JumpSpeed2)
                    {
                        if (SlowingTime)
                            SlowTime();
                        else if (((new Random()).Next(0, 2)) == 1)
                            SlowTime();
                    }
                }
            }
        }
        /// <summary>
        /// Uses the speeds stored by the latest Update, so it reports that frame's peak.
        /// </summary>
        public bool JustStartedGoingDown()
        {
            return oldYspeed > 0 && currentYspeed < 0;
        }
        /// <summary>
        /// 0 selects the low jump of 150; any other value selects 300.
        /// </summary>
        public void ChangeJumpSpeed(int speed)
        {
            if (speed == 0)
                _newbody.JumpSpeed = JumpSpeed1;
            else
                _newbody.JumpSpeed = JumpSpeed2;
        }
        /// <summary>
        /// Sets the real life, places the body at the player-parameter position or the origin,
        /// fills the weapon damage multipliers and attaches the sprite and tag. It then starts the
        /// robot in the Teleport state so that Update runs the drop-in sequence.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "TimeMan";
            _life = 28;
            Vector3 _position = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
                _position = (parameters as SpawnableParameters_Player).Position;
            _newbody = new CharacterController(_position, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies,
                this);
            _newbody.JumpSpeed = JumpSpeed;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2);
            damageChart.Add(damageID.PHARAOHSHOTL, 2.5f);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.CurrentSet = 0;

            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            (_newbody.Body).Tag = tag;

            this._newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            this._newbody.Body.Position = _position;
            State = EnemyStates.Teleport;
            _sprite.setAnimationSequence("Teleport", false, 0, 0.0f, -1, true);

            // Plane joint with normal (0,0,1) anchored at the spawn point keeps the body on that Z
            // plane.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_newbody.Body,null,_newbody.Body.Position,new Vector3(0,0,1),_newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);
            _weapons.Add(new TimeBuster());
            base.Weapon = _weapons[0];

            MM25DGame.Instance.Components.Add(this);
            // On stages whose name contains "Wily4" the sprite starts unmirrored; on all others it
            // starts mirrored.
            if (StageScreen.Instance.GetStageName().Contains("Wily4"))
                Sprite.MirrorHz = false;
            else
                Sprite.MirrorHz = true;
            AffectedByTimeSlow = false;
            NewBody.AffectedByTimeStop = false;
            Sprite.AffectedByTimeMan = false;
        }

        /// <summary>
        /// Calculates the damage for this.Character and returns 
        /// (this.Character.Life - damage) Returns -1 if invinceability frame is still running.
        /// </summary>
        /// <param name="damage">Damage</param>
        /// <returns></returns>
        public override float TakeDamage(damageID did, float damage)
        {

            // A fade popup on top, a teleport in progress or running invincibility all refuse the
            // hit and return -1; the single-player line multiplies by 1 and leaves the damage
            // unchanged.
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage = 1 * damage;
            //do not take damage while invincibility is granted
            if (_invSoFar > 0)
                return -1;
            _invSoFar = _invTime;

            // Weapons missing from the chart multiply by 1, and the product is rounded up:
            // TORNADOSHOT at damage 1 gives 0.25, which becomes 1, and MEGABUSTER at damage 3
            // gives 6. The clamp keeps life between 0 and its current value, so negative damage
            // cannot heal.
            var mul = damageChart.ContainsKey(did) ? damageChart[did] : 1;
            int trueDamage = (int)Math.Ceiling(damage * mul);
            _life = MathHelper.Clamp(_life - trueDamage, 0, _life);
            if(did!=damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
                justbuster = false;
            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(_newbody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
            }
            else
            {
                // On death, slot 5 of each achievement array is set; a buster-only flag that is
                // already true is never cleared.
                if (!Globals.busteronly[5])
                    Globals.busteronly[5] = justbuster;
                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);
                if (!Globals.oneshotman[5])
                    Globals.oneshotman[5] = true;
                if (Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
            }
            return _life;
        }
        /// <summary>
        /// The extra achievement is shown only when the hands were found and the second hand reads
        /// 0.
        /// </summary>
        public override void Kill()
        {
            ExplosionEffect explosion = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            //check If the time hands are in the correct configuration
            if (th != null)
            {
                if (th.SecondHand == 0)
                    AchievementNotification.ShowNotification(5);
            }
            AudioPlayer.PlaySfx("player_die");
            Remove();
        }
        /// <summary>
        /// Resets the global enemy speed so a slow active at death does not outlast the robot.
        /// </summary>
        public override void Remove()
        {
            if (MM25DGame.Instance.Components.Contains(_flash))
            {
                MM25DGame.Instance.Components.Remove(_flash);
            }
            Globals.speedEnemy = 1;
            base.Remove();
        }
    }
}
