/*
 * Drives the Enker boss, taken as the robot of the last entry in the game's player list, by
 * filling one shared PlayerInput. Update runs every frame: it keeps an AI-started slide moving,
 * turns the boss at walls, and steps the held buttons forward one phase. Control considers a new
 * action only when more than 100 ms of game time has built up and the boss stands idle on the
 * ground, rolling among jump, slide and shoot. Flags set in one pass are read in the other: a wall
 * hit in Update forces a shot and arms the longer jump or slide in Control, and a direction change
 * blocks walking until the boss lands idle again.
 */
using System;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class EnkerAIControl : AIControl
    {
        /// <summary>
        /// Set by Update whenever the wall ray hits; the next decision in Control clears it, forces
        /// the shoot branch and arms longslideJumpEnabled.
        /// </summary>
        private bool justReachedEdge = false;
        /// <summary>
        /// True after Shoot presses the button; the next decision then rolls only 0 or 1 (jump or
        /// slide) and clears it, so two rolled shots never follow each other.
        /// </summary>
        private bool justShot = false;
        /// <summary>
        /// Base values read from the boss in the constructor; Jump and Slide switch the boss
        /// between these and the long values, which are fixed multiples of them.
        /// </summary>
        private float originalWalkingSpeed;
        private float longWalkingSpeed;
        private float originalSlideTime;
        private float longSlideTime;
        private float originalJumpSpeed;
        private float longJumpSpeed;

        /// <summary>
        /// Reach in world units of the wall ray cast ahead of the boss, used both to turn in Update
        /// and to hold back walking in Walk.
        /// </summary>
        public int DISTANCEFROMWALLTOTURNAROUND = 16;
        public int DISTANCEFROMWALLTOSTOPSLIDING = 35;

        /// <summary>
        /// Milliseconds of game time not yet spent on decision ticks in Control; each tick removes
        /// 100 and keeps the rest.
        /// </summary>
        float timer = 0f;

        /// <summary>
        /// One input object kept for the boss's whole life: whenever Control does not return null
        /// it returns this same instance, so buttons set here persist until Update steps them or
        /// code overwrites them.
        /// </summary>
        PlayerInput pi = new PlayerInput();

        System.Random rand = new System.Random();

        /// <summary>
        /// True from an accepted Slide until _elapsedSliding runs out; while set, Update pushes the
        /// boss along and Control makes no new decision.
        /// </summary>
        bool Sliding = false;

        /// <summary>
        /// Slide countdown in milliseconds, set to 400 by Slide and reduced by frame time in Update
        /// only while the boss is Idle and Sliding is set.
        /// </summary>
        private float _elapsedSliding = 0f;

        public EnkerAIControl()
        {
            // Reads the last player's robot, so that entry must already be an Enker when this
            // runs, or the cast throws. Long values are jump ×1.25, walk ×1.6 and slide ×2; with a
            // walking speed of 40 the long walk is 64.
            Enker e = ((Enker)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));
            this.originalWalkingSpeed = e.WalkingSpeed;
            this.originalSlideTime = e.SlidingTime;
            this.originalJumpSpeed = e.JumpSpeed;
            this.longJumpSpeed = e.JumpSpeed * 1.25f;
            this.longWalkingSpeed = e.WalkingSpeed * 1.6f;
            this.longSlideTime = e.SlidingTime * 2;
        }

        public bool CanShoot()
        {
            // Both elapsed timers come from the base class; shooting is allowed only while both
            // sit at exactly zero.
            return _elapsedShootTime == 0 && _elapsedSlideTime == 0;
        }

        public void Remove()
        {
            Enabled = false;
            base.Remove();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            ProtoMan p = ((ProtoMan)Boss);
            Robot r = Boss; // just to shorten the code a little bit :)

            // A missing or drained boss ends the AI: Remove disables this control before handing
            // over to the base Remove, and deactivated stops decisions in Control.
            if (Boss == null || Boss.Life <= 0)
            {
                Remove();
                this.deactivated = true;
                return;
            }
            // Keeps an AI slide going: while the boss reports Idle and Sliding is set, its X
            // velocity is forced to -10 when MirrorHz is set and +10 otherwise, until the 400 ms
            // countdown is used up.
            if (p.State == EnemyStates.Idle && Sliding)
            {
                _elapsedSliding -= gameTime.ElapsedGameTime.Milliseconds;
                p.NewBody.Body.LinearVelocity = p.Sprite.MirrorHz ? new Microsoft.Xna.Framework.Vector3(-10, 0, 0) : new Microsoft.Xna.Framework.Vector3(10, 0, 0);
                if (_elapsedSliding <= 0)
                {
                    Sliding = false;
                }
            }

            // Once the countdown is done and the normal slide time is in use, a boss within 20
            // units of X = 0 has its slide cancelled: from 0 up to 20 when MirrorHz is set, from
            // -20 up to 0 otherwise. The long slide time skips this check.
            if (p.State == EnemyStates.Idle && _elapsedSliding <= 0 && p.SlidingTime == originalSlideTime)
            {
                if (p.Sprite.MirrorHz && r.Sprite.Body.Position.X < 20 && r.Sprite.Body.Position.X >= 0)
                {
                    Sliding = false;
                    p.CancelSlide();
                }
                else if (!p.Sprite.MirrorHz && r.Sprite.Body.Position.X > -20 && r.Sprite.Body.Position.X <= 0)
                {
                    Sliding = false;
                    p.CancelSlide();
                }
            }

            // The ray runs along the camera's right vector when MirrorHz is set and against it
            // otherwise.
            if (p.NewBody.rayCastWallNoPlayer(DISTANCEFROMWALLTOTURNAROUND,
                r.Sprite.MirrorHz ? MM25DGame.Instance.Camera.Right(r) :
                -MM25DGame.Instance.Camera.Right(r)))
            {
                // Turning happens only while the boss is Idle on the ground and not attacking; a
                // MirrorHz boss switches to walking left, which clears MirrorHz, and any other
                // switches to walking right, which sets it. A wall during a slide only cancels the
                // slide.
                if (p.Sprite.MirrorHz && p.IsOnGround() && !p.Attacking && p.State == EnemyStates.Idle)
                {
                    this.changeWalkDir((true), (false));
                }
                else if (p.IsOnGround() && !p.Attacking && p.State == EnemyStates.Idle)
                {
                    this.changeWalkDir((false), (true));
                }
                else if (p.State == EnemyStates.Sliding)
                {
                    p.CancelSlide();
                }

                // Recorded on every hit, whether or not the boss turned.
                justReachedEdge = true;
            }

            // Steps every button one phase per frame: JustPressed to Pressed to JustReleased to
            // Released, so a JustPressed set in Control becomes plain Pressed on the next frame.
            for (int i = 0; i < 9; i++)
            {
                ButtonStatePlus bs = pi.Get(i);
                if (bs == ButtonStatePlus.JustPressed)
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
            // Jump is overwritten to Pressed after the step, so it never advances to JustReleased
            // or Released through this loop.
            pi.Jump = ButtonStatePlus.Pressed;
            // After a turn, Left and Right are released and any slide is cancelled every frame;
            // changedDir clears only once the boss is back on the ground and Idle, and until then
            // Walk presses nothing.
            if (changedDir)
            {
                pi.Left = ButtonStatePlus.Released;
                pi.Right = ButtonStatePlus.Released;
                p.CancelSlide();
                if (p.IsOnGround() && p.State == EnemyStates.Idle)
                {
                    changedDir = false;
                }
            }
        }

        /// <summary>
        /// Armed by a wall hit; the next Jump clears it whatever it rolls, while Slide clears it
        /// only when the slide is accepted.
        /// </summary>
        private bool longslideJumpEnabled = false;




        /// <summary>
        /// Countdown in milliseconds that delays the action on decision ticks.
        /// </summary>
        float desitionTimer = 0;

        int lastAction;
        bool changedDir = false;

        /// <summary>
        /// used to override the normal AI controls, you still have to change
        /// the buttons yourself
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player pl)
        {
            // Returns null until the player list holds two entries in multiplayer mode, or one
            // otherwise.
            if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
            {
                return null;
            }
            Enker r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as Enker; // just to shorten the code a little bit :)

            timer += gt.ElapsedGameTime.Milliseconds;

            // A decision tick needs the control active, more than 100 ms built up and the boss
            // started; subtracting 100 keeps the remainder, so a timer of 116 leaves 16.
            if (!deactivated && timer > 100 && r.Started)
            {
                timer -= 100;
                // Actions are chosen only while the boss is on the ground, not in the sliding
                // state, not attacking and not in an AI slide.
                if (r.IsOnGround() && r.State != EnemyStates.Sliding && !r.Attacking && !Sliding)
                {
                    // desitionTimer restarts at 40 whenever it is used up, and each tick subtracts
                    // only the current frame's milliseconds. With 16 ms frames, 40 - 16 = 24 and
                    // 24 - 16 = 8 both return the input unchanged, and 8 - 16 = -8 lets the third
                    // tick act; a frame of 40 ms or more acts on the first tick.
                    if (desitionTimer <= 0)
                    {
                        desitionTimer = 40;
                    }
                    desitionTimer -= gt.ElapsedGameTime.Milliseconds;

                    // we need to wait while we're have to do stuff
                    if (desitionTimer > 0)
                    {
                        return pi;
                    }


                    int rnd = 2;
                    
                    // Without a recent shot the roll is 0 to 3, so shooting (2 or 3) wins half the
                    // time; right after a shot only jump (0) or slide (1) can be rolled.
                    if (!justShot)
                    {
                        rnd = rand.Next(0, 4);
                    }
                    else {
                        rnd = rand.Next(0, 2);
                    }

                    if (justShot)
                    {
                        justShot = false;
                    }


                    lastAction = rnd;

                    // A wall hit since the last decision overrides the roll with a shot and arms
                    // the longer jump or slide for a later Jump or Slide; lastAction keeps the
                    // roll as drawn.
                    if (justReachedEdge)
                    {
                        justReachedEdge = false;
                        longslideJumpEnabled = true;
                        rnd = 2;
                    }

                    if (rnd == 0)
                    {
                        this.Jump(pi);
                    }
                    else if (rnd == 1)
                    {
                        this.Slide(pi);
                    }
                    else
                    {
                        this.Shoot(pi);
                    }

                    return pi;
                }
            }

            // While the boss is in the jump state, the walking direction is pressed on every call,
            // unless Walk holds back at a wall or after a turn.
            if (r != null && r.State == EnemyStates.Jump)
            {
                Walk(pi);
            }

            return pi;
        }

        private void Walk(PlayerInput pi)
        {
            if (changedDir)
            {
                return;
            }
            Robot r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;

            // This ray uses rayCastWall rather than the call in Update; walking is pressed only
            // when nothing is hit within 16 units ahead.
            if (!((ProtoMan)r).NewBody.rayCastWall(DISTANCEFROMWALLTOTURNAROUND,
                r.Sprite.MirrorHz ? MM25DGame.Instance.Camera.Right(r) :
                -MM25DGame.Instance.Camera.Right(r)))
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
        }

        private void changeWalkDir(bool left, bool right)
        {
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));

            // Stores the walk direction and sets MirrorHz from it, false for left and true for
            // right, then sets changedDir, which makes Update release Left and Right and cancel
            // slides until the boss is Idle on the ground.
            walkingL = left;
            walkingR = right;
            if (left)
            {
                r.Sprite.MirrorHz = false;
            }
            else
            {
                r.Sprite.MirrorHz = true;
            }
            changedDir = true;
        }

        private bool Shoot(PlayerInput pi)
        {
            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));
            Enker e = ((Enker)r);

            // Picks one of two shot timings with equal odds: StandShoot2's first frame at 1 and
            // all eight StandShoot3 frames at 0.2 (total 2.6), or 0.8 and 0.10002 (about 1.6). The
            // timing is changed even when the shot is then refused.
            if (rand.Next(0, 2) == 0)
            {
                e.Sprite.AnimationSet.Animations["StandShoot2"].FrameDurations[0] = 1f;

                for (int i = 0; i < 8; i++)
                {
                    e.Sprite.AnimationSet.Animations["StandShoot3"].FrameDurations[i] = 0.2f;
                }
            }
            else
            {
                e.Sprite.AnimationSet.Animations["StandShoot2"].FrameDurations[0] = 0.8f;

                for (int i = 0; i < 8; i++)
                {
                    e.Sprite.AnimationSet.Animations["StandShoot3"].FrameDurations[i] = 0.10002f;
                }
            }

            // Fires only when the boss is Idle and not attacking.
            if (!(r.Attacking || r.State != EnemyStates.Idle))
            {
                FaceClosestPlayer();
                // In NORMAL orientation the walk direction is picked to keep the current MirrorHz;
                // in DEPTH it is picked to flip it, so a mirrored boss ends up unmirrored and the
                // other way round. Either way changedDir is set.
                switch (r.GetOrientation())
                {
                    case Orientation.NORMAL:
                        if (r.Sprite.MirrorHz)
                        {
                            this.changeWalkDir((false), (true));
                        }
                        else
                        {
                            this.changeWalkDir((true), (false));
                        }
                        break;
                    case Orientation.DEPTH:
                        if (r.Sprite.MirrorHz)
                        {
                            this.changeWalkDir((true), (false));
                        }
                        else
                        {
                            this.changeWalkDir((false), (true));
                        }
                        break;
                }
                pi.Shoot = ButtonStatePlus.JustPressed;
                justShot = true;
                return true;
            }
            return false;
        }

        private bool Jump(PlayerInput pi)
        {

            ProtoMan r = ((ProtoMan)(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot));

            // Roll 0 to 2: only a 2 while longslideJumpEnabled is set, one chance in three, gives
            // the long walking and jump speeds; every other case puts the original ones back. The
            // speeds go to the boss, its stored original jump speed and its physics body.
            int rndJump = rand.Next(0, 3);

            if (rndJump == 2 && longslideJumpEnabled)
            {
                r.WalkingSpeed = longWalkingSpeed;
                r.JumpSpeed = longJumpSpeed;
                r.OriginalJumpSpeed = longJumpSpeed;
                r.NewBody.JumpSpeed = longJumpSpeed;
            }
            else
            {
                r.WalkingSpeed = originalWalkingSpeed;
                r.JumpSpeed = originalJumpSpeed;
                r.OriginalJumpSpeed = originalJumpSpeed;
                r.NewBody.JumpSpeed = originalJumpSpeed;
            }
            longslideJumpEnabled = false;
            // The speeds and the cleared flag stay in place even when the jump is refused for
            // being airborne, already jumping or attacking.
            if ((!r.IsOnGround()) || r.State == EnemyStates.Jump || r.Attacking)
            {
                return false;
            }

            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }

        private bool Slide(PlayerInput pi)
        {
            Robot r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;

            ProtoMan p = (ProtoMan)r;

            int rnd = rand.Next(0, 4);
            // As with Jump, only one slide in four uses the longer slide time, and only right
            // after a wall edge; it and the 400 ms countdown are set before the ground check, so
            // they stay in place even when the slide is refused.
            p.SlidingTime = (rnd == 2 && longslideJumpEnabled) ? longSlideTime : originalSlideTime;
            _elapsedSliding = 400;

            if (!p.IsOnGround() || p.State == EnemyStates.Sliding)
            {
                return false;
            }

            // The boss is stopped before the slide input; the push comes from Update afterwards.
            r.Sprite.Body.LinearVelocity = Vector3.Zero;

            longslideJumpEnabled = false;

            // Jump pressed with Down held starts the slide; Sliding then makes Update drive the
            // boss and blocks new decisions.
            pi.Jump = ButtonStatePlus.JustPressed;
            pi.Down = ButtonStatePlus.Pressed;

            Sliding = true;
            return true;



        }
    }
}
