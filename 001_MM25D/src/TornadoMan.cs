/*
 * Drives a character that reuses ProtoMan's player logic but sits in the enemy collision group.
 * Init builds the physics body, sprite, palette sets and buster weapon, then registers the object
 * as a game component, so Update runs each frame while SolveInput is fed player-style input. The
 * shared state field steers both methods through a teleport-in sequence, normal ground and jump
 * handling, and a teleport-out that ends the level. A floating flag is set at the top of a jump
 * and cleared on Idle or a new jump press; while it is set, gravity is switched off so the
 * character hovers. TakeDamage scales hits through a per-weapon damage chart, honours an
 * invulnerability window and, on the killing blow, updates the achievement tracking slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables;

namespace MM25D
{
    public class TornadoMan : ProtoMan
    {
        #region declarations

        /// <summary>
        /// Extra downward pull applied only while falling, not floating and not teleporting, on top
        /// of AdditionalGravity.
        /// </summary>
        Vector3 AdditionalGravity2;
        /// <summary>
        /// True while hovering at a jump apex; while set, Update subtracts neither extra gravity
        /// vector.
        /// </summary>
        bool floating;

        /// <summary>
        /// Most recent hurt effect; Update keeps its first sprite on the body position so the
        /// effect follows the character.
        /// </summary>
        ExplosionEffect e;
        /// <summary>
        /// Stays true only while every hit taken came from MEGABUSTER or PROTOBUSTER; copied into
        /// the buster-only achievement slot on death.
        /// </summary>
        bool justbuster = true;
        #endregion

        /// <summary>
        /// Sets contact damage, movement tuning and the recoloured energy bar; the life set here is
        /// overwritten with 28 by Init.
        /// </summary>
        public TornadoMan()
        {
            damageID = damageID.TORNADOMAN;
            damageVal = (float)6f;
            _invTime = 500f;

            AdditionalGravity = new Vector3(0, 6.5f, 0);
            AdditionalGravity2 = new Vector3(0, 20f, 0);
            JumpSpeed = 170f;
            PreWalkSpeed = 0f;
            _life = 1f;
            _invTime = 500f;

            _shootTimeShotPressed = 1000.0f;

            _shootTimeAirAnim = 1000.0f;

            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            // Maps the energy bar element's red pixels to green and its white pixels to an orange
            // tone before it is stored.
            Dictionary<Color, Color> healthBarColors = new Dictionary<Color, Color>();
            healthBarColors.Add(new Color(255, 0, 0), new Color(0, 168, 0));
            healthBarColors.Add(new Color(255, 255, 255), new Color(244, 188, 56));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, healthBarColors);
        }

        /// <summary>
        /// Order matters here: the teleport and teleport-out branches return early, so gravity,
        /// blinking and hurt-effect tracking above them still run in those states, while landing,
        /// shooting, sliding and apex detection below do not.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            
            _weapon.UpdateByOwner(this, gameTime);
            
            MakeDamage();

            // Death is checked before anything else moves the body, so Kill runs as soon as life
            // reaches zero and the rest of the frame is skipped.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            // While not floating, each frame takes AdditionalGravity (6.5) off the vertical
            // velocity; a normal falling frame also loses AdditionalGravity2 (20), for 26.5 in
            // total.
            if (!floating)
                NewBody.Body.LinearVelocity -= AdditionalGravity;

            if (NewBody.Body.LinearVelocity.Y < 0 && !floating && state != EnemyStates.Teleport)
                NewBody.Body.LinearVelocity -= AdditionalGravity2;

            // Leaving the ground from idle, sliding or jumping forces Jump, except while crouched.
            if (state == EnemyStates.Idle || state == EnemyStates.Sliding || state == EnemyStates.Jump)
            {
                if (!IsOnGround() && _newbody.StanceManager.CurrentStance != Stance.Crouching)
                {
                    state = EnemyStates.Jump;
                }
            }

            // Sprite set follows the current weapon's SpriteSetID, falling back to set 0 when
            // there is no weapon.
            if (_weapon != null)
                _sprite.CurrentSet = _weapon.SpriteSetID;
            else
                _sprite.CurrentSet = 0;

            // Invulnerability countdown in milliseconds; toggling toDraw every frame makes the
            // sprite blink, and visibility is forced back on when the timer runs out so it never
            // ends hidden.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;

                if (_invSoFar <= 0)
                    Sprite.toDraw = true;
                else
                    Sprite.toDraw = !Sprite.toDraw;
            }

            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            // Teleport-in: while still dropping, nothing below runs; the first ground contact
            // switches to TeleportL, which holds until the sprite's elapsed time passes 3, when
            // the materialize sound plays and control returns as Idle.
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround())
                return;

            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
            {
                state = EnemyStates.TeleportL;
                return;
            }
            else if (state == EnemyStates.TeleportL &&_sprite.GetAnimSequence().Equals(""))
            {
                AudioPlayer.PlaySfx("player_materialize");
            }
            else if (state == EnemyStates.TeleportL && _sprite.TotalElapsed() > 3)
            {
                AudioPlayer.PlaySfx("player_materialize");
                state = EnemyStates.Idle;
            }


            // Teleport-out begins in TeleportOutStart and switches to TeleportOut when the sprite
            // reaches frame 2.
            if (state == EnemyStates.TeleportOutStart && _sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                state = EnemyStates.TeleportOut;
            }

            // Once offscreen, and only with a StageScreen on top, the end-of-level fade is pushed
            // a single time, guarded by finishedlevel; frames that get past that check drop
            // broad-phase collision and launch the body upward at 200 so it leaves through any
            // geometry.
            if (state == EnemyStates.TeleportOut)
            {
                if (!_sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                        return;

                    FadeToBlackPopUp pu = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(pu, null);

                    finishedlevel = true;
                    
                }
                
                _newbody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                _newbody.Body.LinearVelocity = new Vector3(0, 200, 0);
                
                return;
            }

            if (state == EnemyStates.TeleportL)
                return;

            // Any airborne state other than Nothing is folded into Jump.
            if (!_newbody.isTouchingGround() && state != EnemyStates.Nothing && state != EnemyStates.Jump)
            {
                state = EnemyStates.Jump;
            }

            // Landing resets the shot timer, plays Land followed by Idle unless a jump or an
            // attack is in progress, and clears pressedagain.
            if (state == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0;
                state = EnemyStates.Idle;
                if (!_newbody.tryToJump && !Attacking)
                {
                    _sprite.setAnimationSequence("Land", false, 0, 0f, -1, true);
                    _sprite.setNextAnimationSequence("Idle");
                }
                // Inherited platform speed is kept while standing on an active Raft or on a Robot
                // with non-zero added speed; on any other support, including one without an
                // EntityTag, it is reset to zero.
                if (NewBody.SupportFinder.SupportData != null)
                {
                    if (NewBody.SupportFinder.SupportData.Value.Entity != null && NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                    {
                        Raft r = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                        Robot rb = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Robot;
                        if ((r != null && r.IsActive()) || (rb != null && rb._aditionalLinearSpeed!=Vector3.Zero))
                        {
                        }
                        else
                        {
                            AditionalLinearSpeed = Vector3.Zero;
                        }
                    }
                    else
                        AditionalLinearSpeed = Vector3.Zero;
                }
                pressedagain = false;
            }

            if (_weapon != null)
                _weapon.UpdateByOwner(this, gameTime);

            // While an attack is running and justpressedShoot is still set, shoot(false) fires
            // again.
            if (Attacking && justpressedShoot)
            {
                shoot(false);
            }

            // Attack time counts down in milliseconds; Attacking ends when it reaches zero or the
            // sprite has no animation sequence.
            if (Attacking)
            {
                _shootTimeSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_shootTimeSoFar <= 0 || _sprite.GetAnimSequence() == null)
                {
                    Attacking = false;
                }
            }
            
            // When the camera's right vector for this object has any Z component the sprite is
            // constrained to YZ, otherwise to XY.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
                Sprite.enableYZConstraint();
            else
                Sprite.enableXYConstraint();

            // When the slide timer runs out the stance is set back to standing; velocity is zeroed
            // only if CancelSlide reports success.
            if (state == EnemyStates.Sliding) //if player is sliding
            {
                _slidingsofar -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_slidingsofar <= 0) //if timer of slide is up
                {
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    if (CancelSlide())
                        _newbody.Body.LinearVelocity = Vector3.Zero;
                    
                }
            }

            // Apex detection: vertical velocity going from positive last frame to zero or below
            // this frame, while in Jump, starts floating by turning off engine gravity and zeroing
            // vertical speed. For example 12 then -3 triggers it, but 0 then -3 does not, so
            // walking off a ledge never floats.
            if (_previousLinearVelocity.Y > 0 && NewBody.Body.LinearVelocity.Y <= 0 && state == EnemyStates.Jump)
            {
                floating = true;
                NewBody.Body.IsAffectedByGravity = false;
                NewBody.Body.LinearVelocity = new Vector3(NewBody.Body.LinearVelocity.X, 0, NewBody.Body.LinearVelocity.Z);
            }
            
            // Stored after the apex check so the next frame compares against this frame's
            // velocity.
            _previousLinearVelocity = NewBody.Body.LinearVelocity;

            // Reaching Idle is the only place in Update that clears floating.
            if (state == EnemyStates.Idle)
                floating = false;
        }

        public bool Floating
        {
            get { return floating; }
        }

        /// <summary>
        /// Initializes the player.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            

            Parameters = parameters;
            _className = "TornadoMan";
            // Overrides the constructor's life of 1.
            _life = 28;

            Vector3 pos = Vector3.Zero;

            // Spawn position comes only from SpawnableParameters_Player; any other parameter type
            // spawns at the origin.
            if(parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;

            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1f, 40f, CollisionDefinitions.CollisionGroups.NCEnemies, this); //creates the physics body of the enemy
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody); //adds the body to the simulation

            // Multipliers applied to incoming damage in TakeDamage; unlisted weapons use 1, so
            // QUICKBOOMERANG triples a hit while TORNADOSHOT quarters it.
            damageChart.Add(damageID.QUICKBOOMERANG, 3);
            damageChart.Add(damageID.LASERTRIDENT, .5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, .32f);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.TORNADOSHOT, .25f);


            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = .3f;


            // The tag lets collision code get from the physics body back to this object, typed as
            // PlayerRobot.
            EntityTag t = new EntityTag(); //creates a tag for the body
            t.Owner = this; //tells to the body which enemy does he belong
            t.Type = EntityTag.EntityType.PlayerRobot; //specifies the type of the enemy
            _newbody.Body.Tag = t; //assigns the tag to the body
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies; // the Collition Group of the enemy
            _newbody.Body.Position = pos; // position of ther player
            AffectedByTimeSlow = false;
            

            _sprite.AnimationSet = Globals.AnimationSets[_className]; // sets the animation to the sprite of the enemy



            // A PointOnPlaneJoint with normal (0,0,1) through the spawn point holds the body on
            // that plane, fixing its Z.
            popjZ = new PointOnPlaneJoint(
                _newbody.Body, null,
                _newbody.Body.Position,
                new Vector3(0, 0, 1),
                _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);


            // Starting in Teleport makes the first Update frames run the teleport-in sequence.
            State = EnemyStates.Teleport;

           

            //Creates all the palette swaps of the sprite and adds them to the animation set

            Dictionary<Color, Color> paletteSwapColors = new Dictionary<Color, Color>();
            // Each CreateTextures call adds one recoloured texture set from the same two source
            // colours, so three palette variants are built in order; the dictionary is reused and
            // only its values change between calls.
            paletteSwapColors.Add(new Color(0, 112, 236), new Color(191, 0, 191)); // bodyFirst
            paletteSwapColors.Add(new Color(56, 188, 255), new Color(255, 199, 255)); // bodysecond
            
            _sprite.CreateTextures(paletteSwapColors);
            
            paletteSwapColors[new Color(0, 112, 236)] = new Color(0, 100, 0);
            paletteSwapColors[new Color(56, 188, 255)] = new Color(255,255,255);

            _sprite.CreateTextures(paletteSwapColors);

            

            paletteSwapColors[new Color(0, 112, 236)] = new Color(255, 119, 183);
            paletteSwapColors[new Color(56, 188, 255)] = new Color(255, 199, 255);


            _sprite.CreateTextures(paletteSwapColors);
            
            // The only weapon is a TornadoBuster capped at 2 shots through setMaxShots and costing
            // no ammo.
            _weapons.Add(new TornadoBuster(false));
            Weapon = _weapons[0];
            _weapons[0].setMaxShots(2);
            _weapons[0].AmmoConsumption = 0;

            // Exempts the character from time stop, time slow and the time-manipulation sprite
            // effect.
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
            AffectedByTimeSlow = false;

            // Registers with the game's components so Update is called each frame.
            MM25DGame.Instance.Components.Add(this);
        }
        /// <summary>
        /// Takes the damage from an proyectile.
        /// Or other source of damage.
        /// Depending of the damage id makes some 
        /// proyectiles that damage the player more.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            // Returns -1 without changing life while teleporting in, while a fade popup is on top
            // of the screen stack, or while the invulnerability timer runs.
            if (state == EnemyStates.Teleport || state==EnemyStates.TeleportL)
                return -1;

            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1f;

            
            if (_invSoFar > 0)return -1;
            
            // Damage is scaled by the chart factor and rounded up: a hit of 6 from TORNADOSHOT
            // gives ceil(6 × 0.25) = 2, and a hit of 2 from QUICKBOOMERANG gives 6.
            float actualdamage = damageChart.ContainsKey(did) ? damageChart[did] : 1;
           
            int actualdamage2 = (int)Math.Ceiling((damage) * actualdamage);
            
            // Clamping to the current life keeps the result between zero and the old value, so
            // negative damage never raises life.
            _life = MathHelper.Clamp(_life - actualdamage2, 0, _life);
            
            

            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
                justbuster = false;

            // Every accepted hit, lethal or not, restarts the invulnerability window of _invTime
            // milliseconds.
            _invSoFar = _invTime;
            if (_life > 0)
            {
                
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation(), 0);
                AudioPlayer.PlaySfx("player_hurt");
            }
            else
            {
                // On the killing blow, buster-only slot 4 takes justbuster unless it is already
                // true, one-shot slot 4 is set true, and each achievement notification is shown
                // when its Globals check passes.
                if (!Globals.busteronly[4])
                    Globals.busteronly[4] = justbuster;

                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);

                if (!Globals.oneshotman[4])
                    Globals.oneshotman[4] = true;

                if (Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);

            }
            return _life;
        }

        /// <summary>
        /// Kills the player.
        /// </summary>
        public override void Kill()
        {

            // Explosion and sound use the sprite body's position before base.Remove is called.
            new ExplosionEffect(_sprite.Body.Position,ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation(),0f);
            AudioPlayer.PlaySfx("player_die");

            base.Remove();
        }
        
        /// <summary>
        /// Solves all the input of the player
        /// Moves the player to the left, right
        /// Jumps etc
        /// </summary>
        public override void SolveInput(PlayerInput pinput)
        {
            // Directional flags and dir are cleared at the start of every call, so they reflect
            // only this call's input; dir uses 1 for left, 2 for right, 3 for up, 4 for down and 0
            // for none.
            playerinput = pinput;

            
            dir = 0;
            up = left = right = down = false;
            Sprite.Animate = true;

            // Input is ignored entirely before and during teleport-in.
            if (state == EnemyStates.Nothing || state == EnemyStates.PreTeleport || state == EnemyStates.Teleport)
                return;


            // Holding jump jumps again while _elapsedJumpTimer is positive; otherwise, in Jump, it
            // turns engine gravity back on while floating stays set. Releasing restores gravity
            // and cancels the jump.
            switch (pinput.Jump)
            {
                case ButtonStatePlus.Pressed:
                    {
                        if (state == EnemyStates.Jump && _elapsedJumpTimer > 0)
                        {
                            Jump();
                        }

                        else if (state == EnemyStates.Jump)
                        {
                            _newbody.Body.IsAffectedByGravity = true;
                        }

                        break;
                    }
                case ButtonStatePlus.JustPressed:
                    // The inner if has no braces, so the else-if binds to it: when jumping is
                    // allowed, a grounded press that is not floating starts a jump and, if Jump
                    // succeeds, the hold timer, while a press during a float ends the float and
                    // restores gravity.
                    if(state!=EnemyStates.Ladder && TornadoPlatCanJump())
                    if (NewBody.isTouchingGround() && !floating)
                    {
                        if (Jump())
                            _elapsedJumpTimer = _jumpTimer;
                    }
                    else if (floating)
                    {
                        floating = false;
                        _newbody.Body.IsAffectedByGravity = true;
                    }
                    break;
                case ButtonStatePlus.JustReleased:
                    _newbody.Body.IsAffectedByGravity = true;
                    CancelJump();
                    break;
            }
            
            // Up sets dir 3 when on a ladder, which also climbs, or when no ceiling is hit.
            if (pinput.Up == ButtonStatePlus.Pressed)
            {

                up = true;
                if (_newbody.onLadder)
                {
                    dir = 3;
                    Ladder();
                }
                if (!_newbody.hitCeiling())
                {
                    dir = 3;
                }
            }

            // Down on or atop a ladder climbs down, unless up already set dir 3, in which case the
            // two cancel to 0; off a ladder it just sets dir 4.
            if (pinput.Down == ButtonStatePlus.Pressed)
            {

                down = true;
                if (_newbody.onLadder || _newbody.SupportFinder.OnTopLadder())
                {
                    if (dir != 3)
                    {
                        dir = 4;
                    }
                    else
                    {
                        dir = 0;
                    }
                    Ladder();
                }
                else
                {
                    dir = 4;
                }
            }

            // Horizontal input is ignored on a tornado platform. With a PharaohShotBuster in its
            // StandShoot2 animation, the weapon's SolveInput is asked first, and any answer other
            // than Nothing suppresses the move.
            if (pinput.Left != ButtonStatePlus.Released && state!=EnemyStates.TornadoPlatform)
            {
                if (_weapon is PharaohShotBuster && _sprite.GetAnimSequence().Equals("StandShoot2"))
                {
                    if (_weapon is BassBuster || _weapon.SolveInput(pinput) != EnemyStates.Nothing)
                    {
                        
                    }
                    else
                    {
                        left = true;
                        lastDirWasLeft = true;
                        if (dir != 3 && dir != 4)
                        {
                            dir = 1;
                        }
                    }
                }
                else
                {
                    left = true;
                    lastDirWasLeft = true;
                    if (dir != 3 && dir != 4)
                    {
                        dir = 1;
                    }
                }
            }

            if (pinput.Right != ButtonStatePlus.Released && state != EnemyStates.TornadoPlatform)
            {
                if (_weapon is PharaohShotBuster && _sprite.GetAnimSequence().Equals("StandShoot2"))
                {
                    if (_weapon is BassBuster || _weapon.SolveInput(pinput) != EnemyStates.Nothing)
                    {

                    }
                    else
                    {
                        lastDirWasLeft = false;
                        right = true;
                        // Right never overrides left or a vertical direction, so with left and
                        // right both held dir stays 1.
                        if (dir != 1)
                        {
                            if (dir != 3 && dir != 4)
                            {
                                dir = 2;
                            }
                            else if (dir != 3 && dir != 4)
                            {
                                dir = 0;
                            }
                        }
                    }
                }
                else
                {
                    lastDirWasLeft = false;
                    right = true;
                    if (dir != 1)
                    {
                        if (dir != 3 && dir != 4)
                        {
                            dir = 2;
                        }
                        else if (dir != 3 && dir != 4)
                        {
                            dir = 0;
                        }
                    }
                }
            }
            
            // A fresh down press while in Ladder state and touching ground forces a downward
            // ladder step.
            if (pinput.Down == ButtonStatePlus.JustPressed && _newbody.isTouchingGround() && state == EnemyStates.Ladder)
            {
                dir = 4;
                Ladder();
            }

            // Movement is applied only after every direction input has been resolved.
            move(dir);


            if (_weapon != null)
                weap = _weapon.SolveInput(pinput);

            // Shooting starts on a fresh press or while the weapon reports KeepAttacking, except
            // on a tornado platform; otherwise _shotpressed just mirrors whether the button is
            // held.
            if (pinput.Shoot == ButtonStatePlus.JustPressed || weap==EnemyStates.KeepAttacking)
            {
                if (state != EnemyStates.TornadoPlatform)
                {
                    _shotpressed = true;
                    justpressedShoot = true;
                    shoot(true);
                }
            }
            else
            {
                
                justpressedShoot = false;
                if (pinput.Shoot == ButtonStatePlus.Pressed)
                {
                    _shotpressed = true;
                    
                }
                else
                {
                    _shotpressed = false;
                }
            }

            if (state == EnemyStates.Nothing || Attacking)
            {
                if (pinput.Shoot == ButtonStatePlus.JustPressed && Attacking)
                {
                    shoot(true);
                }
            }
            
        }
    }
}
