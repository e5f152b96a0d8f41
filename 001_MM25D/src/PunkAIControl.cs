/*
 * Drives a Punk boss through a repeating cycle: a random two to four jumps in the attack phase, a
 * curl into a ball, a random one to three bounces, then a roll that lasts until the idle animation
 * returns. Update ages the shared PlayerInput button states, aims the shot at the closest player,
 * and starts a short delay when a jump turns from rising to falling; the shot fires once that
 * delay runs out. Control moves the phase along while the boss stands on the ground. The curl2 and
 * curl3 flags carry the final-bounce choice from Control's grounded branch into its airborne
 * branch, which ends the bounce in a roll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;

namespace MM25D
{
    public class PunkAIControl : AIControl
    {            
        private Punk b;
        
        /// <summary>
        /// Phase of the cycle. Control moves it between ATTACK, CURL, BOUNCE and ROLL, and Update
        /// moves it from IDLE to BOUNCE.
        /// </summary>
        private PunkState _state;
        /// <summary>
        /// Together with _elapsedTime, runs the delay between the top of a jump and the shot.
        /// </summary>
        bool startTimer = false;
        float _elapsedTime;

        /// <summary>
        /// Both values are in milliseconds. WAITINGTIME changes with the phase: 166.7 while
        /// attacking, 333.4 after the attack jumps end, and 0 while bouncing.
        /// </summary>
        float TIMERSHOOTING = 166.7f;
        float WAITINGTIME = 166.7f;
        
        /// <summary>
        /// Allows one delayed shot per jump: Jump sets it and firing clears it.
        /// </summary>
        bool canShoot = true;

        /// <summary>
        /// Control returns this same object on every call, and Update ages its button states frame
        /// by frame.
        /// </summary>
        private PlayerInput pi = new PlayerInput();

        /// <summary>
        /// The current and previous vertical speeds are compared to find the top of a jump. timer
        /// sums grounded milliseconds in Control. Each bounce adds JUMPSPEEDCURL * 3 = 150 of
        /// upward speed.
        /// </summary>
        private float currentYSpeed   = 0,
                         oldYSpeed    = 0,

                         shootTimer   = 0,
                         timer        = 0,

                         JUMPSPEEDCURL= 2*25;

        /// <summary>
        /// JUMPS is the attack-jump target (2..4) and JUMPSCURLED the bounce target (1..3).
        /// jumpsInARow counts toward whichever target the current phase uses and is reset on phase
        /// changes.
        /// </summary>
        int  JUMPS        = 0,
             JUMPSCURLED  = 0,

             jumpsInARow  = 0;

        /// <summary>
        /// Set on the landing that starts the last bounce; they tell Control's airborne branch to
        /// turn that bounce into a roll.
        /// </summary>
        bool curl2        = false,
             curl3        = false;

        System.Random rand = new Random();

        Vector3 target, source;      

        public PunkAIControl()
        {
            // Binds to the robot of the most recently added player.
            Robot r = MM25DGame.Instance.Players[(MM25DGame.Instance.Players.Count - 1)].Robot;           

            b = r as Punk;

            // Next(2, 5) returns 2, 3 or 4.
            JUMPS = rand.Next(2, 5);

            b.AIControlled = true;
        }

        public void Remove()
        {
            base.Remove();
            // Enabled is cleared after the base removal, so this component stops taking part in
            // updates.
            Enabled = false;
        }
        public override void Update(GameTime gameTime)
        {
            if (startTimer)
            {
                // Counts the shot delay. Once it reaches TIMERSHOOTING, one shot fires and the
                // delay stops until the next jump top.
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedTime >= TIMERSHOOTING)
                {
                    Shoot(pi);
                    startTimer = false;
                    canShoot = false;
                }                    
            }

            // Without a living boss, the AI removes itself and marks itself deactivated before it
            // would touch the boss's body.
            if (Boss == null || Boss.Life <= 0)
            {
                this.Remove();
                this.deactivated = true;
                return;
            }

            // Aim vector from the Punk's body to the closest player's sprite.
            b.DirtoShoot = b.ClosestPlayer().Robot.Sprite.Body.Position - b.NewBody.Body.Position;

            // Next(0, 2) yields 0 or 1, so about half the frames lift the aim by 20 units.
            if (rand.Next(0, 2) == 1)
            {
                b.DirtoShoot += Vector3.Up * (20);
            }


            oldYSpeed = currentYSpeed;
            currentYSpeed =b.NewBody.Body.LinearVelocity.Y;
            
            
            base.Update(gameTime);

            if (b == null || b.Life <= 0)
            {
                OnDestroyUpdate(gameTime);
                return;
            }            

            // Ages each button by one step per frame: JustPressed becomes Pressed, Pressed becomes
            // JustReleased, and JustReleased becomes Released. A jump press set by Jump is
            // therefore seen as new only for one frame.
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

            // While the Punk is in its jump state, the jump button is held at Pressed, overriding
            // the aging above.
            if (b.State == EnemyStates.Jump)
                pi.Jump = ButtonStatePlus.Pressed;

            // The vertical speed went from positive to negative during an attack jump that has not
            // fired yet, so the shot delay starts.
            if (oldYSpeed > 0 && currentYSpeed < 0 &&_state == PunkState.ATTACK && canShoot)
            {
                startTimer = true;
                _elapsedTime = 0;
            }

            // The Ball animation is showing while in IDLE, so a bounce count of 1..3 is drawn and
            // bouncing begins.
            if (b.Sprite.GetAnimSequence().Equals("Ball") && _state == PunkState.IDLE)
            {
                JUMPSCURLED = rand.Next(1,4);
                b.State = EnemyStates.Curl;
                _state = PunkState.BOUNCE;
            }
        }

        public override PlayerInput Control(GameTime gt, Player p)
        {
            // Returns no input until enough players exist: two in multiplayer mode, otherwise one.
            if (MM25DGame.Instance.Players.Count < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ? 2 : 1))
                return null;           

            if (!b.IsOnGround())
            {
                // Ends the last bounce in mid-air. With three bounces it rolls once the upward
                // speed drops below 60; with two bounces it rolls earlier in the rise, below 110.
                // The velocity is then zeroed.
                if (curl2 || curl3)
                {
                    if (b.NewBody.Body.LinearVelocity.Y < 60 && curl3)
                    {
                        _state = PunkState.ROLL;
                        b.Roll();
                        curl2 = curl3 = false;

                        b.NewBody.Body.LinearVelocity = Vector3.Zero;
                    }
                    else if (b.NewBody.Body.LinearVelocity.Y < 110 && curl2)
                    {
                        curl2 = curl3 = false;

                        _state = PunkState.ROLL;
                        b.Roll();
                        b.NewBody.Body.LinearVelocity = Vector3.Zero;
                    }
                }
            }

            // The phase machine only advances while the boss is grounded, not sliding and not
            // attacking, and only after more than WAITINGTIME milliseconds have passed since its
            // last step.
            if (b != null && (b.IsOnGround() && b.State != EnemyStates.Sliding && !b.Attacking))
            {
                timer += gt.ElapsedGameTime.Milliseconds;
                if (!deactivated && timer > WAITINGTIME)
                {                    
                    timer = 0;
                    
                    switch (_state)
                    {
                        case PunkState.ATTACK:
                            // Jump may refuse, in which case it does not count. After JUMPS
                            // accepted jumps, the phase switches to CURL with a longer wait.
                            if (jumpsInARow < JUMPS)
                            {                                
                                Jump(pi);                                
                            }
                            else
                            {
                                _state = PunkState.CURL;
                                WAITINGTIME = 333.4f;
                                jumpsInARow = 0;
                            }

                            return pi;
                        case PunkState.CURL:
                            // Starts the Curl animation only once, and queues Ball to follow it.
                            if (!b.Sprite.GetAnimSequence().Equals("Curl") && !b.Sprite.GetAnimSequence().Equals("Ball"))
                            {
                                b.Sprite.setAnimationSequence("Curl", false, 0, 0.0f, -1, true);
                                b.Sprite.setNextAnimationSequence("Ball");
                            }
                            break;
                        case PunkState.BOUNCE:
                            // A wait of zero lets every grounded frame check for a landing, taken
                            // here as a vertical speed below 10.
                            WAITINGTIME = 0;

                            if (b.IsOnGround() && b.NewBody.Body.LinearVelocity.Y < 10)
                            {
                                // Example with JUMPSCURLED = 2: the landings at counts 0 and 1
                                // each add 150 of upward speed. The landing at count 2 sets curl2
                                // and launches the last bounce, which the airborne branch turns
                                // into a roll. With 1, the first landing after the count is
                                // reached rolls directly.
                                if (jumpsInARow >= JUMPSCURLED)
                                {
                                    if (JUMPSCURLED == 1)
                                    {
                                        _state = PunkState.ROLL;
                                        b.Roll();
                                    }

                                    if (JUMPSCURLED == 2)
                                    {
                                        jumpsInARow++;

                                        curl2 = true;

                                        b.NewBody.Body.LinearVelocity += Vector3.Up * JUMPSPEEDCURL * 3f;
                                    }

                                    if (JUMPSCURLED == 3)
                                    {
                                        jumpsInARow++;

                                        curl3 = true;

                                        b.NewBody.Body.LinearVelocity += Vector3.Up * JUMPSPEEDCURL * 3f;
                                    }
                                }
                                else
                                {
                                    jumpsInARow++;

                                    b.NewBody.Body.LinearVelocity += Vector3.Up * JUMPSPEEDCURL * 3f;
                                }
                            }
                            break;
                        case PunkState.ROLL:
                            curl2 = curl3 = false;

                            // The roll ends when the Idle animation shows again. The cycle
                            // restarts with a fresh jump target and the short wait.
                            if (b.Sprite.GetAnimSequence().Equals("Idle"))
                            {
                                _state = PunkState.ATTACK;
                                WAITINGTIME = 166.7f;
                                jumpsInARow = 0;

                                JUMPS = rand.Next(2, 5);
                            }        
                            
                            break;
                        default:
                            break;
                    }
                }
            }

            return pi;
        }

        /// <summary>
        /// Stores the walk flags and mirrors the sprite: walking left leaves MirrorHz false, and
        /// any other input sets it.
        /// </summary>
        private void changeWalkDir(bool left, bool right)
        {
            walkingL = left;
            walkingR = right;

            if (left)
            {
                b.Sprite.MirrorHz = false;                
            }
            else
            {
                b.Sprite.MirrorHz = true;
            }
        }

        /// <summary>
        /// Fires through the Punk's own shoot method and reports success unconditionally.
        /// </summary>
        private bool Shoot(PlayerInput pi)
        {            
            b.shoot(true);

            return true;
        }

        private bool Jump(PlayerInput pi)
        {
            // Refuses while airborne, already jumping or attacking. A refusal leaves jumpsInARow
            // unchanged.
            if (!b.IsOnGround() || b.State == EnemyStates.Jump || b.Attacking)
                return false;

            canShoot = true;

            // Records the closest player's position and the Punk's own position at take-off.
            target = b.ClosestPlayer().Robot.Sprite.Body.Position;
            source = b.NewBody.Body.Position;

            jumpsInARow++;

            pi.Jump = ButtonStatePlus.JustPressed;
            return true;
        }
    }
}
