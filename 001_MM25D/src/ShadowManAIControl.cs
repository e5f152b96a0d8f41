/*
 * Drives a ShadowMan boss by producing its input. Update handles death, turns the walk direction
 * at walls, counts down the shot and slide cooldowns and ages the held buttons. Control then picks
 * the next action on the same PlayerInput object. The pattern is up to three jumps toward the
 * closest player, then, from Idle, either a shot (half the time) or a slide at the closest player,
 * after which the jump count restarts. Control and the actions read the boss robot from the last
 * entry in Players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics.BroadPhaseEntries;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class ShadowManAIControl : AIControl
    {
        /// <summary>
        /// One input object is reused across frames, so button states persist and age in Update.
        /// </summary>
        private PlayerInput pi = new PlayerInput();
        private Random rand = new Random();
        public ShadowManAIControl()
            : base()
        {
            // Cooldown after a shot, in milliseconds, counted down by Update.
            _shootTime = 800;
        }

        public bool CanShoot()
        {
            // Both cooldowns must be zero; CanSlide and CanJump build on this rule.
            return _elapsedShootTime == 0 && _elapsedSlideTime == 0;
        }

        public bool CanSlide()
        {
            return _elapsedSlideTime == 0 && CanShoot();
        }

        public bool CanJump()
        {
            // Jumps are allowed while fewer than three have been made in a row and no cooldown is
            // running.
            return _jumpsInARow >= 0 && _jumpsInARow < 3 && CanSlide() && CanShoot();
        }

        public void Remove()
        {
            Enabled = false;
            base.Remove();
        }

        public override void Update(GameTime gameTime)
        {

            base.Update(gameTime);
            ProtoMan pm = Boss as ProtoMan;


            if (Boss == null || Boss.Life <= 0)
            {
                // On Wily4 stages a dead boss instead leaves a large life energy power-up, removes
                // this control and the boss player, breaks teleporter 4 and enables teleporter 13.
                if (Boss != null && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {

                    PowerUp pu = new PowerUp(Boss.Sprite.Body.Position);
                    pu.PowerUpType = PowerUpType.LifeEnergyBig;
                    MM25DGame.Instance.Components.Remove(this);


                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                    for (int i = 0; i < StageScreen.Instance.stage.Teleporters.Count; i++)
                    {
                        if (StageScreen.Instance.stage.Teleporters[i].Idx == 4) { StageScreen.Instance.stage.Teleporters[i].State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN; }
                        if (StageScreen.Instance.stage.Teleporters[i].Idx == 13) { StageScreen.Instance.stage.Teleporters[i].State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED; }
                    }
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }




            if (!Boss.InvertMovement())
            {
                // Casts a 10-unit ray in the facing direction (camera right when mirrored, left
                // otherwise) and turns around on a hit; only the unmirrored hit also cancels a
                // slide.
                if (pm.NewBody.rayCastWall(10,
                    (Boss.Sprite.MirrorHz)
                        ? MM25DGame.Instance.Camera.Right(Boss)
                        : -MM25DGame.Instance.Camera.Right(Boss)))
                {
                    if (pm.Sprite.MirrorHz)
                    {
                        changeWalkDir(true, false);
                    }
                    else
                    {
                        pm.CancelSlide();
                        changeWalkDir(false, true);
                    }
                }

            }
            if (Boss.InvertMovement())
            {
                // With inverted movement, the ray direction and the resulting turn are both
                // flipped.
                if (pm.NewBody.rayCastWall(10,
                    (Boss.Sprite.MirrorHz)
                        ? -MM25DGame.Instance.Camera.Right(Boss)
                        : MM25DGame.Instance.Camera.Right(Boss)))
                {
                    if (pm.Sprite.MirrorHz)
                    {
                        changeWalkDir(false, true);
                    }
                    else
                    {
                        changeWalkDir(true, false);
                    }
                }
            }

            // Example: after a shot sets 800 ms, 16 ms frames bring it to zero in 50 frames; the
            // value is clamped at 0 so CanShoot can test for equality.
            if (_elapsedSlideTime >= 0)
            {
                _elapsedSlideTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedSlideTime <= 0)
                {
                    _elapsedSlideTime = 0;
                }
            }
            if (_elapsedShootTime >= 0)
            {
                _elapsedShootTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedShootTime <= 0)
                {
                    _elapsedShootTime = 0;
                }
            }




            // Advances the nine buttons JustPressed -> Pressed -> JustReleased -> Released, one step
            // per frame, so a released button stays released until Control presses it.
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
            // Jump is put back to Pressed after aging, so it stays held for the whole jump instead
            // of decaying to JustReleased.
            if (pm.State == EnemyStates.Jump)
            {
                pi.Jump = ButtonStatePlus.Pressed;
            }
              
        }



        public override PlayerInput Control(GameTime gt, Player pl)
        {
            // Needs at least two players in multiplayer and one otherwise; with fewer there is no
            // input.
            if(MM25DGame.Instance.Players.Count < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ? 2 : 1)){
                return null;
            }

            ProtoMan pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;

            if (!deactivated)
            {
                // Each jump also walks in the current direction.
                if (CanJump())
                {
                    Jump(pi);
                    Walk(pi);
                    return pi;
                }
                // After three jumps, the next attack waits for Idle and for Jump to have aged
                // fully to Released.
                if (pm.State == EnemyStates.Idle && _jumpsInARow >= 3)
                {
                    if (pi.Jump == ButtonStatePlus.Released)
                    {

                        if (!pm.Attacking && CanShoot() && Shoot(pi))
                        {
                            // Both directions are released so the shot is fired standing.
                            pi.Right = ButtonStatePlus.Released;
                            pi.Left = ButtonStatePlus.Released;
                            // The cooldown blocks further jumps until it ends, and the zeroed
                            // count then starts a new series of three.
                            _elapsedShootTime = _shootTime;
                            _jumpsInARow = 0;
                            return pi;
                        }
                        else if (CanSlide() && Slide(pi))
                        {
                            _elapsedSlideTime = _slideTime;
                            _jumpsInARow = 0;
                            return pi;
                        }

                    }
                }
                else if (pm.State == EnemyStates.Jump)
                {
                    Walk(pi);
                  
                }



            }


            return pi;
        }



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
            walkingL = left;
            walkingR = right;
        }

        private bool Shoot(PlayerInput pi)
        {
            ProtoMan pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;
            // rand.Next(2) returns 0 or 1, so half the calls return false and Control tries a
            // slide instead.
            if(rand.Next(2) < 1)
                return false;
            if (!pm.Attacking && pm.State == EnemyStates.Idle)
            {


                // Shots face the farthest player, while jumps and slides face the closest.
                FaceFarthestPlayer();
                pi.Shoot = ButtonStatePlus.JustPressed;

                return true;
            }
            return false;
        }

        private bool Jump(PlayerInput pi)
        {
            ProtoMan pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;
            if (!pm.IsOnGround() || pm.State == EnemyStates.Jump || pm.Attacking)
            {
                return false;
            }
                FaceClosestPlayer();
                pi.Jump = ButtonStatePlus.JustPressed;
                // Jump height comes from one of three speeds picked at random.
                switch (new Random().Next(0, 3))
                {
                    case 0:
                        pm.NewBody.JumpSpeed = 180f;
                        break;
                    case 1:
                        pm.NewBody.JumpSpeed = 210f;
                        break;
                    case 2:
                         pm.NewBody.JumpSpeed = 240f;
                        break;
                }
                
               
                _jumpsInARow++;
                return true;
        }

        private bool Slide(PlayerInput pi)
        {

            Robot pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
            ProtoMan pm2 = pm as ProtoMan;
            // Does nothing while the boss is airborne or already sliding.
            if (!pm2.IsOnGround() || pm2.State == EnemyStates.Sliding)
            {
                return false;
            }
                // Stops the body and aims the slide at the closest player's X and Z, with Y at 0;
                // the cast requires the boss to be a ShadowMan.
                pm.Sprite.Body.LinearVelocity = Vector3.Zero;

                (pm as ShadowMan).slideTarget = new Vector3(pm.ClosestPlayer().Robot.Sprite.Body.Position.X, 0, pm.ClosestPlayer().Robot.Sprite.Body.Position.Z);
                FaceClosestPlayer();
                // Jump JustPressed together with Down held is the slide input.
                pi.Jump = ButtonStatePlus.JustPressed;
                pi.Down = ButtonStatePlus.Pressed;
                return true;

        }
    }


}
