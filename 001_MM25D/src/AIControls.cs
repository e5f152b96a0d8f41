/*
 * Scripted boss AI for three robots. Each is an AIControl: Update advances its logic every frame,
 * and Control hands the game a PlayerInput that steers the boss as if by buttons. StarManAIControl
 * builds its input fresh in Control from a wait, crouch, jump and shield-throw cycle, and in
 * Update keeps four invincible physics boxes around the boss body. SparkManAIControl runs a timed
 * state machine in Update that moves the boss between five fixed X positions and fires between
 * hops, and Control returns its stored input. SplashWomanAIControl only ages its stored button
 * states. When the boss dies on a stage whose name contains "Wily4", the StarMan and SplashWoman
 * controls remove themselves and the last player and switch two teleporters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionTests;
using MM25D.Weapons;

namespace MM25D
{
    public class StarManAIControl : AIControl
    {
        /// <summary>
        /// ATTACKTIMER is private and never assigned, so it stays 0, and the _elapsed &gt;=
        /// ATTACKTIMER test in Control passes on every call while Attacking.
        /// </summary>
        private float ATTACKTIMER;
        private PlayerInput pi = new PlayerInput();
        private Random rand = new Random();
        private float _elapsed;
        /// <summary>
        /// Milliseconds the boss must stand idle on the ground before Control acts again;
        /// _elapsedIdle counts up toward it.
        /// </summary>
        private float IDLETIMER = 200f;
        /// <summary>
        /// Set once a crouch-then-jump is queued, so Bend_Knees is started only once; cleared when
        /// Jump is finally pressed.
        /// </summary>
        private Boolean JUMPING = false;
        private float _elapsedIdle;
        /// <summary>
        /// Four thin boxes that follow the boss while removeBoxes is false: 25 by 5 above and
        /// below, 5 by 25 at the sides, all 30 deep.
        /// </summary>
        Box BoxUp;
        Box BoxDown;
        Box BoxLeft;
        Box BoxRight;
        /// <summary>
        /// Set by Jump on a coin flip when a throw is armed. While true, both the mid-air throw and
        /// the idle shot are held back until the next small hop clears it.
        /// </summary>
        public Boolean SuperJumpBeforeAttack = false;
        /// <summary>
        /// True from the start of the throw until the idle shot fires; Update then takes the boxes
        /// out of collision instead of moving them.
        /// </summary>
        Boolean removeBoxes = false;
        /// <summary>
        /// True from the start of the mid-air throw until the weapon can shoot again; Control holds
        /// the boss still in the air meanwhile.
        /// </summary>
        Boolean Attacking = false;
        /// <summary>
        /// Armed on landing when the nearest player is under 60 units away and the weapon can't
        /// shoot; consumed when the throw starts while falling.
        /// </summary>
        private Boolean throwShield = false;
        /// <summary>
        /// Creates the boxes at the origin and adds them to the physics space at once. Update moves
        /// them onto the boss, and OnDestroyUpdate or the Wily4 death path takes them out.
        /// </summary>
        public StarManAIControl()
            : base()
        {
            _uniqueName = "StarMan AI";
            BoxUp = new Box(Vector3.Zero, 25, 5, 30);
            BoxDown = new Box(Vector3.Zero, 25, 5, 30);
            BoxRight = new Box(Vector3.Zero, 5, 25, 30);
            BoxLeft = new Box(Vector3.Zero, 5, 25, 30);
            BoxUp.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            BoxDown.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            BoxLeft.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            BoxRight.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            MM25DGame.Instance.PhysicsSystem.Add(BoxUp);
            MM25DGame.Instance.PhysicsSystem.Add(BoxDown);
            MM25DGame.Instance.PhysicsSystem.Add(BoxLeft);
            MM25DGame.Instance.PhysicsSystem.Add(BoxRight);
        }

        /// <summary>
        /// Each box is removed only if the physics space still holds it, so repeated calls don't
        /// remove twice; then the base clean-up runs.
        /// </summary>
        public override void OnDestroyUpdate(GameTime gameTime)
        {
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(BoxUp))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(BoxUp);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(BoxDown))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(BoxDown);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(BoxLeft))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(BoxLeft);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(BoxRight))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(BoxRight);
            }
            base.OnDestroyUpdate(gameTime);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            ProtoMan s = Boss as ProtoMan;
            // Death handling comes first and returns, so nothing below runs without a living boss.
            // On a Wily4 stage the boss is removed outright with its player entry; anywhere else
            // the normal OnDestroyUpdate path runs.
            if (Boss == null || Boss.Life <= 0)
            {
                if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
                {
                    if (Boss != null)
                    {
                        // Drops a big life-energy pickup where the dead boss stood; skipped when
                        // Boss is already null.
                        PowerUp p = new PowerUp(Boss.Sprite.Body.Position);
                        p.PowerUpType = PowerUpType.LifeEnergyBig;
                    }
                    // This branch doesn't go through OnDestroyUpdate, so the boxes are taken out
                    // here with the same Contains guard.
                    foreach (Box b in new Box[] { BoxUp, BoxDown, BoxLeft, BoxRight })
                        if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(b))
                            MM25DGame.Instance.PhysicsSystem.Remove(b);
                    // The boss robot is the last entry in Players, the same one Control steers.
                    // Remove is called on it before RemoveAt drops it; in the other order the
                    // previous player would be removed.
                    MM25DGame.Instance.Components.Remove(this);
                    MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                    MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                    // Teleporter 7 is set BROKEN and teleporter 15 ENABLED once this boss is gone.
                    foreach (DynamicMeshObjectInitializer_Teleporter initializer in StageScreen.Instance.stage.Teleporters)
                    {
                        if (initializer.Idx == 7)
                        {
                            initializer.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                        }
                        if (initializer.Idx == 15)
                        {
                            initializer.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                        }
                    }
                }
                else
                {
                    OnDestroyUpdate(gameTime);
                }
                return;
            }
            // While removeBoxes is false the boxes follow the boss: 13 units up and 10 down, left
            // and right of its body, with Defer leaving collision to the group rules. During the
            // throw they stay where they were, and NoBroadPhase takes them out of collision.
            if (!removeBoxes)
            {
                BoxUp.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;
                BoxDown.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;
                BoxLeft.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;
                BoxRight.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;

                BoxUp.Position = s.NewBody.Position + Vector3.Up * 13;
                BoxDown.Position = s.NewBody.Position + Vector3.Down * 10;
                BoxLeft.Position = s.NewBody.Position + Vector3.Left * 10;
                BoxRight.Position = s.NewBody.Position + Vector3.Right * 10;
            }
            else
            {
                BoxUp.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                BoxDown.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                BoxLeft.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                BoxRight.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
            }
            // _attackelapsed counts down in milliseconds and is clamped at 0; for example, 10 left
            // minus a 16 ms frame gives 0, not -6.
            if (_attackelapsed > 0)
            {
                _attackelapsed -= gameTime.ElapsedGameTime.Milliseconds;
                if (_attackelapsed < 0)
                {
                    _attackelapsed = 0;
                }
            }
            // Ages each of the nine buttons in the field pi: Released becomes Pressed, Pressed
            // becomes JustReleased, and JustReleased becomes Released; other states are kept.
            // Control builds and returns its own local PlayerInput, which shadows this field.
            for (int i = 0; i < 9; ++i)
            {

                ButtonStatePlus state = pi.Get(i);
                if (state == ButtonStatePlus.Released)
                    state = ButtonStatePlus.Pressed;
                else if (state == ButtonStatePlus.Pressed)
                    state = ButtonStatePlus.JustReleased;
                else if (state == ButtonStatePlus.JustReleased)
                    state = ButtonStatePlus.Released;
                pi.Set(state, i);
            }
            // Holds Jump on the field input for as long as the boss is in its Jump state.
            if (s.State == EnemyStates.Jump)
            {
                pi.Jump = ButtonStatePlus.Pressed;
            }
        }
        float _attackelapsed;
        /// <summary>
        /// Returns null while there are fewer players than the mode needs (2 in multiplayer, 1
        /// otherwise). Returns an empty input once every human player is dead, so the boss stops
        /// acting. Otherwise it builds a new input each call from the attack, idle and jump rules
        /// below.
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player pl)
        {
            if(MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
                return null;
            if (MM25DGame.Instance.Players[0].Robot.Life == 0 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                return new PlayerInput();
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[0].Robot.Life == 0 && MM25DGame.Instance.Players[1].Robot.Life == 0)
                return new PlayerInput();

            // The boss is taken as the robot of the last player; it is used as a ProtoMan, and as
            // a StarMan for freeze.
            Robot r = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count-1].Robot;
            ProtoMan s = r as ProtoMan;
            PlayerInput pi = new PlayerInput();
            // While Attacking, velocity is zeroed on every call, so the boss hangs in the air
            // during the throw.
            if (Attacking)
            {
                s.NewBody.Body.LinearVelocity = Vector3.Zero;
            }
            // The throw starts only on the way down of a jump (Y velocity below 0), with a throw
            // armed and no super jump pending. It freezes the boss, shows JumpShoot1 and takes the
            // boxes out of collision.
            if (s.State == EnemyStates.Jump && s.NewBody.Body.LinearVelocity.Y < 0.0f && throwShield && !SuperJumpBeforeAttack)
            {
                throwShield = false;
                s.Attacking = true;
                s.Sprite.setAnimationSequence("JumpShoot1");
                Attacking = true;
                (r as StarMan).freeze = true;
                removeBoxes = true;
            }
            // While Attacking, Shoot is pressed each time _elapsed reaches ATTACKTIMER, which
            // means every call. The attack ends as soon as the weapon reports it can shoot,
            // unfreezing the boss and going back to the Jump animation.
            if (Attacking)
            {
                _elapsed += gt.ElapsedGameTime.Milliseconds;
                if (_elapsed >= ATTACKTIMER)
                {
                    _elapsed = 0;
                    pi.Shoot = ButtonStatePlus.JustPressed;
                }
                if (s.Weapon.CanShoot())
                {
                    Attacking = false;
                    s.Attacking = false;
                    s.Sprite.setAnimationSequence("Jump");
                    (r as StarMan).freeze = false;
                }
            }
            // While off the ground and rising faster than 10, the Jump animation is shown unless
            // JumpShoot1 is playing, so the throw pose isn't cut short.
            if (s.NewBody.isFullyTouchingGround() == false)
            {
                if (s.NewBody.Body.LinearVelocity.Y > 10f)
                {
                    if(s.Sprite.GetAnimSequence().Equals("JumpShoot1"))
                    {
                        //Do nothing
                    }
                    else
                    {
                        s.Sprite.setAnimationSequence("Jump");
                    }
                }
            }
            // Landing logic runs only when the boss is fully grounded, idle and not rising faster
            // than 10. The boss turns to the nearest player and waits until 200 ms of idle time
            // have built up, returning an empty input meanwhile.
            if (s.NewBody.isFullyTouchingGround() == true && s.State == EnemyStates.Idle && s.NewBody.Body.LinearVelocity.Y < 10)
            {
                FaceClosestPlayer();
                _elapsedIdle += gt.ElapsedGameTime.Milliseconds;
                if (_elapsedIdle < IDLETIMER)
                {
                    return pi;
                }
                // After the wait, a ready weapon fires and puts the boxes back, unless a super
                // jump is pending.
                if (r.Weapon.CanShoot() && !SuperJumpBeforeAttack)
                {
                    Shoot(pi);
                    removeBoxes = false;
                }
                // A player closer than 60 units, with the weapon not ready, arms the throw for the
                // next jump and restarts the attack timer.
                if (s.DistanceToClosestPlayer() < 60 && !r.Weapon.CanShoot())
                {
                    throwShield = true;
                    _elapsed = 0;
                }
                // The idle count restarts and a jump is queued: Bend_Knees plays first with Jump
                // lined up after it, and JUMPING keeps the crouch from being restarted while it
                // plays.
                _elapsedIdle = 0;
                if (!JUMPING)
                {
                    s.Sprite.setAnimationSequence("Bend_Knees");
                    s.Sprite.setNextAnimationSequence("Jump");
                }
                JUMPING = true;
            }
            //Ready to jump now! Signaled by our animation being "Jump" in trivial case.
            if (JUMPING && s.Sprite.GetAnimSequence().Equals("Jump"))
            {
                // Clearing JUMPING here lets the next landing queue a new crouch.
                JUMPING = false;
                Jump(pi);
            }
            // Air walking needs the control to be active, no attack, no ground support and a jump
            // speed above 50. So the 200 throw jump walks and the 30 hop doesn't.
            if (!deactivated)
            {
                if (!Attacking && !s.NewBody.SupportFinder.HasSupport && s.NewBody.JumpSpeed>50f)
                {
                    Walk(pi);
                }
            }
            return pi;
        }
        /// <summary>
        /// Presses Left when the boss sprite isn't mirrored and Right when it is.
        /// </summary>
        private void Walk(PlayerInput pi)
        {
            Player p = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]; ;
            if (!p.Robot.Sprite.MirrorHz)
            {
                pi.Left = ButtonStatePlus.Pressed;
            }
            else
            {
                pi.Right = ButtonStatePlus.Pressed;
            }
        }

        /// <summary>
        /// Presses Shoot for this frame only (JustPressed) and always returns true.
        /// </summary>
        private Boolean Shoot(PlayerInput pi)
        {
            Player p = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
            ProtoMan Mega = p.Robot as ProtoMan;
            pi.Shoot = ButtonStatePlus.JustPressed;
            return true;
        }

        /// <summary>
        /// Sets walk speed to 1.1 times the distance to the nearest player (50 units gives 55) and
        /// resets jump speed to OriginalJumpSpeed before pressing Jump.
        /// </summary>
        private Boolean Jump(PlayerInput pi)
        {
            Player p = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
            ProtoMan Mega = p.Robot as ProtoMan;
            //Walk speed based on distance we're supposed to be traveling.
            float distance = Mega.DistanceToClosestPlayer();
            Mega.WalkingSpeed = distance * 1.1f;

            Mega.NewBody.JumpSpeed = Mega.OriginalJumpSpeed;
            pi.Jump = ButtonStatePlus.JustPressed;
            // If a throw is armed and no super jump is pending, the jump uses speed 200, and a
            // coin flip (Next(0, 2) gives 0 or 1) may set SuperJumpBeforeAttack. If one is
            // pending, this jump is a 30 hop that clears it, so the throw fires on the hop's way
            // down. Without the flag, the throw fires while falling from the 200 jump.
            if(throwShield && !SuperJumpBeforeAttack)
            {
                Mega.NewBody.JumpSpeed = 200;
                if (rand.Next(0, 2) == 0)
                {
                    //The hop is coming, he'll super jump!
                    SuperJumpBeforeAttack = true;
                }
            }
            else if(throwShield)
            {
                SuperJumpBeforeAttack = false;
                Mega.NewBody.JumpSpeed = 30;
            }
            return true;
        }

        /// <summary>
        /// Returns true when a draw from 0 to sides-1 is below winningSides; sides 6 with
        /// winningSides 2 wins on 0 or 1. A new Random is made on each call.
        /// </summary>
        private Boolean ThrowDice(Int32 sides, Int32 winningSides)
        {
            Random random = new Random();
            if (random.Next(sides) < winningSides) return true;
            return false;
        }

    }


    public class SparkManAIControl : AIControl
    {
        /// <summary>
        /// Current phase; it starts at IDLE, the enum's first value.
        /// </summary>
        private SparkManAIControl.SparkState state;
        private Random rand;
        private bool goingRight;
        /// <summary>
        /// Start X of the very first leftward hop, used there in place of Xs[4].
        /// </summary>
        private float initialX = 2175f;
        private float landingsofar;
        private float movementAirsofar;
        private float shootingsoFar;
        private bool shot;
        private bool firstJump = true;
        /// <summary>
        /// currentJump picks which pair of Xs a hop runs between (1 to 4); totalJumps and
        /// jumpsSoFar count hops before the next shooting phase.
        /// </summary>
        private int currentJump;
        private int totalJumps;
        private int jumpsSoFar;
        private Robot r;
        /// <summary>
        /// Five fixed X stops the boss hops between, one pair per hop.
        /// </summary>
        private float[] Xs = new float[5] { 2050f, 2100f, 2120f, 2140f, 2190f };
        /// <summary>
        /// Timers in milliseconds: the pause after landing, the length of a hop's horizontal glide,
        /// and the length of each shooting phase.
        /// </summary>
        private float landingtimer = 133f;
        private float movementAirtimer = 500f;
        private float shootingtimer1 = 1000f;
        private float shootingtimer2 = 3000f;
        private float shootingtimer3 = 3000f;
        private PlayerInput pi = new PlayerInput();
        private bool jump = true;

        /// <summary>
        /// The first run of hops is 0 to 4 long, since Next's upper bound is exclusive; later runs
        /// are 1 to 4.
        /// </summary>
        public SparkManAIControl()
        {
            this._uniqueName = "SparkMan AI";
            this.rand = new Random();
            this.totalJumps = this.rand.Next(0, 5);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            SparkMan sparkMan = this.Boss as SparkMan;
            this.r = this.Boss;
            if (this.Boss == null || this.Boss.Life <= 0f)
            {
                this.OnDestroyUpdate(gameTime);
            }
            else
            {
                switch (state)
                {
                    // IDLE waits more than 133 ms, then either starts a shooting phase once enough
                    // hops are done or starts the next hop. Each hop resets the three attacks.
                    // Reaching currentJump 5 flips direction and restarts at 1, so the boss walks
                    // the Xs back and forth.
                    case SparkState.IDLE:
                        landingsofar += gameTime.ElapsedGameTime.Milliseconds;
                        if (landingsofar > landingtimer)
                        {
                            landingsofar = 0.0f;
                            if (jumpsSoFar >= totalJumps)
                            {
                                shot = false;
                                state = SparkState.SHOOTING1;
                                totalJumps = rand.Next(1, 5);
                                jumpsSoFar = 0;
                                break;
                            }
                            state = SparkState.JUMPING;
                            ++currentJump;
                            ++jumpsSoFar;
                            sparkMan.resetAttack1();
                            sparkMan.resetAttack2();
                            sparkMan.resetAttack3();
                            if (currentJump >= 5)
                            {
                                goingRight = !goingRight;
                                currentJump = 1;
                            }
                            sparkMan.Jump();
                            break;
                        }
                        break;
                    case SparkState.JUMPING:
                        movementAirsofar += gameTime.ElapsedGameTime.Milliseconds;
                        // Going left, hop n glides from Xs[5-n] to Xs[4-n] over 500 ms: hop 1 goes
                        // from 2190 to 2140 and hop 4 from 2100 to 2050. The very first hop starts
                        // at 2175 instead, so at 250 ms it is at 2157.5. Once the glide time is
                        // up, X is pinned to the target.
                        if (!goingRight)
                        {
                            sparkMan.Sprite.MirrorHz = false;
                            if (movementAirsofar < movementAirtimer)
                            {
                                float a = Xs[4 - (currentJump - 1)];
                                if (this.firstJump)
                                    a = this.initialX;
                                float b = Xs[4 - currentJump];
                                float num = MathHelper.Lerp(a, b, movementAirsofar / movementAirtimer);
                                sparkMan.NewBody.Position = new Vector3(num, sparkMan.NewBody.Position.Y, sparkMan.NewBody.Position.Z);
                            }
                            else
                            {
                                sparkMan.NewBody.Position = new Vector3(Xs[4 - this.currentJump], sparkMan.NewBody.Position.Y, sparkMan.NewBody.Position.Z);
                                // firstJump is cleared only here, at the end of the first leftward
                                // glide.
                                this.firstJump = false;
                            }
                        }
                        else
                        {
                            // Going right, hop n glides from Xs[n-1] to Xs[n] (hop 1 goes from
                            // 2050 to 2100) and is pinned there afterwards.
                            sparkMan.Sprite.MirrorHz = true;
                            if (movementAirsofar < movementAirtimer)
                            {
                                float a = Xs[currentJump - 1];
                                float b = Xs[currentJump];
                                float num = MathHelper.Lerp(a, b, movementAirsofar / movementAirtimer);
                                sparkMan.NewBody.Position = new Vector3(num, sparkMan.NewBody.Position.Y, sparkMan.NewBody.Position.Z);
                            }
                            else
                                sparkMan.NewBody.Position = new Vector3(Xs[currentJump], sparkMan.NewBody.Position.Y, sparkMan.NewBody.Position.Z);
                        }
                        // Back to IDLE only once the glide time has passed and the boss state is
                        // Idle again; until then X stays pinned.
                        if (sparkMan.State != EnemyStates.Idle || movementAirsofar <= movementAirtimer)
                            break;
                        state = SparkState.IDLE;
                        movementAirsofar = 0.0f;
                        break;
                    case SparkState.SHOOTING1:
                        FaceClosestPlayer();
                        // Near X 2121 (within 3, so the 2120 stop), this phase switches to weapon
                        // index 2 when holding SparkManBuster or SparkManBuster2 and lasts
                        // shootingtimer3. Either branch fires once, guarded by shot, then moves to
                        // SHOOTING2 with shot cleared.
                        if (Math.Abs(sparkMan.NewBody.Body.Position.X - 2121f) < 3f)
                        {
                            shootingsoFar += gameTime.ElapsedGameTime.Milliseconds;
                            if (sparkMan.Weapon is SparkManBuster2 || sparkMan.Weapon is SparkManBuster)
                                sparkMan.changeWeapon(2);
                            if (shootingsoFar >= shootingtimer3)
                            {
                                state = SparkState.SHOOTING2;
                                sparkMan.State = EnemyStates.Idle;
                                shot = false;
                                sparkMan.Attacking = false;
                                shootingsoFar = 0.0f;
                                break;
                            }
                            if (!shot)
                                sparkMan.shoot(true);
                            shot = true;
                            break;
                        }
                        // Away from 2121, the boss switches to weapon index 0 when holding
                        // SparkManBuster2 or SparkManBuster3 and moves on after shootingtimer1
                        // (1000 ms).
                        shootingsoFar += gameTime.ElapsedGameTime.Milliseconds;
                        if (sparkMan.Weapon is SparkManBuster2 || sparkMan.Weapon is SparkManBuster3)
                            sparkMan.changeWeapon(0);
                        if (shootingsoFar >= shootingtimer1)
                        {
                            state = SparkState.SHOOTING2;
                            sparkMan.State = EnemyStates.Idle;
                            shot = false;
                            sparkMan.Attacking = false;
                            shootingsoFar = 0.0f;
                            break;
                        }
                        if (!shot)
                            sparkMan.shoot(true);
                        shot = true;
                        break;
                    // SHOOTING2 switches to weapon index 1 when holding SparkManBuster or
                    // SparkManBuster3 and fires once. After 3000 ms it returns to IDLE, where the
                    // next hop count has already been drawn.
                    case SparkState.SHOOTING2:
                        if (sparkMan.Weapon is SparkManBuster || sparkMan.Weapon is SparkManBuster3)
                            sparkMan.changeWeapon(1);
                        shootingsoFar += gameTime.ElapsedGameTime.Milliseconds;
                        if (shootingsoFar >= shootingtimer2)
                        {
                            state = SparkState.IDLE;
                            sparkMan.State = EnemyStates.Idle;
                            sparkMan.Attacking = false;
                            shootingsoFar = 0.0f;
                            break;
                        }
                        FaceClosestPlayer();
                        if (!shot)
                            sparkMan.shoot(true);
                        shot = true;
                        break;
                }
                // This uses the same nine-button cycle as the other bosses: JustPressed, then
                // Pressed, then JustReleased, then Released. States outside that cycle are kept as
                // they are.
                for (int index = 0; index < 9; ++index)
                {
                    ButtonStatePlus buttonState = this.pi.Get(index);
                    if (buttonState == ButtonStatePlus.JustPressed)
                        buttonState = ButtonStatePlus.Pressed;
                    else if (buttonState == ButtonStatePlus.Pressed)
                        buttonState = ButtonStatePlus.JustReleased;
                    else if (buttonState == ButtonStatePlus.JustReleased)
                        buttonState = ButtonStatePlus.Released;
                    this.pi.Set(buttonState, index);
                }
            }
        }

        /// <summary>
        /// Returns the same stored input object on every call.
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player p)
        {
            return this.pi;
        }

        public enum SparkState
        {
            IDLE,
            JUMPING,
            SHOOTING1,
            SHOOTING2,
        }
    }
    /// <summary>
    /// Does no steering of its own: while the boss lives, Update only ages the stored buttons and
    /// Control returns them.
    /// </summary>
    public class SplashWomanAIControl : AIControl
    {
        private PlayerInput pi = new PlayerInput();

        public SplashWomanAIControl()
            : base()
        {
            this._uniqueName = "SplashWomoan AI";
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (this.Boss != null && this.Boss.Life > 0f)
            {
                // This uses the same nine-button cycle: JustPressed, then Pressed, then
                // JustReleased, then Released.
                for (int index = 0; index < 9; ++index)
                {
                    ButtonStatePlus buttonState = this.pi.Get(index);
                    if (buttonState == ButtonStatePlus.JustPressed)
                        buttonState = ButtonStatePlus.Pressed;
                    else if (buttonState == ButtonStatePlus.Pressed)
                        buttonState = ButtonStatePlus.JustReleased;
                    else if (buttonState == ButtonStatePlus.JustReleased)
                        buttonState = ButtonStatePlus.Released;
                    this.pi.Set(buttonState, index);
                }
            }
            else if (StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily4"))
            {
                if (this.Boss != null)
                {
                    PowerUp powerUp = new PowerUp(this.Boss.Sprite.Body.Position);
                    powerUp.PowerUpType = PowerUpType.LifeEnergyBig;
                }
                MM25DGame.Instance.Components.Remove(this);
                MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Remove();
                MM25DGame.Instance.Players.RemoveAt(MM25DGame.Instance.Players.Count - 1);
                foreach (DynamicMeshObjectInitializer_Teleporter meshObjectInitializerTeleporter in StageScreen.Instance.stage.Teleporters)
                {
                    if (meshObjectInitializerTeleporter.Idx == 6)
                        meshObjectInitializerTeleporter.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.BROKEN;
                    if (meshObjectInitializerTeleporter.Idx == 14)
                        meshObjectInitializerTeleporter.State = DynamicMeshObjectInitializer_Teleporter.TeleporterState.ENABLED;
                }
            }
            else
                this.OnDestroyUpdate(gameTime);
        }

        public override PlayerInput Control(GameTime gt, Player p)
        {
            return this.pi;
        }
    }
}
