/*
 * Makes a boss patrol between two X boundaries chosen by stage and player mode, turning at each
 * edge and sometimes jumping there or queuing a shot. Now and then it makes a high jump and fires
 * on the way down. Update counts down the attack cooldown and the post-attack wait, and raises the
 * ScreenEdge flags. Control consumes those flags, carries the jump-and-shoot attack across frames
 * through Attacking and shot, jumps at ledges and walls, and otherwise walks. It returns the same
 * PlayerInput on every call and edits its button states directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class SnakeManAIControl : AIControl
    {
        /// <summary>
        /// Default patrol limits. The constructor moves them to 5267..5433 in multiplayer outside
        /// Wily4, 2460..2630 in multiplayer Wily4, and 1035..1205 in single-player Wily4.
        /// </summary>
        float LeftBoundary = 3107, RightBoundary = 3273;
        /// <summary>
        /// Kept across calls; its button states change only through Control and its helpers.
        /// </summary>
        private PlayerInput pi = new PlayerInput();
        /// <summary>
        /// Index 0 marks the left boundary and index 1 the right one. Update sets them and Control
        /// clears them after turning.
        /// </summary>
        private bool[] ScreenEdge = { false, false };
        /// <summary>
        /// Cooldown between attack rolls (300 ms) and the pause after an attack starts (1400 ms).
        /// </summary>
        private float _attackjumpCounter = 300;
        private float _waitdelay = 1400;
        private bool Attacking;
        /// <summary>
        /// Set once the descent shot has been pressed, so a landing ends the attack only after a
        /// shot.
        /// </summary>
        private bool shot;
        /// <summary>
        /// Ledge-jump decision, redrawn whenever the boss is fully on the ground.
        /// </summary>
        private bool dice;
        /// <summary>
        /// Queued by an edge roll; it forces the next attack roll to succeed and skips the edge
        /// jump.
        /// </summary>
        private bool Prep2Shoot;
        private bool ledgefall;
     
        private float _attackelapsed = 0,
                      _waitelapsed = 0;

        /// <summary>
        /// Walk direction saved at take-off and restored when the attack lands.
        /// </summary>
        private bool _originLeft, _originRight;

        System.Random rand = new Random();

        public SnakeManAIControl()
        {
            _uniqueName = "SnakeMan AI";

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if (!StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    LeftBoundary = 5267;
                    RightBoundary = 5433;
                }
                else
                {
                    LeftBoundary = 2460;
                    RightBoundary = 2630;
                }
            }
            else if (StageScreen.Instance.GetStageName().Contains("Wily4"))
            {
                LeftBoundary = 1035;
                RightBoundary = 1205;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            ProtoMan cpu = Boss as ProtoMan;
           Robot r = Boss;

            if (Boss == null || Boss.Life <= 0)
            {
                // The Wily4 teardown drops a big life-energy power-up, removes this AI and the
                // last player, breaks teleporter 3 and enables teleporter 12.
                if (Boss != null && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    PowerUp p = new PowerUp(Boss.Sprite.Body.Position);
                    p.PowerUpType = PowerUpType.LifeEnergyBig;

                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Components.Remove(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]);

                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);

                    // Clearing Boss sends later updates to OnDestroyUpdate instead of repeating
                    // this teardown.
                    Boss = null;

                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                        if (tp.Idx == 3)
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                        if (tp.Idx == 12)
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }
            
            // The cooldown only runs while no wait is pending. After an attack, the next roll
            // therefore comes about 1400 + 300 = 1700 ms later.
            if (_attackelapsed > 0 & _waitelapsed <= 0)
            {
                _attackelapsed -= gameTime.ElapsedGameTime.Milliseconds;

                if (_attackelapsed < 0)
                    _attackelapsed = 0;                
            }

            if (_waitelapsed > 0)
            {
                _waitelapsed -= gameTime.ElapsedGameTime.Milliseconds;

                if (_waitelapsed < 0)
                    _waitelapsed = 0;
            }

            // An edge counts only when the sprite's MirrorHz matches that side: false for the left
            // edge and true for the right one.
            if (r.Sprite.Body.Position.X < LeftBoundary &&
                !cpu.Sprite.MirrorHz)
                ScreenEdge[0] = true;

            if (r.Sprite.Body.Position.X > RightBoundary &&
                cpu.Sprite.MirrorHz)
                ScreenEdge[1] = true;
        }

        public override PlayerInput Control(GameTime gt, Player pl)
        {
            if (MM25DGame.Instance.Players.Count < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ? 2 : 1))
                return null;

            Robot qm = MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot;
            ProtoMan self = (qm as ProtoMan);


            if (ScreenEdge[0])
            {
                // One chance in three queues a shot; otherwise the boss jumps at the edge. Either
                // way it turns to walk right.
                if(ThrowDice(3,1))
                {
                    Prep2Shoot = true;
                }

                if (!Prep2Shoot)
                    Jump(pi);

                changeWalkDir(false, true);
                
                ScreenEdge[0] = false;
            }
            if(ScreenEdge[1])
            {
                if (ThrowDice(3, 1))
                {
                    Prep2Shoot = true;
                }
                if (!Prep2Shoot)
                    Jump(pi);

                changeWalkDir(true, false);

                ScreenEdge[1] = false;
            }


            // While an attack jump is moving down, shoot is pressed again on each such frame.
            if (Attacking && qm.Sprite.Body.LinearVelocity.Y < 0)
            {
                Shoot(pi);
                shot = true;
            }

            // Landing after the shot ends the attack, releases shoot and restores the walk
            // direction saved at take-off.
            if (Attacking && self.NewBody.IsSupported && shot)
            {
                Attacking = false;
                shot = false;

                pi.Shoot = ButtonStatePlus.Released;

                changeWalkDir(_originLeft, _originRight);
            }

            // Attack roll in the middle area once the cooldown is over and no edge is pending. A
            // failed roll restarts the 300 ms cooldown. A refused JumpAndShoot sets no cooldown,
            // so it retries on the next frame.
            if (self.NewBody.MiddleGround(3) && !Attacking && _attackelapsed <= 0 && !ScreenEdge[0] && !ScreenEdge[1])
            {
                if (ThrowDice(3, 1) || Prep2Shoot)
                {
                    if (JumpAndShoot(pi))
                    {
                        _attackelapsed = _attackjumpCounter;

                        Attacking = true;
                        shot = false;
                        Prep2Shoot = false;

                        // Horizontal input stops and the 1400 ms wait blocks walking while the
                        // attack plays out.
                        pi.Left = ButtonStatePlus.Released;
                        pi.Right = ButtonStatePlus.Released;

                        _waitelapsed = _waitdelay;
                    }
                }
                else
                    _attackelapsed = _attackjumpCounter;
            }

            // Releasing jump on the ground lets the next JustPressed register as a new press.
            if (self.IsOnGround())
            {
                if(pi.Jump != ButtonStatePlus.Released)
                    pi.Jump = ButtonStatePlus.Released;
            }

            // During an attack, the ledge, wall and walk logic is skipped.
            if (Attacking || shot) 
                return pi;
           
            if (self.NewBody.isFullyTouchingGround())
            {
                // ThrowDice(5, 3) gives a 3-in-5 chance to jump when the ground runs out under
                // part of the body.
                dice = ThrowDice(5, 3);
                ledgefall = false;
            }
            if (!self.NewBody.isFullyTouchingGround() && dice)
            {
                Jump(pi);
            }
            else if (!self.IsOnGround() && Falling(pi))
            {
                ledgefall = true;

                pi.Left = ButtonStatePlus.Released;
                pi.Right = ButtonStatePlus.Released;
            }

            // Casts 8 units ahead along the camera's right axis, or its negation depending on
            // MirrorHz, and jumps at a wall unless already jumping.
            if (self.NewBody.rayCastWall(8, qm.Sprite.MirrorHz ? MM25DGame.Instance.Camera.Right(qm) : -MM25DGame.Instance.Camera.Right(qm)))
            {
                if (self.State != EnemyStates.Jump)
                    Jump(pi);
            }            

            if (!deactivated && !Attacking && !Falling(pi) && _waitelapsed <= 0 && !ledgefall)
                Walk(pi);

            return pi;
        }

        private void Walk(PlayerInput pi)
        {
            // Releases the opposite direction. A released key becomes Pressed directly, and any
            // state other than Pressed becomes JustPressed.
            if (walkingL)
            {
                pi.Right = ButtonStatePlus.Released;

                if (pi.Left == ButtonStatePlus.Released)
                    pi.Left = ButtonStatePlus.Pressed;
                else if(pi.Left != ButtonStatePlus.Pressed)
                    pi.Left = ButtonStatePlus.JustPressed;
            }
            else
            {
                pi.Left = ButtonStatePlus.Released;

                if (pi.Right == ButtonStatePlus.Released)
                    pi.Right = ButtonStatePlus.Pressed;
                else if(pi.Right != ButtonStatePlus.Pressed)
                    pi.Right = ButtonStatePlus.JustPressed;
            }
            
        }

        private bool Falling(PlayerInput pi)
        {
            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);
            
            // Airborne with the jump button neither Released nor Pressed, for example JustPressed.
            if (pi.Jump != ButtonStatePlus.Released && pi.Jump != ButtonStatePlus.Pressed && !self.IsOnGround())
                return true;

            return false;
        }

        private void changeWalkDir(bool left, bool right)
        {
            walkingL = left;
            walkingR = right;
        }

        private bool Shoot(PlayerInput pi)
        {
            Robot r = MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot;
            
            FaceFarthestPlayer();            
            pi.Shoot = ButtonStatePlus.JustPressed;

            return true;
        }

        private bool Jump(PlayerInput pi)
        {
            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);
            
            // Refuses while airborne, jumping or attacking; otherwise presses jump for this call's
            // input.
            if (!self.IsOnGround() || self.State == EnemyStates.Jump || self.Attacking)
                return false;
            
            pi.Jump = ButtonStatePlus.JustPressed;

            return true;
        }

        private bool ThrowDice(int sides, int winningSides)
        {
            // True with probability winningSides/sides; for example, (3, 1) succeeds one time in
            // three.
            return new System.Random().Next(sides) < winningSides;
        }

        private bool JumpAndShoot(PlayerInput pi)
        {
            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);

            // Refuses unless the boss is grounded and idle and CanShoot passes. On success it
            // saves the walk direction and adds 225 upward speed directly.
            if (!self.IsOnGround() || self.State == EnemyStates.Jump || self.Attacking || Attacking || !CanShoot())
                return false;

            _originLeft = walkingL; _originRight = walkingR;

            self.State = EnemyStates.Jump;
            self.Sprite.Body.LinearVelocity += new Vector3(0, 225, 0);

            return true;
        }

        private bool CanShoot()
        {
            Robot qm = MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot;
            ProtoMan pm = (qm as ProtoMan);

            // Requires a ready weapon, no attack in progress and a supported body.
            if (!qm.Weapon.CanShoot())
                return false;

            if (Attacking)
                return false;

            if (!pm.NewBody.IsSupported)
                return false;

            return true;
        }

        private bool Slide(PlayerInput pi)
        {
            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);

            // Faces the closest player and presses Jump together with Down. It refuses while
            // airborne or already sliding.
            if (!self.IsOnGround() || self.State == EnemyStates.Sliding)
                return false;

            FaceClosestPlayer();
            pi.Jump = ButtonStatePlus.JustPressed;
            pi.Down = ButtonStatePlus.Pressed;

            return true;
        }
    }
}
