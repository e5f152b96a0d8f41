/*
 * Runs the PharaohMan boss as a small state machine held in _state. Control picks an action when
 * 500 ms have built up, or earlier while the body is supported and not rising fast, and only while
 * the boss is Idle on the ground; the jumping actions press Jump in a fresh input and the ground
 * shot starts a charge. Update then carries the phase forward every frame: it fires on the way
 * down from a shooting jump, turns a landed jump into a short wait, runs the charge, discharge and
 * fire sequence of a ground shot, and returns the waits to DONE. On defeat it either ends the
 * fight in place on a Wily4 stage or hands over to OnDestroyUpdate.
 */
using System;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class PharaohManAIControl : AIControl
    {
        /// <summary>
        /// Timings in milliseconds: charging before the discharge is queued, the wait after a
        /// ground shot, and the wait after landing from a jump.
        /// </summary>
        public float TIMECHARGING = 800f;
        public float TIMEWAIT = 600f;
        public float TIMEWAITJUMPS = 500f;

        /// <summary>
        /// Running totals for those three timings, each reset to zero when its phase ends.
        /// </summary>
        public float _elapsedCharging = 0f;
        public float _elapsedWaiting = 0f;
        public float _elapsedWaitingJumps = 0f;

        /// <summary>
        /// Current phase; it starts at the enum's default value, which Control treats as the
        /// opening move.
        /// </summary>
        private PMAIState _state;

        /// <summary>
        /// Control's decision interval in milliseconds; the constructor fills _elapsedAI with it so
        /// the first call can decide at once.
        /// </summary>
        private float _updateAI = 500f;
        private float _elapsedAI = 0;
        System.Random rand = new System.Random();

        private bool Attacking = false;
        private float _attackelapsed = 0f;
        PlayerInput pi = new PlayerInput();

        public PharaohManAIControl() 
        {
            _uniqueName = "PharaohMan AI";
            Attacking = false;
            _elapsedAI = _updateAI;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);  

            PharaohMan PM = Boss as PharaohMan;
            Robot r = Boss;

            if (PM == null || PM.Life <= 0)
            {
                // On a Wily4 stage the defeat is handled here instead of by OnDestroyUpdate: a big
                // life-energy power-up is spawned at the boss when it still exists, this control
                // and the last player are removed from the game, and the teleporter with index 8
                // is set broken while the one with index 16 is enabled.
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    if (Boss != null)
                        new PowerUp(Boss.Sprite.Body.Position) { PowerUpType = PowerUpType.LifeEnergyBig };
                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);

                    foreach (DynamicMeshObjectInitializer_Teleporter dmoit in StageScreen.Instance.stage.Teleporters)
                    {
                        if (dmoit.Idx == 8)
                        {
                            dmoit.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                        }
                        if (dmoit.Idx == 16)
                        {
                            dmoit.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                        }
                    }
                }
                else { OnDestroyUpdate(gameTime); }
                return;
            }

            if (_state == PMAIState.SHOOTINGJUMP)
            {
                // A shooting jump fires once, on the first frame where the body moves downward
                // while still in the jump state, then continues as a plain jump so it cannot fire
                // again.
                if (PM.NewBody.Body.LinearVelocity.Y < 0 && ((ProtoMan)Boss).State == EnemyStates.Jump)
                {
                    ((PharaohMan)r).Shoot(true);
                    _attackelapsed = _shootTime;
                    _state = PMAIState.JUMP;
                }
            }

            // Called every frame, but it changes MirrorHz or the walk direction only in SHOOT and
            // WAIT; in other phases it only swaps jump animations.
            FaceClosestPlayer();
            if (_state == PMAIState.WAIT)
            {
                // Both waits add frame milliseconds and end on the first frame past their limit:
                // with 16 ms frames WAIT ends after 38 frames (608 > 600) and WAITAFTERJUMP after
                // 32 (512 > 500).
                _elapsedWaiting += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedWaiting > TIMEWAIT)
                {
                    // goes back to start or do anything else
                    _elapsedWaiting = 0;
                    _state = PMAIState.DONE;
                }
            }
            if (_state == PMAIState.WAITAFTERJUMP)
            {
                _elapsedWaitingJumps += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedWaitingJumps > TIMEWAITJUMPS)
                {
                    // goes back to start or do anything else
                    _elapsedWaitingJumps = 0;
                    _state = PMAIState.DONE;
                }
            }

            // A jump counts as finished only when the body touches ground and the boss reports
            // Idle; a shooting jump reaches this after turning into JUMP.
            if (_state == PMAIState.JUMP && PM.NewBody.isTouchingGround() && PM.State == EnemyStates.Idle)
            {
                _state = PMAIState.WAITAFTERJUMP;
            }

            if (_state == PMAIState.SHOOT)
            {
                FaceClosestPlayer();
                // Ground shot: after more than 800 ms of charging, Discharge is queued; once
                // Discharge plays, Idle is queued; once Idle plays, the shot is fired, so the
                // projectile leaves only after the discharge animation.
                _elapsedCharging += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedCharging > TIMECHARGING)
                {
                    Boss.Sprite.setNextAnimationSequence("Discharge");
                }
                if (Boss.Sprite.GetAnimSequence().Equals("Discharge"))
                {
                    Boss.Sprite.setNextAnimationSequence("Idle");
                }
                if (Boss.Sprite.GetAnimSequence().Equals("Idle"))
                {
                    _elapsedCharging = 0;
                    ((PharaohMan)Boss).Attacking = false;
                    // With MirrorHz set the projectile starts at +13 X and travels along the
                    // camera's right vector, otherwise at -13 X and against it, always 2 units up;
                    // its axis flag comes from the closest player's robot.
                    Robot playerR = Boss.ClosestPlayer().Robot;
                    if (Boss.Sprite.MirrorHz)
                    {
                        new PharaohManLandProjectile(Boss.Sprite.Body.Position + new Vector3(13, 2f, 0),
                                                                  !playerR.CurrentIgnoredAxisISZ(), Boss.Sprite.MirrorHz
                                                                  ).Shoot(Boss.Sprite.Body.Position, MM25DGame.Instance.Camera.Right(Boss));
                    }
                    else
                    {
                        new PharaohManLandProjectile(Boss.Sprite.Body.Position + new Vector3(-13, 2f, 0),
                                                       !playerR.CurrentIgnoredAxisISZ(), Boss.Sprite.MirrorHz
                                                                  ).Shoot(Boss.Sprite.Body.Position, -MM25DGame.Instance.Camera.Right(Boss));
                    }
                    _state = PMAIState.WAIT;

                }
            }

            // Steps the field pi each frame through Released to Pressed to JustReleased and back
            // to Released, a three-frame cycle; Control builds its own input each call.
            for (int i = 0; i < 9; i++)
            {
                ButtonStatePlus bs = pi.Get(i);
                if (bs == ButtonStatePlus.Released)
                {
                    bs = ButtonStatePlus.Pressed;
                }
                else if (bs == ButtonStatePlus.Pressed)
                {
                    bs = ButtonStatePlus.JustReleased;
                }
                else if (bs == ButtonStatePlus.JustReleased)
                {
                    bs = ButtonStatePlus.Released;
                }
                pi.Set(bs, i);
            }
            // Jump is held Pressed for as long as the boss is in the jump state.
            if (PM.State == EnemyStates.Jump)
            {
                pi.Jump = ButtonStatePlus.Pressed;
            }
        }

        /// <summary>
        /// Turns the boss towards the closest player and keeps its jump animations matched to that.
        /// b is true when the player is at or beyond the boss on the compared axis: X when the
        /// ignored axis is Z, otherwise Z. For a boss at X 50 and a player at X 80, 50 - 80 is not
        /// above zero, so b is true.
        /// </summary>
        public void FaceClosestPlayer()
        {
            Robot r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;

            PharaohMan PM = r as PharaohMan;
            if (PM == null) { return; }

            bool b = false;

            if (r.CurrentIgnoredAxisISZ())
            {
                b = !(r.Sprite.Body.Position.X - r.ClosestPlayer().Robot.Sprite.Body.Position.X > 0);
            }
            else
            {
                b = !(r.Sprite.Body.Position.Z - r.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0);
            }

            // Facing and walk direction change only in SHOOT and WAIT: right with MirrorHz set
            // when b holds, left with MirrorHz cleared otherwise.
            if (b)
            {
                if (_state == PMAIState.SHOOT || _state == PMAIState.WAIT)
                {
                    this.changeWalkDir((false), (true));
                }
                if (_state == PMAIState.SHOOT || _state == PMAIState.WAIT)
                {
                    r.Sprite.MirrorHz = true;
                }
                // When MirrorHz agrees with b the forward pair Jump and JumpShoot1 is used; when
                // it disagrees the JumpBackward and JumpShoot2 pair is used.
                if (r.Sprite.MirrorHz)
                {
                    if (PM.Sprite.GetAnimSequence().Equals("JumpBackward"))
                    {
                        PM.Sprite.setAnimationSequence("Jump");
                    }
                    if (PM.Sprite.GetAnimSequence().Equals("JumpShoot2"))
                    {
                        PM.Sprite.setAnimationSequence("JumpShoot1");
                    }
                }
                else
                {
                    if (PM.Sprite.GetAnimSequence().Equals("Jump"))
                    {
                        PM.Sprite.setAnimationSequence("JumpBackward");
                    }
                    if (PM.Sprite.GetAnimSequence().Equals("JumpShoot1"))
                    {
                        PM.Sprite.setAnimationSequence("JumpShoot2");
                    }
                }
            }
            else
            {
                if (_state == PMAIState.SHOOT || _state == PMAIState.WAIT)
                {
                    this.changeWalkDir((true), (false));
                }
                if (r.Sprite.MirrorHz)
                {
                    if (_state == PMAIState.SHOOT || _state == PMAIState.WAIT)
                    {
                        r.Sprite.MirrorHz = false;
                    }
                    if (PM.Sprite.GetAnimSequence().Equals("Jump"))
                    {
                        PM.Sprite.setAnimationSequence("JumpBackward");
                    }
                    if (PM.Sprite.GetAnimSequence().Equals("JumpShoot1"))
                    {
                        PM.Sprite.setAnimationSequence("JumpShoot2");
                    }
                }
                else
                {
                    if (_state == PMAIState.SHOOT || _state == PMAIState.WAIT)
                    {
                        r.Sprite.MirrorHz = false;
                    }

                    if (PM.Sprite.GetAnimSequence().Equals("JumpBackward"))
                    {
                        PM.Sprite.setAnimationSequence("Jump");
                    }
                    if (PM.Sprite.GetAnimSequence().Equals("JumpShoot2"))
                    {
                        PM.Sprite.setAnimationSequence("JumpShoot1");
                    }
                }
            }
        }

        public override PlayerInput Control(GameTime gt, Player pl)
        {
            // Returns null until two players exist in multiplayer mode, or one otherwise.
            if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
            {
                return null;
            }
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot)); // just to shorten the code a little bit :)
            // A fresh input each call, so any button set here lasts for this one call.
            PlayerInput pi = new PlayerInput();
            _elapsedAI += gt.ElapsedGameTime.Milliseconds;

            // Decides when 500 ms have built up, or sooner whenever the body has support, is
            // moving up slower than 10 and the boss is not waiting; an action is still taken only
            // when grounded, Idle and in neither wait phase.
            if (_elapsedAI >= _updateAI || (r.NewBody.SupportFinder.HasSupport && r.NewBody.Body.LinearVelocity.Y < 10 && _state != PMAIState.WAIT))
            {
                if (r.NewBody.isTouchingGround() && r.State == EnemyStates.Idle && _state != PMAIState.WAIT && _state != PMAIState.WAITAFTERJUMP)
                {
                    base.FaceClosestPlayer();
                    // While charging a shot nothing is pressed and _elapsedAI is not reset.
                    if (_state == PMAIState.SHOOT)
                    {
                        return pi;
                    }
                    else if (_state != default(PMAIState))
                    {
                        // Each chosen action resets walking speed to 45 and the interval timer.
                        // The roll 0 to 99 splits as 0-49 jump and shoot, 50-69 double jump, 70-79
                        // jump, 80-99 ground shot; under 30 units from the closest player it is
                        // redrawn from 70 to 99, so 75 gives a jump and 85 a ground shot.
                        r.WalkingSpeed = 45f; _elapsedAI = 0;
                        FaceClosestPlayer();
                        Random rnd = new Random();
                        float dist = Boss.DistanceToClosestPlayer();
                        int action = rnd.Next(0, 100);
                        if (dist < 30)
                        {
                            action = rnd.Next(70, 100);
                        }
                        if (action < 50)
                        {
                            JumpAndShoot(pi);
                        }
                        else if (action < 70)
                        {
                            DoubleJump(pi);
                        }
                        else if (action < 80)
                        {
                            Jump(pi);
                        }
                        else
                        {
                            Shoot(pi);
                        }
                    }
                    else
                    {
                        // The first decision, with _state still at its default, calls JumpAndShoot
                        // and presses the walk direction without resetting the interval timer.
                        JumpAndShoot(pi);
                        Walk(pi);
                        return pi;
                    }
                }
            }

            // Outside a decision, the walk direction is pressed only while the body has no
            // support, so the boss walks only in the air.
            if (!deactivated && !Attacking)
            {
                if (!r.NewBody.SupportFinder.HasSupport)
                {
                    Walk(pi);
                }

            }
            return pi;
        }

        /// <summary>
        /// Presses Left when walkingL is set and Right otherwise; FaceClosestPlayer sets walkingL
        /// through changeWalkDir.
        /// </summary>
        private void Walk(PlayerInput pi)
        {
            if (walkingL)
            {
                pi.Left = ButtonStatePlus.Pressed;
            }
            else
            {
                pi.Right = ButtonStatePlus.Pressed;
            }
        }

        /// <summary>
        /// Only stores the flags; facing is set separately in FaceClosestPlayer.
        /// </summary>
        private void changeWalkDir(bool left, bool right)
        {
            walkingL = left;
            walkingR = right;
        }

        /// <summary>
        /// Starts a ground shot: plays Charge with nothing queued after it, flags the boss as
        /// attacking and enters SHOOT; Update counts the charge and clears the attacking flag when
        /// firing. Returns true in every case.
        /// </summary>
        private bool Shoot(PlayerInput pi)
        {
            Boss.Sprite.setAnimationSequence("Charge");
            Boss.Sprite.cancelNextAnimationSequence();
            ((PharaohMan)(Boss)).Attacking = true;
            _state = PMAIState.SHOOT;
            return true;
        }

        private bool Jump(PlayerInput pi)
        {
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));

            // Refused when airborne, already jumping or attacking; the three jump actions share
            // this guard and differ only in the phase they set.
            if ((!r.IsOnGround()) || r.State == EnemyStates.Jump || r.Attacking)
            {
                return false;
            }
            _state = PMAIState.JUMP;
            // cheap way to avoid that it goes backwards cause the frame update needed to catch that
            // goes way to fast...
            r.Sprite.Body.LinearVelocity += new Vector3(0, new Random().Next(0, 100), 0);

            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }

        private bool DoubleJump(PlayerInput pi)
        {
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));

            if ((!r.IsOnGround()) || r.State == EnemyStates.Jump || r.Attacking)
            {
                return false;
            }
            _state = PMAIState.DOUBLEJUMP;
            // cheap way to avoid that it goes backwards cause the frame update needed to catch that
            // goes way to fast...
            r.Sprite.Body.LinearVelocity += new Vector3(0, new Random().Next(0, 100), 0);

            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }

        private bool JumpAndShoot(PlayerInput pi)
        {
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));

            if ((!r.IsOnGround()) || r.State == EnemyStates.Jump || r.Attacking)
            {
                return false;
            }
            // SHOOTINGJUMP makes Update fire the aerial shot on the way down and then track the
            // landing as JUMP.
            _state = PMAIState.SHOOTINGJUMP;
            // cheap way to avoid that it goes backwards cause the frame update needed to catch that
            // goes way to fast...
            r.Sprite.Body.LinearVelocity += new Vector3(0, new Random().Next(0, 100), 0);
            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }

        private bool ThrowDice(int sides, int winningSides)
        {
            // True with odds winningSides out of sides: for 6 and 2, Next(6) gives 0 to 5 and only
            // 0 or 1 win. With sides 0 Next returns 0, so the result is winningSides > 0; a
            // negative sides throws ArgumentOutOfRangeException.
            return new System.Random().Next(sides) < winningSides;
        }
    }
}
