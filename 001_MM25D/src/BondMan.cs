/*
 * Drives a boss enemy through a timed cycle of attack phases and supplies the weapon it fires.
 * BondMan.Update runs every frame: it waits through an arrival phase, then chases with jumps that
 * end in a hovering ground pound near a player. After that it takes turns between a three-shot
 * phase fired from the ground and a wall phase that glides to a fixed point and fires a
 * five-projectile fan. One shared _elapsed counter times every phase, and early returns for the
 * post-shooting pause and the hover freeze skip the rest of the frame. Init must run before Update
 * or PrepareForShooting, since it builds the body, sprite, aim points and weapon they read.
 * BondBuster spawns each aimed shot from the owner's position plus a muzzle offset that
 * UpdateByOwner recomputes every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using MM25D;
using MM25DContentLibBase;

namespace MM25D
{
    /// <summary>
    /// Phase flags pick what Update does each frame; when none of chasing, shooting or wallsticking
    /// is set and arrival is over, the last block of Update restarts chasing once the body is
    /// grounded.
    /// </summary>
    public class BondMan : ProtoMan
    {
        bool chasing = false, shooting = false, wallsticking = false;
        Random _rand = new Random();
        /// <summary>
        /// All timers are in milliseconds, since they are compared against sums of
        /// ElapsedGameTime.Milliseconds; IDLETIME is the grounded wait between chase jumps and
        /// POSTSHOOTINGTIMER the freeze after the third ground shot.
        /// </summary>
        float _elapsed = 0, IDLETIME = 1000f, POSTSHOOTINGTIMER = 500f;
        /// <summary>
        /// True when the closest player sits at a greater or equal coordinate on the active axis;
        /// it sets both the mirroring and the sign of the airborne drift.
        /// </summary>
        bool dirR;
        /// <summary>
        /// Stays true until the last player's energy display reports full health, and blocks the
        /// idle restart at the end of Update until then.
        /// </summary>
        bool arriving = true;
        bool groundpounding = false;
        /// <summary>
        /// _TIMERSHOOTS spaces the ground shots, GROUNDPOUNDTIMER holds the body still after the
        /// pound animation starts, _SHAKETIME limits the global shake and HOVERINGTIMER is the
        /// midair freeze before a pound.
        /// </summary>
        float _TIMERSHOOTS = 500f, GROUNDPOUNDTIMER = 100f, _SHAKETIME = 50.4f, _elapsedScreenShake = 0, _elapsedHovering = 0, HOVERINGTIMER = 150f;
        /// <summary>
        /// Set on the first pound trigger of an airborne stretch so the hover happens once; while
        /// set, every frame adds extra downward speed, and landing clears it.
        /// </summary>
        bool hovered = false;
        /// <summary>
        /// jumpschasingsofar counts chase jump starts; shotssofar counts ground shots and, in the
        /// wall phase, guards that only one volley fires.
        /// </summary>
        int jumpschasingsofar = 0,shotssofar=0;
        float initialposX, initialposY, endposX, endposY;
        /// <summary>
        /// walljumping marks that the glide has begun; threeshots alternates phases: false sends
        /// the next chase end to shooting, true sends it to the wall.
        /// </summary>
        bool walljumping = false, threeshots=false;
        /// <summary>
        /// Post-shooting countdown; while it is positive Update returns early and nothing else
        /// runs.
        /// </summary>
        float _elapsedTimerShoot = 0;
        Vector3[] TargetShootPos;
        /// <summary>
        /// Filled by PrepareForShooting and read in order by shotssofar, so it must be prepared
        /// before the shooting phase reads index 0 to 2.
        /// </summary>
        Vector3[] positionsToShoot = new Vector3[3];
        Vector3 TargetPos;
        /// <summary>
        /// Latest hurt explosion from TakeDamage; Update keeps its first sprite on the body.
        /// </summary>
        ExplosionEffect e;
        /// <summary>
        /// Time spent in the GroundPound animation during the current airborne stretch; it resets
        /// whenever the animation is anything else.
        /// </summary>
        float _groundpoundElapsed = 0;

        public BondMan()
        {
            AdditionalGravity = new Vector3(0,250f,0);
            JumpSpeed=160f;
            damageVal =6f;
        }

        public void FaceClosestPlayer()
        {
            // The last Players entry decides both the compared axis and the target via its
            // ClosestPlayer; e.g. own X -1200 and player X -1150 give a difference of -50, not
            // above 0, so dirR becomes true.
            Robot boss = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
            if (boss.CurrentIgnoredAxisISZ())
                dirR = ((NewBody.Position.X - boss.ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? 0 : 1) != 0);
            else
                dirR = ((NewBody.Position.Z - boss.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? 0 : 1) != 0);
            // Mirroring table: on the axis where Z is ignored, dirR mirrors the sprite unless
            // InvertMovement is set; on the other axis the result is reversed.
            if (CurrentIgnoredAxisISZ())
            {
                if (dirR)
                {
                    if (InvertMovement()) _sprite.MirrorHz = false;
                    else _sprite.MirrorHz = true;
                }
                else
                {
                    if (InvertMovement()) _sprite.MirrorHz = true;
                    else _sprite.MirrorHz = false;
                }
            }
            else
            {
                if (dirR)
                {
                    if (InvertMovement()) _sprite.MirrorHz = true;
                    else _sprite.MirrorHz = false;
                }
                else
                {
                    if (InvertMovement()) _sprite.MirrorHz = false;
                    else _sprite.MirrorHz = true;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Captured before base.Update so a change of animation during this frame can be
            // detected.
            string prevstate = _sprite.GetAnimSequence();
            base.Update(gameTime);
            // When the animation falls back to Idle from Jump or GroundPound, _elapsed restarts,
            // so IDLETIME counts from the landing and not from the takeoff.
            if (_sprite.GetAnimSequence().Equals("Idle"))
            {
                if (prevstate.Equals("GroundPound") || prevstate.Equals("Jump"))
                {
                    _elapsed = 0;
                }
            }
            MakeDamage();


            // Clears the global shake after _SHAKETIME; with 16 ms frames the sum reaches 64 on
            // the fourth frame, which passes 50.4, so the shake lasts four frames.
            if (Globals.ScreenShake)
            {
                _elapsedScreenShake += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedScreenShake >= _SHAKETIME)
                {
                    _elapsedScreenShake = 0;
                    Globals.ScreenShake = false;
                }
            }

            // During the post-shooting pause, returns skip everything, including _elapsed growth;
            // the frame on which it reaches zero clamps it and goes on normally.
            if (_elapsedTimerShoot > 0)
            {
                _elapsedTimerShoot -= gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedTimerShoot <= 0)
                    _elapsedTimerShoot = 0;
                else
                {
                    return;
                }
            }

            _elapsed += gameTime.ElapsedGameTime.Milliseconds;

            // Hover freeze: velocity is zeroed and gravity is off, and the return skips the chase
            // logic; the counter may go negative and is then ignored.
            if (_elapsedHovering > 0)
            {
                _elapsedHovering -= gameTime.ElapsedGameTime.Milliseconds;
                NewBody.Body.LinearVelocity = Vector3.Zero;
                NewBody.Body.IsAffectedByGravity = false;
                return;
            }
            // Gravity is switched back on every frame after a hover; while hovered is set, each
            // frame adds 10 downward, speeding the fall until landing.
            NewBody.Body.IsAffectedByGravity = true;
            if (hovered) NewBody.Body.LinearVelocity += Vector3.Down * 10f;

            //INICIO: Checa si derrotó a los otros robots para comenzar el combate
            if (arriving &&
                MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]._overlayEnergyDisplay != null &&
                MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]._overlayEnergyDisplay.FullHealth())
            {
                // The fight begins only once the last player's energy display is full.
                chasing = true;
                arriving = false;
            }
            //FIN

            if (_invSoFar > 0)
            {
                // Invulnerability set by TakeDamage counts down here, and the sprite is drawn
                // again when it runs out.
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                    Sprite.toDraw = true;
            }

            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            //INICIO: Chequea dirección en que mira el player
            if(CurrentIgnoredAxisISZ())
            {
                // The same table as FaceClosestPlayer is reapplied every frame from the stored
                // dirR, so facing holds in phases that never call it.
                if (dirR)
                {
                    if (InvertMovement()) _sprite.MirrorHz = false;
                    else _sprite.MirrorHz = true;
                }
                else
                {
                    if (InvertMovement()) _sprite.MirrorHz = true;
                    else _sprite.MirrorHz = false;
                }
            }
            else
            {
                if (dirR)
                {
                    if (InvertMovement()) _sprite.MirrorHz = true;
                    else _sprite.MirrorHz = false;
                }
                else
                {
                    if (InvertMovement()) _sprite.MirrorHz = false;
                    else _sprite.MirrorHz = true;
                }
            }

            //FIN

            if (chasing)
            {
                if (NewBody.IsSupported)
                {
                    // Facing stays fixed while shooting so it matches the side PrepareForShooting
                    // used to filter targets.
                    if (!shooting)
                        FaceClosestPlayer();
                    // First grounded frame after a jump: shake and impact sound once; oldstate is
                    // set back to Idle so they don't repeat.
                    if (oldstate == EnemyStates.Jump)
                    {
                        oldstate = EnemyStates.Idle;
                        Globals.ScreenShake = true;
                        AudioPlayer.PlaySfx("bondman_impact");
                    }

                    if (_elapsed >= IDLETIME)
                    {
                       
                        // The count rises before the test, so jumps fire on counts 1 to 3 and the
                        // fourth expiry of IDLETIME ends chasing.
                        jumpschasingsofar++;
                        if (jumpschasingsofar > 3)
                        {
                            jumpschasingsofar = 0;
                            chasing = false;
                            if (!threeshots)
                            {
                                shooting = true;
                                FaceClosestPlayer();
                                // PrepareForShooting resets _elapsed and shotssofar; if no aim
                                // point lies on the faced side it clears shooting again, and the
                                // end-of-Update restart takes over.
                                PrepareForShooting();
                                threeshots = true;
                                
                            }
                            else
                            {
                                threeshots = false;
                                wallsticking = true;
                            }
                            // Returning lets the new phase begin on the next frame without the
                            // jump code below.
                            return;
                        }
                        NewBody.Jump();
                        NewBody.JumpSpeed = 250f;
                        // _elapsed isn't reset here; the reset at the top of Update happens when
                        // the animation returns to Idle after landing.
                        _sprite.setAnimationSequence("Jump",false,0,0,-1, true);
                        groundpounding = false;
                    }
                }
                //Comportamiento en el aire
                if (!NewBody.IsSupported)
                {
                    // Drifts toward the player on the active axis at WalkingSpeed until a ground
                    // pound begins.
                    if (CurrentIgnoredAxisISZ() && !groundpounding)
                    {
                        NewBody.MovementDirection = new Vector3((dirR ? WalkingSpeed : -WalkingSpeed), 0, 0);
                    }
                    else if(!groundpounding)
                    {
                        NewBody.MovementDirection = new Vector3(0, 0, (dirR ? WalkingSpeed : -WalkingSpeed));
                    }

                    if (!Sprite.GetAnimSequence().Equals("GroundPound"))
                    {
                        _sprite.setAnimationSequence("Jump", false, 0, 0f, -1, true);
                        _groundpoundElapsed = 0;                      
                    }
                    //Chequea que esté cerca de un player para que haga groundPound
                    if (DistanceXZToClosestPlayer() < 5)
                    {
                        if (!hovered)
                        {
                            _elapsedHovering = HOVERINGTIMER;
                            hovered = true;
                        }
                        _sprite.setAnimationSequence("GroundPound", false, 0, 0f, -1, true);
                        NewBody.CancelJump();
                        groundpounding = true;
                    }
                    if (Sprite.GetAnimSequence().Equals("GroundPound"))
                    {
                        NewBody.MovementDirection = Vector3.Zero;
                        _groundpoundElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    }
                    //Estando en fase de caída iniciará la animación del groundPound
                    else
                    {
                        // If the pound was triggered but its animation isn't playing yet, it
                        // starts once the body is falling (Y velocity below zero).
                        if (groundpounding && NewBody.Body.LinearVelocity.Y < 0)
                        {
                            _sprite.setAnimationSequence("GroundPound", false, 0, 0f, -1, true);
                        }
                    }
                    // Worked case: a 150 ms hover returns early each frame, then the first 100 ms
                    // of pound animation zero the velocity; after that horizontal speed comes from
                    // MovementDirection, which is zero during the pound, so the body drops
                    // straight down.
                    if (groundpounding && _groundpoundElapsed < GROUNDPOUNDTIMER && _sprite.GetAnimSequence().Equals("GroundPound"))
                        NewBody.Body.LinearVelocity = Vector3.Zero;
                    else
                        NewBody.Body.LinearVelocity = new Vector3(NewBody.MovementDirection.X, NewBody.Body.LinearVelocity.Y, NewBody.MovementDirection.Z);
                }
                else
                {
                    // Landing clears hovered so the next airborne stretch can hover again, and
                    // stops all motion.
                    hovered = false;
                    _sprite.setAnimationSequence("Idle", false, 0, 0f, -1, true);
                    NewBody.Body.LinearVelocity = Vector3.Zero;
                    
                }
            }
            if (shooting)
            {
                
                // After the third shot: back to chasing with a 500 ms pause handled at the top of
                // Update.
                if (shotssofar >= 3)
                {
                    chasing = true;
                    shooting = false;
                    _elapsedTimerShoot = POSTSHOOTINGTIMER;
                    
                }
                else
                {
                    if (_elapsed >= _TIMERSHOOTS)
                    {
                       
                        // Subtracting keeps leftover time: 516 ms becomes 16; if the body is
                        // airborne, the interval is spent with no shot fired.
                        _elapsed -= _TIMERSHOOTS;
                        if (NewBody.IsSupported)
                        {
                            // TargetPos is read by shoot(false) and passed on to the weapon.
                            TargetPos = positionsToShoot[shotssofar];
                            shoot(false);
                            shotssofar++;

                        }
                    }

                }
            }

            if (wallsticking)
            {
                
                // First wall frame: jump, record the glide start and choose the fixed end point.
                if (!walljumping)
                {

                    groundpounding = false;
                    NewBody.Jump();
                    NewBody.JumpSpeed = 200f;
                    walljumping = true;
                    initialposX = NewBody.Body.Position.X;
                    initialposY = NewBody.Body.Position.Y;
                    // -1110 is chosen when the closest player's X is at or below BondMan's X, and
                    // -1290 otherwise.
                    if (ClosestPlayer().Robot.Sprite.Body.Position.X <= NewBody.Body.Position.X)
                        endposX = -1110;
                    else
                        endposX = -1290;
                    endposY = -590f;
                    // Restarting _elapsed makes it time the glide and the hold.
                    _elapsed = 0;
                }
                else
                {
                    // Over 400 ms, X moves linearly while Y eases out with a sine; at 200 ms X is
                    // halfway and Y is sin(pi/4), about 0.71 of the way.
                    float walltimer = 400f;
                    if (_elapsed < walltimer)
                    {
                        // Kept at 0 during the glide so the one-volley guard below is armed.
                        shotssofar = 0;
                        float time = _elapsed / walltimer;
                        time = (float)Math.Sin(time * Math.PI * 0.5);
                        float newPosX = MathHelper.Lerp(initialposX, endposX, _elapsed / walltimer);
                        float newPosY = MathHelper.Lerp(initialposY, endposY, time);
                        NewBody.Body.Position = new Vector3(newPosX, newPosY, NewBody.Body.Position.Z);
                    }
                    else
                    {
                        NewBody.Body.Position = new Vector3(endposX,endposY, NewBody.Body.Position.Z);
                        NewBody.Body.LinearVelocity = Vector3.Zero;
                        // One volley after 500 ms; setting shotssofar to 1 stops repeats.
                        if (_elapsed > 500f && shotssofar == 0)
                        {
                            shoot(false);
                            shotssofar = 1;
                        }
                        _sprite.setAnimationSequence("WallHug", false, 0, 0f, -1, true);
                        FaceClosestPlayer();
                        // At 1000 ms every phase flag clears; the body falls and the block below
                        // resumes chasing after landing.
                        if (_elapsed >= 1000f)
                        {
                            chasing = false;
                            shooting = false;
                            wallsticking = false;
                            _elapsed = 0;
                            shotssofar = 0;
                            walljumping = false;
                        }
                    }
                }
            }
            if (NewBody.IsSupported && !chasing && !shooting && !wallsticking && !arriving)
            {
                // oldstate is set to Idle so the landing-impact branch doesn't fire on this
                // hand-off.
                oldstate = EnemyStates.Idle;
                chasing = true;
            }
        }

        /// <summary>
        /// BondMan's own calls pass false; that path fires an aimed weapon shot or the wall volley,
        /// while true follows the animation timing and weapon checks further down.
        /// </summary>
        public override bool shoot(bool start)
        {
            if (start)
            {
                justpressedShoot = true;
            }
            else
            {
                justpressedShoot = false;
            }
            if (!_weapon.CanShoot()) return false;
            _shootTimeSoFar = _shootTimeShotPressed;
            Attacking = true;

            Vector3 direction;

            // direction is only used on the start path below; FullRotateZ then overrides it from
            // the mirror alone.
            if (InvertMovement() ? !_sprite.MirrorHz : (_sprite.MirrorHz || dir == (int)DIR.UP || right))
            {
                direction = MM25DGame.Instance.Camera.Right(this);
            }
            else
            {
                direction = -MM25DGame.Instance.Camera.Right(this);
            }
            if (Sprite.FullRotateZ)
            {
                if (_sprite.MirrorHz)
                    direction = MM25DGame.Instance.Camera.Right(this);
                else
                    direction = -MM25DGame.Instance.Camera.Right(this);
            }

            Vector3 pos = _sprite.Body.Position;

            if (!start)
            {
                if (!wallsticking)
                    return _weapon.Shoot(pos, TargetPos);
                else
                {
                    // The wall side comes from endposX: at -1290 the fan goes right, otherwise
                    // left. Five projectiles tilt down by 0.1 to 0.9 with second arguments 10 to
                    // 210 in steps of 50; they are built directly, not through _weapon.Shoot, so
                    // no reload countdown is set and none join the weapon's projectile list.
                    if (endposX == -1290f)
                    {
                        new BondProjectile(NewBody.Position + new Vector3(5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Right + Vector3.Down*0.1f, 10f);
                       new BondProjectile(NewBody.Position + new Vector3(5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Right + Vector3.Down*0.3f, 60f);
                        new BondProjectile(NewBody.Position + new Vector3(5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Right + Vector3.Down*0.5f, 110f);
                        new BondProjectile(NewBody.Position + new Vector3(5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Right + Vector3.Down * 0.7f, 160f);
                        new BondProjectile(NewBody.Position + new Vector3(5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Right + Vector3.Down*0.9f, 210f);
                    }
                    else
                    {
                        new BondProjectile(NewBody.Position + new Vector3(-5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Left + Vector3.Down * 0.1f, 10f);
                        new BondProjectile(NewBody.Position + new Vector3(-5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Left + Vector3.Down * 0.3f, 60f);
                        new BondProjectile(NewBody.Position + new Vector3(-5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Left + Vector3.Down * 0.5f, 110f);
                        new BondProjectile(NewBody.Position + new Vector3(-5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Left + Vector3.Down * 0.7f, 160f);
                        new BondProjectile(NewBody.Position + new Vector3(-5f, -5f, 0f), false, false, this, 1).Shoot(Vector3.Left + Vector3.Down * 0.9f, 210f);
                    }
                    return true;
                }

                
            }

            // The start path picks a shot animation time for ground, ladder or air.
            if (_newbody.isTouchingGround())
                _shootTimeSoFar = _shootTimeShotPressed;
            else
            {
                if (State == EnemyStates.Ladder)
                {
                    _shootTimeSoFar = _shootTimeLadderAnim;
                    if (!lastDirWasLeft && (!InvertMovement()))
                        _sprite.MirrorHz = true;
                    else if ((InvertMovement()) && !lastDirWasLeft)
                        _sprite.MirrorHz = false;
                    else if ((InvertMovement())) _sprite.MirrorHz = true;
                    else _sprite.MirrorHz = false;
                }
                else
                    _shootTimeSoFar = _shootTimeAirAnim;
            }

            // Rush weapons fire only while their Rush is inactive; otherwise the call just marks
            // Attacking, and TornadoBlow adds an upward boost while rising in a jump.
            if (Weapon is RushCoilBuster &&
                !(Weapon as RushCoilBuster).RushActive())
            {
                return Weapon.Shoot(pos, direction);
            }
            else if (Weapon is RushJetBuster &&
                !(Weapon as RushJetBuster).RushJetActive())
            {
                return Weapon.Shoot(pos, direction);
            }
            else
            {
                Attacking = true;

                if (Weapon is TornadoBlow && state == EnemyStates.Jump)
                {
                    if (NewBody.Body.LinearVelocity.Y > 0)
                        NewBody.Body.LinearVelocity += Vector3.Up * TornadoBlowJumpingBoost;
                }
                return true;
            }
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Returns -1, with no damage, while teleporting, while a fade popup is on top, or
            // while invulnerable.
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;

            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1.0f;
            if (_invSoFar > 0) return -1;
            // Unlisted damage IDs scale by 1.0; e.g. 3 damage from TORNADOSHOT at 0.25 gives 0.75,
            // and the ceiling makes it 1.
            float scaleDamage = damageChart.ContainsKey(did) ? damageChart[did] : 1.0f;
            int damageFinal = (int)Math.Ceiling(damage * scaleDamage);
            // The upper bound is the current life, so the result never rises above it.
            _life = (float)MathHelper.Clamp(_life - damageFinal, 0, _life);
            _invSoFar = _invTime;

            // While alive, the explosion is kept in e for Update to pin to the body; at zero life
            // the shake is stopped and a notification shown.
            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(NewBody.Body.Position,
                    ExplosionEffect.ExplosionType.RobotHurt, GetOrientation(), 0f);
            }
            else
            {
                Globals.ScreenShake = false;
                AchievementNotification.ShowNotification(7);
            }

            return _life;
        }

        /// <summary>
        /// Needs Init to have filled TargetShootPos, since all five entries are read.
        /// </summary>
        public void PrepareForShooting()
        {
            _elapsed = 0;
            shotssofar = 0;
            List<Vector3> shootValues = new List<Vector3>();
            for (int i = 0; i < 5; i++)
            {
                // Only aim points on the faced side are kept: mirrored keeps X at or above its own
                // X, unmirrored keeps X below it.
                if (Sprite.MirrorHz)
                {
                    if (NewBody.Body.Position.X <= TargetShootPos[i].X)
                        shootValues.Add(TargetShootPos[i]);
                }
                if(!Sprite.MirrorHz)
                {
                    if(NewBody.Body.Position.X > TargetShootPos[i].X)
                        shootValues.Add(TargetShootPos[i]);

                }
            }
            if (shootValues.Count == 0)
            {
                shooting = false;

            }
             else
             {
                 // Picks are random with repeats; a repeat is nudged 10 left for the second pick
                 // and 10 right for the third. With one candidate A this gives A, A-10 and A+10 in
                 // X.
                 positionsToShoot[0] = shootValues[_rand.Next(0, shootValues.Count)];
                 for (int i = 1; i < 3; i++)
                 {
                     Vector3 newValue = shootValues[_rand.Next(0, shootValues.Count)];
                     for (int n = 0; n < i; n++)
                     {
                         if (newValue == positionsToShoot[n] && i == 1)
                         {
                             newValue += Vector3.Left*10f;
                             break;
                         }
                         else if (newValue == positionsToShoot[n] && i == 2)
                         {
                             newValue += Vector3.Right*10f;
                             break;
                         }
                     }
                     positionsToShoot[i] = newValue;
                 }
             }
        }


        public override void Init(SpawnableParametersBase parameters)
        {
            //TARGET SHOOT POS
            TargetShootPos = new Vector3[5];
            // Five fixed world aim points spaced 40 apart in X with varying heights.
            TargetShootPos[0] = new Vector3(-1280f, -635, 0);
            TargetShootPos[1] = new Vector3(-1240, -655, 0);
            TargetShootPos[2] = new Vector3(-1200f, -645f, 0);
            TargetShootPos[3] = new Vector3(-1160, -655, 0);
            TargetShootPos[4] = new Vector3(-1120, -635, 0);

            Parameters = parameters;
            _className = "Bond Man";
            _life = 28;
            Vector3 pos = Vector3.Zero;

            // Only player parameters supply a spawn point; any others leave the body at the
            // origin.
            if (parameters is SpawnableParameters_Player)
            {
                pos = (parameters as SpawnableParameters_Player).Position;
            }

            // The body is created in the Player group; the collision group is changed to NCEnemies
            // below, after the tag is set.
            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;
            WalkingSpeed = 170;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);


            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;
            // Multipliers used by TakeDamage for the listed weapons.
            damageChart.Add(MM25D.damageID.STARCRASH, 1.0f);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1.0f);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1.0f);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 0.25f);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 1.0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 0.5f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 0.5f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 0.25f);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0.5f);

            EntityTag tagbody = new EntityTag();
            tagbody.Owner = this;
            tagbody.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tagbody;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            
            _newbody.Body.Position = pos;
            _sprite.AnimationSet = Globals.AnimationSets["BondMan"];
            _sprite.AlwaysVisible = true;

            // A plane joint through the spawn point with a Z normal keeps the body at its spawn Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position); //Axis Z
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);
            State = EnemyStates.PreTeleport;
            State = EnemyStates.Idle;
            // Registering as a game component makes the framework call Update each frame.
            MM25DGame.Instance.Components.Add(this);

            _sprite.SetBillboarding(false);
            // Make man man immune to timeMAn (ha ha get it?)
            _sprite.AffectedByTimeMan = false;
            // Time stop and time slow are switched off too, along with the TimeMan effect above.
            _newbody.AffectedByTimeStop = false;
            justEntering = true;

            AffectedByTimeSlow = false;

            Weapons.Add(new BondBuster(false));

            // _weapon takes the first entry of Weapons.
            _weapon = Weapons[0];
           

        }

    }
    
    /// <summary>
    /// Boss weapon; its ammo use is zero, so Ammo stays at 28 however many shots are fired.
    /// </summary>
    public class BondBuster : Weapon
    {
        private Texture2D _icon = null;
        private Texture2D _overlay = null;
        float timeToReload;
        float timeNeededToShootAgain;
        public override Texture2D GetIcon()
        {
            // Each texture is loaded on first request and cached after that.
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/LaserTrident");
            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>
                    ("Content/Overlays/WeaponBars/LaserTrident_QuickMenu");
            }
            return _overlay;
        }

        public static void Init()
        {
        }
        public BondBuster(bool player) : base()
        {
            _maxShots = 3;
            Ammo = 28;
            _ammoConsumption = 0;
            _barColor = new Color(113, 130, 246);
            _spriteSetID = 5;
            _useBusterAnim = false;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            // Recolors the energy bar element by swapping the exact colors listed.
            Dictionary<Color, Color> swap = new Dictionary<Color, Color>();
            swap.Add(new Color(255, 0, 0), new Color(113,130,246)); // Red -> Blue
            swap.Add(new Color(255, 255, 255), new Color(231, 191, 60)); // White -> Funny Yellow
            _energyElement = SpriteObject.PalleteSwap(_energyElement, swap);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Spawns at Position plus the _posToAdd from the last UpdateByOwner, which also sets
            // _parent, so UpdateByOwner must have run before the first Shoot.
            BondProjectile newProj = new BondProjectile(Position + _posToAdd, false, _parent.Sprite.RotateZ, _parent, 0);
            Ammo -= _ammoConsumption;
            newProj.Shoot(Position, Direction);
            // Starts the reload countdown that CanShoot checks and UpdateByOwner runs down.
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(newProj);
            return true;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }
            _posToAdd = Vector3.Zero;
            // prioritionR is true when exactly one of mirror and InvertMovement holds; vertical
            // orientation flips it, and depth orientation flips it when not inverted and again for
            // FullRotateZ.
            bool prioritionR = ((parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));
            if (_parent.GetOrientation() == Orientation.VERTICAL)
            {
                prioritionR = ((parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement())); // Usualmente no es asi, pero este arma tiene el sprite invertido

                prioritionR = !prioritionR;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                // Without this, it will be default to right
                prioritionR = ((parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement()));

                if (!_parent.InvertMovement())
                {
                    prioritionR = !prioritionR;
                }

                if (parent.Sprite.FullRotateZ)
                    prioritionR = !prioritionR;
            }
            // The muzzle moves 12 units along the camera's right vector, its sign set by
            // prioritionR and InvertMovement.
            if (!_parent.InvertMovement())
            {
                if (prioritionR)
                {
                    _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 12f;
                }
                else
                {
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 12f;
                }
            }
            else
            {
                if (!prioritionR)
                {
                    _posToAdd -= MM25DGame.Instance.Camera.Right(_parent) * 12f;
                }
                else
                {
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 12f;
                }
            }

            // Muzzle height is 2.2 on the ground, 5 on a ladder and 6.5 in the air; the cast needs
            // the owner to be a ProtoMan, or the access fails with a null reference.
            if ((parent as ProtoMan).NewBody.isTouchingGround())
                _posToAdd.Y += 2.2f;
            else
            {
                if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y += 5f;
                else
                    _posToAdd.Y += 6.5f;
            }
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // No player input drives this weapon; firing comes from the owner's Update.
            return EnemyStates.Nothing;
        }
    }
}
