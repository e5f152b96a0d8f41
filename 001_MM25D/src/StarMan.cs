/*
 * A character built on ProtoMan that runs a state machine of teleporting in, idling, jumping,
 * walking, sliding, climbing and teleporting out. The State setter picks the sprite animation for
 * each state. Update applies extra gravity, the invincibility flicker, the teleport phases, the
 * air and landing transitions, shooting and the slide timer. Init creates the character
 * controller, sprite, plane joint, damage multipliers, palette textures and weapon, and kills
 * every SpaceMetall component. Init must run before Update or State, because both use _newbody and
 * _sprite. TakeDamage scales hits through damageChart, starts the invincibility window read by
 * Update, and stores the hurt effect `e` that Update keeps on the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.DataStructures;
using BEPUphysics.MathExtensions;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;


namespace MM25D
{
    public class StarMan: ProtoMan
    {
        /// <summary>
        /// Read only in Update, where true skips subtracting AdditionalGravity for that frame.
        /// </summary>
        public bool freeze;

        /// <summary>
        /// The latest RobotHurt explosion made by TakeDamage; Update moves its first sprite onto
        /// this body every frame so it follows the character. It is null until the first hit that
        /// does not kill.
        /// </summary>
        private ExplosionEffect e;

        public StarMan() : base()
        {
            // Invincibility window in milliseconds; TakeDamage copies it into _invSoFar and Update
            // counts that down.
            _invTime = 500;
            // Subtracted from LinearVelocity on every Update call unless freeze is set, so the
            // vertical speed drops by 6.5 per frame on top of physics gravity.
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            JumpSpeed = 150f;
            PreWalkSpeed = 48;
            // Timings are written as seconds times 1000, giving 950, 950 and 999 milliseconds.
            _shootTimeAnim = 0.95f * 1000;
            _shootTimeShotPressed = 0.95f * 1000;
            _shootTimeAirAnim = 0.999f *1000;
            // Init overwrites this with 28.
            _life = 1;
            this.damageID = damageID.STARMAN;
            this.damageVal = 5;
            _walkingSpeed = 45;
            _invTime = 500;

            // The energy bar element is recoloured with a map from each source colour to its
            // replacement colour.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> pallete = new Dictionary<Color, Color>();
            pallete.Add(new Color(255, 0, 0), new Color(207, 90, 13));
            pallete.Add(new Color(255, 255, 255), new Color(255, 163, 71));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, pallete);
        }

        /// <summary>
        /// The getter returns the raw field. The setter records oldstate, clears ignoreGravity and
        /// starts the animation for the new state. Update writes the field directly when it wants
        /// no animation change.
        /// </summary>
        public override EnemyStates State
        {
            get { return this.state; }
            set
            {
                
                oldstate = this.state;
                _newbody.ignoreGravity = false;
                this.state = value;
                switch (this.State)
                {
                    case EnemyStates.Hurt:
                        _sprite.setAnimationSequence("Hurt", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.Idle:
                        // While crouching, Idle leaves the current animation as it is.
                        if (_newbody.StanceManager.CurrentStance != Stance.Crouching)
                            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.Jump:
                        if (_newbody.StanceManager.CurrentStance != Stance.Crouching)
                        {
                            // Queued with setNextAnimationSequence, not started at once.
                            _sprite.setNextAnimationSequence("Jump");
                        }
                        break;
                    case EnemyStates.Sliding:
                        _sprite.setAnimationSequence("Slide", false, 0, 0, -1, true);
                        break;

                    case EnemyStates.PreWalk:
                        // When not attacking, PreWalk plays Walk. When attacking straight out of
                        // Idle, the run-shoot animation matches the current shot: StandShoot1 or
                        // RunShoot1 give RunShoot1, anything else gives RunShoot2. It continues
                        // from frame 3 at the sprite's elapsed time. Attacking from any other
                        // state changes no animation.
                        if (!Attacking)
                            _sprite.setAnimationSequence("Walk", false, 0, 0, -1, true);
                        else if (Attacking && oldstate == EnemyStates.Idle)
                        {
                            if (_sprite.GetAnimSequence().Equals("StandShoot1") || _sprite.GetAnimSequence().Equals("RunShoot1"))
                            {
                                _sprite.setAnimationSequence("RunShoot1", true, 3, _sprite._totalElapsed, 3, true); 
                            }
                            else
                            {
                                _sprite.setAnimationSequence("RunShoot2", true, 3, _sprite._totalElapsed, 3, true); 
                            }
                            // This re-enters the setter, so oldstate becomes PreWalk. Because
                            // Attacking is still true, the Walk case leaves the run-shoot
                            // animation running.
                            this.State = EnemyStates.Walk;
                        }
                        break;
                    case EnemyStates.Walk:
                        // A running RunShoot animation is replaced by Run only on its last frame,
                        // and not on the first frame, keeping the frame and elapsed time. Any
                        // other animation switches to Run at the current frame with elapsed time
                        // reset to 0.
                        if (!Attacking)
                        {
                            if (_sprite.GetAnimSequence().Equals("RunShoot1") || _sprite.GetAnimSequence().Equals("RunShoot2"))
                            {
                                if (_sprite.currentFrame == _sprite.lastFrame && !_sprite.firstFrame)
                                {
                                    _sprite.setAnimationSequence("Run", false, _sprite.currentFrame, _sprite._totalElapsed, -1, true); 
                                }
                            }
                            else
                            {
                                _sprite.setAnimationSequence("Run", false, _sprite.currentFrame, 0, -1, true); 
                            }
                        }

                        break;

                    case EnemyStates.Teleport:
                        _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
                        break;

                    case EnemyStates.TeleportOut:
                        _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
                        // NoBroadPhase takes the body out of broad-phase collision, so it passes
                        // through everything while it rises. Update reapplies this every frame.
                        NewBody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                        break;

                    case EnemyStates.TeleportL:
                        _sprite.setAnimationSequence("Materialize", false, 0, 0, -1, false);
                        break;

                    // Update moves on to TeleportOut when this animation reaches frame 2.
                    case EnemyStates.TeleportOutStart:
                        _sprite.setAnimationSequence("Materialize", false, 0, 0, -1, false);
                        break;

                }
            }
        }

        

        /// <summary>
        /// The order matters. Damage and death come first, then gravity and flicker. The teleport
        /// phases follow and return early. Then come the air and landing transitions, weapon and
        /// shooting, the plane constraint, the slide timer, the ladder and the sprite offset.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            _weapon.UpdateByOwner(this, gameTime);
            MakeDamage();
            // Death is checked before any movement, so a killed character does nothing more this
            // frame.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            if (e!=null)
            {
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            }

            if (!freeze)
            NewBody.Body.LinearVelocity -= AdditionalGravity;

            // From Idle or Jump, leaving the ground without attacking switches to Jump. Other
            // states are handled further below.
            if (state == EnemyStates.Idle || state == EnemyStates.Jump)
            if (!IsOnGround() && !Attacking)
            {
                this.State = EnemyStates.Jump;
            }


            if (_weapon != null)
                this._sprite.CurrentSet = _weapon.SpriteSetID;
            else
                this._sprite.CurrentSet = 0;

            // While _invSoFar is positive the sprite's visibility toggles every frame, which makes
            // it flicker; at 0 or below it is forced visible. For example, 500 ms at 16 ms per
            // frame gives 32 toggles.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                    _sprite.toDraw = true;
                else
                    _sprite.toDraw = !_sprite.toDraw;

            }

            if (e != null)
            {
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            }

            // Teleport-in skips the rest of Update until the body touches ground, then switches to
            // TeleportL.
            if (state == EnemyStates.Teleport)
            {
                if (!_newbody.isTouchingGround())
                    return;
                if (_newbody.isTouchingGround())
                {
                    this.State = EnemyStates.TeleportL;
                    return;
                }
            }

            if (state == EnemyStates.TeleportL)
            {
                // An empty sequence name plays the materialize sound. Otherwise, once TotalElapsed
                // passes 3, the field (not the property) becomes Idle, so no animation is started
                // and oldstate is not updated.
                if (Sprite.GetAnimSequence().Equals(""))
                {
                    AudioPlayer.PlaySfx("player_materialize");
                }
                else if (Sprite.TotalElapsed() > 3)
                {
                   state = EnemyStates.Idle;
                }
            }

            // At frame 2 of Materialize the sound plays and the property moves the character to
            // TeleportOut.
            if (state == EnemyStates.TeleportOutStart)
            {
                if (Sprite.currentFrame == 2)
                {
                    AudioPlayer.PlaySfx("player_materialize");
                    this.State = EnemyStates.TeleportOut;
                    


                }
            }

            // Every frame the body is kept out of broad phase and pushed upward at 200. Once the
            // sprite is off screen, an end-of-level FadeToBlackPopUp is pushed a single time,
            // guarded by finishedlevel.
            if (state == EnemyStates.TeleportOut)
            {
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    // If the top screen is not a StageScreen, the pop-up waits, and this return
                    // also skips the upward push for that frame.
                    if (MM25DGame.ScreenManager.Peek()is StageScreen == false)
                        return;
                    FadeToBlackPopUp f = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(f, null);
                    finishedlevel = true;
                }
                NewBody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                NewBody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }


            // No movement, weapon or slide handling runs while materializing.
            if (state == EnemyStates.TeleportL)
                return;

            // In the air in any state except Jump and Idle, a slide is cancelled into Jump with a
            // stand-up attempt, and any other state except Ladder becomes Jump.
            if (!_newbody.isTouchingGround())
            {
                
                if (this.State != EnemyStates.Jump && this.State!= EnemyStates.Idle)
                    if (this.State == EnemyStates.Sliding)
                    {
                        // If the slide cannot be cancelled, the rest of the frame is skipped and
                        // the state stays Sliding.
                        if (!CancelSlide())
                            return;
                        this.State = EnemyStates.Jump;
                        _newbody.StanceManager.DesiredStance = Stance.Standing;
                        Vector3 pos;
                        // UpdateStance reports through pos where the body must go to stand; the
                        // position is applied only when it succeeds.
                        if(_newbody.StanceManager.UpdateStance(out pos))
                            _newbody.Body.Position = pos;



                    }
                    else if (this.State != EnemyStates.Jump && this.State!=EnemyStates.Ladder)
                    this.State = EnemyStates.Jump;

            }

            // A landing needs the Jump state, ground contact, a vertical speed under 10 and no
            // jump pending. This keeps the frame a jump starts from counting as a landing.
            if ((this.State == EnemyStates.Jump) && _newbody.isTouchingGround() && NewBody.Body.LinearVelocity.Y < 10 && _newbody.tryToJump == false)
            {
                _shootTimeSoFar = 0;

                // The property starts Idle, and then Bend_Knees replaces it at once with Idle
                // queued after it.
                this.State = EnemyStates.Idle;
                this._sprite.setAnimationSequence("Bend_Knees", false, 0, 0, -1, true);
                this._sprite.setNextAnimationSequence("Idle");
                // AditionalLinearSpeed is cleared unless the support is an active Raft or a Robot
                // with non-zero speed of its own, so the character keeps moving with that carrier.
                // A null SupportData leaves the speed unchanged.
                if (NewBody.SupportFinder.SupportData != null)
                {
                    if (NewBody.SupportFinder.SupportData.Value.Entity != null && NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                    {
                        Raft raft = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                        Robot robot = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Robot;
                        if (!((raft != null && raft.IsActive()) || (robot != null && robot._aditionalLinearSpeed != Vector3.Zero)))
                            AditionalLinearSpeed = Vector3.Zero;
                    }
                    else
                        AditionalLinearSpeed = Vector3.Zero;
                }

                pressedagain = false;


            }

            if (this._weapon != null)
                _weapon.UpdateByOwner(this, gameTime);

            // A shot fires only when Attacking and justpressedShoot are both set.
            if (this.Attacking && this.justpressedShoot)
                this.shoot(false);

            // A camera Right vector with a Z component means the view looks along X, so the sprite
            // is constrained to the YZ plane; otherwise it uses XY.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
            {
                this.Sprite.enableYZConstraint();
            }
            else
            {
                this.Sprite.enableXYConstraint();
            }
            // _slidingsofar counts down in milliseconds. At 0 the controller is asked to stand,
            // and a successful CancelSlide stops the body.
            if (this.State == EnemyStates.Sliding)
            {
                _slidingsofar -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_slidingsofar <= 0)
                {
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    Vector3 vel = Vector3.Zero;
                    if (this.CancelSlide())
                    {
                        this.NewBody.Body.LinearVelocity = Vector3.Zero;
                        
                    }
                }
                
            }

            if (this.State == EnemyStates.Ladder)
            {
                this.Ladder();
            }

            
            // The airborne offset of -25 is switched back to -32.5, the value Init uses, in every
            // other state.
            if (state == EnemyStates.Jump)
                _sprite.CenterOffsetY = -25;
            else
                _sprite.CenterOffsetY = -32.5f;
        }

        /// <summary>
        /// Position is taken only from SpawnableParameters_Player; any other parameters type spawns
        /// at the origin.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "StarMan";
            _life = 28;
            Vector3 pos = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;
            _newbody = new CharacterController(pos, 18, 8, 4.5f, 1f, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;




            // TakeDamage multiplies hits by these values and rounds up. A 4-point TORNADOSHOT
            // gives ceil(1.0) = 1, and a 4-point PHARAOHSHOTL gives ceil(1.28) = 2. Unlisted
            // weapons use 1.
            this.damageChart.Add(damageID.LASERTRIDENT, 2);
            this.damageChart.Add(damageID.MEGABUSTER, 2);
            this.damageChart.Add(damageID.PHARAOHSHOTS, 1);
            this.damageChart.Add(damageID.PHARAOHSHOTM, (0.5f));
            this.damageChart.Add(damageID.PHARAOHSHOTL, (0.32f));
            this.damageChart.Add(damageID.QUICKBOOMERANG, 1);
            this.damageChart.Add(damageID.SEARCHSNAKE, 1);
            this.damageChart.Add(damageID.SHADOWBLADE, 1);
            this.damageChart.Add(damageID.STARCRASH, 1);
            this.damageChart.Add(damageID.TIMEBUSTER, 1);
            this.damageChart.Add(damageID.TORNADOSHOT, (0.25f));

            

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -32.5f;
            _sprite.TextureResizeFactor = 300f / 1000;
            EntityTag e = new EntityTag();
            e.Owner = this;
            e.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = e;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _newbody.Body.Position = pos;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // Keeps the body on the plane through its spawn point with normal +Z, so it cannot
            // drift in depth.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position,  new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            this.SetAxis(Orientation.HORIZONTAL);

            // Starting in Teleport makes Update wait for ground contact and then materialize.
            this.State = EnemyStates.Teleport;
            // One dictionary is reused for all three CreateTextures calls, with its two entries
            // overwritten between the calls.
            Dictionary<Color, Color> pallete = new Dictionary<Color, Color>();
            pallete.Add(new Color(0, 112, 236), new Color(191, 0, 191));
            pallete.Add(new Color(56, 188, 255), new Color(255, 199, 255));
            _sprite.CreateTextures(pallete);
            pallete[new Color(0, 112, 236)] = new Color(0, 100, 0);
            pallete[new Color(56, 188, 255)] = new Color(255, 255, 255);
            _sprite.CreateTextures(pallete);
            pallete[new Color(0, 112, 236)] = new Color (255,119,183);
            pallete[new Color(56, 188, 255)] = new Color(255, 199, 255);
            _sprite.CreateTextures(pallete);

            // A single weapon, capped at 2 shots and with ammo consumption 0.
            this._weapons.Add(new StarCrashBuster(false));

            this.Weapon = _weapons[0];
            _weapons[0].setMaxShots(2);
            _weapons[0].AmmoConsumption = 0;


            //Kill every metall.
            MM25DGame.Instance.Components.Add(this);
            // The metalls are collected first, so KillNoPowerUp is never called inside the foreach
            // over Components.
            ArrayList arr = new ArrayList();
            foreach (GameComponent i in MM25DGame.Instance.Components)
            {
                if (i is SpaceMetall == true)
                    arr.Add(i);
            }
            while (arr.Count > 0)
            {
                (arr[0] as Robot).KillNoPowerUp();
                arr.RemoveAt(0);
            }
            // Opts the sprite, the body and this object out of time stop and time slow.
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
            this.AffectedByTimeSlow = false;


        }

        /// <summary>
        /// Stays true while every hit taken comes from MEGABUSTER or PROTOBUSTER. The first hit
        /// from any other weapon clears it, and nothing sets it back.
        /// </summary>
        bool justbuster = true;
        /// <summary>
        /// Returns -1 when the hit is ignored, and otherwise the remaining life. A hit is ignored
        /// while materializing, while a fade pop-up is on top, or while still invincible. Each
        /// accepted hit restarts the invincibility window.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp == true)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1f;

            if (_invSoFar > 0)
                return -1;
            float multiplier = damageChart.ContainsKey(did) == true ? damageChart[did] : 1;
            // Rounding up means any positive hit costs at least 1. A 1-point TORNADOSHOT gives
            // ceil(0.25) = 1, and a 3-point MEGABUSTER gives 6.
            int damageTaken = (int)Math.Ceiling(((double)damage*multiplier));
            // The range [0, _life] keeps life from going below 0 or rising.
            this._life = MathHelper.Clamp(_life - (damageTaken), 0, _life);

            this._invSoFar = _invTime;
            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER) justbuster = false;
            // A hit the character survives creates the hurt effect that Update keeps on the body.
            // A fatal hit records the achievement flags in slot 6 and shows each notification once
            // Globals reports it complete.
            if (this._life > 0)
            {
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation(), 0);
                AudioPlayer.PlaySfx("player_hurt");
            }

            else
            {
                if (!Globals.busteronly[6]) Globals.busteronly[6] = justbuster;
                if (Globals.BusterOnly()) AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);

                if (!Globals.oneshotman[6]) Globals.oneshotman[6] = true;
                if (Globals.OneShotMan()) AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
            }

            return this._life;
        }

        /// <summary>
        /// Update calls this as soon as _life is 0 or below; it leaves an explosion and a sound at
        /// the body's position, then removes the object.
        /// </summary>
        public override void Kill()
        {
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation(), 0);
            AudioPlayer.PlaySfx("player_die");
            base.Remove();

        }





    }
}
