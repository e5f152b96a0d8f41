/*
 * Runs a water-themed boss as a per-frame state machine on top of ProtoMan. Update first applies
 * contact damage to players and checks for death. It then moves through a teleport-in, a hover at
 * floor height, a rising song that spawns fish waves, a hover up high, a laser chase toward the
 * closest player, a dive to the ground and a climb back into singing. The private flags _hovering,
 * _singing, _chasing, _goDown and _goingToIdle pick which blocks of Update run, and the Start/End
 * helpers are the only code that flips them. Every height threshold depends on single-player mode
 * and on whether the stage name contains "Wily4".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    /// <summary>
    /// Boss enemy whose body moves by directly set positions and velocities, since Init turns
    /// gravity off for its body.
    /// </summary>
    public class SplashWoman : ProtoMan
    {
        /// <summary>
        /// True until the first song begins, so the first hover waits INITIALIDLETIME (1000 ms)
        /// instead of IDLETIME (500 ms).
        /// </summary>
        bool starting = true;
        /// <summary>
        /// Set once in the constructor; it picks which column of the height thresholds applies.
        /// </summary>
        bool sp = true;

        /// <summary>
        /// Separate sprite that follows the boss and is drawn only while singing.
        /// </summary>
        SpriteObject musicNote;
        /// <summary>
        /// Milliseconds between StartSinging and the first fish wave, counted in _elapsedFirstWave
        /// while ShootingFirstWave is set.
        /// </summary>
        float DELAYFIRSTWAVE = 500f;
        bool ShootingFirstWave = false;
        float _elapsedFirstWave;

        /// <summary>
        /// At most one of _hovering, _singing, _goDown and _goingToIdle is set through the
        /// Start/End helpers, but _hovering stays set while _chasing runs, so the hover bob
        /// continues during the chase.
        /// </summary>
        bool _hovering;
        bool _singing;
        bool _chasing;
        bool _goDown;
        bool _goingToIdle;

        /// <summary>
        /// chasingRight is the direction the boss is actually moving in; wantsToChaseRight is where
        /// the closest player is. A mismatch makes the chase code slow down before it turns around.
        /// </summary>
        bool chasingRight = true;
        bool wantsToChaseRight = true;
        Vector3 chasingDir;
        /// <summary>
        /// Milliseconds over which the chase speed ramps between 0 and HORIZONTALATTACKINGSPEED.
        /// </summary>
        float CHASINGUPDATETIMER = 200f;
        float SLOWINGTIME = 300f;
        float ACCELERATINGTIME = 1000f;
        float _elapsedUpdatechasingtime = 0f;
        float _elapsedSlowingTime = 0f;
        float _elapsedAcceleratingTime = 0f;
        /// <summary>
        /// PAUSETIME is the wait before diving; PAUSETIMEAFTERATTACK is the wait on the ground
        /// before climbing again.
        /// </summary>
        float PAUSETIME = 200;
        float PAUSETIMEAFTERATTACK = 25;
        float _elapsedPauseTime = 0f;
        bool onPause = false;

        float INITIALIDLETIME = 1000f;
        float IDLETIME = 500f;
        float _elapsedIdleTime = 0f;
        float _elapsedShootingtime = 0f;
        /// <summary>
        /// Raycast distance used while singing; when a wall is this close, the boss brakes and
        /// turns.
        /// </summary>
        int DISTANCETOWALL = 38;

        float SHOOTINGTIMER = 400f;
        int _lasersShot = 0;

        /// <summary>
        /// Added straight to the Y position each update, so the climb rate depends on frame rate
        /// rather than on elapsed time.
        /// </summary>
        float UPSINGINGSPEED = 0.27f;
        float HORIZONTALSINGINGSPEED = 190f;
        float HORIZONTALATTACKINGSPEED = 110f;
        float HOVERMULTIPLIERWHILEATTACKING = 6f;
        float GOINGDOWNSPEED = 180f;

        /// <summary>
        /// Hover bob angle in degrees, advanced 2 per update; _startHoveringPos is the centre line
        /// that the bob oscillates around.
        /// </summary>
        float _hoverAngle = 0;
        Vector3 _startHoveringPos;

        /// <summary>
        /// Index of the next fish wave within one song, from 0 to 2; at 3, SummonFishes spawns
        /// nothing.
        /// </summary>
        int _summonedFishes = 0;
        /// <summary>
        /// Stays true only while every hit taken came from a buster weapon; it feeds the
        /// buster-only achievement on death.
        /// </summary>
        bool justbuster = true;

        /// <summary>
        /// Hurt explosion from the last non-fatal hit; Update keeps moving it onto the boss.
        /// </summary>
        ExplosionEffect e;

        /// <summary>
        /// Setting Jump is turned into Idle, because this boss never jumps. Writes to the lowercase
        /// state field skip this animation logic.
        /// </summary>
        public override EnemyStates State { 
            get { return state; }
            set {
                if (value == EnemyStates.Jump)
                    value = EnemyStates.Idle;
                state = value;
                switch (this.State) {
                    case EnemyStates.Hurt:
                        _sprite.setAnimationSequence("Hurt", false);
                        break;
                    case EnemyStates.Idle:
                        // Entering Idle always restarts the hover from the current position unless
                        // a hover is already running.
                        if (!_hovering)
                            StartHover();
                        if (!Attacking){
                            _sprite.setAnimationSequence("LowerTrident", false);
                            _sprite.setNextAnimationSequence("Idle");
                        }
                        break;
                    case EnemyStates.TeleportOutStart:
                    case EnemyStates.TeleportL:
                        _sprite.setAnimationSequence("Materialize", false, 0, 0f, -1, false);
                        break;
                    case EnemyStates.Teleport:
                        _sprite.setAnimationSequence("Teleport", false);
                        break;
                    case EnemyStates.TeleportOut:
                        _sprite.setAnimationSequence("Teleport", false);
                        break;
                }
            } 
        }

        /// <summary>
        /// Sets fixed combat values and builds the music note sprite. It also loads the health bar
        /// texture and recolours two palette entries for this boss.
        /// </summary>
        public SplashWoman()
        {
            // Set once here, so a mode change after construction does not change the boss's height
            // thresholds.
            sp = MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER;
            damageID = damageID.SPLASHWOMAN;
            damageVal = 4f;
            musicNote = new SpriteObject(new Sphere(Vector3.Zero, 10));
            musicNote.CenterOffsetY = -0;
            musicNote.TextureResizeFactor = .3f;
            musicNote.toDraw = false;
            musicNote.AnimationSet = Globals.AnimationSets["Music Notes"];
            musicNote.setAnimationSequence("MusicNote", false);
            _invTime = 500;
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            JumpSpeed = 150;
            PreWalkSpeed = 48;
            _shootTimeAnim = 950;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            _life = 1;
            _walkingSpeed = 45;
            _invTime = 500;

            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> palleteDictionary1 = new Dictionary<Color, Color>();
            palleteDictionary1.Add(new Color(255, 0, 0), new Color(4, 104, 236));
            palleteDictionary1.Add(new Color(255, 255, 255), new Color(156, 255, 248));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, palleteDictionary1);
        }

        /// <summary>
        /// Each call runs the blocks below in fixed order. Contact damage and death come first,
        /// then teleport handling, which can return early. Then hover, singing, dive, climb and
        /// chase each run only if their flag is set, and the music note is placed last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            #region PlayerDamage
            // Contact damage: only collision pairs with a Player-group entry count, and the entry
            // that is not this body is treated as the other entity.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _newbody.Body.CollisionInformation.Pairs)
            {
                if (!(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    && !(pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)))
                    continue;

                Collidable col = ((pair.BroadPhaseOverlap.EntryA == _newbody.Body.CollisionInformation) ?
                    pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;

                EntityCollidable ent = ((pair.BroadPhaseOverlap.EntryA == _newbody.Body.CollisionInformation) ?
                    pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;


                // Matches the touching entity to a player by comparing body tags, and deals a
                // fixed 6 damage to each player that matches.
                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(ent.Entity.Tag))
                    {
                        MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.SNAKEMAN,6);
                    }
                }
            }
             #endregion
            // Death is checked before any movement, so a boss at 0 life does nothing else in the
            // frame Kill runs.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            if (ShootingFirstWave)
            {
                _elapsedFirstWave += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedFirstWave >= DELAYFIRSTWAVE)
                {
                    SummonFishes();
                    ShootingFirstWave = false;
                }
            }

            // While invulnerable, visibility toggles every update to blink, and is forced back on
            // once the timer ends.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                {
                    Sprite.toDraw = true;
                }
                else
                {
                    Sprite.toDraw = !Sprite.toDraw;
                }
            }
            // Cycle Explosion Position 
            if (e != null)
            {
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            }

            #region State::Teleport

            // During the teleport-in the body falls at the speed set in Init; nothing else runs
            // until it reaches the floor threshold (810, or 720 outside single-player, or -1155 on
            // Wily4).
            if (state == EnemyStates.Teleport)
            {
                if (NewBody.Body.Position.Y > (sp ? StageScreen.Instance.GetStageName().Contains("Wily4")? -1155 : 810: (StageScreen.Instance.GetStageName().Contains("Wily4")) ? -1155 : 720))
                {
                    return;
                }
            }
            if (state == EnemyStates.Teleport)
            {
                // On reaching the floor it snaps exactly to the threshold and stops, so the later
                // hover and sing checks, which compare with that same value, see it as at floor
                // height.
                if (NewBody.Body.Position.Y <= (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 810 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 720))
                {
                    State = EnemyStates.TeleportL;
                    NewBody.Body.Position = new Vector3(NewBody.Body.Position.X, (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 810 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 720), NewBody.Body.Position.Z);
                    NewBody.Body.LinearVelocity = Vector3.Zero;
                    return;
                }
            }
            // An empty animation name marks the first update after TeleportL set the Materialize
            // animation, which is when the sound plays.
            if (state == EnemyStates.TeleportL && Sprite.GetAnimSequence().Equals(""))
            {
                AudioPlayer.PlaySfx("player_materialize");
            }
            else if (state == EnemyStates.TeleportL && Sprite.TotalElapsed() > 1.5)
            {
                // Writing to the field skips the Idle animation from the State setter and starts
                // the hover directly once 1.5 of sprite time has passed.
                state = EnemyStates.Idle;
                StartHover();
            }
            // The exit sound is timed to frame 2 of the teleport-out animation.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2f)
            {
                AudioPlayer.PlaySfx("player_materialize");
                State = EnemyStates.TeleportOut;
            }
            if (state == EnemyStates.TeleportOut)
            {
                // The end-of-level fade is added only once, guarded by finishedlevel, and only
                // while a StageScreen is on top, so no popup stacks on another one.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                        return;
                    FadeToBlackPopUp stagesplash = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(stagesplash, null);
                    finishedlevel = true;
                }
                // NoSolver lets the rising body pass through geometry without being pushed back.
                _newbody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoSolver;
                _newbody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }
            if (state == EnemyStates.TeleportL)
            {
                return;
            }
            #endregion
            // Landing from a Jump clears the extra carried speed unless the support is an active
            // raft or a robot that is still moving.
            if (State == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0;
                State = EnemyStates.Idle;
                StartHover();

                if (NewBody.SupportFinder.SupportData != null && NewBody.SupportFinder.SupportData.Value.Entity != null)
                {
                    if (NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                    {
                        Raft r = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                        Robot b = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Robot;
                        if (!(r != null && r.IsActive() || b != null && b._aditionalLinearSpeed != Vector3.Zero))
                        {
                            AditionalLinearSpeed = Vector3.Zero;
                        }
                    }
                    else
                    {
                        AditionalLinearSpeed = Vector3.Zero;
                    }
                }
                else if (NewBody.SupportFinder.SupportData != null)
                {
                    AditionalLinearSpeed = Vector3.Zero;
                }

                this.pressedagain = false;
            }
            // Locks the sprite to the plane that the camera is looking at, chosen by whether the
            // camera's right vector has a Z component.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0f)
            {
                Sprite.enableYZConstraint();
            }
            else
            {
                Sprite.enableXYConstraint();
            }
            #region State::Singing
            if (_hovering)
            {
                _elapsedIdleTime += gameTime.ElapsedGameTime.Milliseconds;
                var pos = NewBody.Position;
                // Bob offset is sin(angle) times 6, so Y swings between 6 below and 6 above
                // _startHoveringPos; at 2 degrees per update a full swing takes 180 updates.
                pos.Y = _startHoveringPos.Y + (float)Math.Sin(MathHelper.ToRadians(_hoverAngle)) * HOVERMULTIPLIERWHILEATTACKING;
                NewBody.Position = pos;

                _hoverAngle = (_hoverAngle + 2) % 360;


                // When the idle wait ends, a boss above the high threshold (870, 780 or -1095)
                // starts a chase; a boss that began hovering at or below the floor threshold
                // starts singing instead.
                if (_elapsedIdleTime >= (starting ? INITIALIDLETIME : IDLETIME))
                {
                    _elapsedIdleTime = 0;
                    if (NewBody.Body.Position.Y > ((sp ? StageScreen.Instance.GetStageName().Contains("Wily4")? -1095: 870:
                        StageScreen.Instance.GetStageName().Contains("Wily4") ? -1095 : 780))  &&
                        !_chasing && !_goDown)
                    {
                        StartChasingSequence();
                    }
                    else if (_startHoveringPos.Y <= (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 810 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 720))
                    {
                        //Comienza a cantar
                        starting = false;
                        Sprite.cancelNextAnimationSequence();
                        StartSinging();

                        // Arms the delayed first fish wave; Update spawns it DELAYFIRSTWAVE ms
                        // later.
                        ShootingFirstWave = true;
                    }
                }
            }
            // Singing climbs 0.27 per update while moving sideways. MirrorHz true moves along the
            // camera's right vector, false along its negative, matching the side that HitWall
            // tests.
            if (_singing)
            {
                Vector3 newSpeed = NewBody.Position;
                newSpeed.Y += UPSINGINGSPEED;
                NewBody.Body.Position = newSpeed;
                if (Sprite.MirrorHz && !(HitWall(DISTANCETOWALL)))
                {
                    _elapsedAcceleratingTime += gameTime.ElapsedGameTime.Milliseconds;
                    // Speed ramps linearly over ACCELERATINGTIME; for example, 500 ms into the
                    // ramp with a camera right X of 1 gives 500/1000 × 190 = 95.
                    float speed = MathHelper.Lerp(0, (MM25DGame.Instance.Camera.Right(this).X * HORIZONTALSINGINGSPEED), MathHelper.Min(_elapsedAcceleratingTime / ACCELERATINGTIME, 1f));

                    _newbody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * new Vector3(speed, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                }
                else if (!(HitWall(DISTANCETOWALL)))
                {
                    _elapsedAcceleratingTime += gameTime.ElapsedGameTime.Milliseconds;
                    float speed = MathHelper.Lerp(0, (MM25DGame.Instance.Camera.Right(this).X * HORIZONTALSINGINGSPEED), MathHelper.Min(_elapsedAcceleratingTime / ACCELERATINGTIME, 1f));

                    _newbody.Body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * new Vector3(speed, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                }
                // Near a wall the ramp resets and speed eases from 190 to 0 over SLOWINGTIME;
                // after 300 ms the boss turns and spawns the next fish wave.
                if (HitWall(DISTANCETOWALL))
                {
                    _elapsedAcceleratingTime = 0;
                    _elapsedSlowingTime += gameTime.ElapsedGameTime.Milliseconds;
                    if (!Sprite.MirrorHz)
                    {
                        float speed = MathHelper.Lerp((MM25DGame.Instance.Camera.Right(this).X * HORIZONTALSINGINGSPEED), 0, _elapsedSlowingTime / SLOWINGTIME);
                        _newbody.Body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * new Vector3(speed, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                    }
                    else
                    {
                        float speed = MathHelper.Lerp((MM25DGame.Instance.Camera.Right(this).X * HORIZONTALSINGINGSPEED), 0, _elapsedSlowingTime / SLOWINGTIME);
                        _newbody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * new Vector3(speed, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                    }
                    // Each turn spawns a wave, but SummonFishes stops after three per song, so
                    // later turns add no fish.
                    if (_elapsedSlowingTime >= SLOWINGTIME)
                    {
                        Sprite.MirrorHz = !Sprite.MirrorHz;
                        SummonFishes();
                        _elapsedAcceleratingTime = 0;
                        _elapsedSlowingTime = 0;
                    }
                }
                // Above the top threshold (885, 795 or -1080) the song ends and a new hover starts
                // at that height, which leads to the chase branch in the hover check.
                if (NewBody.Body.Position.Y > (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1080 : 885 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1080 : 795))
                {
                    _elapsedAcceleratingTime = 0;
                    _elapsedSlowingTime = 0;
                    EndSinging();
                    StartHover();
                }
            }
            #endregion

            #region State::Shooting
            // Dive: the boss holds still for PAUSETIME, then moves down at GOINGDOWNSPEED until it
            // touches the ground.
            if (_goDown)
            {
                _elapsedPauseTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedPauseTime >= PAUSETIME)
                {
                    _newbody.Body.LinearVelocity = Vector3.Down * GOINGDOWNSPEED;
                }
                // The first ground contact after the pause resets the timer and plays the landing
                // animations. onPause stops this from repeating.
                if (IsOnGround() && _elapsedPauseTime > PAUSETIME && !onPause)
                {
                    _elapsedPauseTime = 0f;
                    onPause = true;
                    Sprite.setAnimationSequence("Chase", false, 0, 0f, -1, false);
                    Sprite.setNextAnimationSequence("BackToIdle");
                }
                // Since the timer was just reset, this fires only after PAUSETIMEAFTERATTACK ms on
                // the ground. It starts the climb back and clears the dive.
                if (_elapsedPauseTime >= PAUSETIMEAFTERATTACK && IsOnGround())
                {
                    _goingToIdle = true;
                    EndDown();
                }
            }

            // Climb back: rises 0.27 per update with a slight sideways drift of 10, facing the
            // same way as the sprite.
            if (_goingToIdle)
            {
                Vector3 newSpeed = NewBody.Position;
                newSpeed.Y += UPSINGINGSPEED;
                NewBody.Body.Position = newSpeed;
                if (Sprite.MirrorHz)
                {
                    _newbody.Body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * new Vector3(10, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                }
                else
                {
                    _newbody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * new Vector3(10, _newbody.Body.LinearVelocity.Y, _newbody.Body.LinearVelocity.Z);
                }
                // Once above the floor threshold it turns away from any wall within 90 units and
                // starts a new song, which closes the boss loop.
                if (NewBody.Body.Position.Y > (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 810 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 720))
                {
                    _goingToIdle = false;
                    if (HitWall(90))
                        _sprite.MirrorHz = !(_sprite.MirrorHz);
                    StartSinging();
                }
            }
            #endregion

            // Chase: fires a laser every SHOOTINGTIMER ms and follows the closest player
            // horizontally.
            if (_chasing)
            {
                _elapsedShootingtime += gameTime.ElapsedGameTime.Milliseconds;
                _elapsedUpdatechasingtime += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedShootingtime >= SHOOTINGTIMER)
                {
                    // The count rises before the check, so lasers fire on ticks 1 through 6 and
                    // the 7th tick (about 2800 ms in) starts the dive without firing.
                    _lasersShot += 1;
                    if (_lasersShot >= 7)
                    {
                        StartDown();
                        return;
                    }
                    // Subtracting instead of zeroing keeps the leftover time, so the shots stay on
                    // a steady 400 ms rhythm.
                    _elapsedShootingtime -= SHOOTINGTIMER;
                    Vector3 spawn = new Vector3(5, 6, 0);

                    LaserProjectile attack;
                    if (Sprite.MirrorHz)
                    {
                        spawn.X = -5;
                        attack = new LaserProjectile(NewBody.Position - (spawn), false, this);
                    }
                    else
                    {
                        attack = new LaserProjectile(NewBody.Position - (spawn), false, this);
                    }

                    attack.Shoot(NewBody.Position, Vector3.Down);
                }

                // The closest player's robot is cast to ProtoMan, and only its X position is
                // compared with the boss's.
                Robot r = (ClosestPlayer().Robot as ProtoMan);

                //Orientacion
                if (NewBody.Position.X - r.Sprite.Body.Position.X > 0)
                {
                    // The ramp timer resets only when the wanted direction actually changes; a
                    // player exactly level in X leaves the previous choice in place.
                    if (wantsToChaseRight)
                    {
                        _elapsedUpdatechasingtime = 0f;
                    }
                    wantsToChaseRight = false;
                }
                else if (NewBody.Position.X - r.Sprite.Body.Position.X < 0)
                {
                    if (!wantsToChaseRight)
                    {
                        _elapsedUpdatechasingtime = 0f;
                    }
                    wantsToChaseRight = true;
                }

                // Four cases: same direction ramps speed up to 110 over 200 ms; opposite direction
                // ramps it down from chasingDir.X toward 0 and flips chasingRight once it reaches
                // 0. Because the ratio can pass 1, the lerp can go below 0, which is what triggers
                // the flip.
                if (wantsToChaseRight && chasingRight)
                {
                    chasingDir = MM25DGame.Instance.Camera.Right(this) * HORIZONTALATTACKINGSPEED;
                    float speed = chasingDir.X;
                    // chasingDir.X is overwritten here, so the right-moving speed depends only on
                    // the timer; for example, 100 ms gives 100/200 × 110 = 55.
                    speed = MathHelper.Lerp(0, HORIZONTALATTACKINGSPEED, _elapsedUpdatechasingtime / CHASINGUPDATETIMER);
                    if (speed > HORIZONTALATTACKINGSPEED)
                    {
                        speed = HORIZONTALATTACKINGSPEED;
                    }
                    NewBody.Body.LinearVelocity = new Vector3(speed, chasingDir.Y, chasingDir.Z);
                }
                else if (!wantsToChaseRight && chasingRight)
                {
                    chasingDir = MM25DGame.Instance.Camera.Right(this) * HORIZONTALATTACKINGSPEED;
                    float speed = chasingDir.X;
                    speed = MathHelper.Lerp(speed, 0f, _elapsedUpdatechasingtime / CHASINGUPDATETIMER);
                    _newbody.Body.LinearVelocity = new Vector3(speed, chasingDir.Y, chasingDir.Z);
                    if (speed <= 0)
                    {
                        _elapsedUpdatechasingtime = 0f;
                        chasingRight = false;
                        Sprite.MirrorHz = false;
                    }
                }
                else if (wantsToChaseRight && !chasingRight)
                {
                    chasingDir = MM25DGame.Instance.Camera.Right(this) * HORIZONTALATTACKINGSPEED;
                    float speed = chasingDir.X;
                    speed = MathHelper.Lerp(speed, 0f, _elapsedUpdatechasingtime / CHASINGUPDATETIMER);
                    if (speed <= 0)
                    {
                        _elapsedUpdatechasingtime = 0f;
                        chasingRight = true;
                        Sprite.MirrorHz = true;
                    }
                    // While braking before a right turn, the body is still moving left, so the
                    // braking speed is negated.
                    speed *= -1f;
                    _newbody.Body.LinearVelocity = new Vector3(speed, chasingDir.Y, chasingDir.Z);
                }
                else if (!wantsToChaseRight && !chasingRight)
                {
                    chasingDir = MM25DGame.Instance.Camera.Right(this) * HORIZONTALATTACKINGSPEED;
                    float speed = chasingDir.X;
                    speed = MathHelper.Lerp(0, HORIZONTALATTACKINGSPEED, _elapsedUpdatechasingtime / CHASINGUPDATETIMER) * (-1);
                    if (speed < -HORIZONTALATTACKINGSPEED)
                    {
                        speed = -HORIZONTALATTACKINGSPEED;
                    }
                    _newbody.Body.LinearVelocity = new Vector3(speed, chasingDir.Y, chasingDir.Z);
                }
                // Within 7 units of a wall in the facing direction, horizontal and depth velocity
                // are zeroed, keeping only the vertical part.
                if (HitWall(7))
                {
                    _newbody.Body.LinearVelocity = new Vector3(0, chasingDir.Y, 0);
                }
            }

            //MusicNote
            musicNote.MirrorHz = _sprite.MirrorHz;
            // The note sits 10 units above the boss and 10 units out on its facing side: +X when
            // MirrorHz is set, −X when not.
            if (_sprite.MirrorHz)
            {
                musicNote.Body.Position = _newbody.Body.Position - new Vector3(-10, -10, 0);
            }
            else
            {
                musicNote.Body.Position = _newbody.Body.Position - new Vector3(10, -10, 0);
            }
        }
        #region PersonsalMethods
        /// <summary>
        /// Casts a ray of length dist along the facing direction. MirrorHz true means the camera's
        /// right vector; false means its opposite.
        /// </summary>
        public bool HitWall(int dist)
        {
            if (Sprite.MirrorHz)
            {
                if (NewBody.rayCastWall(dist, MM25DGame.Instance.Camera.Right(this)))
                {
                    return true;
                }

            }
            else
            {
                if (NewBody.rayCastWall(dist, -MM25DGame.Instance.Camera.Right(this)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the laser counter and the shot timer. The ramp timer starts full (200 ms), so a
        /// chase in the current direction begins at full speed.
        /// </summary>
        public void StartChasingSequence()
        {
            // MirrorHz doubles as the initial chase direction, matching the facing convention used
            // by HitWall.
            chasingRight = Sprite.MirrorHz;

            _sprite.setAnimationSequence("PrepareAttack", false);
            _sprite.setNextAnimationSequence("Chase");

            _chasing = true;
            _elapsedShootingtime = 0f;
            _elapsedUpdatechasingtime = CHASINGUPDATETIMER;
            _lasersShot = 0;
        }
        public void EndChasingSequence()
        {
            _chasing = false;
        }

        /// <summary>
        /// Ends both hover and chase before the dive, so the bob does not fight the downward
        /// velocity.
        /// </summary>
        public void StartDown()
        {
            EndHover();
            EndChasingSequence();
            _goDown = true;
            _sprite.setAnimationSequence("DirectAttack", false);
        }

        /// <summary>
        /// Clears the dive flags and timer. The caller sets _goingToIdle, which is the state that
        /// follows.
        /// </summary>
        public void EndDown()
        {
            _elapsedPauseTime = 0f;
            onPause = false;
            _goDown = false;
        }

        /// <summary>
        /// Captures the current position as the bob centre line. Callers that want the bob centred
        /// on a certain height must place the body there first.
        /// </summary>
        public void StartHover()
        {
            _elapsedIdleTime = 0;
            if (Sprite.GetAnimSequence().Equals("Sing")
                || Sprite.GetAnimSequence().Equals("DirectAttack"))
            {
                _sprite.setAnimationSequence("Idle", false);
            }
            _hovering = true;
            // Puts the body back in the NCEnemies collision group each time a hover starts.
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _startHoveringPos = NewBody.Position;
        }
        public void EndSinging() 
        {
            musicNote.toDraw = false;
            _singing = false;
        }
        public void EndHover() 
        { 
            _hovering = false; 
        }

        /// <summary>
        /// Resets the fish wave counter to 0, so each song can spawn up to three waves.
        /// </summary>
        public void StartSinging()
        {
            musicNote.toDraw = true;
            _summonedFishes = 0;
            AudioPlayer.PlaySfx("splashwoman_singing");
            EndHover();

            _sprite.setAnimationSequence("Sing", false);
            _singing = true;
        }

        /// <summary>
        /// Spawns three fish 200, 220 and 240 units ahead on the facing side. Their heights are the
        /// wave's base height plus 0, 15 and 30; for example, wave 1 in single-player puts them at
        /// 840, 855 and 870.
        /// </summary>
        public void SummonFishes()
        {
            SplashFish f1 = new SplashFish();
            SplashFish f2 = new SplashFish();
            SplashFish f3 = new SplashFish();

            // The base height rises by 30 with each wave (810, 840, 870 in single-player), so
            // successive waves appear higher as the boss climbs.
            float alturaMinima = 111;
            switch (_summonedFishes)
            {
                case 0:
                    alturaMinima = (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 810 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1155 : 720);
                    break;
                case 1:
                    alturaMinima = (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1125 : 840 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1125 : 750);
                    break;
                case 2:
                    alturaMinima = (sp ? StageScreen.Instance.GetStageName().Contains("Wily4") ? -1095 : 870 : StageScreen.Instance.GetStageName().Contains("Wily4") ? -1095 : 780);
                    break;
                case 3:
                    return;
            }
            // The counter advances before spawning, so a wave counts as used even if a fish fails
            // to initialise.
            _summonedFishes += 1;
            SpawnableParameters_Default pf1 = new SpawnableParameters_Default();
            pf1.ClassName = "SplashFish";
            pf1.inverted = false;
            pf1.mirrored = false;

            // The same parameters object is reused for all three fish with only Position changed,
            // so the inverted and mirrored flags set for the non-mirrored side apply to every fish
            // in the wave.
            if (Sprite.MirrorHz)
            {
                pf1.Position = NewBody.Position + MM25DGame.Instance.Camera.Right(this) * 200;
            }
            else
            {
                pf1.Position = NewBody.Position - MM25DGame.Instance.Camera.Right(this) * 200;
                pf1.inverted = true;
                pf1.mirrored = true;
            }
            pf1.Position = new Vector3(pf1.Position.X, alturaMinima, pf1.Position.Z);
            pf1.UniqueName = "SplashFish1";
            pf1.XAxisBounded = false;
            f1.Init(pf1);
            f1.SetPosition(0, true);

            if (Sprite.MirrorHz)
            {
                pf1.Position = NewBody.Position + MM25DGame.Instance.Camera.Right(this) * 220;
            }
            else
            {
                pf1.Position = NewBody.Position - MM25DGame.Instance.Camera.Right(this) * 220;
            }
            pf1.Position = new Vector3(pf1.Position.X, alturaMinima + 15, pf1.Position.Z);

            f2.Init(pf1);
            f2.SetPosition(1, true);

            if (Sprite.MirrorHz)
            {
                pf1.Position = NewBody.Position + MM25DGame.Instance.Camera.Right(this) * 240;
            }
            else
            {
                pf1.Position = NewBody.Position - MM25DGame.Instance.Camera.Right(this) * 240;
            }
            pf1.Position = new Vector3(pf1.Position.X, alturaMinima + 30, pf1.Position.Z);
            f3.Init(pf1);
            f3.SetPosition(2, false);
        }

        #endregion

        /// <summary>
        /// Builds the physics body, sprite, damage table and collision tag, then starts the boss in
        /// Teleport falling at 50 units per second. The position is taken only from player-type
        /// parameters, otherwise it defaults to the origin.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "SplashWoman";
            _life = 28;

            Vector3 pos = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;
            _newbody = new CharacterController(pos, 15f, 8.0f, 4.5f, 1.0f, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            // Gravity is off, so all vertical motion comes from the velocities and position writes
            // in Update.
            _newbody.Body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -3.5f;
            _sprite.TextureResizeFactor = .3f;

            // Multipliers applied in TakeDamage; weapons not listed here deal their base damage.
            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.SHADOWBLADE, 4);
            damageChart.Add(damageID.LASERTRIDENT, .5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1f);
            damageChart.Add(damageID.PHARAOHSHOTM, .5f);
            damageChart.Add(damageID.PHARAOHSHOTL, .32f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(damageID.SEARCHSNAKE, 1f);
            damageChart.Add(damageID.STARCRASH, 1f);
            damageChart.Add(damageID.TIMEBUSTER, 1f);
            damageChart.Add(damageID.TORNADOSHOT, .25f);

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _newbody.Body.Position = pos;
            NewBody.AffectedByTimeStop = false;
            AffectedByTimeSlow = false;
            Sprite.AffectedByTimeMan = false;

            _sprite.Visible = false;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // Joint that keeps the body on the plane with a Z normal through its spawn point, so
            // it cannot drift in depth.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, this._newbody.Body.Position,
   new Vector3(0, 0, 1), this._newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);

            AffectedByTimeSlow = false;

            // Goes through the State setter, so the Teleport animation is set.
            this.State = EnemyStates.Teleport;

            NewBody.Body.LinearVelocity = Vector3.Down * 50;

            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Returns -1 when the hit is ignored: during teleport-in, while a fade popup is on top, or
        /// while invulnerable. Otherwise it returns the remaining life.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1f;
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1;

            if (_invSoFar > 0)
                return -1f;

            // Damage is scaled and rounded up, so any hit takes at least 1 when damage is
            // positive; for example, a TORNADOSHOT of 1 gives ceil(0.25) = 1.
            float weaponMult = damageChart.ContainsKey(did) ? damageChart[did] : 1;
            int dmg = (int)Math.Ceiling(damage * weaponMult);
            // Clamping to the current life keeps the result between 0 and its old value; for
            // example, life 3 hit for 5 gives 0.
            _life = (int)MathHelper.Clamp(_life - dmg, 0, _life);
            if(did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
            {
                justbuster = false;
            }

            // Every accepted hit restarts the 500 ms invulnerability blink that Update counts
            // down.
            _invSoFar = _invTime;
            if (_life > 0)
            {
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
                AudioPlayer.PlaySfx("player_hurt");
            }
            else 
            {
                // Slot 7 of the achievement arrays belongs to this boss. The buster-only flag is
                // written only while not yet set, so an earlier clean win stays recorded.
                if (!Globals.busteronly[7])
                    Globals.busteronly[7] = justbuster;
                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);
                if (!Globals.oneshotman[7])
                    Globals.oneshotman[7] = true;
                if (Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
            }


            return _life;
        }

        /// <summary>
        /// Checks the animation-set achievement for each active player, plays the death effects and
        /// removes the boss, then removes every SplashFish still alive.
        /// </summary>
        public override void Kill()
        {
            if(MM25DGame.Instance.Players[0].Robot != null && MM25DGame.Instance.Players[0].Robot.Sprite.CurrentAnimacionSet == 1)
            {
                AchievementNotification.ShowNotification(2);
            }
            if(MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER &&
                MM25DGame.Instance.Players[1].Robot != null && MM25DGame.Instance.Players[1].Robot.Sprite.CurrentAnimacionSet == 1)
            {
                AchievementNotification.ShowNotification(2);
            }
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            AudioPlayer.PlaySfx("player_die");
            Remove();

            ArrayList fishes = new ArrayList();

            // Fish are gathered into a separate list first, so the kill calls run after the
            // enumeration of Components has finished.
            foreach (GameComponent comp in MM25DGame.Instance.Components)
            {
                if (comp is SplashFish)
                    fishes.Add(comp);
            }
            while (fishes.Count > 0)
            {
                ((fishes[0] as Robot)).KillNoPowerUp();
                fishes.RemoveAt(0);
            }
        }

        /// <summary>
        /// The music note is a separate sprite, so it must be removed along with the boss body.
        /// </summary>
        public override void Remove()
        {
            this.musicNote.Remove();
            base.Remove();
        }
    }
}
