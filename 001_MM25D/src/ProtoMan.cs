/*
 * Drives a playable robot on top of a physics character controller. It turns each frame's input
 * into walking, jumping, sliding, ladder climbing, shooting and teleport sequences, and picks
 * sprite animations from one central state value. SolveInput handles the input side: it sets
 * direction flags and a dir code, calls Jump, Slide and shoot(true), and finally calls move, which
 * funnels into Move to write the body's velocity. Update handles the simulation side: manual
 * gravity, time and gravity zones, water, wind, the hurt, invincibility, shooting, stun and glue
 * timers, and the transitions that depend on ground contact. Most changes go through the State
 * setter, which both guards transitions and selects animations. Type tests such as this is
 * MegaMan, Bass or TornadoMan adjust these shared paths for each character.
 */
namespace MM25D
{
	using BEPUphysics.BroadPhaseEntries;
	using BEPUphysics.Collidables;
	using BEPUphysics.Collidables.Events;
	using BEPUphysics.Collidables.MobileCollidables;
	using BEPUphysics.CollisionRuleManagement;
	using BEPUphysics.CollisionShapes.ConvexShapes;
	using BEPUphysics.Constraints.TwoEntity.Joints;
	using BEPUphysics.Entities;
	using BEPUphysics.Entities.Prefabs;
	using BEPUphysics.MathExtensions;
	using BEPUphysics.NarrowPhaseSystems.Pairs;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using MM25DContentLibBase;
	using System;
	using System.Collections.Generic;

    /// <summary>
    /// Robot subclass that holds the full character-controller logic. The type tests spread through
    /// its methods (Enker, Ballade, Punk, SparkMan, StarMan and others) show it is also used as the
    /// base of those robots, so a change to a shared branch affects every one of them.
    /// </summary>
    public class ProtoMan : Robot
    {
        /// <summary>
        /// When true, Update and Move multiply gravity, jump speed and horizontal velocity by
        /// Globals.speedEnemy as well as by the zone factor intSpeed; when false only intSpeed
        /// applies.
        /// </summary>
        protected bool AffectedByTimeSlow = true;

        /// <summary>
        /// TakeDamage copies this 500 ms value into _hurtTime. Update counts _hurtTime down and,
        /// when it runs out, returns the robot to Idle and grants _invTime of invincibility.
        /// </summary>
        protected float _hurtDuration = 500; //total invincibility time when receving damage
        /// <summary>
        /// A value of -1 means no hurt window. Update treats any positive value as an active hurt
        /// window, and TakeDamage ignores hits while it is positive.
        /// </summary>
        protected float _hurtTime = -1;
        /// <summary>
        /// Jumps made since the last reset. Jump increments it, and entering Idle, Sliding,
        /// PreWalk, TipToe or Walk sets it back to 0. canJump compares it with MAXJUMPS, which this
        /// class never assigns. MAXJUMPS therefore stays 0 unless a subclass sets it, and Jump
        /// refuses a second jump while the state is already Jump.
        /// </summary>
        private int numofJumps;
        protected int MAXJUMPS;
        /// <summary>
        /// Slide length in ms. Slide copies it into _slidingsofar, and Update cancels the slide
        /// when that countdown reaches zero.
        /// </summary>
        private float slidingTime = 400;
        /// <summary>
        /// Created in Init only when Globals.ProtoShield is set. Update places it beside the body
        /// while jumping and not attacking, and parks it far away otherwise. Its collision handler
        /// deflects or destroys projectiles that touch it.
        /// </summary>
        private Box _shield;
        /// <summary>
        /// Set once the end-of-level popup has been pushed during TeleportOut, so later frames of
        /// that state do not push a second one.
        /// </summary>
        protected bool finishedlevel;


        /// <summary>
        /// shoot(true) loads one of three windows into _shootTimeSoFar: 300 ms on the ground, 256
        /// on a ladder, 150 in the air. That window decides how long Attacking lasts. Each
        /// successful jump from SolveInput loads _jumpTimer into _elapsedJumpTimer, and while that
        /// stays positive a held jump button calls Jump again. _shootTimeAnim only appears in
        /// Update's expression _shootTimeShotPressed - _shootTimeAnim, which is -3700 with these
        /// values.
        /// </summary>
        protected float _jumpTimer = 280,//after 14 frames (1 frame = 20 miliseconds => 20*14 = 280 miliseconds)
            _shootTimeAnim = 4000, //total length of the shoot animation IN MILISECONDS
            _shootTimeShotPressed = 300,
             _shootTimeAirAnim = 150,
             _shootTimeLadderAnim = 256;
        /// <summary>
        /// Horizontal speeds that Move multiplies by the unit movement direction. _walkingSpeed is
        /// the normal run speed and the PreWalk target. The raft and snake values apply when input
        /// opposes carried platform speed, and the sand values apply on the quicksand collision
        /// groups. SlidingSpeed drives slides and the Bass dash. TornadoBlowJumpingBoost is added
        /// to upward speed by shoot. _invTime is the invincibility granted after the hurt window.
        /// </summary>
        protected float _walkingSpeed = 48,
                        TornadoBlowJumpingBoost = 50,
            WalkingSpeedOnSnake = 80,
            WalkingSpeedOnRaft = 50,
            WalkingSpeedOnSand = 31,
        WalkingSpeedOnHover = 50,
            SlidingSpeedOnSand = 80,
            SlidingSpeed = 100,
            PreWalkSpeed = 7,
            SnakeSpeed = 80,
            RaftSpeed = 30,
            HoverSpeed = 35,
        _invTime = 1000; // the player will be completly invincible for 1 seconds

        /// <summary>
        /// Bubble effect made by EnterWater and disposed in Remove. Only the most recent one is
        /// referenced.
        /// </summary>
        private BreathingBubble bb;

        protected bool _attacking; // you are currently shooting 
        /// <summary>
        /// Every physics read and write goes through this controller: its Body, the SupportFinder
        /// for ground and ladder queries, the StanceManager for the crouch used by slides, the
        /// QueryManager, and its own JumpSpeed, which Update refreshes each frame.
        /// </summary>
        protected CharacterController _newbody; //the new body contains the bodys of the controller and the player
        /// <summary>
        /// Read directly throughout. Most writes go through the State setter, which applies guards
        /// and picks animations. A few places assign the field directly to skip those side effects:
        /// the switch to PreWalk in Move, Idle after the teleporter, and Jump after leaving a
        /// tornado platform.
        /// </summary>
        protected EnemyStates state = EnemyStates.Teleport, //current state
                              oldstate = EnemyStates.Teleport; //previous state
        private MM25DContentLibBase.SpawnableParametersBase parameters;
        /// <summary>
        /// _invSoFar counts invincibility down, _shootTimeSoFar the attack window,
        /// _elapsedJumpTimer the extra-jump window and _slidingsofar the slide, all in ms.
        /// _elapsedGlued and _elapsedStun count up by 20 in each SolveInput call where left or
        /// right is held while glued or stunned. Holding one direction reaches 2000 after 100
        /// calls; holding both reaches it after 50.
        /// </summary>
        protected float _invSoFar,// the total invincibility time of the player
                       _shootTimeSoFar,//total elapsed time of shooting in ms
                       _elapsedJumpTimer,//elapsed jump 
                       _slidingsofar,
                       _elapsedGlued = 0,//time elapsed since glued
                       GLUEDTIME = 2000,//if you are gleud and you complete this time you won't be gleued anymore
                       _elapsedStun = 0, // time elapsed since stunned
                       STUNNEDTIme = 2000; // // if you are stunned and you complete this time you won't be stunned anymore
        private bool stunned, glued;// is you are stunned or glued right now
        /// <summary>
        /// justpressedShoot hands a shot from SolveInput to Update: shoot(true) sets it, and Update
        /// then calls shoot(false) once to fire and clears it. justEntering suppresses the water
        /// splash on the first Update after Init. onWater and prevOnWater compare water contact
        /// between consecutive frames.
        /// </summary>
        protected bool justpressedShoot, justEntering, onWater, prevOnWater, pauseAfterJump, rushcoilJumped = false;



        protected bool _jumped = false;
        private bool BassJump;
        private bool slidingdir;
        //current adittional gravity of the player
        protected Vector3 _previousLinearVelocity = Vector3.Zero,
            CurrentAdittionalGravity;
        /// <summary>
        /// Update reapplies this sprite set every frame while Glued, and swaps back to the weapon's
        /// set once GLUEDTIME has passed.
        /// </summary>
        protected int glueIndex = 13;  // the spriteset id of the protoman when he is gleued
        /// <summary>
        /// _shotpressed tracks whether shoot is held. While it is false, Update's attack-end test
        /// may use the earlier threshold instead of waiting for zero.
        /// </summary>
        protected bool _shotpressed = false,
                     _canPause; // indicates of the player is allowed to pause after the jump

        /// <summary>
        /// When set, shoot(false) fires toward DirtoShoot instead of the facing direction.
        /// </summary>
        private bool aIControlled = false; // if a robot is under AI control this is important to know that
        private Vector3 dirtoShoot = Vector3.Zero;//where ai-controlled robots shoot to
        /// <summary>
        /// Terminal fall speed. Update raises any Y velocity below -225 back to -225 before
        /// base.Update runs.
        /// </summary>
        protected float MAXIMUMVELOCITYY = -225;
        /// <summary>
        /// Baseline jump speed, 160 from the constructor. Update rebuilds JumpSpeed from it every
        /// frame, so time-zone and weapon multipliers never compound from one frame to the next.
        /// </summary>
        private float _OriginalJumpSpeed;//original jump speed at the beguining of the game ( the speed could change in the game anyway)
        /// <summary>
        /// Stored by EnterTeleporter. Update moves the body here once the sprite has advanced to
        /// the "Teleport" sequence.
        /// </summary>
        private Vector3 targetTeleporterPos;
        private bool glowing;
        /// <summary>
        /// loopglowing is the MegaMan charge phase, 0 to 3, and BusterLevel reads it.
        /// loopcounterglowing counts completed flashes inside the current phase, three per phase
        /// before the next phase begins.
        /// </summary>
        private int loopglowing = 0,
            loopcounterglowing = 0;
        /// <summary>
        /// Set when the rematch popup is pushed in TeleportOut. On later frames that branch waits
        /// until StageScreen is back on top, then unloads the stage, removes every player and opens
        /// stage select.
        /// </summary>
        private bool rematched = false;
        /// <summary>
        /// Set when a slide starts, and cleared on landing, after the hurt window and by
        /// CancelJump. While it is set, Bass's down-plus-jump path in SolveInput does not jump.
        /// </summary>
        protected bool pressedagain = false;
        protected float _elapsedPauseJump = 0;
        /// <summary>
        /// Inertia tensor saved just before the body becomes kinematic for a ladder or a tornado
        /// platform. BecomeDynamic gets it back with mass 10 when the robot leaves either state.
        /// </summary>
        private BEPUphysics.MathExtensions.Matrix3X3 preLadder;// inertia tensor before going to ladder
        /// <summary>
        /// Ladder stores the sprite's DrawOrder + 10 here when mounting. The State setter assigns
        /// it to the sprite when the robot leaves Ladder.
        /// </summary>
        private int preLadderDrawIndex = 0;
        /// <summary>
        /// MegaBuster ChargedTime at which Update starts the buster's charging and the colour
        /// cycle.
        /// </summary>
        private float STARTGLOWING = 500;
        /// <summary>
        /// Public flag that Move only clears. When Move drops carried speed in the air because
        /// input opposes it, a set flag also zeroes the support finder's remembered speed.
        /// </summary>
        public bool prevbecauseofBelt = false;
        private Vector3 tornadoPlatformYPos = new Vector3();
        /// <summary>
        /// Platform and body positions captured when the robot lands on a tornado platform.
        /// OnTornadoPlat keeps their difference as the horizontal offset every frame.
        /// </summary>
        private Vector3 tornadoplatPos = new Vector3(),
            tornadoprotoPos = new Vector3();
        /// <summary>
        /// Last GameTime passed to Update. SolveInput uses it for the hold timers and skips them
        /// until Update has run once.
        /// </summary>
        protected GameTime gt = null;
        private MeshObject tornadoPlat;
        /// <summary>
        /// Direction code built by SolveInput: 0 none, 1 left, 2 right, 3 up, 4 down. Up and down
        /// take precedence over left and right, and Ladder reads 3 and 4 to decide mounting and
        /// dismounting.
        /// </summary>
        protected int dir = 0;
        /// <summary>
        /// SolveInput clears these flags whenever it handles input (not while pausing) and rebuilds
        /// them from the buttons. move reads the flags rather than its parameter. lastDirWasLeft
        /// persists across frames and decides which side a ladder shot goes to.
        /// </summary>
        protected bool right = false, left = false, up = false, down = false, lastDirWasLeft = false;

        /// <summary>
        /// Hold time of each horizontal button in ms. SolveInput accumulates it from the frame time
        /// and zeroes it on release. Move compares it with the tiptoe thresholds and feeds it into
        /// the PreWalk speed ramp.
        /// </summary>
        private float _timePressedRight = 0,
            _timePressedLeft = 0;
        /// <summary>
        /// Toggled on every Update while glowing, so the colour cycle advances only on every second
        /// frame.
        /// </summary>
        private bool updateG = true;
        /// <summary>
        /// Last input received. Move reads its Up button to keep the ladder animation running while
        /// the camera scrolls automatically upward.
        /// </summary>
        protected PlayerInput playerinput;

        /// <summary>
        /// Zone speed factor. Update resets it to 1 every frame and sets it to 0.75 or 1.25 while
        /// the body overlaps a time-tagged water mesh. It scales gravity, jump speed, horizontal
        /// speed and the sprite's animation speed.
        /// </summary>
        protected float intSpeed = 1;
        /// <summary>
        /// Rebuilt every Update from overlapping wind entities; if several overlap, the last one
        /// scanned wins. Move uses it as carried speed while jumping and adds it when the body has
        /// no support.
        /// </summary>
        private Vector3 WindSpeed = Vector3.Zero;
        /// <summary>
        /// Holding a direction for more than DURATIONPRETIPTOE (33 ms) gives one small step at
        /// TIPTOELENGTH speed; holding it past DURATIONTIPTOE (125 ms) starts walking.
        /// STARTWALKINGSPEED is never assigned, so the PreWalk ramp runs from 0 to WalkingSpeed
        /// over TIMETOREACHFULLSPEED (100 ms) of holding.
        /// </summary>
        private float DURATIONTIPTOE = 125,
                      DURATIONPRETIPTOE = 33,
                        TIPTOELENGTH = 34,
            STARTWALKINGSPEED,
                        TIMETOREACHFULLSPEED = 100;//milliseconds
        /// <summary>
        /// tiptoeing records whether the small step has already happened in the current TipToe.
        /// slowingDown marks a TipToe entered because input stopped while walking.
        /// </summary>
        private bool tiptoeing = false,
            slowingDown = false;
        /// <summary>
        /// Result of the weapon's own SolveInput. KeepAttacking makes SolveInput keep shooting
        /// without a new press and stops Update from ending Attacking.
        /// </summary>
        protected EnemyStates weap = EnemyStates.Nothing;

        /// <summary>
        /// The constructor sets only movement physics; Init builds the body, sprite and damage
        /// table. PreWalkSpeed is overwritten with _walkingSpeed, so both are 48.
        /// </summary>
        public ProtoMan()
        {
            WaterAdditionalGravity = new Vector3(0, 75, 0);
            AdditionalGravity = new Vector3(0, 400, 0); //(0,75,0);
            // Update subtracts CurrentAdittionalGravity * seconds from the velocity every frame.
            // It starts at 400 up, EnterWater switches it to 75, gravity zones set their own
            // values, and an active TornadoBuster on a TornadoMan sets 75 up. At 60 updates per
            // second, 400 removes about 6.7 units/s of vertical speed per frame.
            CurrentAdittionalGravity = AdditionalGravity;
            JumpSpeed = 160;//85
            _OriginalJumpSpeed = JumpSpeed;
            PreWalkSpeed = _walkingSpeed;
            Globals.ScreenShake = false;
        }

        /// <summary>
        /// Update calls this for every water-tagged overlap on every frame, right after ExitWater,
        /// so it must tolerate repeats. It switches to water gravity and spawns a breathing bubble
        /// only when none was ever made, or when the last one is no longer among the game
        /// components and the robot is not sliding.
        /// </summary>
        public void EnterWater()
        {
            CurrentAdittionalGravity = WaterAdditionalGravity;

            if (bb == null || (!MM25DGame.Instance.Components.Contains(bb) && state != EnemyStates.Sliding))
            {
                bb = new BreathingBubble(NewBody.Body.Position + new Vector3(0, 5, 0), GetOrientation());
            }
        }

        /// <summary>
        /// Update calls this once per frame before scanning for water, so leaving water needs no
        /// separate event: normal gravity comes back unless EnterWater runs again in the same
        /// frame. While the last player's robot is a TornadoMan with an active TornadoBuster,
        /// gravity is left alone, so the 75-up value Update set just before survives.
        /// </summary>
        public void ExitWater()
        {
            // Reads the last entry of Players; an empty list makes this index -1, which List
            // indexing rejects with an exception.
            TornadoMan tm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as TornadoMan;
            if (tm != null && tm.Weapon as TornadoBuster != null && (tm.Weapon as TornadoBuster).active)
            {
                return;
            }
            CurrentAdittionalGravity = AdditionalGravity;
        }

        /// <summary>
        /// True while fewer than MAXJUMPS jumps have been made since the last reset. Jump uses it
        /// only to allow a jump from states that would otherwise forbid it.
        /// </summary>
        public bool canJump()
        {
            if (numofJumps < MAXJUMPS)
            {
                return true;
            }
            return false;
        }

        public void resetNumOfJumps()
        {
            numofJumps = 0;
        }

        /// <summary>
        /// The slide is cancelled before the state changes because CancelSlide switches State to
        /// Walk. Once TeleportTeleporter is set, the State setter refuses every value except
        /// ExitTeleportTeleporter. Update then plays the sequence out and moves the body to newpos.
        /// </summary>
        public void EnterTeleporter(Vector3 newpos)
        {
            CancelSlide();
            Sprite.CenterOffsetY = -36.5f;
            State = EnemyStates.TeleportTeleporter;
            NewBody.Body.LinearVelocity = Vector3.Zero;
            targetTeleporterPos = newpos;
        }

        /// <summary>
        /// Move reads this speed for normal walking and as the PreWalk ramp target.
        /// </summary>
        public float WalkingSpeed { get => _walkingSpeed; set => _walkingSpeed = value; }
        public bool Jumping { get => State == EnemyStates.Jump; }
        public bool Sliding { get => State == EnemyStates.Sliding; }
        public CharacterController NewBody
        {
            get { return _newbody; }
        }
        public float OriginalJumpSpeed { get => _OriginalJumpSpeed; set => _OriginalJumpSpeed = value; }

        public EnemyStates OldState
        {
            get { return oldstate; }
        }

        /// <summary>
        /// Every state change that should update animations and physics modes comes through this
        /// setter. It first applies guards that silently drop forbidden transitions, then undoes
        /// ladder and platform modes, records oldstate and picks the animation for the new state.
        /// Assigning the current value again (State = State) re-runs the animation choice; the
        /// Attacking setter and Move rely on this.
        /// </summary>
        public virtual EnemyStates State
        {
            get { return state; }
            set
            {
                // Stun lock: until STUNNEDTIme has elapsed, only Hurt may replace Stun. Unstunning
                // in the Stunned setter goes through here too, which is why Update waits for the
                // timer before clearing Stunned.
                if (State == EnemyStates.Stun && Stunned && value != EnemyStates.Hurt && _elapsedStun < STUNNEDTIme)
                    return;

                // The body was made kinematic on mounting, so leaving the ladder makes it dynamic
                // again with mass 10 and the saved inertia. It also restores the draw order and
                // zeroes carried and linear speed, so the robot does not drift off the ladder.
                if (State == EnemyStates.Ladder && value != EnemyStates.Ladder)
                {
                    NewBody.Body.BecomeDynamic(10f, preLadder);
                    _sprite.DrawOrder = preLadderDrawIndex;
                    AditionalLinearSpeed = Vector3.Zero;
                    NewBody.Body.LinearVelocity = Vector3.Zero;
                    NewBody.SupportFinder.SetPreviousAditionalspeed(Vector3.Zero);
                }
                // Only a jump restores the dynamic body when leaving a tornado platform; other
                // exits from TornadoPlatform keep it kinematic here.
                if (State == EnemyStates.TornadoPlatform && value == EnemyStates.Jump)
                {
                    NewBody.Body.BecomeDynamic(10f, preLadder);
                    _sprite.CenterOffsetY = -36.5f;
                }
                // During a teleporter sequence only ExitTeleportTeleporter is accepted. Hurt, Jump
                // and even TeleportTeleporter itself are dropped until the exit animation
                // finishes.
                if ((State == EnemyStates.TeleportTeleporter || State == EnemyStates.ExitTeleportTeleporter)
                    && value != EnemyStates.ExitTeleportTeleporter)
                    return;
                // Jump is refused while materialising, so falling during the teleport-in does not
                // replace the teleport animation.
                if ((State == EnemyStates.Teleport || State == EnemyStates.TeleportL || _sprite.GetAnimSequence().Equals("Materialize"))
                    && value == EnemyStates.Jump)
                    return;

                // ignoreGravity is cleared for every accepted change and set again only by the
                // Ladder case.
                oldstate = state;
                _newbody.ignoreGravity = false;
                state = value;
                switch (State)
                {
                    case EnemyStates.LookUp:
                        _sprite.setAnimationSequence("Up", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.Stun:
                        _sprite.setAnimationSequence("Stun", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.TeleportTeleporter:
                        CancelSlide();
                        AudioPlayer.PlaySfx("player_materialize");
                        _sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("Teleport");
                        break;
                    case EnemyStates.ExitTeleportTeleporter:
                        CancelSlide();
                        AudioPlayer.PlaySfx("player_materialize");
                        _sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("Idle");
                        break;
                    case EnemyStates.Hurt:
                        _sprite.CenterOffsetY = -36.5f;
                        _sprite.setAnimationSequence("Hurt", false, 0, 0, -1, true);
                        _sprite.cancelNextAnimationSequence();
                        CancelJump();
                        break;
                    // Entering Idle in the air reassigns Jump through this same setter, so landing
                    // is only accepted once ground or a ladder top is found. A crouching stance
                    // keeps the current animation. Otherwise Idle plays unless LookAround is
                    // running, and returning from a ladder while attacking shows StandShoot2.
                    case EnemyStates.Idle:
                        RushcoilJumped = false;
                        numofJumps = 0;
                        _sprite.CenterOffsetY = -36.5f;
                        if (!IsOnGround() && !NewBody.SupportFinder.OnTopLadder())
                        {
                            State = EnemyStates.Jump;
                            break;
                        }
                        if (_newbody.StanceManager.CurrentStance == Stance.Crouching)
                            break;
                        if (!Attacking || oldstate == EnemyStates.Ladder)
                        {
                            if (!_sprite.GetAnimSequence().Equals("LookAround"))
                                _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                            if (oldstate == EnemyStates.Ladder && Attacking)
                                _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);
                        }
                        // With a KeepAttacking weapon the shooting pose is held in Idle, as long
                        // as the weapon can shoot or is one of the listed Bass-style combinations.
                        // Enker's buster is excluded.
                        if (weap == EnemyStates.KeepAttacking
                            && (Weapon.CanShoot() || Weapon is BassBuster
                                || (Weapon is LaserTridentBuster && this is BadBoxArtMegaMan)
                                || (Weapon is TimeSlow && _weapons[0] is BassBuster)
                                || (Weapon is RushCoilBuster && _weapons[0] is BassBuster))
                            && !(Weapon is EnkerBusterBuster))
                        {
                            if (Weapon.UseBusterAnim())
                                _sprite.setAnimationSequence("StandShoot1", false, 0, 0, -1, true);
                            else
                                _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);
                        }
                        break;
                    case EnemyStates.Ladder:
                        _sprite.CenterOffsetY = -36.5f;
                        _newbody.ignoreGravity = true;
                        _sprite.setAnimationSequence("LadderClimb", false, 0, 0, -1, true);
                        break;
                    // ClearContacts drops stale query contacts for the new airborne state. The
                    // animation is chosen in this order: Fall when descending and the set has a
                    // Fall sequence; keep SlowTime, Uncurl or Ball; plain Jump or JumpShield,
                    // depending on the shield, when not attacking; otherwise the shooting variant
                    // matching the weapon's buster animation. TornadoMan plays PreJumpShoot first
                    // and then JumpShoot2.
                    case EnemyStates.Jump:
                        NewBody.QueryManager.ClearContacts();
                        if (!(this is TornadoMan) && !(this is TimeMan))
                            _sprite.cancelNextAnimationSequence();
                        if (_newbody.StanceManager.CurrentStance == Stance.Crouching)
                            break;
                        _sprite.CenterOffsetY = -30.975f;
                        if (_sprite.AnimationSet.Animations.ContainsKey("Fall") && _sprite.Body.LinearVelocity.Y < 0)
                        {
                            _sprite.setAnimationSequence("Fall", false, 0, 0, -1, true);
                            break;
                        }
                        if (_sprite.GetAnimSequence().Equals("SlowTime") || _sprite.GetAnimSequence().Equals("Uncurl") || _sprite.GetAnimSequence().Equals("Ball"))
                            break;
                        if (!Attacking && _shield == null)
                        {
                            _sprite.setAnimationSequence("Jump", false, 0, 0, -1, true);
                            break;
                        }
                        if (!Attacking)
                        {
                            _sprite.setAnimationSequence("JumpShield", false, 0, 0, -1, true);
                            break;
                        }
                        _sprite.CenterOffsetY = -30.975f;
                        if (Weapon.UseBusterAnim())
                        {
                            _sprite.setAnimationSequence("JumpShoot1", false, 0, 0, -1, true);
                            break;
                        }
                        if (this is TornadoMan)
                        {
                            if (!Sprite.GetAnimSequence().Equals("PreJumpShoot") && !Sprite.GetAnimSequence().Equals("JumpShoot2"))
                            {
                                _sprite.setAnimationSequence("PreJumpShoot", false, 0, 0, -1, false);
                                _sprite.setNextAnimationSequence("JumpShoot2");
                            }
                            break;
                        }
                        _sprite.setAnimationSequence("JumpShoot2", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.Sliding:
                        numofJumps = 0;
                        _sprite.setAnimationSequence("Slide", false, 0, 0, -1, true);
                        break;
                    // Attacking when coming from Idle starts a run-shoot animation at frame 3 and
                    // jumps straight to Walk. Pharaoh and Bass busters are excluded from that;
                    // Bass-style weapons drop back to Idle, since those robots stand still to
                    // shoot.
                    case EnemyStates.PreWalk:
                        numofJumps = 0;
                        _sprite.cancelNextAnimationSequence();
                        if (!Attacking)
                        {
                            _sprite.setAnimationSequence("Run", false, 0, 0, -1, true);
                            break;
                        }
                        if (oldstate == EnemyStates.Idle && !(Weapon is PharaohShotBuster) && !(Weapon is BassBuster))
                        {
                            if (Weapon.UseBusterAnim())
                                _sprite.setAnimationSequence("RunShoot1", true, 3, _sprite._totalElapsed, 3, true);
                            else
                                _sprite.setAnimationSequence("RunShoot2", true, 3, _sprite._totalElapsed, 3, true);
                            State = EnemyStates.Walk;
                            break;
                        }
                        if (Weapon is BassBuster || (Weapon is TimeSlow && _weapons[0] is BassBuster))
                            State = EnemyStates.Idle;
                        break;
                    // Same as PreWalk, except that before the tiptoe step the standing shot pose
                    // is used and after it the run-shoot pose.
                    case EnemyStates.TipToe:
                        numofJumps = 0;
                        _sprite.cancelNextAnimationSequence();
                        if (!Attacking)
                        {
                            _sprite.setAnimationSequence("Walk", false, 0, 0, -1, true);
                            break;
                        }
                        if (!(Weapon is PharaohShotBuster) && !(Weapon is BassBuster)
                            && !(Weapon is TimeSlow && _weapons[0] is BassBuster))
                        {
                            if (Weapon.UseBusterAnim())
                            {
                                if (!tiptoeing)
                                    _sprite.setAnimationSequence("StandShoot1", false, 0, 0, -1, true);
                                else
                                    _sprite.setAnimationSequence("RunShoot1", true, 3, _sprite._totalElapsed, 3, true);
                            }
                            else
                            {
                                if (!tiptoeing)
                                    _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);
                                else
                                    _sprite.setAnimationSequence("RunShoot2", true, 3, _sprite._totalElapsed, 3, true);
                            }
                            break;
                        }
                        if (Weapon is BassBuster || (Weapon is TimeSlow && _weapons[0] is BassBuster))
                            State = EnemyStates.Idle;
                        break;
                    // When a run-shoot animation sits on its last frame, Run continues from that
                    // frame and elapsed time so the stride does not restart. Move reassigns Walk
                    // every frame while walking, which is what lets this hand-over happen.
                    case EnemyStates.Walk:
                        numofJumps = 0;
                        _sprite.cancelNextAnimationSequence();
                        if (Attacking)
                            break;
                        if (_sprite.GetAnimSequence().Equals("RunShoot1") || _sprite.GetAnimSequence().Equals("RunShoot2"))
                        {
                            if (_sprite.currentFrame == _sprite.lastFrame && !_sprite.firstFrame)
                                _sprite.setAnimationSequence("Run", false, _sprite.currentFrame, _sprite._totalElapsed, -1, true);
                        }
                        else
                            _sprite.setAnimationSequence("Run", false, 0, 0, -1, true);
                        break;
                    case EnemyStates.Teleport:
                        _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
                        break;
                    // NoBroadPhase takes the body out of collision detection so it can fly
                    // straight up off screen.
                    case EnemyStates.TeleportOut:
                        _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
                        NewBody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                        break;
                    case EnemyStates.TeleportL:
                    case EnemyStates.TeleportOutStart:
                        _sprite.setAnimationSequence("Materialize", false, 0, 0, -1, false);
                        _sprite.cancelNextAnimationSequence();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds everything the robot needs, in dependency order: the controller body and optional
        /// shield, the physics registrations and depth joint, the sprite with its palette-swapped
        /// texture sets, game component registration, player control reset and damage table. It
        /// leaves the robot hidden in PreTeleport.
        /// </summary>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            Globals.ScreenShake = false;
            Parameters = parameters;
            Globals.speedEnemy = 1;
            _className = "ProtoMan";
            _life = 28;
            Vector3 pos = Vector3.Zero;
            // Spawn position comes only from player parameters; any other parameter type spawns at
            // the origin.
            if (parameters is SpawnableParameters_Player)
            {
                pos = (parameters as SpawnableParameters_Player).Position;
            }

            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            if (Globals.ProtoShield)
            {
                _shield = new Box(NewBody.Position, 2, 15, 9);
                _shield.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);
                _shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.ProtoShield;
                MM25DGame.Instance.PhysicsSystem.Add(_shield);
            }
            // Engine gravity is off because Update applies gravity by hand, scaled by the time
            // factors.
            _newbody.Body.IsAffectedByGravity = false;

            // The tag lets collision handlers identify this body as a player robot and reach its
            // owner.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;

            _newbody.JumpSpeed = JumpSpeed;
            _newbody.Body.CollisionInformation.CollisionRules.Group =
            CollisionDefinitions.CollisionGroups.Player;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _newbody.Body.Position = pos;
            // Constrains the body's point to the plane through its start position with normal +Z,
            // keeping the robot in that slice of the level.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["ProtoMan"];
            _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
            // Update returns early while in PreTeleport, and this class never assigns Teleport
            // itself, so the sprite stays hidden until other code advances the state.
            State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;

            //the ProtoMan's textures need to be changed because each stage uses one type of palette, meanwhile proto original palette can't be erased (because the game needs it)
            Dictionary<Microsoft.Xna.Framework.Color, Microsoft.Xna.Framework.Color> changePalette = new Dictionary<Color, Color>();
            // Every CreateTextures call below receives the same dictionary after its values are
            // reassigned, so each call builds a full remap of the same source colours in order.
            // The last block also adds a fifth key, which only that final call sees.
            changePalette.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            changePalette.Add(new Color(216, 40, 0), new Color(0, 0, 0));
            changePalette.Add(new Color(192, 192, 192), new Color(0, 0, 0));
            changePalette.Add(new Color(255, 228, 164), new Color(0, 0, 0));
            _sprite.CreateTextures(changePalette);
            changePalette[new Color(216, 40, 0)] = new Color(191, 0, 191);//purple
            changePalette[new Color(192, 192, 192)] = new Color(255, 199, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(0, 100, 0);//cut man
            changePalette[new Color(192, 192, 192)] = new Color(255, 255, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(255, 119, 183);//guts man
            changePalette[new Color(192, 192, 192)] = new Color(255, 199, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(113, 130, 246);//ice man
            changePalette[new Color(192, 192, 192)] = new Color(231, 191, 60);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(255, 129, 112);//bomb man
            changePalette[new Color(192, 192, 192)] = new Color(255, 204, 197);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(153, 78, 0);//elec man
            changePalette[new Color(192, 192, 192)] = new Color(188, 190, 0);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(102, 102, 102);//fire man
            changePalette[new Color(192, 192, 192)] = new Color(255, 255, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(34, 120, 0);//dark man 1
            changePalette[new Color(192, 192, 192)] = new Color(255, 255, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(0, 172, 26);//dark man 2
            changePalette[new Color(192, 192, 192)] = new Color(176, 252, 204);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(188, 0, 188);//star man
            changePalette[new Color(192, 192, 192)] = new Color(252, 116, 180);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(216, 40, 0);//charge man
            changePalette[new Color(192, 192, 192)] = new Color(255, 255, 255);
            changePalette[new Color(255, 228, 164)] = new Color(255, 228, 164);
            changePalette[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(changePalette);

            changePalette[new Color(216, 40, 0)] = new Color(217, 252, 173);//burn man
            changePalette[new Color(192, 192, 192)] = new Color(255, 248, 173);
            changePalette[new Color(3, 3, 3)] = new Color(183, 190, 174);
            changePalette[new Color(5, 5, 5)] = new Color(183, 190, 174);
            _sprite.CreateTextures(changePalette);

            // Selects the first texture set built above; OnWeaponChange and the glow cycle switch
            // sets later.
            _sprite.CurrentSet = 0;
            _sprite.AlwaysVisible = true;

            // Registering as a game component is what makes the framework call Update.
            MM25DGame.Instance.Components.Add(this);

            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            _sprite.SetBillboarding(false);
            _sprite.MirrorHz = false;


            start = false;
            justEntering = true;

            // Finds the Player that owns this robot, removes any existing control and hides its
            // quick menu. It stops at the first match.
            foreach (Player p in MM25DGame.Instance.Players)
            {
                if (this.Equals(p.Robot))
                {
                    if (p.Control != null)
                    {
                        p.Control.Remove();
                    }
                    p.Control = null;
                    p.HideQuickMenu();
                    break;
                }
            }
            // Per-source damage values for this robot. The player-controlled branch of TakeDamage
            // never reads them; only the base TakeDamage path receives the damage otherwise.
            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2);
            damageChart.Add(damageID.LASERTRIDENT, 2);
            damageChart.Add(damageID.QUICKBOOMERANG, 3);
            damageChart.Add(damageID.SEARCHSNAKE, 6);
            damageChart.Add(damageID.SHADOWBLADE, 5);
            damageChart.Add(damageID.STARCRASH, 5);
            damageChart.Add(damageID.TIMEBUSTER, 2);
            damageChart.Add(damageID.TORNADOSHOT, .25f);
        }

        /// <summary>
        /// Runs only for the shield box. Enemy weapon projectiles that touch it get hitInvincible
        /// and a bounce sound. Friendly weapon projectiles are terminated, but only when
        /// Globals.FriendlyFire is on. Untagged entities are ignored.
        /// </summary>
        private void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EWeapons)
            {
                if ((other as EntityCollidable).Entity.Tag == null)
                {
                    return;
                }
                if ((((EntityCollidable)other).Entity.Tag as EntityTag).Owner as Projectile != null)
                {
                    ((((EntityCollidable)other).Entity.Tag as EntityTag).Owner as Projectile).hitInvincible();

                    AudioPlayer.PlaySfx("bullet_bounce");
                }
            }
            else if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons && Globals.FriendlyFire)
            {
                if ((other as EntityCollidable).Entity.Tag == null)
                {
                    return;
                }
                if ((((EntityCollidable)other).Entity.Tag as EntityTag).Owner as Projectile != null)
                {
                    ((((EntityCollidable)other).Entity.Tag as EntityTag).Owner as Projectile).Terminate = true;

                    AudioPlayer.PlaySfx("bullet_bounce");
                }
            }
        }

        public void initAI()
        {
        }

        /// <summary>
        /// Straight-line distance to the given player's robot. The index must be valid in Players.
        /// </summary>
        public float distanceToPlayer(int which)
        {
            return Vector3.Distance(_sprite.Body.Position, MM25DGame.Instance.Players[which].Robot.Sprite.Body.Position);
        }

        /// <summary>
        /// Switches the sprite's texture set to the new weapon's before the base class handles the
        /// change.
        /// </summary>
        public override void OnWeaponChange(Weapon old, Weapon newW)
        {
            _sprite.CurrentSet = newW.SpriteSetID;
            base.OnWeaponChange(old, newW);
        }


        public bool IsOnTornadoPlatform()
        {
            return state == EnemyStates.TornadoPlatform;
        }

        public Vector3 TornadoPlatformInitialTouch()
        {
            return tornadoplatPos;
        }

        /// <summary>
        /// Stops MegaMan's charge sound when the component is enabled or disabled, so it does not
        /// keep playing.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);
            if (this is MegaMan && _weapon is MegaBuster)
                (_weapon as MegaBuster).StopSfx();
        }

        /// <summary>
        /// Cuts vertical velocity to 58%. UnHitByTimeSlow divides by the same factor, so -100
        /// becomes -58 and back to -100, provided nothing changed the velocity in between.
        /// </summary>
        public void HitByTimeSlow()
        {
            NewBody.Body.LinearVelocity *= new Vector3(1, .58f, 1);
        }

        public void UnHitByTimeSlow()
        {
            NewBody.Body.LinearVelocity /= new Vector3(1, .58f, 1);
        }

        /// <summary>
        /// Clearing Attacking reassigns the current state so the setter picks the non-shooting
        /// animation again. Setting it chooses a shooting animation for the current state without
        /// changing Attacking's timers; shoot and Update own those.
        /// </summary>
        public bool Attacking
        {
            get { return _attacking; }
            set
            {
                if (!value)
                {
                    _attacking = false;
                    State = State;
                }
                else
                {
                    _attacking = true;
                    // TimeSlow uses the buster-style animation while it is active or out of ammo,
                    // and the other style otherwise.
                    if (_weapon is TimeSlow)
                    {
                        if ((_weapon as TimeSlow).Active || (_weapon as TimeSlow).Ammo == 0)
                            _weapon.SetBusterAnim(true);
                        else
                            if (_weapon is TimeSlow)
                            _weapon.SetBusterAnim(false);

                    }
                    // Covers standing still: Idle, PreWalk, and TipToe before its step. SparkMan
                    // with its third buster shows ChargeThird instead of a standing shot.
                    if (State == EnemyStates.Idle || State == EnemyStates.PreWalk || (State == EnemyStates.TipToe && !tiptoeing))
                    {
                        if (_weapon.UseBusterAnim())
                        {
                            if (this is SparkMan && !(((SparkMan)this).Weapon is SparkManBuster3))
                                _sprite.setAnimationSequence("StandShoot1", false, 0, 0, -1, true);
                            else if (this is SparkMan && ((SparkMan)this).Weapon is SparkManBuster3)
                                _sprite.setAnimationSequence("ChargeThird", false, 0, 0, -1, true);
                            else
                                _sprite.setAnimationSequence("StandShoot1", false, 0, 0, -1, true);
                        }
                        else
                        {
                            if (!_sprite.GetAnimSequence().Equals("StandShoot2"))
                            {
                                if (!(this is PharaohMan) && !(this is StarMan))
                                {
                                    if (this is SparkMan && _weapon is SparkManBuster2)
                                        _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);
                                    else if (this is SparkMan && ((SparkMan)this).Weapon is SparkManBuster3)
                                        _sprite.setAnimationSequence("ChargeThird", false, 0, 0, -1, true);
                                    else
                                        _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);

                                    // After the standing shot, most robots return to Idle. An
                                    // exact Enker type goes to StandShoot, and SparkMan keeps no
                                    // follow-up.
                                    if (!GetType().Equals(typeof(Enker)) && !(this is SparkMan))
                                        _sprite.setNextAnimationSequence("Idle");
                                    else if (!(this is SparkMan))
                                        _sprite.setNextAnimationSequence("StandShoot");
                                }
                            }
                        }
                    }
                    else
                    {
                        // While walking, buster-style weapons (other than BassBuster) get
                        // RunShoot1 at the current frame. Pharaoh and ShadowBlade busters, and
                        // BassBuster and TimeSlow, force Idle first so those robots stop to shoot.
                        if (State == EnemyStates.Walk || State == EnemyStates.TipToe)
                        {
                            if (_weapon.UseBusterAnim() && !(_weapon is BassBuster))
                            {
                                _sprite.setAnimationSequence("RunShoot1", true, _sprite.currentFrame, _sprite._totalElapsed, -1, true);
                            }
                            else
                                if (_weapon is PharaohShotBuster || _weapon is ShadowBladeBuster)
                            {
                                State = EnemyStates.Idle;
                                _sprite.setAnimationSequence("StandShoot2", false, 0, 0, -1, true);
                            }
                            else
                                    if (_weapon is BassBuster || _weapon is TimeSlow)
                            {
                                State = EnemyStates.Idle;
                                _sprite.setAnimationSequence("StandShoot1", false, 0, 0, -1, true);
                            }
                            else
                            {
                                _sprite.setAnimationSequence("RunShoot2", true, _sprite.currentFrame, _sprite._totalElapsed, -1, true);
                            }
                        }
                        else
                        {
                            if (State == EnemyStates.Ladder)
                            {
                                if (_weapon.UseBusterAnim())
                                {
                                    _sprite.setAnimationSequence("LadderShoot1", false, 0, 0, -1, true);

                                }
                                else
                                {
                                    _sprite.setAnimationSequence("LadderShoot2", false, 0, 0, -1, true);

                                }
                            }
                            else
                            {
                                if (State == EnemyStates.Jump)
                                {
                                    _sprite.CenterOffsetY = -30.975f;
                                    if (_weapon.UseBusterAnim())
                                    {
                                        _sprite.setAnimationSequence("JumpShoot1", false, 0, 0, -1, true);
                                    }
                                    else
                                    {
                                        if (this is TornadoMan)
                                        {
                                            if (!Sprite.GetAnimSequence().Equals("PresJumpShoot")
                                                && !Sprite.GetAnimSequence().Equals("JumpShoot2"))
                                            {
                                                _sprite.setAnimationSequence("PreJumpShoot", false, 0, 0, -1, false);
                                                _sprite.setNextAnimationSequence("JumpShoot2");
                                            }
                                        }
                                        else
                                            if (!(this is StarMan))
                                            _sprite.setAnimationSequence("JumpShoot2", false, 0, 0, -1, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the glow phase to a level: phase 0 gives 0, phases 1 and 2 give 1, phase 3 gives 2.
        /// </summary>
        public int BusterLevel { get { if (loopglowing == 0)return 0; else if (loopglowing < 3)return 1; return 2; } }

        public float SlidingTime
        {
            get { return slidingTime; }
            set { slidingTime = value; }
        }

        public bool AIControlled { get => aIControlled; set => aIControlled = value; }
        public Vector3 DirtoShoot { get => dirtoShoot; set => dirtoShoot = value; }

        public MM25DContentLibBase.SpawnableParametersBase Parameters { get => parameters; set => parameters = value; }

        /// <summary>
        /// Gluing cancels any slide, restarts the glue timer and forces Idle. Ungluing restores the
        /// weapon's texture set. SolveInput advances the timer and Update ends the glue.
        /// </summary>
        public bool Glued
        {
            get { return glued; }
            set
            {
                glued = value;
                if (value == true)
                {
                    CancelSlide();
                    _elapsedGlued = 0;
                    State = EnemyStates.Idle;
                }
                else
                {
                    _sprite.CurrentSet = _weapon.SpriteSetID;
                }
            }
        }

        /// <summary>
        /// A new stun is ignored while hurt, while invincible, or while the stun timer is above
        /// zero. Update resets that timer only after ending a stun, so a stun cannot be restarted
        /// mid-stun. Unstunning returns to Idle through the setter.
        /// </summary>
        public bool Stunned
        {
            get { return stunned; }
            set
            {
                if (value)
                {
                    if (state == EnemyStates.Hurt || _invSoFar > 0 || _elapsedStun > 0)
                        return;
                }
                stunned = value;
                if (value == true)
                {
                    CancelSlide();
                    _elapsedStun = 0;
                    State = EnemyStates.Stun;
                }
                else
                {
                    State = EnemyStates.Idle;
                }
            }
        }

        public Vector3 TornadoPlatformYPos { get => tornadoPlatformYPos; set => tornadoPlatformYPos = value; }
        public bool RushcoilJumped { get => rushcoilJumped; set => rushcoilJumped = value; }

        /// <summary>
        /// A substring test on UniqueName, so any name containing one of these words counts, and a
        /// null name counts as no. The result decides the landing sound, whether TakeDamage uses
        /// the player damage path, and whether a released jump button cancels the jump.
        /// </summary>
        public bool IsaPlayerControlledRobot()
        {
            if (UniqueName == null)
                return false;
            if (UniqueName.Contains("Roll") || UniqueName.Contains("ProtoMan") ||
                UniqueName.Contains("DrLight") || UniqueName.Contains("Bass") || UniqueName.Contains("MegaMan"))
                return true;
            return false;

        }

        /// <summary>
        /// One frame of simulation. It applies zone speed and gravity first, then the teleport
        /// flows, base.Update, the glue and stun timers, jump speed, wind, water and gravity zones,
        /// death, slide and fall checks, invincibility, teleport-in and teleport-out, landing,
        /// weapon update and firing, the hurt window, attack expiry and ladder handling. Several
        /// early returns end the frame part-way, so code below them does not run in those states.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (MM25DGame.Instance.PhysicsSystem == null) return;

            if (Globals.paused)
            {
                return;
            }



            gt = gameTime;
            intSpeed = 1;
            _sprite.IntSpeed = intSpeed;
            // Scans the sprite body's overlaps for water-group entries whose tag is Time and whose
            // owner is a mesh. The character just before the last underscore of the mesh name
            // picks the speed. For example "lake0_a" has its last underscore at index 5, so index
            // 4, "0", gives 0.75, while "1" gives 1.25. Any other digit leaves 1.
            foreach (CollidablePairHandler c in Sprite.Body.CollisionInformation.Pairs)
            {
                if (!c.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water)
                    && !c.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water))
                    continue;
                BroadPhaseEntry entry2;
                if (c.BroadPhaseOverlap.EntryA != Sprite.Body.CollisionInformation)
                    entry2 = c.BroadPhaseOverlap.EntryA;
                else
                    entry2 = c.BroadPhaseOverlap.EntryB;

                EntityCollidable c3 = entry2 as Collidable as EntityCollidable;
                if (((EntityTag)c3.Entity.Tag).Type.Equals(EntityTag.EntityType.Time) && (((EntityTag)c3.Entity.Tag).Owner as MeshObject) != null)
                {
                    // A non-digit character here makes Int16.Parse throw a FormatException, and an
                    // underscore at index 0 makes the Substring start negative and throw.
                    int speed = Int16.Parse((((EntityTag)c3.Entity.Tag).Owner as MeshObject).Mesh.Name.Substring((((EntityTag)c3.Entity.Tag).Owner as MeshObject).Mesh.Name.LastIndexOf('_') - 1, 1));
                    switch (speed)
                    {
                        case 0:
                            intSpeed = .75f;
                            _sprite.IntSpeed = intSpeed;
                            break;
                        case 1:
                            intSpeed = 1.25f;
                            _sprite.IntSpeed = intSpeed;
                            break;
                        default:
                            break;
                    }
                }

            }
            // MegaMan charge glow. Once the buster's charge time reaches STARTGLOWING the colour
            // cycle runs; otherwise every counter resets and the base set returns. Set 1 is left
            // in place when it is the current one.
            if (this is MegaMan)
            {
                if (Weapon is MegaBuster)
                {
                    if ((Weapon as MegaBuster).ChargedTime >= STARTGLOWING)
                    {
                        (Weapon as MegaBuster).StartCharging();
                        glowing = true;
                    }
                    else
                    {
                        glowing = false;
                        loopglowing = 0;
                        loopcounterglowing = 0;
                        if (_sprite.CurrentSet != 1)
                            _sprite.CurrentSet = 0;
                    }
                }
                else
                {
                    glowing = false;
                    loopglowing = 0;
                    loopcounterglowing = 0;
                }
                // On every second frame the cycle flips between set 0 and the phase's set: 13,
                // then 14, then 15. Each phase counts three returns to 0 before advancing, and
                // phases 0 to 2 set the mid-charge time. Phase 3 sets the maximum charge time and
                // loops 0, 16, 17 for as long as the charge holds.
                if (glowing)
                {
                    updateG = !updateG;
                    if (updateG)
                    {
                        if (loopglowing == 0)
                        {
                            (Weapon as MegaBuster).FinalChargingTime = MegaBuster.TIMEMIDBUSTER;
                            if (loopcounterglowing < 3)
                            {
                                if (_sprite.CurrentSet == 0 || _sprite.CurrentSet == 1)
                                {
                                    _sprite.CurrentSet = 13;
                                }
                                else if (_sprite.CurrentSet == 13)
                                {
                                    _sprite.CurrentSet = 0;
                                    loopcounterglowing++;
                                }
                            }
                            else
                            {
                                loopcounterglowing = 0;
                                loopglowing = 1;
                            }
                        }
                        if (loopglowing == 1)
                        {
                            (Weapon as MegaBuster).FinalChargingTime = MegaBuster.TIMEMIDBUSTER;
                            if (loopcounterglowing < 3)
                            {
                                if (_sprite.CurrentSet == 0)
                                {
                                    _sprite.CurrentSet = 14;
                                }
                                else if (_sprite.CurrentSet == 14)
                                {
                                    _sprite.CurrentSet = 0;
                                    loopcounterglowing++;
                                }
                            }
                            else
                            {
                                loopcounterglowing = 0;
                                loopglowing = 2;
                            }
                        }
                        if (loopglowing == 2)
                        {
                            (Weapon as MegaBuster).FinalChargingTime = MegaBuster.TIMEMIDBUSTER;
                            if (loopcounterglowing < 3)
                            {
                                if (_sprite.CurrentSet == 0)
                                {
                                    _sprite.CurrentSet = 15;
                                }
                                else if (_sprite.CurrentSet == 15)
                                {
                                    _sprite.CurrentSet = 0;
                                    loopcounterglowing++;
                                }
                            }
                            else
                            {
                                loopcounterglowing = 0;
                                loopglowing = 3;
                            }
                        }
                        if (loopglowing == 3)
                        {
                            (Weapon as MegaBuster).FinalChargingTime = MegaBuster.TIMEMAXBUSTER;
                            if (_sprite.CurrentSet == 0)
                            {
                                _sprite.CurrentSet = 16;
                            }
                            else if (_sprite.CurrentSet == 16)
                            {
                                _sprite.CurrentSet = 17;
                            }
                            else if (_sprite.CurrentSet == 17)
                            {
                                _sprite.CurrentSet = 0;
                            }
                        }


                    }
                }
            }

            // The shield is placed 7 units to the side the robot faces, using the same mirror and
            // inversion test that shoot uses. It is turned 90 degrees unless the camera
            // orientation is VERTICAL.
            if (_shield != null)
            {
                if (state == EnemyStates.Jump && !Attacking)
                {
                    if (GetOrientation() == Orientation.VERTICAL)
                    {
                        _shield.Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), 0, 0);
                        if ((Sprite.MirrorHz && !InvertMovement()) || (!Sprite.MirrorHz && InvertMovement()))
                        {
                            _shield.Position = NewBody.Position + MM25DGame.Instance.Camera.Right(this) * 7;
                        }
                        else
                        {
                            _shield.Position = NewBody.Position - MM25DGame.Instance.Camera.Right(this) * 7;
                        }
                    }
                    else
                    {
                        _shield.Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(90), 0, 0);
                        if ((Sprite.MirrorHz && !InvertMovement()) || (!Sprite.MirrorHz && InvertMovement()))
                        {
                            _shield.Position = NewBody.Position + MM25DGame.Instance.Camera.Right(this) * 7;
                        }
                        else
                        {
                            _shield.Position = NewBody.Position - MM25DGame.Instance.Camera.Right(this) * 7;
                        }
                    }
                }
                else
                {
                    // Outside the jumping pose the box is parked at float.MinValue on every axis,
                    // far from any level geometry, instead of being removed from the physics
                    // space.
                    _shield.Position = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                }
            }

            // The attach check runs before the per-frame platform positioning, so the robot is
            // placed on the platform in the same frame it lands.
            TornadoPlat();
            OnTornadoPlat();

            // The extra-jump window counts down in real ms. It is zeroed while the body touches
            // ground with vertical speed below JumpSpeed.
            _elapsedJumpTimer -= gameTime.ElapsedGameTime.Milliseconds;
            if (NewBody.isTouchingGround() && _newbody.Body.LinearVelocity.Y < JumpSpeed)
                _elapsedJumpTimer = 0;

            // Gravity is added by hand. Here the factor is dt * speedEnemy^3 * intSpeed^3, so in a
            // 1.25 time zone with speedEnemy 1 gravity acts about 1.95 times as strong per second,
            // and in a 0.75 zone about 0.42 times.
            if (AffectedByTimeSlow)
            {
                NewBody.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedEnemy * intSpeed * (((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedEnemy) * intSpeed) * intSpeed * Globals.speedEnemy;
            }
            else
            {
                NewBody.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * intSpeed * (((float)gameTime.ElapsedGameTime.TotalSeconds * intSpeed)) * intSpeed;
            }
            // The extra downward acceleration is skipped on ladders and tornado platforms, where
            // the body is kinematic. Everywhere else engine gravity is forced off again each
            // frame, in case SolveInput turned it on.
            if (State != EnemyStates.TornadoPlatform && State != EnemyStates.Ladder)
            {
                NewBody.Body.IsAffectedByGravity = false;
                if (AffectedByTimeSlow)
                {
                    NewBody.Body.LinearVelocity -= CurrentAdittionalGravity * (float)gameTime.ElapsedGameTime.TotalSeconds * intSpeed * Globals.speedEnemy;
                }
                else
                {
                    NewBody.Body.LinearVelocity -= CurrentAdittionalGravity * (float)gameTime.ElapsedGameTime.TotalSeconds * intSpeed;
                }
            }
            AditionalSpeed = Vector3.Zero;
            // In PreTeleport and LookUp only gravity has been applied; base.Update and everything
            // below are skipped.
            if (state == EnemyStates.PreTeleport)
                return;

            if (state == EnemyStates.LookUp)
                return;

            // The teleporter sequence waits for the Materialize animation to reach its queued
            // Teleport sequence. At that point the body jumps to the stored target with no
            // velocity, and the exit animation plays until Idle before normal control resumes.
            if (state == EnemyStates.TeleportTeleporter && !_sprite.GetAnimSequence().Equals("Teleport"))
                return;

            if (state == EnemyStates.TeleportTeleporter && _sprite.GetAnimSequence().Equals("Teleport"))
            {
                State = EnemyStates.ExitTeleportTeleporter;
                NewBody.Body.Position = targetTeleporterPos;
                NewBody.Body.LinearVelocity = Vector3.Zero;
            }
            if (state == EnemyStates.ExitTeleportTeleporter && !_sprite.GetAnimSequence().Equals("Idle"))
                return;

            if (state == EnemyStates.ExitTeleportTeleporter && _sprite.GetAnimSequence().Equals("Idle"))
            {
                CancelSlide();
                // Written straight to the field because the setter's teleporter guard would refuse
                // Idle at this point.
                state = EnemyStates.Idle;
            }


            if (NewBody.Body.LinearVelocity.Y < MAXIMUMVELOCITYY)
            {
                NewBody.Body.LinearVelocity = new Vector3(NewBody.Body.LinearVelocity.X, MAXIMUMVELOCITYY, NewBody.Body.LinearVelocity.Z);
            }

            // Saved before this frame's water scan, so the comparison further down sees last
            // frame's value.
            prevOnWater = onWater;
            base.Update(gameTime);

            // Reapplying the glue set every frame overrides any set change made elsewhere while
            // glued.
            if (Glued)
            {
                _sprite.CurrentSet = glueIndex;
                if (_elapsedGlued >= GLUEDTIME)
                {
                    _sprite.CurrentSet = _weapon.SpriteSetID;
                    Glued = false;

                    StopRumble();
                }
            }

            if (Stunned && _elapsedStun >= STUNNEDTIme)
            {
                Stunned = false;
                _elapsedStun = 0;

                StopRumble();
            }

            // JumpSpeed is rebuilt from the baseline each frame. With AffectedByTimeSlow on, a
            // 1.25 zone gives 160 * 1.25 = 200. A 0.75 zone gives 160 * 0.75 * 0.58 = 69.6, and
            // speedEnemy below 1 in normal time gives 92.8, because the slow branch uses 0.58
            // rather than speedEnemy.
            JumpSpeed = _OriginalJumpSpeed;
            if (AffectedByTimeSlow)
            {
                if (intSpeed > 1 || Globals.speedEnemy > 1)
                {
                    JumpSpeed = _OriginalJumpSpeed * intSpeed * Globals.speedEnemy;
                }
                else if (intSpeed < 1 || Globals.speedEnemy < 1)
                {
                    JumpSpeed = _OriginalJumpSpeed * intSpeed * .58f;
                }
            }
            else
            {
                if (intSpeed > 1)
                {
                    JumpSpeed = _OriginalJumpSpeed * intSpeed;
                }
                else if (intSpeed < 1)
                {
                    JumpSpeed = _OriginalJumpSpeed * intSpeed;
                }
            }
            // An active TornadoBlow raises the jump by 20% (192 at normal speed) and replaces the
            // time-zone values above.
            if (_weapon is TornadoBlow && (_weapon as TornadoBlow).active)
            {
                if (AffectedByTimeSlow)
                {
                    JumpSpeed = _OriginalJumpSpeed * 1.2f * intSpeed * Globals.speedEnemy;
                }
                else
                {
                    JumpSpeed = _OriginalJumpSpeed * 1.2f * intSpeed;
                }
            }
            // An active TornadoBuster on the last player's TornadoMan overrides everything above
            // with 176 and sets gravity to 75 up. ExitWater later keeps that gravity for the rest
            // of the frame.
            TornadoMan tm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as TornadoMan;
            if (tm != null && tm.Weapon as TornadoBuster != null && (tm.Weapon as TornadoBuster).active)
            {
                JumpSpeed = _OriginalJumpSpeed * 1.1f;
                CurrentAdittionalGravity = Vector3.Up * 75;
            }
            // The controller performs the actual jump, so the recomputed value must be pushed to
            // it each frame.
            _newbody.JumpSpeed = JumpSpeed;
            NewBody.AffectedByTimeStop = false;
            WindSpeed = Vector3.Zero;

            // Time stop and wind are rebuilt from scratch each frame from the current overlaps, so
            // leaving a zone clears its effect on the next Update. Wind blows along the camera's
            // right axis, signed by the zone's right flag.
            foreach (CollidablePairHandler c in NewBody.Body.CollisionInformation.Pairs)
            {
                BroadPhaseEntry entry2; EntityCollidable c3;
                EntityTag tag;
                Wind w;
                if (c.BroadPhaseOverlap.EntryA != NewBody.Body.CollisionInformation)
                    entry2 = c.BroadPhaseOverlap.EntryA;
                else
                    entry2 = c.BroadPhaseOverlap.EntryB;

                c3 = entry2 as Collidable as EntityCollidable;
                if (c3.Entity.Tag != null)
                {
                    tag = c3.Entity.Tag as EntityTag;
                    if (tag != null && tag.Type.Equals(EntityTag.EntityType.Wind))
                    {
                        w = (Wind)tag.extra;
                        if (w.right)
                        {
                            WindSpeed = MM25DGame.Instance.Camera.Right(this) * w.Speed;
                        }
                        else
                        {
                            WindSpeed = -MM25DGame.Instance.Camera.Right(this) * w.Speed;
                        }
                    }
                    if (tag != null && tag.Type.Equals(EntityTag.EntityType.Time))
                    {
                        NewBody.AffectedByTimeStop = true;
                    }
                }
            }

            // Water contact is recomputed every frame: ExitWater restores normal gravity, then any
            // water overlap calls EnterWater again.
            onWater = false;
            ExitWater();

            foreach (CollidablePairHandler c in _newbody.Body.CollisionInformation.Pairs)
            {
                BroadPhaseEntry entry2;
                EntityCollidable c3;
                EntityTag tag;

                if (c.BroadPhaseOverlap.EntryA != _newbody.Body.CollisionInformation)
                    entry2 = c.BroadPhaseOverlap.EntryA;
                else
                    entry2 = c.BroadPhaseOverlap.EntryB;

                c3 = entry2 as Collidable as EntityCollidable;

                if (c3.Entity.Tag != null)
                {
                    tag = c3.Entity.Tag as EntityTag;
                    if (tag != null && tag.Type.Equals(EntityTag.EntityType.Water))
                    {
                        onWater = true;
                        EnterWater();
                    }
                }
            }
            // A splash plays on entering or leaving water. On the first frame after Init, or in a
            // stage whose name contains "Wily4", the method returns here instead, ending this
            // frame's update before the gravity-zone scan and the later steps.
            if ((onWater && !prevOnWater) || (!onWater && prevOnWater))
            {
                if (justEntering || StageScreen.Instance.GetStageName().Contains("Wily4"))
                    return;
                if (_newbody.Body.CollisionInformation.CollisionRules.Personal != CollisionRule.NoBroadPhase)
                {
                    new ExplosionEffect(_newbody.Body.Position - new Vector3(0, _newbody.Body.Height / 2, 0), ExplosionEffect.ExplosionType.ExplosionSplash, GetOrientation(), 0);
                    AudioPlayer.PlaySfx("water_splash");
                }
            }
            // Gravity zones read one digit from the owning mesh's name. IndexOf starts searching
            // at index 13, and the digit after the underscore it finds selects the value. Digit 5
            // gives 75, matching water gravity, and 9 gives 400, matching normal gravity. If no
            // underscore exists from index 13 on, IndexOf returns -1 and the name's first
            // character is parsed instead.
            foreach (CollidablePairHandler c in _newbody.Body.CollisionInformation.Pairs)
            {
                BroadPhaseEntry entry2;
                EntityCollidable c3;
                EntityTag tag;

                if (c.BroadPhaseOverlap.EntryA != _newbody.Body.CollisionInformation)
                    entry2 = c.BroadPhaseOverlap.EntryA;
                else
                    entry2 = c.BroadPhaseOverlap.EntryB;

                c3 = entry2 as Collidable as EntityCollidable;

                if (c3.Entity.Tag != null)
                {
                    tag = c3.Entity.Tag as EntityTag;
                    if (tag != null && tag.Type.Equals(EntityTag.EntityType.Gravity))
                    {
                        string mn = (tag.Owner as MeshObject).Mesh.Name;
                        int underScorePos = mn.IndexOf('_', 13);
                        int type = int.Parse(mn.Substring(underScorePos + 1, 1));
                        switch (type)
                        {
                            case 0:
                                CurrentAdittionalGravity = new Vector3(0, 1, 0);
                                break;
                            case 1:
                                CurrentAdittionalGravity = new Vector3(0, 2, 0);
                                break;
                            case 2:
                                CurrentAdittionalGravity = new Vector3(0, 3, 0);
                                break;
                            case 3:
                                CurrentAdittionalGravity = new Vector3(0, 4, 0);
                                break;
                            case 4:
                                CurrentAdittionalGravity = new Vector3(0, 5, 0);
                                break;
                            case 5:
                                CurrentAdittionalGravity = new Vector3(0, 75, 0);
                                break;

                            case 6:
                                CurrentAdittionalGravity = new Vector3(0, 7, 0);
                                break;
                            case 7:
                                CurrentAdittionalGravity = new Vector3(0, 8, 0);
                                break;
                            case 8:
                                CurrentAdittionalGravity = new Vector3(0, 9, 0);
                                break;
                            case 9:
                                CurrentAdittionalGravity = new Vector3(0, 400, 0);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            justEntering = false;
            // Death is checked after the environment updates, so Kill runs before any of this
            // frame's input-driven transitions.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            // The cached ground state can lag after a stance change, so supports are refreshed
            // once before a slide is cancelled for lack of ground.
            if (state == EnemyStates.Sliding && !IsOnGround())
            {
                NewBody.SupportFinder.UpdateSupports();
                if (!IsOnGround())
                    CancelSlide();
            }

            // Idle or sliding without ground (and not crouching) becomes Jump, but only after a
            // fresh support check confirms the ground is really gone.
            if (state == EnemyStates.Idle || state == EnemyStates.Sliding)
            {
                if (!IsOnGround() && _newbody.StanceManager.CurrentStance != Stance.Crouching)
                {

                    NewBody.SupportFinder.UpdateSupports();
                    if (!IsOnGround())
                    {
                        State = EnemyStates.Jump;
                    }
                    _newbody.isTouchingGround();
                }
            }

            if (_newbody.StanceManager.CurrentStance == Stance.Crouching && _newbody.hitWall())
            {
                if (state == EnemyStates.Sliding && _newbody.StanceManager.CurrentStance == Stance.Standing)
                {
                    CancelSlide();
                }
            }
            // A wall within 10 units ahead at low height ends the slide. Ahead means the facing
            // side, taken from the mirror flag and flipped under inverted movement. Ballade
            // ignores walls.
            if (state == EnemyStates.Sliding)
            {
                if (_newbody.rayCastLowerWall(10, (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), true)
                    && !(this is Ballade))
                {
                    CancelSlide();
                }


            }
            // The invincibility countdown blinks the sprite every frame when Globals.InvFlicker is
            // on. When it expires, full opacity and visibility return.
            if (_invSoFar > 0)
            {
                _invSoFar -= (float)(gameTime.ElapsedGameTime.Milliseconds);
                if (_invSoFar <= 0)
                {
                    Sprite.TransValue = 1f;
                    Sprite.toDraw = true;
                }
                else
                {
                    if (Globals.InvFlicker)
                        Sprite.toDraw = !Sprite.toDraw;
                }
            }


            // Teleport-in waits for ground contact. Then the sprite faces the spawn parameters'
            // mirror value: unchanged in boss-defeated stages, flipped when the ignored axis is Z
            // for the second multiplayer robot and the single-player and SparkMan modes. Then the
            // landing animation starts.
            if (state == EnemyStates.Teleport)
            {
                if (!_newbody.isTouchingGround())
                    return;
                else
                {
                    if (StageScreen.Instance.StageName().Contains("BossDefeated"))
                    {
                        _sprite.MirrorHz = Parameters.mirrored;
                    }
                    else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[1].Robot == this ||
                        MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER ||
                        MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SPARKMAN)
                    {

                        if (CurrentIgnoredAxisISZ())
                        {
                            _sprite.MirrorHz = !Parameters.mirrored;
                        }
                        else
                            _sprite.MirrorHz = Parameters.mirrored;
                    }
                    State = EnemyStates.TeleportL;
                    return;
                }
            }

            if (state == EnemyStates.TeleportL && _sprite.GetAnimSequence().Equals(""))
            {
                if (!(this is Enker) && !(this is Ballade) && !(this is Punk))
                {
                    AudioPlayer.PlaySfx("player_materialize");
                }
                State = EnemyStates.Idle;
            }

            // Frame 2 of the start-out animation is the hand-over point to the upward flight, with
            // its sound.
            if (state == EnemyStates.TeleportOutStart)
            {
                if (_sprite.currentFrame == 2)
                {
                    AudioPlayer.PlaySfx("player_teleport_away");
                    State = EnemyStates.TeleportOut;
                }

            }

            // During TeleportOut the body flies up at 200 with collisions off. Once it is off
            // screen, a stage counted as a defeated robot clears overlays down to the stage or a
            // fade and shows the rematch fade. Any other stage shows the end-of-level fade once.
            if (state == EnemyStates.TeleportOut)
            {
                _newbody.Body.LinearVelocity = new Vector3(0, 200, 0);
                if (!_sprite.OnScreen() && !finishedlevel)
                {
                    if (StageScreen.RobotDefeated(StageScreen.Instance.StageName()))
                    {
                        while (MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen)
                            && MM25DGame.ScreenManager.Peek().GetType() != typeof(FadeToBlackPopUp))
                        {
                            MM25DGame.ScreenManager.Pop();
                        }

                        if (MM25DGame.ScreenManager.Peek().GetType() != typeof(FadeToBlackPopUp) && !rematched)
                        {
                            FadeToBlackPopUp popup = new FadeToBlackPopUp(MM25D.USE.ENDOFLEVELREMATCH);
                            MM25DGame.ScreenManager.AddScreen(popup);
                            rematched = true;
                            return;
                        }
                        else if (rematched)
                        {
                            if (MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen))
                                return;
                            (MM25DGame.ScreenManager.Peek() as StageScreen).stage.Unload();
                            MM25DGame.ScreenManager.Pop();
                            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                            {
                                MM25DGame.Instance.Players[i].Remove();
                            }
                            MM25DGame.Instance.Players.Clear();
                            MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                        }
                    }
                    else
                    {
                        if (MM25DGame.ScreenManager.Peek() as StageScreen == null)
                            return;
                        FadeToBlackPopUp popup = new FadeToBlackPopUp(MM25D.USE.ENDOFLEVEL);
                        MM25DGame.ScreenManager.AddScreen(popup);
                        finishedlevel = true;
                    }

                }
                _newbody.Body.IsAffectedByGravity = false;
                _newbody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                _newbody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }

            if (state == EnemyStates.TeleportL)
                return;

            // Walking off an edge switches to Jump. A slide must stand up first; if the stance
            // change fails, the frame ends and the robot keeps sliding. Ladders and tornado
            // platforms are exempt because they have no ground.
            if (!IsOnGround()
                && state != EnemyStates.Jump
                && state != EnemyStates.Hurt
                && state != EnemyStates.Curl)
            {
                if (state == EnemyStates.Sliding)
                {
                    if (!CancelSlide())
                        return;

                    State = EnemyStates.Jump;
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    Vector3 newPosition;
                    if (_newbody.StanceManager.UpdateStance(out newPosition))
                    {
                        NewBody.Body.Position = newPosition;
                    }
                }
                else
                    if (state != EnemyStates.Jump
                    && state != EnemyStates.Ladder
                    && state != EnemyStates.TornadoPlatform)
                {
                    State = EnemyStates.Jump;
                }

            }
            // Landing needs ground contact and a vertical speed of 40 or less, so a jump that is
            // still rising through a ledge does not count. A landing not caused by a new jump
            // request resets the shot window, ends the Bass dash and plays the sound. Carried
            // speed is dropped unless the support is an active raft or a moving robot.
            if (state == EnemyStates.Jump && NewBody.isTouchingGround())
            {
                if (NewBody.Body.LinearVelocity.Y <= 40)
                {
                    if (!_newbody.tryToJump)
                        _shootTimeSoFar = 0;
                    State = EnemyStates.Idle;
                    if (!_newbody.tryToJump)
                    {
                        if (IsaPlayerControlledRobot())
                        {
                            AudioPlayer.PlaySfx("player_jump_land");
                        }
                        BassJump = false;
                    }
                    if (NewBody.SupportFinder.SupportData != null)
                    {
                        if (NewBody.SupportFinder.SupportData.Value.Entity != null && NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                        {
                            Raft raft = ((EntityTag)NewBody.SupportFinder.SupportData.Value.Entity.Tag).Owner as Raft;
                            Robot robot = ((EntityTag)NewBody.SupportFinder.SupportData.Value.Entity.Tag).Owner as Robot;
                            if (!((raft != null && raft.IsActive()) || (robot != null && robot._aditionalLinearSpeed != Vector3.Zero)))
                                AditionalLinearSpeed = Vector3.Zero;
                        }
                        else
                            AditionalLinearSpeed = Vector3.Zero;
                    }
                    pressedagain = false;
                }
            }


            // The weapon updates after movement so it sees this frame's position.
            if (_weapon != null)
            {
                _weapon.UpdateByOwner(this, gameTime);
            }

            // This is where a shot requested by SolveInput's shoot(true) actually fires, through
            // shoot(false).
            if (Attacking && justpressedShoot)
            {
                shoot(false);
                justpressedShoot = false;
            }


            //No chat pucha de por que esto esta en este punto del update, es super importante pero no aseguro asi
            if (state == EnemyStates.Hurt || _hurtTime > 0)
            {
                // The hurt window counts with the fixed target frame time, not the real elapsed
                // time, so it lasts a set number of updates. Ending it grants _invTime of
                // invincibility, and it returns to Idle only when not sliding or riding a
                // platform. While the state is Hurt, the rest of the frame is skipped.
                if (!Globals.InvFlicker)
                    Sprite.TransValue = 0.6f;
                _hurtTime -= MM25DGame.Instance.TargetElapsedTime.Milliseconds;
                if (this is MegaMan && Weapon is MegaBuster)
                {
                    (Weapon as MegaBuster).ResetCharge();
                }
                if (_hurtTime <= 0)
                {
                    if ((state != EnemyStates.Sliding && state != EnemyStates.TornadoPlatform))
                    {
                        BassJump = false;
                        _shootTimeSoFar = 0;
                        Attacking = false;
                        CancelJump();
                        State = EnemyStates.Idle;
                        pressedagain = false;
                    }
                    _invSoFar = _invTime;
                    StopRumble();
                }
                if (state == EnemyStates.Hurt)
                    return;
            }



            // The attack window counts down in real ms. Attacking ends at zero unless the weapon
            // reported KeepAttacking. Ballade instead waits for its animation to reach Idle.
            if (Attacking)
            {
                _shootTimeSoFar -= (float)(gameTime.ElapsedGameTime.Milliseconds);
                if ((_shootTimeSoFar <= _shootTimeShotPressed - _shootTimeAnim && !_shotpressed)
                    || _shootTimeSoFar <= 0)
                {
                    if (!(this is Ballade))
                    {
                        if (weap != EnemyStates.KeepAttacking)
                        {
                            if (!(Weapon is EnkerBusterBuster)
                                || (!(Weapon is BassBuster) && !(Weapon is TimeSlow)))
                            {
                                Attacking = false;
                            }
                        }
                    }
                    else
                    {
                        if (_sprite.GetAnimSequence().Equals("Idle"))
                        {
                            Attacking = false;
                        }
                    }
                }
            }
            // The sprite's constraint plane follows the camera: YZ when the camera's right axis
            // has a Z component, XY otherwise.
            if ((MM25DGame.Instance.Camera.Right(this).Z) != 0)
            {
                Sprite.enableYZConstraint();
            }
            else
            {
                Sprite.enableXYConstraint();
            }
            // When the slide countdown runs out the robot stands up. Velocity is zeroed only if
            // the stance change succeeded, so a slide under a low ceiling keeps its speed and
            // retries on the next frame.
            if (state == EnemyStates.Sliding)
            {

                _slidingsofar -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_slidingsofar <= 0)
                {
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    if (CancelSlide())
                    {
                        NewBody.Body.LinearVelocity = Vector3.Zero;
                    }
                }
            }

            if (state == EnemyStates.Ladder)
            {
                Ladder();
            }
            // Kept as the last velocity at the end of the frame.
            _previousLinearVelocity = NewBody.Body.LinearVelocity;
        }

        /// <summary>
        /// Counts the top of a ladder as ground, so the robot can stand on it.
        /// </summary>
        public bool IsOnGround()
        {
            return _newbody.isTouchingGround() || _newbody.SupportFinder.OnTopLadder();
        }


        public bool WasLastDirLeft() { return lastDirWasLeft; }

        /// <summary>
        /// Shooting has two phases. shoot(true), called from SolveInput, records the request, sets
        /// the animation window and sets Attacking. Update then calls shoot(false), which fires
        /// through the weapon at the body position. Tornado platforms, TeleportL, sliding, a
        /// missing weapon and a weapon that cannot shoot all refuse and return false.
        /// </summary>
        public virtual bool shoot(bool start)
        {
            if (State == EnemyStates.TornadoPlatform)
                return false;
            if (State == EnemyStates.TeleportL)
                return false;

            if (start)
            {
                justpressedShoot = true;
            }
            else
            {
                justpressedShoot = false;
            }
            if (_weapon == null)
            {
                return false;
            }

            if (State == EnemyStates.Sliding)
            {
                return false;
            }

            if (!_weapon.CanShoot())
            {
                return false;
            }

            Vector3 dir;
            // Fires along the camera's right axis when facing right or when right or dir 2 is
            // held; inverted movement reverses the sense of the mirror flag. A robot on a ladder
            // whose last direction was left always fires left.
            if (InvertMovement() ? !_sprite.MirrorHz : (_sprite.MirrorHz || this.dir == 2 || right))
            {
                dir = MM25DGame.Instance.Camera.Right(this);
            }
            else
            {
                dir = -MM25DGame.Instance.Camera.Right(this);
            }

            if (state == EnemyStates.Ladder && lastDirWasLeft)
            {
                dir = -MM25DGame.Instance.Camera.Right(this);
            }

            // A fully rotated sprite uses the raw mirror flag without the inversion.
            if (Sprite.FullRotateZ)
            {
                if (_sprite.MirrorHz)
                {
                    dir = MM25DGame.Instance.Camera.Right(this);
                }
                else
                {
                    dir = -MM25DGame.Instance.Camera.Right(this);
                }
            }

            Vector3 pos = _sprite.Body.Position;

            if (start == false)
            {
                // AI-controlled robots aim at DirtoShoot instead of the facing direction.
                if (AIControlled)
                    return _weapon.Shoot(pos, DirtoShoot);
                return _weapon.Shoot(pos, dir);
            }

            // The animation window depends on posture: 300 ms on the ground, 256 on a ladder, 150
            // in the air. On a ladder the sprite also turns toward lastDirWasLeft, with the side
            // flipped under inverted movement.
            if (_newbody.isTouchingGround() && state != EnemyStates.Ladder)
            {
                _shootTimeSoFar = _shootTimeShotPressed;
            }
            else if (State == EnemyStates.Ladder)
            {
                _shootTimeSoFar = _shootTimeLadderAnim;

                if (!lastDirWasLeft && !InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                    if (InvertMovement() && !lastDirWasLeft)
                {
                    _sprite.MirrorHz = false;
                }
                else if (InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                {
                    _sprite.MirrorHz = false;
                }
            }
            else
            {
                _shootTimeSoFar = _shootTimeAirAnim;
            }
            // Rush Coil and Rush Jet fire at once while their helper is not out, and skip the
            // attack state.
            if (_weapon is RushCoilBuster && !(_weapon as RushCoilBuster).RushActive())
            {
                return _weapon.Shoot(pos, dir);
            }

            if (_weapon is RushJetBuster && !(_weapon as RushJetBuster).RushJetActive())
            {
                return _weapon.Shoot(pos, dir);
            }
            Attacking = true;
            // Using TornadoBlow while still rising in a jump adds 50 to upward speed.
            if (_weapon is TornadoBlow && State == EnemyStates.Jump && _newbody.Body.LinearVelocity.Y > 0)
            {
                NewBody.Body.LinearVelocity += Vector3.Up * TornadoBlowJumpingBoost;
            }

            return true;
        }

        /// <summary>
        /// Stands the robot up. UpdateStance returns false when the standing shape cannot be
        /// placed, and the slide then continues. On success the body moves to the standing
        /// position, the slide timer clears, the state becomes Walk and supports refresh at once.
        /// Move then drops to TipToe or Idle if no direction is held.
        /// </summary>
        public bool CancelSlide()
        {
            _newbody.StanceManager.DesiredStance = Stance.Standing;
            Vector3 newPosition;
            if (_newbody.StanceManager.UpdateStance(out newPosition))
            {
                _sprite.CenterOffsetY = -36.5f;
                _newbody.Position = newPosition;
                _slidingsofar = 0;
                State = EnemyStates.Walk;
                NewBody.SupportFinder.UpdateSupports();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A slide starts only from Idle, Walk, TipToe or PreWalk, standing, with no low wall
        /// within 15 units ahead; Ballade skips these checks. Standing on a Rush Jet blocks it. On
        /// a successful crouch the robot slides in the facing direction for SlidingTime ms with a
        /// lowered sprite offset and a dust effect (except Enker).
        /// </summary>
        public bool Slide()
        {
            if (this is Ballade || ((state == EnemyStates.Idle
                || state == EnemyStates.Walk
                || state == EnemyStates.TipToe
                || state == EnemyStates.PreWalk)
               && (_newbody.StanceManager.CurrentStance != Stance.Crouching)
               && !_newbody.rayCastLowerWall(15, (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), true)))
            {
                for (int i = 0; i < NewBody.SupportFinder.supports.Count; i++)
                {
                    if (NewBody.SupportFinder.supports[i].Entity != null && NewBody.SupportFinder.supports[i].Entity.Tag is EntityTag && (NewBody.SupportFinder.supports[i].Entity.Tag as EntityTag).Owner is RushJet)
                    {
                        return false;
                    }
                }

                _newbody.StanceManager.DesiredStance = Stance.Crouching;
                Vector3 newPosition;
                if (_newbody.StanceManager.UpdateStance(out newPosition))
                {
                    _newbody.Position = newPosition;

                    State = EnemyStates.Sliding;
                    slidingdir = InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz;
                    if (Sprite.FullRotateZ)
                    {
                        slidingdir = !slidingdir;
                    }
                    _slidingsofar = SlidingTime;
                    _sprite.cancelNextAnimationSequence();
                    pressedagain = true;
                    _sprite.CenterOffsetY = -47.5f;

                    if (!(this is Enker))
                        new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionDust, GetOrientation(), 0);

                    NewBody.SupportFinder.UpdateSupports();
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Allowed from any state except Jump, Hurt and TeleportL, and from those as well while
        /// canJump holds. A crouching robot must stand first, and a slide that cannot stand refuses
        /// the jump; only this path enables the Bass dash. Both paths clear carried speed, let the
        /// controller jump, set Jump, and count the jump.
        /// </summary>
        public bool Jump()
        {
            if ((this.State != EnemyStates.Jump && this.State != EnemyStates.Hurt && this.State != EnemyStates.TeleportL) || canJump())
            {
                if (_newbody.StanceManager.CurrentStance == Stance.Crouching)
                {
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    if (state == EnemyStates.Sliding && !CancelSlide())
                        return false;
                    NewBody.SupportFinder.UpdateSupports();
                    _sprite.CenterOffsetY = -36.5f;
                    AditionalLinearSpeed = Vector3.Zero;
                    _newbody.Jump();
                    _jumped = true;
                    BassJump = true;
                    State = EnemyStates.Jump;
                    pauseAfterJump = false;
                    _canPause = false;

                    numofJumps++;
                    return true;
                }
                else
                {
                    NewBody.Body.IsAffectedByGravity = false;
                    AditionalLinearSpeed = Vector3.Zero;
                    _newbody.Jump();
                    State = EnemyStates.Jump;
                    _jumped = true;
                    pauseAfterJump = false;
                    _canPause = false;
                    numofJumps++;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Punk refuses. Otherwise the jump flags clear, and the controller's own cancel runs only
        /// if the jump did not come from Rush Coil, so a coil launch keeps its height when the
        /// button is released.
        /// </summary>
        public bool CancelJump()
        {
            if (this is Punk)
                return false;
            _jumped = false;
            if (!RushcoilJumped)
                _newbody.CancelJump();
            pressedagain = false;
            _canPause = false;
            return true;
        }

        /// <summary>
        /// Each frame on a tornado platform, the body is pinned to the platform by the stored
        /// horizontal offset, plus a vertical offset of half of each body's height. Frames 2 to 4
        /// of Spin put the robot underneath and the other frames on top; for example heights 10 and
        /// 15 put it 12.5 units above. On frames 1 to 3 it is also pushed 5 units along depth.
        /// </summary>
        public void OnTornadoPlat()
        {
            if (state != EnemyStates.TornadoPlatform)
                return;
            TornadoPlatformYPos = tornadoPlat.Body.Position;
            _sprite.setAnimationSequence("Spin", false, 0, 0, -1, true);
            if (Sprite.currentFrame < 2 || Sprite.currentFrame > 4)
            {
                Sprite.CenterOffsetY = 42;
            }
            else
            {
                Sprite.CenterOffsetY = -42;
            }
            Vector3 moveaboveplat = tornadoplatPos - tornadoprotoPos;
            AditionalLinearSpeed = Vector3.Zero;
            if (Sprite.currentFrame < 2 || Sprite.currentFrame > 4)
            {
                moveaboveplat.Y = -(tornadoPlat.Body.Height / 2 + NewBody.Body.Height / 2);
            }
            else
            {
                moveaboveplat.Y = (tornadoPlat.Body.Height / 2 + NewBody.Body.Height / 2);
            }

            _newbody.Body.Position = tornadoPlat.Body.Position - moveaboveplat;

            if (GetOrientation() == Orientation.VERTICAL)
            {
                if (!InvertMovement())
                {
                    moveaboveplat = new Vector3(moveaboveplat.X, moveaboveplat.Y, moveaboveplat.Z + 5);
                }
                else
                {
                    moveaboveplat = new Vector3(moveaboveplat.X, moveaboveplat.Y, moveaboveplat.Z - 5);
                }
            }
            if (GetOrientation() == Orientation.DEPTH)
            {
                if (!InvertMovement())
                {
                    moveaboveplat = new Vector3(moveaboveplat.X + 5, moveaboveplat.Y, moveaboveplat.Z);
                }
                else
                {
                    moveaboveplat = new Vector3(moveaboveplat.X - 5, moveaboveplat.Y, moveaboveplat.Z);
                }
            }

            if (Sprite.currentFrame > 0 && Sprite.currentFrame < 4)
                _newbody.Body.Position = tornadoPlat.Body.Position - moveaboveplat;
        }

        /// <summary>
        /// Jumping off a platform is allowed only on Spin frames 0, 1 and 5 or later, while the
        /// robot is on top. On the others, SolveInput drops the robot below the platform instead.
        /// </summary>
        public bool TornadoPlatCanJump()
        {
            if (State != EnemyStates.TornadoPlatform)
                return true;
            if (Sprite.currentFrame <= 1 || Sprite.currentFrame > 4)//in the original game there is a bug in which it is imposible to jump when below this "threshold"
                return true;
            return false;
        }

        /// <summary>
        /// Attaches to a tornado platform when the support is tagged BigBubble with extra set to
        /// TornadoPlatform and the body is not rising faster than 5. The body becomes kinematic
        /// with its inertia saved, both positions are recorded for the offset, and any MegaMan
        /// charge, Pharaoh shot or Star Crash is reset.
        /// </summary>
        public void TornadoPlat()
        {
            if (state == EnemyStates.TornadoPlatform)
                return;
            if (NewBody.IsSupported)
            {
                if (NewBody.SupportFinder.SupportData != null && NewBody.Body.LinearVelocity.Y <= 5)
                {
                    if (NewBody.SupportFinder.SupportData.Value.Entity != null)
                    {
                        if (NewBody.SupportFinder.SupportData.Value.Entity.Tag != null)
                        {
                            if (NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                            {
                                if ((NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Type == EntityTag.EntityType.BigBubble)
                                {
                                    if ((NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).extra != null)
                                    {
                                        if ((NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).extra.Equals(EntityTag.EntityType.TornadoPlatform))
                                        {

                                            State = EnemyStates.TornadoPlatform;
                                            AudioPlayer.PlaySfx("player_jump_land");
                                            preLadder = NewBody.Body.LocalInertiaTensor;
                                            NewBody.Body.BecomeKinematic();
                                            NewBody.Body.IsAffectedByGravity = false;
                                            tornadoPlat = ((EntityTag)NewBody.SupportFinder.SupportData.Value.Entity.Tag).Owner as MeshObject;
                                            tornadoplatPos = tornadoPlat.Body.Position;
                                            tornadoprotoPos = NewBody.Body.Position;

                                            if (this is MegaMan && _weapon is MegaBuster)
                                            {
                                                (_weapon as MegaBuster).ResetCharge();
                                            }

                                            if (_weapon is PharaohShotBuster)
                                            {
                                                (_weapon as PharaohShotBuster).Reset();
                                            }

                                            if (_weapon is StarCrashBuster)
                                            {
                                                (_weapon as StarCrashBuster).Reset();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles both mounting and dismounting, and runs from Update every frame on a ladder as
        /// well as from SolveInput when up or down is pressed. Without attacking, the top section
        /// of a ladder shows LadderClimbTop.
        /// </summary>
        public void Ladder()
        {
            if (State == EnemyStates.Ladder && NewBody.SupportFinder.HalfBodyUpLadder() && !Attacking)
                _sprite.setAnimationSequence("LadderClimbTop", false, 0, 0, -1, true);
            else if (State == EnemyStates.Ladder && !Attacking)
                _sprite.setAnimationSequence("LadderClimb", false, 0, 0, -1, true);

            AditionalLinearSpeed = Vector3.Zero;
            // Holding down while standing on floor (not a ladder top) does not mount. The body
            // must be within 5 units of the ladder's line, and the ladder's bottom may be at most
            // a third of the body height above its centre. For example, ladder X 100 and body X
            // 103.5 snaps to 100, while X 106 stays off.
            if (State != EnemyStates.Ladder && _newbody.StanceManager.CurrentStance != Stance.Crouching)
            {
                if (_newbody.IsSupported && dir == 4 && !_newbody.SupportFinder.OnTopLadder())
                    return;
                Vector3 newpos2;
                if (CurrentIgnoredAxisISZ())
                {

                    newpos2 = new Vector3(NewBody.SupportFinder.LadderCollitionXCoord, NewBody.Body.Position.Y, NewBody.Body.Position.Z);
                    if (Vector3.Distance(newpos2, NewBody.Body.Position) > 5
                        || NewBody.SupportFinder.LadderBottomYCoord > NewBody.Body.Position.Y + _newbody.Body.Height / 3)
                    {
                        return;
                    }
                    // From the top of a ladder the robot starts 10 units down, with a small
                    // downward velocity, so it grabs the rungs instead of standing on top.
                    if (_newbody.SupportFinder.OnTopLadder())
                    {
                        newpos2 = new Vector3(NewBody.SupportFinder.LadderCollitionXCoord, NewBody.Body.Position.Y - 10, NewBody.Body.Position.Z);
                        NewBody.Body.LinearVelocity = -Vector3.UnitY;
                    }
                }
                else
                {
                    newpos2 = new Vector3(NewBody.Body.Position.X, NewBody.Body.Position.Y, NewBody.SupportFinder.LadderCollitionZCoord);
                    if (Vector3.Distance(newpos2, NewBody.Body.Position) > 5
                        || NewBody.SupportFinder.LadderBottomYCoord > NewBody.Body.Position.Y + _newbody.Body.Height / 3)
                    {
                        return;
                    }
                    if (_newbody.SupportFinder.OnTopLadder())
                    {
                        newpos2 = new Vector3(NewBody.Body.Position.X, NewBody.Body.Position.Y - 10, NewBody.SupportFinder.LadderCollitionZCoord);
                        NewBody.Body.LinearVelocity = -Vector3.UnitY;
                    }
                }

                // The body becomes kinematic on the ladder, which is why the State setter restores
                // a dynamic body with the saved inertia when the robot leaves.
                State = EnemyStates.Ladder;
                BassJump = false;
                preLadder = NewBody.Body.LocalInertiaTensor;
                AditionalLinearSpeed = Vector3.Zero;
                NewBody.Body.BecomeKinematic();
                preLadderDrawIndex = _sprite.DrawOrder + 10;
                NewBody.Body.Position = newpos2;
            }

            if (state == EnemyStates.Ladder)
            {
                // Dismounts when the ladder no longer overlaps, or when down reaches the floor. A
                // body above the ladder's top is lifted to stand on it, 0.5 lower than the
                // climb-off-top case below.
                if (!_newbody.onLadder && !_newbody.SupportFinder.OnTopLadder()
                    || (_newbody.IsSupported && !_newbody.SupportFinder.OnTopLadder() && dir == 4))
                {
                    if (NewBody.Body.Position.Y > _newbody.SupportFinder.LastLadder().Max.Y)
                        _newbody.Body.Position = new Vector3(_newbody.Body.Position.X, _newbody.SupportFinder.LastLadder().Max.Y + _newbody.Body.Height / 2 - .5f, _newbody.Body.Position.Z);
                    State = EnemyStates.Idle;
                    NewBody.Body.LinearVelocity = Vector3.Zero;
                    return;
                }
            }
            if (state == EnemyStates.Ladder)
            {
                if (!_newbody.onLadder && _newbody.SupportFinder.OnTopLadder() && dir == 3)
                {
                    if (NewBody.Body.Position.Y > _newbody.SupportFinder.LastLadder().Max.Y)
                        _newbody.Body.Position = new Vector3(_newbody.Body.Position.X, _newbody.SupportFinder.LastLadder().Max.Y + _newbody.Body.Height / 2, _newbody.Body.Position.Z);
                    _newbody.SupportFinder.UpdateSupports();
                    State = EnemyStates.Idle;
                    NewBody.Body.LinearVelocity = -Vector3.UnitY;
                    return;
                }
            }
        }

        /// <summary>
        /// Turns a movement direction into body velocity according to the state. TipToe and PreWalk
        /// implement the short step and the speed ramp, Walk and Sliding choose speeds by surface
        /// and carried speed, and the horizontal result is finally scaled by the time factors. The
        /// amount parameter is not read.
        /// </summary>
        private void Move(Vector3 move, float amount)
        {
            // In the air, carried platform speed is replaced by wind. Input opposing the carried
            // speed on X or Z clears it completely.
            if (state == EnemyStates.Jump)
            { _aditionalLinearSpeed = WindSpeed; }
            // aux is written back at the end, so wind added below for the unsupported case affects
            // only this frame's velocity and does not build up.
            Vector3 aux = _aditionalLinearSpeed;
            if ((move.X <= 0 && _aditionalLinearSpeed.X > 0) || (move.X >= 0 && _aditionalLinearSpeed.X < 0))
            {
                if (state == EnemyStates.Jump)
                {
                    if (prevbecauseofBelt)
                    {
                        NewBody.SupportFinder.SetPreviousAditionalspeed(Vector3.Zero);
                    }
                    prevbecauseofBelt = false;
                    aux = Vector3.Zero;
                    _aditionalLinearSpeed = Vector3.Zero;
                }
            }
            else if ((move.Z <= 0 && _aditionalLinearSpeed.Z > 0) || (move.Z >= 0 && _aditionalLinearSpeed.Z < 0))
            {
                if (state == EnemyStates.Jump)
                {
                    if (prevbecauseofBelt)
                    {
                        NewBody.SupportFinder.SetPreviousAditionalspeed(Vector3.Zero);
                    }
                    prevbecauseofBelt = false;
                    aux = Vector3.Zero;
                    _aditionalLinearSpeed = Vector3.Zero;
                }

            }
            else
                if (state == EnemyStates.Jump)
            {
                aux = _aditionalLinearSpeed;
                _aditionalLinearSpeed = WindSpeed;
            }

            // On a ladder, vertical input tells the controller to climb up or down unless
            // attacking. With no input the climb animation pauses, unless the camera auto-scrolls
            // upward while up is held.
            if (State == EnemyStates.Ladder)
            {
                if (move.Y > 0 && !Attacking)
                {
                    _newbody.movingInLadder = 1;
                }
                else if (move.Y < 0 && !Attacking)
                {
                    _newbody.movingInLadder = -1;
                }
                else
                {
                    if (MM25DGame.Instance.Camera.AutomaticScrollDirection.Y > 0 && playerinput.Up != ButtonStatePlus.Released)
                        _sprite.Animate = true;
                    else
                        _sprite.Animate = false;
                    _newbody.movingInLadder = 0;
                }
            }
            if (!NewBody.SupportFinder.HasSupport)
            {
                _aditionalLinearSpeed += WindSpeed;
            }

            // The first frame with input from Idle on the ground only enters TipToe and returns;
            // the step happens on later frames.
            if (move != Vector3.Zero && State == EnemyStates.Idle && IsOnGround())
            {
                State = EnemyStates.TipToe;
                tiptoeing = false;
                return;
            }

            // Standing on a sprite whose animation is LeftHand or RightHand carries the robot at
            // 2.2 times that entity's velocity; a hand moving at 10 moves it at 22.
            if (NewBody.IsSupported)
            {
                if (NewBody.SupportFinder.SupportData != null
                    && NewBody.SupportFinder.SupportData.Value.Entity != null)
                {
                    if (NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                    {
                        if ((NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner is SpriteObject)
                        {
                            if ((((EntityTag)NewBody.SupportFinder.SupportData.Value.Entity.Tag).Owner as SpriteObject).GetAnimSequence().Equals("LeftHand")
                                || (((EntityTag)NewBody.SupportFinder.SupportData.Value.Entity.Tag).Owner as SpriteObject).GetAnimSequence().Equals("RightHand"))
                            {
                                _aditionalLinearSpeed = NewBody.SupportFinder.SupportData.Value.Entity.LinearVelocity * 2.2f;
                            }
                        }
                    }
                }
            }

            if (State == EnemyStates.TipToe)
            {
                if (!tiptoeing)
                {
                    // The direction paired with the right-hold timer: positive X or Z, reversed
                    // under inverted movement and again for DEPTH orientation. Holding it over 33
                    // ms gives one step at 34 times the direction.
                    if ((((GetOrientation() == Orientation.DEPTH
                        ? (InvertMovement() ? move.X > 0 || move.Z > 0 : move.X < 0 || move.Z < 0)
                        : InvertMovement() ? move.X < 0 || move.Z < 0 : move.X > 0 || move.Z > 0)) && _timePressedRight > DURATIONPRETIPTOE)

                        )
                    {
                        tiptoeing = true;
                        NewBody.Body.LinearVelocity = new Vector3(move.X * TIPTOELENGTH, NewBody.Body.LinearVelocity.Y, move.Z * TIPTOELENGTH)
                                   + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                        State = EnemyStates.TipToe;
                    }
                    if (GetOrientation() == Orientation.DEPTH ? InvertMovement() ? move.X < 0 || move.Z < 0 : move.X > 0 || move.Z > 0 : InvertMovement() ? move.X > 0 || move.Z > 0 : move.X < 0 || move.Z < 0)
                    {
                        if (_timePressedLeft > DURATIONPRETIPTOE)
                        {
                            tiptoeing = true;
                            _newbody.Body.LinearVelocity = new Vector3(move.X * TIPTOELENGTH, NewBody.Body.LinearVelocity.Y, move.Z * TIPTOELENGTH)
                                       + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            State = EnemyStates.TipToe;
                        }
                    }
                    else if (move == Vector3.Zero)
                    {
                        State = EnemyStates.Idle;
                    }
                }
                else
                {
                    // After the step the robot holds still except for carried speed, and without
                    // input returns to Idle.
                    NewBody.Body.LinearVelocity = Vector3.Zero + _aditionalLinearSpeed;
                    if (move == Vector3.Zero)
                    {
                        State = EnemyStates.Idle;
                        slowingDown = false;
                    }
                }
                if (move == Vector3.Zero && tiptoeing && !slowingDown)
                {
                    slowingDown = false;
                    State = EnemyStates.Idle;
                }
                else
                {
                    // Past 125 ms of holding, the field is set to PreWalk directly, so the State
                    // setter's animation change is skipped and the ramp below starts in this same
                    // call.
                    if ((GetOrientation() == Orientation.DEPTH
                        ? InvertMovement() ? (move.X > 0 || move.Z > 0) : (move.X < 0 || move.Z < 0)
                        : (InvertMovement() ? (move.X < 0 || move.Z < 0) : (move.X > 0 || move.Z > 0))) && _timePressedRight > DURATIONTIPTOE)
                    {
                        state = EnemyStates.PreWalk;
                    }
                    if (GetOrientation() == Orientation.DEPTH ? (InvertMovement() ? (move.X < 0 || move.Z < 0) : (move.X > 0 || move.Z > 0)) : (InvertMovement() ? (move.X > 0 || move.Z > 0) : (move.X < 0 || move.Z < 0)))
                    {
                        if (_timePressedLeft > DURATIONTIPTOE)
                        {
                            state = EnemyStates.PreWalk;
                        }
                    }
                }

            }
            else
                if (State == EnemyStates.Walk || State == EnemyStates.PreWalk)
            {
                // Releasing input while walking zeroes velocity and enters TipToe with slowingDown
                // set. The next call without input then reaches Idle.
                if (move == Vector3.Zero)
                {
                    tiptoeing = false;
                    slowingDown = true;
                    NewBody.Body.LinearVelocity = Vector3.Zero;
                    State = EnemyStates.TipToe;
                }
            }

            if (State == EnemyStates.PreWalk)
            {
                float speed = 0;
                // The ramp is Lerp(0, WalkingSpeed, hold/100), and Lerp does not clamp. Since
                // PreWalk starts only after 125 ms, the first ramp value is already at least 60:
                // for example 130 ms gives 62.4, which is clamped to 48 and switches to Walk at
                // once.
                if (GetOrientation() == Orientation.DEPTH ? (InvertMovement() ? (move.X > 0 || move.Z > 0) : (move.X < 0 || move.Z < 0)) : (InvertMovement() ? (move.X < 0 || move.Z < 0) : (move.X > 0 || move.Z > 0)))
                {
                    speed = MathHelper.Lerp(STARTWALKINGSPEED, this.WalkingSpeed, _timePressedRight / TIMETOREACHFULLSPEED);
                }
                else
                {
                    speed = MathHelper.Lerp(STARTWALKINGSPEED, this.WalkingSpeed, _timePressedLeft / TIMETOREACHFULLSPEED);
                }
                if (speed >= WalkingSpeed)
                {
                    State = EnemyStates.Walk;
                    speed = WalkingSpeed;
                }
                move.X *= speed;
                move.Z *= speed;

                NewBody.Body.LinearVelocity = new Vector3(move.X, NewBody.Body.LinearVelocity.Y, move.Z)
                                          + _aditionalLinearSpeed * new Vector3(1, 0, 1);

            }
            else
            {
                // Reassigning Walk while walking re-runs the setter each frame; see the Walk case.
                if (state != EnemyStates.TipToe)
                {
                    if (State == EnemyStates.PreWalk || State == EnemyStates.Walk)
                    {
                        State = EnemyStates.Walk;
                    }

                    if (State != EnemyStates.Sliding)
                    {

                        // When input does not follow carried speed on X: a carried speed under 1
                        // in size walks at the raft speed, about 80 walks at the snake speed, a
                        // Bass dash uses the sliding speed on X, and anything else walks normally.
                        if ((move.X <= 0 && _aditionalLinearSpeed.X > 0) || (move.X >= 0 && _aditionalLinearSpeed.X < 0))
                        {
                            if (Math.Abs(Vector3.Distance(Vector3.Zero, _aditionalLinearSpeed)) < 1)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * WalkingSpeedOnRaft, NewBody.Body.LinearVelocity.Y, move.Z * WalkingSpeedOnRaft)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else if (Math.Abs(SnakeSpeed - Vector3.Distance(Vector3.Zero, _aditionalLinearSpeed)) < 1)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * WalkingSpeedOnSnake, NewBody.Body.LinearVelocity.Y, move.Z * WalkingSpeedOnSnake)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else if (this is Bass && Globals.BassDash && BassJump)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * SlidingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * _walkingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * _walkingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * _walkingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                        }
                        else if ((move.Z <= 0 && _aditionalLinearSpeed.Z > 0) || (move.Z >= 0 && _aditionalLinearSpeed.Z < 0))
                        {
                            if (Math.Abs(Vector3.Distance(Vector3.Zero, _aditionalLinearSpeed)) < 1)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * WalkingSpeedOnRaft, NewBody.Body.LinearVelocity.Y, move.Z * WalkingSpeedOnRaft)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else if (Math.Abs(SnakeSpeed - Vector3.Distance(Vector3.Zero, _aditionalLinearSpeed)) < 1)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * WalkingSpeedOnSnake, NewBody.Body.LinearVelocity.Y, move.Z * WalkingSpeedOnSnake)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else if (this is Bass && Globals.BassDash && BassJump)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * SlidingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * _walkingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * _walkingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * _walkingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                        }
                        else
                        {
                            // Otherwise (including no carried speed at all) quicksand groups slow
                            // walking to 31, and a Bass dash uses the sliding speed on both axes.
                            if (NewBody.IsSupported && NewBody.SupportFinder.SupportData != null
                                && (NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP1)
                                    || NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP2)))
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * WalkingSpeedOnSand, NewBody.Body.LinearVelocity.Y, move.Z * WalkingSpeedOnSand)
                                        + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else if (this is Bass && Globals.BassDash && BassJump)
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * SlidingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * SlidingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * _walkingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * _walkingSpeed)
                                              + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                        }
                    }
                    else
                   if (!Sprite.FullRotateZ)
                    {
                        // A slide moves in the facing direction at 100, or 80 on quicksand. It
                        // stops dead when the low ray finds something within 10 units ahead, but
                        // only for bodies in the Player collision group.
                        if (!_newbody.rayCastLowerPlayer(10, (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), true) || (_newbody.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Player))
                        {
                            if (NewBody.IsSupported && NewBody.SupportFinder.SupportData != null
                                && (NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP1)
                                    || NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP2)))
                            {
                                NewBody.Body.LinearVelocity = new Vector3(move.X * SlidingSpeedOnSand, NewBody.Body.LinearVelocity.Y, move.Z * SlidingSpeedOnSand)
                                        + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else
                                NewBody.Body.LinearVelocity = new Vector3(move.X * SlidingSpeed, NewBody.Body.LinearVelocity.Y, move.Z * SlidingSpeed)
                                            + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                        }
                        else
                            NewBody.Body.LinearVelocity = Vector3.Zero;

                    }
                    else
                    {
                        if (!_newbody.rayCastLowerPlayer(10, (InvertMovement() ? _sprite.MirrorHz : !_sprite.MirrorHz) ? -MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), true) || (_newbody.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Player))
                        {
                            if (NewBody.IsSupported && NewBody.SupportFinder.SupportData != null
                                && (NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP1)
                                    || NewBody.SupportFinder.SupportData.Value.SupportObject.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.QuickSandP2)))
                            {
                                NewBody.Body.LinearVelocity = new Vector3(-move.X * SlidingSpeedOnSand, NewBody.Body.LinearVelocity.Y, -move.Z * SlidingSpeedOnSand)
                                        + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                            }
                            else
                                NewBody.Body.LinearVelocity = new Vector3(-move.X * SlidingSpeed, NewBody.Body.LinearVelocity.Y, -move.Z * SlidingSpeed)
                                            + _aditionalLinearSpeed * new Vector3(1, 0, 1);
                        }
                        else
                            NewBody.Body.LinearVelocity = Vector3.Zero;

                    }

                }
            }
            // The horizontal result is scaled by the time factors, with vertical speed left to
            // gravity: in a 1.25 zone a walk of 48 becomes 60.
            _aditionalLinearSpeed = aux;
            if (AffectedByTimeSlow)
            {

                NewBody.Body.LinearVelocity = new Vector3(NewBody.Body.LinearVelocity.X * intSpeed * Globals.speedEnemy,
                    NewBody.Body.LinearVelocity.Y, NewBody.Body.LinearVelocity.Z * intSpeed * Globals.speedEnemy);
            }
            else
            {
                NewBody.Body.LinearVelocity = new Vector3(NewBody.Body.LinearVelocity.X * intSpeed,
                    NewBody.Body.LinearVelocity.Y, NewBody.Body.LinearVelocity.Z * intSpeed);
            }
        }

        /// <summary>
        /// Builds a direction from the flags that SolveInput set. Left and right follow the
        /// camera's right axis and set the sprite's facing, cancelling a slide that goes the other
        /// way; up and down only count on ladders. Hurt and teleport states, walls within 5 units,
        /// and low walls during a slide zero the direction. Bass-style weapons stop grounded
        /// movement while attacking.
        /// </summary>
        public void move(int dir)
        {
            InvertMovement();
            Vector3 movementDirection = Vector3.Zero;
            float multiplier = 4.5f;

            if ((up || down))
            {
                if (state == EnemyStates.Ladder)
                {
                    multiplier = 2f;
                }
            }

            if (left && State != EnemyStates.Ladder)
            {
                if (!Sprite.FullRotateZ)
                {
                    if (State == EnemyStates.Sliding && slidingdir)
                    {
                        CancelSlide();
                    }
                }
                else
                {
                    if (State == EnemyStates.Sliding && slidingdir)
                    {
                        CancelSlide();
                    }
                }
                movementDirection -= MM25DGame.Instance.Camera.Right(this);
                if (InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                {
                    _sprite.MirrorHz = false;
                }
                if (Sprite.FullRotateZ)
                {
                    _sprite.MirrorHz = false;
                }
                if (_sprite.MirrorHz == InvertMovement() ? false : state == EnemyStates.PreWalk)
                {
                    _sprite._totalElapsed = 0;
                }

            }
            if (right && State != EnemyStates.Ladder)
            {
                if (!Sprite.FullRotateZ)
                {
                    if (State == EnemyStates.Sliding && !slidingdir)
                    {
                        CancelSlide();
                    }
                }
                else
                {
                    if (State == EnemyStates.Sliding && !slidingdir)
                    {
                        CancelSlide();
                    }
                }
                movementDirection += MM25DGame.Instance.Camera.Right(this);
                if (InvertMovement())
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
                if (Sprite.FullRotateZ)
                {
                    _sprite.MirrorHz = true;
                }

            }
            if (up && State == EnemyStates.Ladder)
            {
                movementDirection += Vector3.Up;
            }
            if (down && State == EnemyStates.Ladder)
            {
                movementDirection += Vector3.Down;
            }
            // A slide ignores horizontal input and always moves in the facing direction.
            if (State == EnemyStates.Sliding)
            {
                if (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz)
                {
                    movementDirection = MM25DGame.Instance.Camera.Right(this);
                }
                else
                {
                    movementDirection = -MM25DGame.Instance.Camera.Right(this);
                }
            }

            if (state == EnemyStates.Hurt)
            {
                movementDirection = Vector3.Zero;
            }
            if (state == EnemyStates.PreTeleport || state == EnemyStates.Teleport || state == EnemyStates.Teleport
                || state == EnemyStates.TeleportL || state == EnemyStates.TeleportL || state == EnemyStates.TeleportOut || state == EnemyStates.TeleportOutStart
                || state == EnemyStates.ExitTeleportTeleporter || state == EnemyStates.TeleportTeleporter)
            {
                movementDirection = Vector3.Zero;
            }
            if (left || right)
            {
                if (state != EnemyStates.Ladder)
                    if (_newbody.rayCastWall(5, left ? -MM25DGame.Instance.Camera.Right(this) : MM25DGame.Instance.Camera.Right(this)))
                    {
                        movementDirection = Vector3.Zero;
                    }
            }
            if (state == EnemyStates.Sliding)
            {
                if (_newbody.rayCastLowerWall(1,
                                (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ?
                                MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), false))
                {
                    movementDirection = Vector3.Zero;
                }

            }
            if (state != EnemyStates.Teleport && state != EnemyStates.PreTeleport && state != EnemyStates.TeleportL && state != EnemyStates.TeleportOutStart
                && state != EnemyStates.TeleportOut)
            {
                if (Attacking)
                {
                    if (_weapon is BassBuster || _weapon is TimeSlow && _weapons[0] is BassBuster || _weapon is RushCoilBuster && _weapons[0] is BassBuster || _weapon is ShadowBladeBuster || _weapon is RushJetBuster && _weapons[0] is BassBuster)
                    {
                        if (NewBody.IsSupported && State != EnemyStates.Sliding)
                        {
                            movementDirection = Vector3.Zero;
                        }

                    }
                }
                Move(movementDirection, multiplier);
            }
        }

        /// <summary>
        /// In multiplayer the robot of Players[1] uses pad two and every other robot pad one.
        /// Outside multiplayer it is always pad one. StartRumble uses the same mapping.
        /// </summary>
        public void StopRumble()
        {
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if (this.Equals(MM25DGame.Instance.Players[1].Robot))
                {
                    PCInput.PCGamepadManager.StopRumble(PlayerIndex.Two);
                }
                else
                {
                    PCInput.PCGamepadManager.StopRumble(PlayerIndex.One);
                }
            }
            else
            {
                PCInput.PCGamepadManager.StopRumble(PlayerIndex.One);
            }
        }

        public void StartRumble()
        {
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if (this.Equals(MM25DGame.Instance.Players[1].Robot))
                {
                    PCInput.PCGamepadManager.StartRumble(PlayerIndex.Two);
                }
                else
                {
                    PCInput.PCGamepadManager.StartRumble(PlayerIndex.One);
                }
            }
            else
            {
                PCInput.PCGamepadManager.StartRumble(PlayerIndex.One);
            }
        }

        /// <summary>
        /// Per-frame input handling. It opens the pause popup when the START-mapped pad button is
        /// just pressed or Escape is newly pressed, under the listed screen conditions, and
        /// otherwise unpauses. Then it filters input against camera edges and turns jump, direction
        /// and shoot buttons into calls to Jump, Slide, Ladder, move and shoot.
        /// </summary>
        public override void SolveInput(PlayerInput pinput)
        {
            if (Life <= 0)
            {
                return;
            }
            PlayerInput pauseInput = new PlayerInput();
            Microsoft.Xna.Framework.PlayerIndex playerIndex = PlayerIndex.One;
            Microsoft.Xna.Framework.PlayerIndex pausingPlayerIndex;
            pauseInput.Up = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId(playerIndex, Configuration.inputButtons.START)][9];
            pauseInput.Down = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId(playerIndex, Configuration.inputButtons.CANCEL)][10];
            bool keyboardesc = MM25DGame.ScreenManager.input1.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape, null, out pausingPlayerIndex);

            if (!(MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp) && MM25DGame.Instance.Players[0].Control == null
                && (pauseInput.Up == ButtonStatePlus.JustPressed || keyboardesc) && StageScreen.Instance != null
                && !StageScreen.Instance.StageName().Contains("Cutscene")
                && !MM25DGame.ScreenManager.Peek().GetType().Equals(typeof(PausePopUp))
                && Menu_IngameMain.Menu.CurrentState == Menu.State.hidden)
            {
                MM25DGame.ScreenManager.AddScreen(new PausePopUp());
                Globals.paused = true;
            }
            else
            {
                Globals.paused = false;
                playerinput = pinput;
                {
                    // With the camera blocking its right edge, a ray finds the distance to the
                    // frustum's right plane, trying the other direction when the first ray misses.
                    // Within 10 units, a held right button is converted to JustReleased and any
                    // slide ends. At 8 units from the edge, right therefore neither moves the
                    // robot nor builds hold time.
                    if (MM25DGame.Instance.Camera.Params.blockRight == true)
                    {
                        Microsoft.Xna.Framework.Ray rayR = new Ray(Sprite.Body.Position, Vector3.Right);
                        float? distR = rayR.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);

                        if (!distR.HasValue)
                        {
                            rayR = new Ray(Sprite.Body.Position, Vector3.Left);
                            distR = rayR.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);

                        }
                        if (distR.HasValue
                            && distR.Value < 10)
                        {
                            if (pinput.Right == ButtonStatePlus.Pressed || pinput.Right == default(ButtonStatePlus))
                            {
                                pinput.Right = ButtonStatePlus.JustReleased;
                                CancelSlide();
                            }

                        }
                    }

                    if (MM25DGame.Instance.Camera.Params.blockLeft == true)
                    {
                        Microsoft.Xna.Framework.Ray rayL = new Ray(Sprite.Body.Position, Vector3.Left);
                        float? distL = rayL.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);

                        if (!distL.HasValue)
                        {
                            rayL = new Ray(Sprite.Body.Position, Vector3.Right);
                            distL = rayL.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);

                        }
                        if (distL.HasValue
                            && distL.Value < 10)
                        {
                            if (pinput.Left == ButtonStatePlus.Pressed || pinput.Left == default(ButtonStatePlus))
                            {
                                pinput.Left = ButtonStatePlus.JustReleased;
                                CancelSlide();
                            }

                        }
                    }

                    // Only the top edge is checked upward, with no reverse ray. Up is released
                    // within 10 units of it.
                    if (MM25DGame.Instance.Camera.Params.blockUp == true)
                    {
                        Microsoft.Xna.Framework.Ray rayU = new Ray(Sprite.Body.Position, Vector3.Up);
                        float? distU = rayU.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);

                        if (distU.HasValue
                            && distU.Value < 10)
                        {
                            if (pinput.Up == ButtonStatePlus.Pressed || pinput.Up == default(ButtonStatePlus))
                            {
                                pinput.Up = ButtonStatePlus.JustReleased;
                            }
                        }
                    }
                }

                dir = 0;
                up = left = right = down = false;
                Sprite.Animate = true;
                // Hurt and teleport-in states ignore input after the direction flags are cleared,
                // so no stale movement carries over.
                if (state == EnemyStates.Hurt ||
                     state == EnemyStates.PreTeleport || state == EnemyStates.Teleport)
                {
                    return;
                }
                // Glue and stun drop every button except left and right and stop horizontal
                // motion. Left and right then only advance the timers and turn the robot, further
                // down.
                if (Glued || Stunned)
                {
                    pinput.Up = ButtonStatePlus.Released;
                    pinput.Down = ButtonStatePlus.Released;
                    pinput.Jump = ButtonStatePlus.Released;
                    pinput.Shoot = ButtonStatePlus.Released;

                    NewBody.Body.LinearVelocity = new Vector3(0, NewBody.Body.LinearVelocity.Y, NewBody.Body.LinearVelocity.Z);
                }
                switch (pinput.Jump)
                {
                    case ButtonStatePlus.Pressed:
                        // Holding jump during the jump window tries another jump, which Jump
                        // allows only while canJump holds.
                        if (state == EnemyStates.Jump && _elapsedJumpTimer > 0)
                        {
                            Jump();
                        }
                        else if (state == EnemyStates.Jump)
                        {
                            _newbody.Body.IsAffectedByGravity = true;
                        }
                        break;
                    case ButtonStatePlus.JustPressed:
                        if (this.State != EnemyStates.Ladder && TornadoPlatCanJump())
                        {

                            // Jump with down held (either press state) tries a slide first. When
                            // the slide fails, Bass can jump from the ground instead, unless
                            // pressedagain is set. A fresh down press also starts the Bass dash if
                            // the robot is sliding.
                            switch (pinput.Down)
                            {
                                case default(ButtonStatePlus):
                                    {
                                        if (Slide())
                                        {
                                            return;
                                        }
                                        else
                                            if (this is Bass)
                                        {
                                            if (!pressedagain)
                                            {
                                                if (state == EnemyStates.Sliding && !BassJump)
                                                    BassJump = true;
                                                if (NewBody.isTouchingGround())
                                                {
                                                    if (Jump())
                                                        _elapsedJumpTimer = _jumpTimer;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case ButtonStatePlus.Pressed:
                                    {
                                        if (Slide())
                                        {
                                            return;
                                        }
                                        else
                                            if (this is Bass)
                                        {
                                            if (!pressedagain)
                                            {
                                                if (NewBody.isTouchingGround())
                                                {
                                                    if (Jump())
                                                        _elapsedJumpTimer = _jumpTimer;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    // A jump from a tornado platform restores the dynamic body and
                                    // replaces vertical speed with JumpSpeed while keeping
                                    // horizontal speed. The controller's Jump is not used here.
                                    if (state == EnemyStates.TornadoPlatform)
                                    {
                                        _newbody.Body.BecomeDynamic(10f, preLadder);
                                        _sprite.CenterOffsetY = -25.5f;

                                        State = EnemyStates.Jump;
                                        _jumped = true;
                                        pauseAfterJump = false;
                                        _canPause = false;
                                        _elapsedJumpTimer = _jumpTimer;

                                        _newbody.Body.LinearVelocity *= new Vector3(1, 0, 1);
                                        _newbody.Body.LinearVelocity += new Vector3(0, JumpSpeed, 0);
                                        state = EnemyStates.Jump;
                                    }
                                    else
                                    {
                                        if (Jump())
                                            _elapsedJumpTimer = _jumpTimer;
                                    }
                                    break;
                            }
                        }
                        else if (state != EnemyStates.Ladder ||
                            (pinput.Down != ButtonStatePlus.Pressed &&
                            pinput.Down != default(ButtonStatePlus) &&
                            pinput.Up != ButtonStatePlus.Pressed &&
                            pinput.Up != default(ButtonStatePlus)))
                        {
                            if (state == EnemyStates.TornadoPlatform)
                            {
                                _newbody.Body.BecomeDynamic(10f, preLadder);
                                Sprite.CenterOffsetY = -36.5f;
                                if (GetOrientation() == Orientation.VERTICAL)
                                {
                                    _newbody.Body.Position = new Vector3(_newbody.Body.Position.X, tornadoPlat.Body.Position.Y - (tornadoPlat.Body.Height / 2 + NewBody.Body.Height / 2), tornadoprotoPos.Z);
                                }
                                else
                                {
                                    _newbody.Body.Position = new Vector3(tornadoprotoPos.X, tornadoPlat.Body.Position.Y - (tornadoPlat.Body.Height / 2 + NewBody.Body.Height / 2), _newbody.Body.Position.Z);
                                }
                                _newbody.SupportFinder.UpdateSupports();//To udpate supports inmediatly
                            }
                            State = EnemyStates.Jump;
                            _newbody.Body.LinearVelocity = Vector3.Zero;
                            _newbody.Body.IsAffectedByGravity = true;
                        }
                        break;
                    case ButtonStatePlus.JustReleased:

                        // Releasing jump cuts the jump short. A button that stays released does
                        // the same only for player-controlled robots, so AI robots keep their
                        // jumps.
                        _newbody.Body.IsAffectedByGravity = true;
                        CancelJump();
                        break;

                    case ButtonStatePlus.Released:
                        if (IsaPlayerControlledRobot())
                        {
                            _newbody.Body.IsAffectedByGravity = true;
                            CancelJump();
                        }
                        break;
                }

                // Up sets dir 3 when it can act: on a ladder, where it also climbs, or when no
                // ceiling is hit.
                if ((pinput.Up == ButtonStatePlus.Pressed) || (pinput.Up == default(ButtonStatePlus)))
                {
                    up = true;
                    if (_newbody.onLadder)
                    {
                        dir = 3;
                        Ladder();
                    }
                    if (!_newbody.hitCeiling())
                    {
                        dir = 3;
                    }
                }

                // Down on a ladder or on a ladder top sets 4 and lets Ladder mount or dismount. If
                // up is held too, dir becomes 0 instead.
                if ((pinput.Down == ButtonStatePlus.Pressed) || pinput.Down == default(ButtonStatePlus))
                {
                    down = true;
                    if (_newbody.onLadder)
                    {
                        if (dir != 3)
                            dir = 4;
                        else
                            dir = 0;
                        Ladder();
                    }
                    else
                        if (_newbody.SupportFinder.OnTopLadder())
                    {
                        if (dir != 3)
                            dir = 4;
                        else
                            dir = 0;
                        Ladder();
                    }
                    else
                    {
                        dir = 4;
                    }
                }

                // The default button state resets the hold time to one frame's ms, Pressed adds
                // the frame's ms, and JustReleased zeroes it. Move's tiptoe thresholds read these
                // values.
                if (gt != null)
                {
                    if (pinput.Left == default(ButtonStatePlus))
                    {
                        _timePressedLeft = (float)gt.ElapsedGameTime.Milliseconds;
                    }
                    if (pinput.Right == default(ButtonStatePlus))
                    {
                        _timePressedRight = (float)gt.ElapsedGameTime.Milliseconds;
                    }

                    if (pinput.Left == ButtonStatePlus.Pressed)
                    {
                        _timePressedLeft += gt.ElapsedGameTime.Milliseconds;
                    }
                    if (pinput.Right == ButtonStatePlus.Pressed)
                    {
                        _timePressedRight += gt.ElapsedGameTime.Milliseconds;
                    }
                }
                if (pinput.Left == ButtonStatePlus.JustReleased)
                {
                    _timePressedLeft = 0;
                }
                if (pinput.Right == ButtonStatePlus.JustReleased)
                {
                    _timePressedRight = 0;
                }

                // Horizontal input is ignored on tornado platforms, and while PharaohShotBuster is
                // in its standing shot. Vertical dir codes keep priority, and left keeps priority
                // over right.
                if (pinput.Left != ButtonStatePlus.Released && State != EnemyStates.TornadoPlatform)
                {
                    if (!(Weapon as PharaohShotBuster != null) || !Sprite.GetAnimSequence().Equals("StandShoot2"))
                    {
                        left = true;
                        lastDirWasLeft = true;
                        if (dir != 3 && dir != 4)
                        {
                            dir = 1;
                        }
                    }
                }
                if (pinput.Right != ButtonStatePlus.Released && State != EnemyStates.TornadoPlatform)
                {
                    if (!(Weapon as PharaohShotBuster != null) || !Sprite.GetAnimSequence().Equals("StandShoot2"))
                    {
                        lastDirWasLeft = false;
                        right = true;
                        if (dir != 1)
                        {
                            if (dir != 3 && dir != 4)
                            {
                                dir = 2;
                            }
                            else
                                if (dir != 3 && dir != 4)
                            {
                                dir = 0;
                            }
                        }
                    }
                }
                // A fresh down press while on a ladder and touching ground dismounts.
                if ((pinput.Down == default(ButtonStatePlus)) && _newbody.isTouchingGround() && this.State == EnemyStates.Ladder)
                {
                    dir = 4;
                    Ladder();

                }
                if (!Glued && !Stunned)
                    move(dir);
                else
                {
                    // Glued or stunned, each held direction adds 20 to both timers and turns the
                    // sprite. Holding both directions frees the robot twice as fast.
                    if (pinput.Left != ButtonStatePlus.Released)
                    {
                        _elapsedGlued += 20;
                        _elapsedStun += 20;
                        if (InvertMovement())
                        {
                            _sprite.MirrorHz = true;
                        }
                        else
                        {
                            _sprite.MirrorHz = false;
                        }
                        if (Sprite.FullRotateZ)
                        {
                            _sprite.MirrorHz = false;
                        }
                        if (_sprite.MirrorHz == InvertMovement() ? false : state == EnemyStates.PreWalk)
                        {
                            _sprite._totalElapsed = 0;
                        }

                    }
                    if (pinput.Right != ButtonStatePlus.Released)
                    {
                        _elapsedGlued += 20;
                        _elapsedStun += 20;
                        if (!Sprite.FullRotateZ)
                        {
                            if (State == EnemyStates.Sliding && !slidingdir)
                            {
                                CancelSlide();
                            }
                        }
                        else
                        {
                            if (State == EnemyStates.Sliding && !slidingdir)
                            {
                                CancelSlide();
                            }
                        }
                        if (InvertMovement())
                        {
                            _sprite.MirrorHz = false;
                        }
                        else
                        {
                            _sprite.MirrorHz = true;
                        }
                        if (Sprite.FullRotateZ)
                        {
                            _sprite.MirrorHz = true;
                        }

                    }
                }

                if (_weapon != null)
                {
                    weap = _weapon.SolveInput(pinput);
                }

                // && binds tighter than ||, so a fresh shoot press always calls shoot(true), while
                // KeepAttacking does so only when the weapon is not a LaserTridentBuster.
                if ((pinput.Shoot == default(ButtonStatePlus)) || weap == EnemyStates.KeepAttacking
                    && !(Weapon as LaserTridentBuster != null))
                {
                    if (State != EnemyStates.TornadoPlatform)
                    {
                        _shotpressed = true;
                        justpressedShoot = true;
                        shoot(true);
                    }
                }
                else {
                    if (pinput.Shoot == ButtonStatePlus.Pressed)
                        _shotpressed = true;
                    else
                        _shotpressed = false;
                }

                if (state == EnemyStates.Hurt || Attacking)
                {
                    if ((pinput.Shoot == default(ButtonStatePlus)) && Attacking)
                    {
                        shoot(true);
                    }
                }

            }
        }

        /// <summary>
        /// Returns -1 when nothing applies, 0 after a kill, and otherwise the life left. KILL kills
        /// at once and zero damage is ignored. Any other hit breaks glue or stun. While hurt or
        /// invincible the hit is absorbed, and off-stage screens, the first cheat flag and teleport
        /// states ignore damage.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.KILL || damage == int.MaxValue)
            {
                if (did == damageID.KILL)
                {
                    Kill();
                    return 0;
                }
            }

            if (damage == 0)
                return -1;

            if (Glued && did != damageID.GLUE)
            {
                Glued = false;
            }
            if (Stunned && did != damageID.STUN)
            {
                Stunned = false;
            }

            if (_hurtTime > 0 || _invSoFar > 0)
                return Life;
            if ((MM25DGame.ScreenManager.Peek() as StageScreen == null && MM25DGame.ScreenManager.Peek() as FadeToBlackPopUp == null)
                || Globals.DaltalixCheats[0]
                || state == EnemyStates.Teleport
                  || state == EnemyStates.TeleportL)
            {
                return -1;
            }
            StageScreen.Instance.stage.TookDamage();
            StageScreen.Instance.stage.TookDamageBoss = true;
            StartRumble();

            // Player-controlled robots round damage up and clamp the result to the range 0 to
            // current life: 1.5 damage takes 28 life to 26, and float.MaxValue takes it to 0.
            // Other robots use the base calculation.
            if (IsaPlayerControlledRobot())
            {
                float multi = 1;
                float finalcalc = damage == float.MaxValue ? damage : (float)Math.Ceiling(damage * multi);
                _life = MathHelper.Clamp(_life - finalcalc, 0, _life);

                if (damage * multi > 0)
                {
                    _sprite.dissapearOneFrame = true;
                }
            }
            else
                base.TakeDamage(did, damage);
            if (this is MegaMan && _weapon is MegaBuster)
            {
                (_weapon as MegaBuster).ResetCharge();
            }
            // Glue starts no hurt window. It still clears Attacking and cancels a slide, then
            // returns without knockback.
            if (did != damageID.GLUE)
                _hurtTime = _hurtDuration;

            Attacking = false;

            if (state != EnemyStates.TornadoPlatform)
            {
                if ((state == EnemyStates.Sliding && CancelSlide()) || state != EnemyStates.Sliding)
                {
                    if (did == damageID.GLUE)
                        return _life;
                    // Knockback moves the robot at 10 units/s away from the side it faces, using
                    // the same facing test that shoot uses.
                    State = EnemyStates.Hurt;

                    //if the proto man is mirror it means that he sees the right side so he needs to retreat to the left
                    if (Sprite.MirrorHz)
                    {
                        if (InvertMovement())
                        {
                            NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * 10;
                        }
                        else
                        {
                            NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -10;
                        }
                    }
                    else
                    {
                        if (InvertMovement())
                        {
                            NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -10;
                        }
                        else
                        {
                            NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * 10;
                        }
                    }
                }

            }

            if (_life > 0 && did != damageID.GLUE)
            {
                AudioPlayer.PlaySfx("player_hurt");
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0, 10, 0), ExplosionEffect.ExplosionType.RobotHurtSmall, GetOrientation(), 0);

            }

            return _life;
        }

        public override float TakeDamage(damageID did, float damage, object o)
        {
            return TakeDamage(did, damage);
        }

        /// <summary>
        /// Saves the current ammo of players 0 and 1 (player 1 only in multiplayer) into
        /// TempEnergy, whichever robot is dying. It then clears projectiles and plays the death
        /// effect. Robots outside the Player collision group are simply removed; player robots also
        /// open the death fade unless one is already on top.
        /// </summary>
        public override void Kill()
        {
            StageScreen.Instance.stage.TookDamage();
            foreach (Player p in MM25DGame.Instance.Players)
            {
                if (p._overlayQuickMenu != null)
                {
                    p._overlayQuickMenu.DoFoldIn();
                }
            }

            for (int i = 0; i < MM25DGame.Instance.Players[0].Robot._weapons.Count; i++)
            {
                MM25DGame.Instance.Players[0].TempEnergy[i] = MM25DGame.Instance.Players[0].Robot._weapons[i].Ammo;
            }
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                for (int i = 0; i < MM25DGame.Instance.Players[1].Robot._weapons.Count; i++)
                {
                    MM25DGame.Instance.Players[1].TempEnergy[i] = MM25DGame.Instance.Players[1].Robot._weapons[i].Ammo;
                }
            }

            Life = 0;
            Weapon.DeleteAllProjectiles();
            if (Weapon is PharaohShotBuster)
            { (Weapon as PharaohShotBuster).DeleteSphere(); }
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation(), 0);
            AudioPlayer.PlaySfx("player_die");
            if (!_newbody.Body.CollisionInformation.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
            {
                Remove();
                return;
            }

            if (!(MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp))
            {
                FadeToBlackPopUp popup = new FadeToBlackPopUp(MM25D.USE.DEATH);
                MM25DGame.ScreenManager.AddScreen(popup);
            }
            Remove();
        }

        /// <summary>
        /// Like Kill without the explosion. Robots outside the Player group are removed before any
        /// ammo is saved. The death sound plays only if life was still above zero, and life is
        /// zeroed after removal.
        /// </summary>
        public void KillNoExplotion()
        {
            if (!_newbody.Body.CollisionInformation.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
            {
                Remove();
                return;
            }
            foreach (Player p in MM25DGame.Instance.Players)
            {
                if (p._overlayQuickMenu != null)
                {
                    p._overlayQuickMenu.DoFoldIn();
                }
            }

            for (int i = 0; i < MM25DGame.Instance.Players[0].Robot._weapons.Count; i++)
            {
                MM25DGame.Instance.Players[0].TempEnergy[i] = MM25DGame.Instance.Players[0].Robot._weapons[i].Ammo;
            }
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                for (int i = 0; i < MM25DGame.Instance.Players[1].Robot._weapons.Count; i++)
                {
                    MM25DGame.Instance.Players[1].TempEnergy[i] = MM25DGame.Instance.Players[1].Robot._weapons[i].Ammo;
                }
            }

            if (!(MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp))
            {
                FadeToBlackPopUp popup = new FadeToBlackPopUp(MM25D.USE.DEATH);
                MM25DGame.ScreenManager.AddScreen(popup);
            }
            Remove();
            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_die");
            }
            _life = 0;
        }

        /// <summary>
        /// Stops and resets MegaMan's buster, removes the shield if the physics space holds it, and
        /// stops rumble on both pads regardless of owner. Then it removes the sprite and bubble
        /// before the base removal.
        /// </summary>
        public override void Remove()
        {
            if (this.Weapon is MegaBuster)
            {
                (this.Weapon as MegaBuster).StopSfx();
                (this.Weapon as MegaBuster).ResetCharge();
            }
            if (MM25DGame.Instance.PhysicsSystem != null && _newbody != null && _newbody.Body != null)
            {
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_shield))
                    MM25DGame.Instance.PhysicsSystem.Remove(_shield);
            }
            PCInput.PCGamepadManager.StopRumble(PlayerIndex.One);
            PCInput.PCGamepadManager.StopRumble(PlayerIndex.Two);

            if (_sprite != null)
            {
                _sprite.Remove();
            }
            if (bb != null)
            {
                bb.Remove();
            }
            base.Remove();
        }
    }
}
