/*
 * Drives a TornadoMan boss with a timed random choice between shooting, jumping to a random
 * height, and diving from the air onto the closest player. Control builds a fresh PlayerInput each
 * call. Every 300 ms, while the weapon is ready, it rolls a ten-sided die from the ground or from
 * a floating hover. Dive records a start and a landing point, and Update then moves the body along
 * a curve between them by setting its position directly. Update also ends the encounter when the
 * boss dies; on the Wily4 stage that drops a power-up, removes the last player and changes
 * teleporter states.
 */
namespace MM25D
{
    using System;
    using System.Collections.Generic;
    using BEPUphysics;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;

    public class TornadoManAIControl : AIControl
    {
        /// <summary>
        /// Decisions are made only in IDLE and HOVER. SHOOT waits for the weapon to recover, and
        /// DIVE ends in Update on landing.
        /// </summary>
        StateAITornadoMan _state;
        /// <summary>
        /// Length in ms of the curved dive; PREDIVINGTIME is the pause before the curve starts.
        /// Both count unscaled game time while the body is nearly still.
        /// </summary>
        private float DIVINGTIME = 500;
        private float PREDIVINGTIME = 200;
        /// <summary>
        /// Shots in a row; a third consecutive shot is replaced by a jump or a dive.
        /// </summary>
        int TIMESSHOTINAROW;
        PlayerInput pi = new PlayerInput();
        /// <summary>
        /// Landing point of the dive, taken from the ground under the closest player;
        /// lastbeforedivepostornado is the boss position when the dive was chosen.
        /// </summary>
        private Vector3 lastidleposmega;
        private Vector3 lastbeforedivepostornado;
        private float _elapsedDiving;
        private bool _dived;
        /// <summary>
        /// Jump speeds; Jump picks one at random for each jump.
        /// </summary>
        private float[] JUMPHEIGHTS;
        /// <summary>
        /// Decision interval in ms. elapsed starts at this value, so the first decision can come on
        /// the first frame the weapon is ready.
        /// </summary>
        private float UPDATETIMER = 300.0f;
        float elapsed;
        private int dice;
        private bool _originLeft;
        private bool _originRight;
        private System.Random rand = new System.Random();

        public TornadoManAIControl()
        {
            _uniqueName = "TornadoMan AI";

            _state = StateAITornadoMan.IDLE;
            rand = new Random();
            elapsed = UPDATETIMER;
            JUMPHEIGHTS = new float[3];
            JUMPHEIGHTS[0] = 130.0f;
            JUMPHEIGHTS[1] = 175.0f;
            JUMPHEIGHTS[2] = 190.0f;
        }

        /// <summary>
        /// Each frame, after the death check, advances an active dive and then steps the
        /// held-button cycle of the pi field.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            ProtoMan pro = Boss as ProtoMan;
            Robot r = Boss;
            if (Boss == null || Boss.Life <= 0)
            {
                // On Wily4, teleporter 9 becomes broken and teleporter 17 enabled after the boss
                // is removed.
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    // With no boss assigned yet there is nothing to drop or remove; otherwise this
                    // branch assumes a boss body still exists once its life reaches zero.
                    if (Boss == null) return;
                    PowerUp po = new PowerUp(Boss.Sprite.Body.Position);
                    po.PowerUpType = PowerUpType.LifeEnergyBig;
                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                    {
                        if (tp.Idx == 9)
                        {
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                        }
                        if (tp.Idx == 17)
                        {
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                        }
                    }
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }

            // The dive steps only while speed is below 3. That holds at rest and while the curve
            // zeroes velocity each frame.
            if (_state == StateAITornadoMan.DIVE)
            {
                if (r.Sprite.Body.LinearVelocity.Length() < 3)
                {
                    _elapsedDiving += gameTime.ElapsedGameTime.Milliseconds;
                    if (!_dived)
                    {
                        // Waits PREDIVINGTIME ms, then turns toward the closest player and
                        // restarts the timer for the curve.
                        if (_elapsedDiving >= PREDIVINGTIME)
                        {
                            //now going to dive (faster)
                            _dived = true;
                            FaceClosestPlayer();
                            _elapsedDiving = 0;
                        }
                    }
                    else
                    {
                        // Quadratic Bézier from the start to the landing point, with the control
                        // point at the landing X and the start Y. Example at t = 0.5: X is 0.25 of
                        // the start X plus 0.75 of the landing X, and Y is 0.75 of the start Y
                        // plus 0.25 of the landing Y, so the boss moves across first and drops
                        // late.
                        float t = _elapsedDiving / DIVINGTIME;
                        if (t <= 1.0f)
                        {
                            Vector3 midlePoint = new Vector3(lastidleposmega.X, lastbeforedivepostornado.Y, lastidleposmega.Z);
                            midlePoint += Vector3.Up * 0;

                            // Velocity is zeroed so physics does not also move the body while its
                            // position is set directly.
                            r.Sprite.Body.LinearVelocity = Vector3.Zero;

                            float inverseTime = (1.0f - t);
                            float nextX = (inverseTime * inverseTime * lastbeforedivepostornado.X + 2 * inverseTime * t * midlePoint.X + t * t * lastidleposmega.X);
                            float nextY = (inverseTime * inverseTime * lastbeforedivepostornado.Y + 2 * inverseTime * t * midlePoint.Y + t * t * lastidleposmega.Y);
                            r.Sprite.Body.Position = new Vector3(nextX, nextY, r.Sprite.Body.Position.Z);
                        }
                        else
                        {
                            // Past the end of the curve the body is pushed straight down at speed
                            // 10, which also fails the speed check above.
                            r.Sprite.Body.LinearVelocity = Vector3.Down * 10;
                        }
                    }

                    // Supports are refreshed so the ground test sees contact made by the directly
                    // set position.
                    pro.NewBody.SupportFinder.UpdateSupports();
                    if (pro.IsOnGround())
                    {
                        _state = StateAITornadoMan.IDLE;
                        elapsed = 0;
                        _elapsedDiving = 0; //reset diving timer
                        _dived = false;
                    }
                }
            }
            {
                // This check also runs when the body is still moving, so a landing at speed still
                // ends the dive and resets the dived flag.
                if (_state == StateAITornadoMan.DIVE && pro.IsOnGround())
                {
                    _state = StateAITornadoMan.IDLE;
                    elapsed = 0;
                    _dived = false;
                }
            }
            // Released becomes Pressed, Pressed becomes JustReleased and JustReleased becomes
            // Released; any other value, such as JustPressed, is kept.
            for (int i = 0; i < 9; i++)
            {
                ButtonStatePlus b = pi.Get(i);
                if (b == ButtonStatePlus.Released)
                {
                    b = ButtonStatePlus.Pressed;
                }
                else if (b == ButtonStatePlus.Pressed)
                {
                    b = ButtonStatePlus.JustReleased;
                }
                else if (b == ButtonStatePlus.JustReleased)
                {
                    b = ButtonStatePlus.Released;
                }

                pi.Set(b, i);
            }

            if (pro.State == EnemyStates.Jump)
            {
                pi.Jump = ButtonStatePlus.Pressed;
            }
        }

        /// <summary>
        /// Returns null until enough players exist, when player 0 has no robot, or when the last
        /// player's robot is not a TornadoMan.
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player pl)
        {
            if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1)) return null;
            if (MM25DGame.Instance.Players[0].Robot == null) return null;

            TornadoMan pro = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as TornadoMan;
            if (pro == null) return null;

            elapsed += gt.ElapsedGameTime.Milliseconds;
            // Once the weapon can fire again, a shot ends: on the ground the boss goes back to
            // IDLE, in the air to HOVER, and the decision timer restarts.
            if(pro.Weapon.CanShoot() && _state == StateAITornadoMan.SHOOT)
            {
                if (pro.IsOnGround())
                {
                    _state = StateAITornadoMan.IDLE;
                    elapsed = 0;
                }
                else
                {
                    //Hover
                    _state = StateAITornadoMan.HOVER;
                    elapsed = 0;
                }
            }
            PlayerInput pi = new PlayerInput();

            if (_state == StateAITornadoMan.HOVER && pro.NewBody.IsSupported)
            {
                _state = StateAITornadoMan.IDLE;
            }

            // Subtracting the interval instead of zeroing keeps the leftover time. Rolls 0 to 2 (3
            // in 10) jump from IDLE or dive from HOVER. Rolls 3 to 9 shoot, unless two shots
            // already came in a row; then the boss jumps or dives as on a low roll. Example: rolls
            // 5, 7, 8 give a shot, a shot, then a jump or dive. From HOVER a roll happens only
            // while Floating.
            if (elapsed >= UPDATETIMER && pro.Weapon.CanShoot())
            {
                if (_state == StateAITornadoMan.IDLE || (_state == StateAITornadoMan.HOVER && pro.Floating))
                {
                    elapsed -= UPDATETIMER;
                    dice = rand.Next(10);
                    if (dice < 3)
                    {
                        if (_state == StateAITornadoMan.IDLE)
                        {
                            TIMESSHOTINAROW = 0;
                            // The state becomes HOVER only when Jump accepted the press.
                            if (Jump(pi))
                            {
                                _state = StateAITornadoMan.HOVER;
                            }
                        }
                        else
                        {
                            TIMESSHOTINAROW = 0;
                            // Dive records both points before the state changes, so Update has
                            // them when the dive starts.
                            Dive(pi);
                            FaceClosestPlayer();
                            _state = StateAITornadoMan.DIVE;
                        }
                    }
                    else if(dice < 10 && TIMESSHOTINAROW<2)
                    {
                        Shoot(pi);
                        TIMESSHOTINAROW++;
                        _state = StateAITornadoMan.SHOOT;
                    }
                    else
                    {
                        if (_state == StateAITornadoMan.IDLE)
                        {
                            TIMESSHOTINAROW = 0;
                            if (Jump(pi))
                            {
                                _state = StateAITornadoMan.HOVER;
                            }
                        }
                        else
                        {
                            TIMESSHOTINAROW = 0;
                            Dive(pi);
                            FaceClosestPlayer();
                            _state = StateAITornadoMan.DIVE;
                        }
                    }
                }
            }

            return pi;
        }

        /// <summary>
        /// Presses Left when walkingL is set and Right otherwise.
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

        private void changeWalkDir(bool left, bool right)
        {
            this.walkingL = left;
            this.walkingR = right;
        }

        /// <summary>
        /// Turns toward the farthest player, then presses Shoot for one frame; always returns true.
        /// </summary>
        private bool Shoot(PlayerInput pi)
        {
            Player n = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
            Robot rob = n.Robot;
            FaceFarthestPlayer();
            pi.Shoot = ButtonStatePlus.JustPressed;
            return true;
        }

        /// <summary>
        /// Accepts a jump only when on the ground, not already in the jump state and not attacking.
        /// It then sets a random jump speed, since rand.Next(0, 3) gives an index from 0 to 2.
        /// </summary>
        private bool Jump(PlayerInput pi)
        {
            ProtoMan pro = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;
            if (!pro.IsOnGround() || pro.State == EnemyStates.Jump || pro.Attacking)
            {
                return false;
            }
            pro.NewBody.JumpSpeed = JUMPHEIGHTS[rand.Next(0, 3)];

            pi.Jump = ButtonStatePlus.JustPressed;

            return true;
        }

        /// <summary>
        /// Casts a ray 100 units straight down from the closest player. Each hit on a StageBlock
        /// box sets the landing point to the player's X and Z and to 7.5 above the box top (center
        /// Y plus HalfHeight). With several blocks, the last one in results order wins; with none,
        /// the previous landing point stays. Returns false only when there is no physics space,
        /// before anything is recorded.
        /// </summary>
        private bool Dive(PlayerInput pi)
        {
            Ray ray = new Ray(Boss.ClosestPlayer().Robot.Sprite.Body.Position, Vector3.Down);
            Robot r = Boss.ClosestPlayer().Robot;
            ISpace space = r.Sprite.Body.Space;
            if (space == null) return false;
            var results = new List<RayCastResult>();
            space.RayCast(ray, 100.0f, results);
            foreach (RayCastResult ray2 in results)
            {
                var en = ray2.HitObject as EntityCollidable;
                if (en != null && en.Entity.Tag != null && (en.Entity.Tag as EntityTag).Type == EntityTag.EntityType.StageBlock)
                {
                    lastidleposmega = new Vector3(r.Sprite.Body.Position.X,
                        en.Entity.Position.Y + (en.Entity as Box).HalfHeight + 7.5f,
                        r.Sprite.Body.Position.Z
                        );
                }
            }
            lastbeforedivepostornado = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot.Sprite.Body.Position;

            return true;
        }

        /// <summary>
        /// Creates a new Random on each call instead of using the rand field.
        /// </summary>
        private bool ThrowDice(int sides, int winningSides)
        {
            Random r = new Random();
            return r.Next(sides) < winningSides;
        }

        /// <summary>
        /// Checks the same conditions as Jump but keeps the current jump speed; it stores the
        /// walking direction in _originLeft and _originRight before pressing Jump.
        /// </summary>
        private bool JumpAndSlow(PlayerInput pi)
        {
            ProtoMan pro = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;
            if (!pro.IsOnGround() || pro.State == EnemyStates.Jump || pro.Attacking)
            {
                return false;
            }
            _originLeft = walkingL;
            _originRight = walkingR;
            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }
    }
}
