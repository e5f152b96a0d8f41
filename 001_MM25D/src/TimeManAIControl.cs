/*
 * Drives a TimeMan boss by building one PlayerInput per call to Control, as if a player were
 * pressing buttons. A state field moves the boss between a side switch (a walk plus two jumps
 * across the arena) and an attack pattern. The two slow patterns are picked only when the boss
 * reports slowed time. Counters kept across calls (amountofShots, jumps, shot and several
 * millisecond timers) carry each pattern from frame to frame, and four shots send the boss back to
 * the side switch. Update handles the boss's death; on the Wily4 stage that drops a power-up,
 * removes the last player and changes teleporter states.
 */
using System;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace MM25D
{

    public class TimeManAIControl : AIControl
    {
        /// <summary>
        /// Starts as SWITCHSIDES and returns to it after each four-shot attack; the other values
        /// are the attack patterns picked when a side switch ends.
        /// </summary>
        StateAITimeMan _state;

        /// <summary>
        /// Delays in milliseconds. Timers advanced by ElapsedGameTime times Globals.speedPlayer run
        /// on scaled time. The hovering wait and WAITBEFORESWITCHSLOWSHOOTTOJUMP are compared with
        /// unscaled timers.
        /// </summary>
        float WAITAFTERSWITCHINGSIDES = 150;
        float WAITBEFOREJUMPANDSHOOT = 20;
        float WAITBEFORESHOOTJUMPANDSHOOT = 100;
        float WAITBEFORESHOOTINGTWICEWHILEHOVERING = 320;
        float WAITBEFORESHOOTINGSLOW = 320;
        float WAITBEFORESWITCHSLOWJUMPTOSHOOT = 100;
        float WAITBEFORESWITCHSLOWSHOOTTOJUMP = 75;
        /// <summary>
        /// Shots fired in the current attack, capped at 4; reaching 4 returns the boss to
        /// SWITCHSIDES once it is idle. In SLOWJUMPSHOOT an odd count (1 or 3) keeps the boss
        /// hovering.
        /// </summary>
        int amountofShots;
        /// <summary>
        /// Advanced by Update's button cycle; Control builds and returns its own local PlayerInput
        /// on each call.
        /// </summary>
        PlayerInput pi = new PlayerInput();
        /// <summary>
        /// Set after a grounded shot in the jump-first patterns and cleared by Shoot and by each
        /// accepted jump; it picks which grounded branch of Control runs next.
        /// </summary>
        bool shot;

        /// <summary>
        /// Jumps taken in the current side switch. After two, the second using ChangeJumpSpeed(1),
        /// the next attack is chosen.
        /// </summary>
        int jumps;
        /// <summary>
        /// X range of the walk: walking right stops once past RightBoundary and walking left once
        /// below LeftBoundary. The constructor replaces both for multiplayer and for the Wily4
        /// stage.
        /// </summary>
        private float LeftBoundary = -380;
        private float RightBoundary = -240;
        /// <summary>
        /// Allows only one swap between the two slow patterns at two shots; it is cleared when a
        /// slow pattern is chosen.
        /// </summary>
        private bool switchSlowModes;
        /// <summary>
        /// Scaled timer that advances only in SLOWSHOOTJUMP and is zeroed in every other state; it
        /// is separate from _elapsedAfterSlowShoot.
        /// </summary>
        private float elapsedAfterSlowShoot;

        System.Random rand = new System.Random();
        private float elapsedAfterSwitchSides;
        private float _elapsedAfterJump;
        /// <summary>
        /// Unscaled timer for the grounded wait before jumping in SLOWJUMPSHOOT; zeroed when a slow
        /// pattern is chosen.
        /// </summary>
        private float _elapsedAfterSlowShoot = 0;
        /// <summary>
        /// Unscaled time spent hovering since the last hover shot.
        /// </summary>
        private float _elapsedAfterJumpShootSlow;

        public TimeManAIControl()
        {
            walkingL = false;
            walkingR = true;
            _uniqueName = "TimeMan AI";
            // Multiplayer moves the patrol range and, on Wily4, starts the walk to the left; in
            // single player only Wily4 changes the defaults.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if (StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    LeftBoundary = 2775;
                    RightBoundary = 2915;
                    walkingL = true;
                    walkingR = false;
                }
                else
                {
                    LeftBoundary = 110;
                    RightBoundary = 250;
                }
            }
            else if (StageScreen.Instance.GetStageName().Contains("Wily4"))
            {
                LeftBoundary = 1350;
                RightBoundary = 1490;
                walkingL = true;
                walkingR = false;
            }

            _state = StateAITimeMan.SWITCHSIDES;
            rand = new Random();
        }

        /// <summary>
        /// Runs every frame. When the boss is missing or out of life, it either ends the Wily4
        /// encounter or hands over to OnDestroyUpdate, then returns. Otherwise it advances the
        /// held-button cycle of the pi field.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            ProtoMan pro = Boss as ProtoMan;
            Robot r = Boss;
            // The null test comes first so Life is read only on an existing boss.
            if (Boss == null || Boss.Life <= 0)
            {
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    // The power-up is only dropped when a boss body still exists.
                    if (Boss != null)
                    {
                        PowerUp po = new PowerUp(Boss.Sprite.Body.Position);
                        po.PowerUpType = PowerUpType.LifeEnergyBig;
                    }
                    // Removing this component stops further updates. The boss is taken to be the
                    // last entry in Players; it is removed from the game and then from the list.
                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                    // After this fight teleporter 10 becomes broken and teleporter 18 enabled.
                    foreach (DynamicMeshObjectInitializer_Teleporter tp in StageScreen.Instance.stage.Teleporters)
                    {
                        if (tp.Idx == 10)
                        {
                            tp.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                        }
                        if (tp.Idx == 18)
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

            // Steps each of the nine buttons: Released becomes Pressed, Pressed becomes
            // JustReleased and JustReleased becomes Released, so an idle button loops every three
            // frames. Any other value, such as JustPressed, is left unchanged.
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
        /// Returns null until enough players exist (two in multiplayer, one otherwise), or when the
        /// last player's robot is not a TimeMan. Otherwise the steps run in this order: waits, shot
        /// timing, hover, slow-mode swap, side switch, jump hold, end of attack, then walking.
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player pl)
        {
            if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1)) return null;

            TimeMan pro = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as TimeMan;
            if (pro == null) return null;

            PlayerInput pi = new PlayerInput();

            // Between jump-and-shoot cycles the boss waits on the ground, and the timer grows only
            // while it is idle and not attacking. The wait is 20 ms after a shot and 100 ms before
            // one. Example: at 16 ms frames and speedPlayer 1, six idle frames return an empty
            // input and the seventh, at 112 ms, continues.
            if (_state == StateAITimeMan.JUMPANDSHOOT && pro.NewBody.isFullyTouchingGround())
            {
                if (pro.State == EnemyStates.Idle && !pro.Attacking)
                {
                    _elapsedAfterJump += gt.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                }
                if (_elapsedAfterJump < (shot ? WAITBEFOREJUMPANDSHOOT : WAITBEFORESHOOTJUMPANDSHOOT))
                {
                    return pi;
                }

                _elapsedAfterJump = 0;
            }
            // After the second landing of a side switch, the first frame reverses the walk
            // direction and presses it. The boss then pauses for 150 scaled ms before the attack
            // choice further down runs.
            if (_state == StateAITimeMan.SWITCHSIDES && jumps == 2 && pro.NewBody.isFullyTouchingGround())
            {
                if (elapsedAfterSwitchSides == 0)
                {
                    changeWalkDir(!walkingL, !walkingR);
                    Walk(pi);
                }
                elapsedAfterSwitchSides += gt.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                if (elapsedAfterSwitchSides < WAITAFTERSWITCHINGSIDES)
                {
                    return pi;
                }

                elapsedAfterSwitchSides = 0;
            }

            if (_state != StateAITimeMan.SLOWSHOOTJUMP)
            {
                elapsedAfterSlowShoot = 0;
            }
            else
            {
                elapsedAfterSlowShoot += gt.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            }

            // The first two branches fire at the top of a jump, when JustStartedGoingDown reports
            // the descent starting; SLOWJUMPSHOOT is caught by the first of them.
            if ((_state == StateAITimeMan.JUMPANDSHOOT || _state == StateAITimeMan.SLOWJUMPSHOOT) && pro.JustStartedGoingDown())
            {
                if (amountofShots < 4)
                {
                    Shoot(pi);
                    amountofShots++;
                }
            }
            else if ((_state == StateAITimeMan.SHOOTANDJUMP || _state == StateAITimeMan.SLOWJUMPSHOOT) && pro.JustStartedGoingDown())
            {
                if (amountofShots < 4)
                {
                    Shoot(pi);
                    amountofShots++;
                }
            }
            else if ((_state == StateAITimeMan.SHOOTANDJUMP || _state == StateAITimeMan.SLOWSHOOTJUMP) && pro.NewBody.isFullyTouchingGround()
                && (pro.State == EnemyStates.Idle || pro.State == EnemyStates.TipToe) && shot)
            {
                if (amountofShots < 4)
                {
                    if (_state != StateAITimeMan.SLOWSHOOTJUMP)
                    {
                        Shoot(pi);
                        amountofShots++;
                    }
                    else if (elapsedAfterSlowShoot >= WAITBEFORESHOOTINGSLOW || amountofShots == 0 || amountofShots == 2)
                    {
                        Shoot(pi);
                        amountofShots++;
                    }
                }
            }
            else if ((_state == StateAITimeMan.JUMPANDSHOOT || _state == StateAITimeMan.SLOWSHOOTJUMP) && pro.NewBody.isFullyTouchingGround()
                && (pro.State == EnemyStates.Idle || pro.State == EnemyStates.TipToe) && !shot)
            {
                if (amountofShots < 4)
                {
                    if (_state != StateAITimeMan.SLOWSHOOTJUMP)
                    {
                        Shoot(pi);
                        amountofShots++;
                        shot = true;
                    }
                    else if (elapsedAfterSlowShoot >= WAITBEFORESHOOTINGSLOW || amountofShots == 0)
                    {
                        elapsedAfterSlowShoot = 0;
                        Shoot(pi);
                        amountofShots++;
                        shot = true;
                    }
                    else if (elapsedAfterSlowShoot >= WAITBEFORESWITCHSLOWJUMPTOSHOOT)
                    {
                        elapsedAfterSlowShoot = 0;
                        Shoot(pi);
                        amountofShots++;
                        shot = true;
                    }
                }
            }
            else if ((_state == StateAITimeMan.SHOOTANDJUMP || _state == StateAITimeMan.SLOWJUMPSHOOT) && pro.NewBody.isFullyTouchingGround()
                && (pro.State == EnemyStates.Idle || pro.State == EnemyStates.TipToe) && shot)
            {
                _elapsedAfterSlowShoot += (float)gt.ElapsedGameTime.Milliseconds;
                if (_state == StateAITimeMan.SLOWJUMPSHOOT && _elapsedAfterSlowShoot >= WAITBEFORESWITCHSLOWSHOOTTOJUMP)
                {
                    if (amountofShots < 4 && Jump(pi))
                    {
                        shot = false;
                    }
                }
                else if (_state == StateAITimeMan.SHOOTANDJUMP && amountofShots < 4 && Jump(pi))
                {
                    shot = false;
                }
            }
            else if (_state == StateAITimeMan.SLOWJUMPSHOOT && pro.NewBody.isFullyTouchingGround()
                && (pro.State == EnemyStates.Idle || pro.State == EnemyStates.TipToe))
            {
                _elapsedAfterSlowShoot += (float)gt.ElapsedGameTime.Milliseconds;
                if (_state == StateAITimeMan.SLOWJUMPSHOOT && _elapsedAfterSlowShoot >= WAITBEFORESWITCHSLOWSHOOTTOJUMP)
                {
                    if (amountofShots < 4 && Jump(pi))
                    {
                        shot = false;
                    }
                }
            }
            else if (_state == StateAITimeMan.JUMPANDSHOOT && pro.NewBody.isFullyTouchingGround()
                && (pro.State == EnemyStates.Idle || pro.State == EnemyStates.TipToe))
            {
                if (shot)
                {
                    if (amountofShots < 4 && Jump(pi))
                    {
                        shot = false;
                    }
                }
            }

            // While hovering after the first or third shot, another shot fires after 320 unscaled
            // ms and the hover is cancelled, so the count goes from 1 to 2 or from 3 to 4.
            // Example: at 16 ms frames this happens on the twentieth hovering frame.
            if (pro.IsHover())
            {
                _elapsedAfterJumpShootSlow += gt.ElapsedGameTime.Milliseconds;
                if (amountofShots == 1 || amountofShots == 3)
                {
                    if (_elapsedAfterJumpShootSlow >= WAITBEFORESHOOTINGTWICEWHILEHOVERING)
                    {
                        amountofShots++;
                        Shoot(pi);
                        _elapsedAfterJumpShootSlow = 0;
                        pro.CancelHover();
                    }
                }
            }
            // Hover is requested every frame while the slow jump pattern has an odd count, which
            // keeps the boss in the air until the hover shot above cancels it.
            if (_state == StateAITimeMan.SLOWJUMPSHOOT)
            {
                if (amountofShots == 1 || amountofShots == 3)
                    pro.Hover(); //stay in the air
            }

            // At two shots the slow patterns swap once. SLOWJUMPSHOOT becomes SLOWSHOOTJUMP, but
            // only on the ground, and SLOWSHOOTJUMP becomes SLOWJUMPSHOOT. The last two shots
            // therefore follow the other pattern, and switchSlowModes stops the swap from
            // repeating while the count stays at 2.
            if (_state == StateAITimeMan.SLOWJUMPSHOOT && amountofShots == 2 && !switchSlowModes && pro.NewBody.isFullyTouchingGround())
            {
                _state = StateAITimeMan.SLOWSHOOTJUMP;
                switchSlowModes = true;
            }

            else if (_state == StateAITimeMan.SLOWSHOOTJUMP && amountofShots == 2 && !switchSlowModes)
            {
                _state = StateAITimeMan.SLOWJUMPSHOOT; //get back to starting point
                switchSlowModes = true;
            }

            // A side switch takes two jumps, each only from the ground and with no jump already
            // pending. Once supported and idle afterwards, jump speed goes back to 0, jumps resets
            // and the next attack is picked.
            if (_state == StateAITimeMan.SWITCHSIDES)
            {
                if (jumps < 2)
                {
                    if (pro.NewBody.isFullyTouchingGround())
                    {
                        if (pro.NewBody.tryToJump == false)
                        {
                            if (jumps == 1)
                            {
                                pro.ChangeJumpSpeed(1);
                            }
                            if (Jump(pi))
                                jumps++;
                        }
                    }
                }
                else
                {
                    if (pro.NewBody.SupportFinder.HasSupport && pro.State == EnemyStates.Idle)
                    {
                        pro.ChangeJumpSpeed(0);
                        jumps = 0;
                        // With slowed time, each slow pattern has a 1 in 2 chance, and
                        // SLOWJUMPSHOOT jumps at once. Without it, JUMPANDSHOOT starts with a jump
                        // half the time.
                        if (pro.SlowedTime())
                        {
                            _elapsedAfterSlowShoot = 0;
                            //choose between slow shooting jumping or slow jumping shooting
                            if (ThrowDice(2, 1))
                            {
                                _state = StateAITimeMan.SLOWJUMPSHOOT;
                                Jump(pi);
                            }
                            else
                            {
                                _state = StateAITimeMan.SLOWSHOOTJUMP;
                            }
                            switchSlowModes = false;
                        }
                        else
                        {
                            _state = StateAITimeMan.JUMPANDSHOOT;
                            if (ThrowDice(2, 1))
                                Jump(pi);
                        }
                        shot = false;
                    }
                }
            }

            // Holds Jump as Pressed on every airborne frame after the JustPressed of the take-off
            // frame.
            if (pro.NewBody.isFullyTouchingGround() == false)
            {
                pi.Jump = ButtonStatePlus.Pressed;
            }

            // The attack ends at four shots once the boss is idle; for SHOOTANDJUMP the last jump
            // must also have cleared shot.
            if (((_state == StateAITimeMan.JUMPANDSHOOT || _state == StateAITimeMan.SLOWJUMPSHOOT || _state == StateAITimeMan.SLOWSHOOTJUMP) && amountofShots >= 4)
                || (_state == StateAITimeMan.SHOOTANDJUMP && !shot && amountofShots >= 4))
            {
                if (pro.State == EnemyStates.Idle)
                {
                    _state = StateAITimeMan.SWITCHSIDES;
                    amountofShots = 0;
                }
            }

            // In SWITCHSIDES the boss walks until it passes the boundary ahead of it. Example with
            // the defaults: walking right stops once X exceeds -240, and walking left once X drops
            // below -380.
            if (!deactivated)
            {
                if (_state == StateAITimeMan.SWITCHSIDES)
                {
                    if (walkingR)
                    {
                        if (pro.NewBody.Body.Position.X > RightBoundary)
                        {
                            return pi;
                        }
                    }
                    if (walkingL)
                    {
                        if (pro.NewBody.Body.Position.X < LeftBoundary)
                        {
                            return pi;
                        }
                    }
                    Walk(pi);
                }
            }

            return pi;
        }

        /// <summary>
        /// Presses Left when walkingL is set and Right otherwise; walkingR is not read.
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
        /// Callers pass the negation of both flags to reverse the walk.
        /// </summary>
        private void changeWalkDir(bool left, bool right)
        {
            this.walkingL = left;
            this.walkingR = right;
        }

        /// <summary>
        /// Presses Shoot for one frame and always returns true. It also clears shot, so callers
        /// that rely on shot set it again.
        /// </summary>
        private bool Shoot(PlayerInput pi)
        {
            shot = false;
            Player n = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
            Robot rob = n.Robot;
            pi.Shoot = ButtonStatePlus.JustPressed;
            return true;
        }

        /// <summary>
        /// Accepts a jump only when the last player's robot is on the ground, not already in its
        /// jump state and not attacking; on success it presses Jump for one frame.
        /// </summary>
        private bool Jump(PlayerInput pi)
        {
            ProtoMan pro = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as ProtoMan;
            if (!pro.IsOnGround() || pro.State == EnemyStates.Jump || pro.Attacking)
            {
                return false;
            }

            pi.Jump = ButtonStatePlus.JustPressed;

            return true;
        }

        /// <summary>
        /// rand.Next(sides) returns 0 to sides-1, and the values below winningSides win;
        /// ThrowDice(2, 1) is a 1 in 2 chance.
        /// </summary>
        private bool ThrowDice(int sides, int winningSides)
        {
            return rand.Next(sides) < winningSides;
        }
    }
}
