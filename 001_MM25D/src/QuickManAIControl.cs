/*
 * Drives a boss as an AI player that mixes jumps, hops, dashes and long horizontal jumps, and
 * fires a three-shot spread while coming down from a jump. Control makes a new movement choice
 * when the 500 ms tick has elapsed or on a grounded low-speed frame outside a dash, and acts on it
 * only while the boss has support. It builds a fresh PlayerInput each call and then walks in the
 * current direction. Update handles the shot timer and the spread, ages the field PlayerInput, and
 * on the boss's death either tears down the boss player and switches teleporters in a Wily4 stage
 * or hands over to OnDestroyUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class QuickManAIControl : AIControl
    {
        /// <summary>
        /// Last chosen movement. JUMP gates the spread shot, and DASH stops landings from forcing a
        /// new choice.
        /// </summary>
        private QMAIState _state;
        private float _elapsedShootingTime = 0;
        /// <summary>
        /// Minimum time between spreads, 4000 ms.
        /// </summary>
        private float SHOOTINGTIME = 4 * 1000;
        System.Random rand = new Random();
        private float _elapsedAI = 0;
        /// <summary>
        /// Decision tick, 500 ms.
        /// </summary>
        private float _updateAI = 5 * 100;
        private bool Attacking;
        /// <summary>
        /// Countdown in milliseconds, started from _shootTime after each spread and clamped at
        /// zero.
        /// </summary>
        private float _attackelapsed = 0;

        /// <summary>
        /// Aged in Update; Control returns its own local PlayerInput instead.
        /// </summary>
        private PlayerInput pi = new PlayerInput();

        public QuickManAIControl()
        {
            _uniqueName = "QuickMan AI";
            // Starting the tick full lets the first grounded Control call decide at once.
            _elapsedAI = _updateAI;
        }
        
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _elapsedShootingTime += gameTime.ElapsedGameTime.Milliseconds;

            ProtoMan cpu = Boss as ProtoMan;
            Robot r = Boss;

            if (Boss == null || Boss.Life <= 0)
            {
                // In a Wily4 stage, the boss's death drops a big life-energy power-up and removes
                // both this AI and the last player. It then breaks teleporter 2 and enables
                // teleporter 11.
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    if (Boss != null)
                    {
                        PowerUp p = new PowerUp(Boss.Sprite.Body.Position);
                        p.PowerUpType = PowerUpType.LifeEnergyBig;
                    }

                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Components.Remove(MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]);

                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);

                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                        if (tp.Idx == 2)       
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                        if (tp.Idx == 11)
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }

            // Fires only while in the JUMP state, moving downward, with the timer past 4000 ms.
            if (_state == QMAIState.JUMP && cpu.NewBody.Body.LinearVelocity.Y < 0 && _elapsedShootingTime > SHOOTINGTIME)
            {
                _elapsedShootingTime -= SHOOTINGTIME;

                ((QuickMan)cpu).Shoot();

                // All three projectiles start 6 units along Z from the boss.
                QuickManProjectile proj = new QuickManProjectile(cpu.NewBody.Body.Position + new Vector3(0, 0, 6), 0, cpu.CurrentIgnoredAxisISZ(), r);
                QuickManProjectile proj2 = new QuickManProjectile(cpu.NewBody.Body.Position + new Vector3(0, 0, 6), 0, cpu.CurrentIgnoredAxisISZ(), r);
                QuickManProjectile proj3 = new QuickManProjectile(cpu.NewBody.Body.Position + new Vector3(0, 0, 6), 0, cpu.CurrentIgnoredAxisISZ(), r);

                Robot target = r.ClosestPlayer().Robot;

                proj.SetRealTarget(target.Sprite.Body.Position + new Vector3(0, 0, 6));
                proj2.SetRealTarget(target.Sprite.Body.Position + new Vector3(0, 0, 6));
                proj3.SetRealTarget(target.Sprite.Body.Position + new Vector3(0, 0, 6));

                // The first shot aims at the target plus 6 along Z. When CurrentIgnoredAxisISZ is
                // true, the other two aim 10 units to either side along X; otherwise all three aim
                // at the same point, target plus (0, 0, 6).
                proj.Shoot(Vector3.Zero, ((ProtoMan)target).NewBody.Body.Position + new Vector3(0, 0, 6));

                if (cpu.CurrentIgnoredAxisISZ())
                {
                    proj2.Shoot(Vector3.Zero,
                                   ((ProtoMan)target).NewBody.Body.Position - new Vector3(2.5f * 4, 0, -6));
                    proj3.Shoot(Vector3.Zero, ((ProtoMan)target).NewBody.Body.Position + new Vector3(2.5f * 4, 0, 6));
                }
                else
                {
                    proj2.Shoot(Vector3.Zero,
                                   ((ProtoMan)target).NewBody.Body.Position - new Vector3(0, 0, -6));
                    proj3.Shoot(Vector3.Zero, ((ProtoMan)target).NewBody.Body.Position + new Vector3(0, 0, 6));
                }                                               

                _attackelapsed = _shootTime;
            }

            if (_attackelapsed > 0)
            {
                _attackelapsed -= gameTime.ElapsedGameTime.Milliseconds;

                if (_attackelapsed <= 0)
                    _attackelapsed = 0;                
            }    


            // Ages each button one step per frame: JustPressed becomes Pressed, Pressed becomes
            // JustReleased, and JustReleased becomes Released.
            for (int i = 0; i < (int)PlayerInput.PI.NUMINPUTS; ++i)
            {
                ButtonStatePlus newstate = pi.Get(i);

                if (newstate == ButtonStatePlus.JustPressed)
                    newstate = ButtonStatePlus.Pressed;
                else if (newstate == ButtonStatePlus.Pressed)
                    newstate = ButtonStatePlus.JustReleased;
                else if (newstate == ButtonStatePlus.JustReleased)
                    newstate = ButtonStatePlus.Released;

                pi.Set(newstate, i);
            }            

            if (cpu.State == EnemyStates.Jump)
                pi.Jump = ButtonStatePlus.Pressed;
        }

        public override PlayerInput Control(GameTime gt, Player pl)
        {            
            // Returns no input until two players exist in multiplayer mode, or one otherwise.
            if (MM25DGame.Instance.Players.Count < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ? 2 : 1))
                return null;
            
            // The controlled boss is the robot of the last player in the list.
            ProtoMan self = (MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot as ProtoMan);

            PlayerInput pi = new PlayerInput();

            _elapsedAI += gt.ElapsedGameTime.Milliseconds;

            // Decides when the tick has elapsed, or at once on any supported frame with vertical
            // speed below 10 unless dashing. Without support, nothing is chosen and the tick keeps
            // running.
            if (_elapsedAI >= _updateAI || (self.NewBody.SupportFinder.HasSupport && self.NewBody.Body.LinearVelocity.Y < 10 && _state != QMAIState.DASH))
            {
                if (self.NewBody.SupportFinder.HasSupport)
                {
                    // Resets the walking speed before each choice, undoing the 100 from Dash and
                    // the 250 from HorizontalJump.
                    self.WalkingSpeed = 45;

                    _elapsedAI = 0;

                    FaceClosestPlayer();

                    // A roll of 0..99: 0-49 jumps (50%), 50-69 hops (20%), 70-96 dashes (27%) and
                    // 97-99 does a horizontal jump (3%).
                    int dice = new Random().Next(0,100);

                    if (dice < 50)
                        Jump(pi);
                    else if (dice < 70)
                        Hop(pi);
                    else if (dice < 97)
                        Dash(pi);
                    else
                        HorizontalJump(pi);
                }
            }

            // Walking is added after any choice, so jumps and dashes keep their horizontal
            // movement.
            if (!deactivated && !Attacking)
                Walk(pi);            

            return pi;
        }

        private void Walk(PlayerInput pi)
        {
            // Holds Left when walkingL is set and Right otherwise.
            if (walkingL)
                pi.Left = ButtonStatePlus.Pressed;
            else
                pi.Right = ButtonStatePlus.Pressed;
        }

        private void changeWalkDir(bool left, bool right)
        {
            // Stores the walk flags without changing the sprite.
            walkingL = left;
            walkingR = right;
        }

        private bool Shoot(PlayerInput pi)
        {
            Robot r = MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot;
            
            // Faces the farthest player and presses shoot for one frame.
            FaceFarthestPlayer();            
            pi.Shoot = ButtonStatePlus.JustPressed;

            return true;
        }

        private bool Jump(PlayerInput pi)
        {
            // The state is set before the guard, so a refused jump still counts as JUMP for the
            // spread check.
            _state = QMAIState.JUMP;

            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);

            if (!self.IsOnGround() || self.State == EnemyStates.Jump || self.Attacking)
                return false;

            // Adds a random 0..199 of upward speed on top of the normal jump press.
            self.Sprite.Body.LinearVelocity += new Vector3(0, new Random().Next(0, 200), 0);
            pi.Jump = ButtonStatePlus.JustPressed;

            return true;
        }

        private bool Hop(PlayerInput pi)
        {
            _state = QMAIState.HOP;

            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);

            if (!self.IsOnGround() || self.State == EnemyStates.Jump || self.Attacking)
                return false;

            // A short jump of 130 upward speed, set directly without pressing the jump button.
            self.State = EnemyStates.Jump;
            self.Sprite.Body.LinearVelocity += new Vector3(0, 130, 0);

            return true;
        }

        private bool HorizontalJump(PlayerInput pi)
        {
            _state = QMAIState.HORIZONTALJUMP;

            ProtoMan self = (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan);

            if (!self.IsOnGround() || self.State == EnemyStates.Jump || self.Attacking)
                return false;

            self.State = EnemyStates.Jump;
            // Adds 170 upward speed and sets a walking speed of 250, so the following Walk carries
            // the boss far sideways.
            self.Sprite.Body.LinearVelocity += new Vector3(0, 170, 0);
            self.WalkingSpeed = 250;
            
            return true;
        }

        private void Dash(PlayerInput pi)
        {
            // A dash only raises the walking speed to 100. Because DASH blocks landing-triggered
            // choices, the dash lasts until the next 500 ms tick.
            _state = QMAIState.DASH;

            (MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan).WalkingSpeed = 100;
        }

        private bool ThrowDice(int sides, int winningSides)
        {
            // True with probability winningSides/sides; for example, (3, 1) succeeds one time in
            // three.
            return new System.Random().Next(sides) < winningSides;
        }
    }
}
