/*
 * Runs a two-phase boss made of several physics bodies: a main body box, two kinematic arm boxes,
 * two eye spheres and a kinematic box named _wahwee. Init adds them all to the physics space, and
 * Update positions the arms by hand on every frame. Update is a timer-driven state machine:
 * WILYMACHINE2STATE picks the behaviour, the hand, eye and shock-wave enums step through each
 * attack's sub-phases, and _elapsedTime is reset at most transitions. Phase one ends when _life
 * reaches zero; eye hits set it to the eyes' combined life. Kill then swaps the damage chart, and
 * a 1500 ms explosion sequence refills life to 28 for phase two, which adds aimed lob shots from
 * _wahwee. The second Kill starts a timed explosion and fade that ends with an escape capsule
 * rising away and the AIControl taking over.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using MM25DContentLibBase;
#endregion
namespace MM25D
{
    /// <summary>
    /// Top-level behaviour of the boss, which Update switches on each frame. It starts at ARRIVING,
    /// the enum's default value, and only IDLE chooses the next attack. Every attack hands control
    /// back to IDLE when it ends, and Kill in phase two moves it to DYING.
    /// </summary>
    public enum WILYMACHINE2STATE
    {
        ARRIVING,
        IDLE,
        EYEATTACK,
        BROFISTUP,
        BROFISTWAVE,
        PREDYING,
        DYING
    }
    /// <summary>
    /// Sub-phases of the BROFISTUP attack, run in declaration order: both arms drop, slide toward
    /// each other, pause, rise, then slide back out. IDLE resets this to GOINGDOWN before every
    /// attack.
    /// </summary>
    public enum WILYMACHINEHANDS
    {
        GOINGDOWN,
        GOINGCENTER,
        PREUPPAUSE,
        GOINGUP,
        GOINGBACK
    }
    /// <summary>
    /// Sub-phases of EYEATTACK: wait, fire from each surviving eye, wait, fire again, wait. The two
    /// SHOOT values each last a single frame, because they reset the timer and advance at once.
    /// </summary>
    public enum WILYMACHINEEYES
    {
        PREWAIT,
        SHOOT1,
        MIDWAIT,
        SHOOT2,
        POSTWAIT
    }
    /// <summary>
    /// Sub-phases of BROFISTWAVE: the _leftArm box slams down and rises, then comes a pause, then
    /// the _rightArm box does the same. Each slam spawns two shock-wave projectiles.
    /// </summary>
    public enum WILYMACHINESHOCKWAVE
    {
        GOINGDOWNLEFT,
        GOINGUPPAUSELEFT,
        GOINGUPLEFT,
        MIDWAIT,
        GOINGDOWNRIGHT,
        GOINGUPPAUSERIGHT,
        GOINGUPRIGHT
    }
    /// <summary>
    /// Boss robot whose per-frame logic lives almost entirely in Update. _sprite, _life,
    /// damageChart, popjZ and the distance helpers it uses are not declared here and come from the
    /// Robot base.
    /// </summary>
    public class WilyMachine2 : Robot
    {
        /// <summary>
        /// Milliseconds a screen shake lasts once an attack sets Globals.ScreenShake. Update counts
        /// frame time in _elapsedScreenShake and clears the shared flag when the count reaches this
        /// value.
        /// </summary>
        private float _SHAKETIME = 233.4f;
        /// <summary>
        /// Position in the attack rotation read by IDLE. It wraps from 4 back to 0 and is
        /// post-incremented after each pick, so phase one cycles fist, eyes, shock wave, eyes.
        /// </summary>
        private int CurrentAttack;
        private float _elapsedScreenShake;
        /// <summary>
        /// Set by the phase-two path of Kill. It stops the dying setup from repeating and also
        /// stops the phase-two lob shots.
        /// </summary>
        private bool _dying;
        /// <summary>
        /// True until the 1500 ms mark of the explosion sequence that follows phase one. It picks
        /// which Kill path runs, turns on IDLE's phase-two remapping of the rotation, and gates the
        /// lob shots and the _wahwee collision changes.
        /// </summary>
        private bool phaseone = true;
        /// <summary>
        /// How far below YPosHand the arms drop in the fist attacks. IDLE sets it before each
        /// attack: 25 or 37 for BROFISTUP, 37 for BROFISTWAVE.
        /// </summary>
        private float YOffsetBroFist = 30f;
        /// <summary>
        /// Eye-attack waits in milliseconds: PREWAITPROJTIME before the first shot, MIDWAITETIME
        /// between the two shots, and POSTWAITTIME before returning to IDLE.
        /// </summary>
        private float PREWAITPROJTIME = 300f;
        /// <summary>
        /// MIDWAITTIME is not an eye timing: it is the pause in BROFISTWAVE between the left slam
        /// finishing its rise and the right slam starting.
        /// </summary>
        private float MIDWAITTIME = 500f;
        private float MIDWAITETIME = 500f;
        private float POSTWAITTIME = 300f;
        private WILYMACHINEHANDS hands;
        private WILYMACHINEEYES eyes;
        private WILYMACHINESHOCKWAVE shock;
        private SpriteObject _eyeL;
        private SpriteObject _eyeR;
        /// <summary>
        /// Separate life pools for the two eyes. TakeDamage subtracts from whichever eye was hit
        /// and then sets _life to the truncated sum of both. Phase one's 28 life is therefore 14 +
        /// 14, and phase one ends once that truncated sum drops to zero.
        /// </summary>
        private float _LifeRightEye = 14f;
        private float _LifeLeftEye = 14f;
        /// <summary>
        /// Minimum milliseconds spent in IDLE before an attack may start. The attack also waits for
        /// the arm sway to pass close to zero.
        /// </summary>
        private float IDLETIME = 2000f;
        private WILYMACHINE2STATE _state;
        /// <summary>
        /// Main physics box. It is in the Triggers group with NoBroadPhase, so it forms no
        /// collision pairs. It is the anchor that every arm, eye and _wahwee offset is measured
        /// from.
        /// </summary>
        private BEPUphysics.Entities.Prefabs.Box _body;
        public WILYMACHINE2STATE State { get { return _state; } }
        /// <summary>
        /// Exposes the main sprite, built in Init on the box above. Update reads Body.Body.Position
        /// as the origin for all part placement.
        /// </summary>
        public SpriteObject Body { get { return _sprite; } }
        /// <summary>
        /// Milliseconds of invulnerability started by each accepted hit. Update counts it down
        /// through _invSoFar.
        /// </summary>
        private int _invTime = 375;
        /// <summary>
        /// X positions recorded when a fist sub-phase ends. GOINGCENTER and GOINGBACK lerp from
        /// these rather than from the live position, so each slide covers the full 37 units however
        /// the frames fall.
        /// </summary>
        private float startRightX;
        private float startLeftX;
        /// <summary>
        /// Created in Init with Boss set to this robot. Once the escape capsule is off screen,
        /// Update calls its OnDestroyUpdate every frame.
        /// </summary>
        private AIControl _aicontrol;
        /// <summary>
        /// Kinematic 25-unit boxes in the StageBlock group that Update positions directly.
        /// _rightArm rests at X −50 from the body and plays the "LeftHand" sequence; _leftArm rests
        /// at +50 and plays "RightHand".
        /// </summary>
        private SpriteObject _rightArm;
        private SpriteObject _leftArm;
        /// <summary>
        /// Kinematic box drawn above the body. It shares the boss's entity tag, starts in the
        /// InvincibleEnemies group, and is the origin of the phase-two lob shots. The non-eye
        /// branch of TakeDamage flashes it on a hit.
        /// </summary>
        private SpriteObject _wahwee;
        /// <summary>
        /// True from the first Kill until the 1500 ms mark of the explosion sequence. While it is
        /// set, IDLE starts no new attack, MakeDamage is skipped, and further Kill calls do
        /// nothing.
        /// </summary>
        private bool predying;


        /// <summary>
        /// One-shot flags for the three explosion waves of the phase-one sequence. The waves fire
        /// at 0, 500 and 1000 ms of _elapsedTimeDeath, and each clears its own flag.
        /// </summary>
        private bool firstWaveExplosionsDeath = true;
        private bool secondWaveExplosionsDeath = true;
        private bool thirdWaveExplosionsDeath = true;
        /// <summary>
        /// Start times in milliseconds of the eight final explosion bursts, and whether each burst
        /// is still pending. The DYING block fires burst i once _elapsedTime reaches
        /// explosionsTimers[i], then clears explosionsDeath[i].
        /// </summary>
        private float[] explosionsTimers = new float[8];
        private bool[] explosionsDeath = new bool[8] { true, true, true, true, true, true, true, true };
        /// <summary>
        /// Milliseconds since predying began. It is advanced only while predying is true, so it
        /// drives the three waves and the 1500 ms switch to phase two.
        /// </summary>
        private float _elapsedTimeDeath;
        /// <summary>
        /// Resting height of the arms above the body centre. The fist attacks subtract
        /// YOffsetBroFist from this height while they run.
        /// </summary>
        private float YPosHand = 15f;

        /// <summary>
        /// Player entry registered for this boss in Init so the boss gets its own energy display.
        /// The arm crush loops skip this entry by checking that Robot is not this.
        /// </summary>
        Player p;

        public float POSTPROJECTILEPHASEONETIMER2 { get; private set; }

        /// <summary>
        /// Per-state timer in milliseconds. It gets frame time once per frame and is reset to zero
        /// on most state and sub-phase changes. While DYING it also gets a second addition each
        /// frame.
        /// </summary>
        float _elapsedTime;

        /// <summary>
        /// Total time not reset upon death
        /// </summary>
        float _totalelapsedTime;

        /// <summary>
        /// Counts milliseconds in phase two. Each time it passes 1500 a lob shot fires and the
        /// leftover time is kept.
        /// </summary>
        float _elapsedPhase2;

        /// <summary>
        /// Sets phase-one life to 28, the same as the two eye pools combined, and contact damage to
        /// 8. It lays out the final explosion schedule as eight bursts 1000 ms apart, from 0 to
        /// 7000, and the loop re-arms every burst flag just as the field initializer does.
        /// </summary>
        public WilyMachine2()
        {
            _className = "WilyMachine";
            _life = 28;
            damageID = MM25D.damageID.WILYMACHINE;
            damageVal = 8;
            for (int i = 0; i < explosionsDeath.Length; i++)
            {
                explosionsDeath[i] = true;
            }
            explosionsTimers[0] = 0;
            explosionsTimers[1] = 1000;
            explosionsTimers[2] = 2000;
            explosionsTimers[3] = 3000;
            explosionsTimers[4] = 4000;
            explosionsTimers[5] = 5000;
            explosionsTimers[6] = 6000;
            explosionsTimers[7] = 7000;
        }


        /// <summary>
        /// Remaining invulnerability in milliseconds. TakeDamage rejects hits while it is positive,
        /// and Update subtracts whole frame milliseconds, so it can end slightly below zero before
        /// the next accepted hit sets it to 375 again.
        /// </summary>
        int _invSoFar = 0;

        /// <summary>
        /// Escape-capsule state. capsuleTimer starts when the capsule spawns and _elapsedCapsule
        /// counts to 2000 ms, at which point _capsuleB is given its upward velocity. _capsule stays
        /// null until the spawn, and the phase-two shot condition relies on that.
        /// </summary>
        float _elapsedCapsule;
        bool capsuleTimer;
        bool capsuleUp;
        SpriteObject _capsule;
        Sphere _capsuleB;

        /// <summary>
        /// Set once the refilled energy bar in phase two reports full health. Lob shots wait for
        /// it, so none fire while the bar is still refilling.
        /// </summary>
        bool startPhaseTwo;

        /// <summary>
        /// Replaces the phase-one damage multipliers with the phase-two set, where SHADOWBLADE at 2
        /// is the only listed weapon that does any damage; in phase one QUICKBOOMERANG was the one
        /// at 2. Kill calls this once, when phase one ends. Weapons missing from the chart fall
        /// back to a multiplier of 1 in TakeDamage. The chart is cleared first because the same
        /// keys are added again.
        /// </summary>
        public void ChangeWeaknesses()
        {
            damageChart.Clear();
            damageChart.Add(MM25D.damageID.STARCRASH, 0);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 0f);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 0f);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 0f);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 2f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 0f);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0f);
        }

        /// <summary>
        /// Builds every part, registers each with the physics space and the game components, and
        /// restarts the music. Order matters here: the shared tag is created before _wahwee and the
        /// eyes reuse it, and _sprite must exist before Body is read to place the eyes and arms.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            // With activation limits of float.MaxValue, any finite distance passes in Activate, so
            // the boss activates on its first Update. It is removed once the closest player is
            // more than 750 units away.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            distanceDeActivate = 750;

            // A Player wrapping this robot is added to the game's player list. Calling
            // SetupIngameMenus on it during ARRIVING creates the boss energy bar.
            p = new Player();
            p.Robot = this;
            MM25DGame.Instance.Players.Add(p);

            //spawn healthbar
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            // Two colours of the loaded bar element are swapped through PalleteSwap, so this
            // boss's energy bar is tinted unlike the default one.
            Dictionary<Color, Color> palReplace = new Dictionary<Color, Color>();
            palReplace.Add(new Color(255, 0, 0), new Color(0, 136, 147));
            palReplace.Add(new Color(255, 255, 255), new Color(119, 248, 226));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, palReplace);

            // The main box collides with nothing. It exists to carry the sprite, the tag and the
            // depth constraint.
            _body = new Box(parameters.Position, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Triggers;
            _body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
            // Phase-one multipliers: QUICKBOOMERANG doubles damage and the other listed weapons do
            // none. TakeDamage applies these to eye hits as well as to other hits.
            damageChart.Add(MM25D.damageID.STARCRASH, 0);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 2f);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 0);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 0f);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 0f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 0f);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0f);
            UniqueName = parameters.UniqueName;
            // One tag, owned by this robot, is shared by the main box, _wahwee and both eyes, so
            // each of them names the boss as its owner. The arms get their own tags instead, typed
            // StageBlock and owned by the arm sprites.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor gives the box infinite rotational inertia, so contacts
            // can never spin it.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0f, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -27;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            // The arms are kinematic, so collisions do not push them. Update writes their
            // positions directly and sets LinearVelocity from each move, so contacts see a moving
            // body.
            _rightArm = new SpriteObject(new Box(Vector3.Zero, 25, 25, 25));
            _rightArm.Body.BecomeKinematic();
            _rightArm.CenterOffsetY = -27;
            _rightArm.TextureResizeFactor = 0.3f;
            _rightArm.AnimationSet = Globals.AnimationSets[_className];
            _rightArm.setAnimationSequence("LeftHand", false, 0, 0, -1, true);
            _rightArm.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;

            // _wahwee starts in InvincibleEnemies. It is switched to NCEnemies during the
            // phase-one explosion sequence and again on every phase-two shot.
            _wahwee = new SpriteObject(new Box(Vector3.Zero, 30, 10, 30));
            _wahwee.Body.BecomeKinematic();
            _wahwee.CenterOffsetY = -87;
            _wahwee.CenterOffsetX = 0f;
            _wahwee.CenterOffsetZ = 0;
            _wahwee.TextureResizeFactor = 0.3f;
            _wahwee.AnimationSet = Globals.AnimationSets[_className];
            _wahwee.setAnimationSequence("IdleWahwee", false, 0, 0, -1, true);
            _wahwee.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _wahwee.AlwaysVisible = true;

            EntityTag tagR = new EntityTag();
            tagR.Owner = _rightArm;
            tagR.Type = EntityTag.EntityType.StageBlock;
            _rightArm.Body.Tag = tagR;

            _wahwee.Body.Tag = tag;

            _leftArm = new SpriteObject(new Box(Vector3.Zero, 25, 25, 25));
            _leftArm.Body.BecomeKinematic();
            _leftArm.CenterOffsetY = -27;
            _leftArm.TextureResizeFactor = 0.3f;
            _leftArm.AnimationSet = Globals.AnimationSets[_className];
            _leftArm.setAnimationSequence("RightHand", false, 0, 0, -1, true);
            _leftArm.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            EntityTag tagL = new EntityTag();
            tagL.Owner = _leftArm;
            tagL.Type = EntityTag.EntityType.StageBlock;
            _leftArm.Body.Tag = tagL;

            // The eyes are spheres of radius 5 placed at ±13 X and 28 Y from the body, in the
            // NABSEnemies group. TakeDamage tells them apart by comparing the entity that was hit
            // with each eye's Body.
            _eyeL = new SpriteObject(new Sphere(Vector3.Zero, 5));
            _eyeL.CenterOffsetY = 0;
            _eyeL.TextureResizeFactor = 0.3f;
            _eyeL.AnimationSet = Globals.AnimationSets[_className];
            _eyeL.setAnimationSequence("Eye", false, 0, 0, -1, true);
            _eyeR = new SpriteObject(new Sphere(Vector3.Zero, 5));
            _eyeR.CenterOffsetY = 0;
            _eyeR.TextureResizeFactor = 0.3f;
            _eyeR.AnimationSet = Globals.AnimationSets[_className];
            _eyeR.setAnimationSequence("Eye", false, 0, 0, -1, true);


            _eyeL.Body.Position = Body.Body.Position + new Vector3(-13, 28, 0);
            _eyeR.Body.Position = Body.Body.Position + new Vector3(13, 28, 0);
            _eyeL.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _eyeR.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _eyeL.Body.Tag = tag;
            _eyeR.Body.Tag = tag;

            // Every body is added to the physics space here. The DYING path and Remove take the
            // arms out again, and both check Contains first so an arm is never removed twice.
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_rightArm.Body);
            MM25DGame.Instance.PhysicsSystem.Add(_leftArm.Body);
            MM25DGame.Instance.PhysicsSystem.Add(_wahwee.Body);
            MM25DGame.Instance.PhysicsSystem.Add(_eyeL.Body);
            MM25DGame.Instance.PhysicsSystem.Add(_eyeR.Body);

            // Adding the robot to the game's component collection is what gets its Update called
            // every frame.
            MM25DGame.Instance.Components.Add(this);

            // Constrains the main box to the plane through its start position with normal +Z,
            // which keeps it at a fixed depth.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // Spawns flagged XAxisBounded switch to the DEPTH orientation. Activate and every
            // explosion offset choice depend on that orientation.
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);

            _aicontrol = new AIControl();
            _aicontrol.Boss = this;
            // The same SetTimeAfterDestroyed(1f) call is made again when the escape capsule
            // spawns, just before OnDestroyUpdate starts running.
            _aicontrol.SetTimeAfterDestroyed(1f);

            // Stops the current track, plays the intro once and queues the looping track to follow
            // it.
            AudioPlayer.Stop();
            AudioPlayer.Play("Wily4/wilyboss4", false);
            AudioPlayer.addSongToQueue("Wily4/wilyboss4_loop", true);

            Sprite.AlwaysVisible = true;
            _rightArm.AlwaysVisible = true;
            _leftArm.AlwaysVisible = true;
            _eyeL.AlwaysVisible = true;
            _eyeR.AlwaysVisible = true;

            // The hull and eyes start with TransValue 0. ARRIVING sets the arms to 0 on its first
            // frame and then raises all five parts together in quarter steps.
            _sprite.TransValue = 0;
            _eyeR.TransValue = 0;
            _eyeL.TransValue = 0;

            // The arms start 50 units either side of the body. Their Y is then overwritten with
            // the absolute YPosHand, whereas Update places them at the body's Y plus YPosHand.
            _rightArm.Body.Position = Body.Body.Position + new Vector3(-50, 0, 0);
            _leftArm.Body.Position = Body.Body.Position + new Vector3(50, 0, 0);
            _rightArm.Body.Position = new Vector3(_rightArm.Body.Position.X, YPosHand, _rightArm.Body.Position.Z);
            _leftArm.Body.Position = new Vector3(_leftArm.Body.Position.X, YPosHand, _leftArm.Body.Position.Z);


        }
        /// <summary>
        /// Measures horizontal distance along X or along Z, depending on whether the current
        /// ignored axis is Z, and also vertical distance. Each is compared with its activation
        /// limit.
        /// </summary>
        public override void Activate(Object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }
        /// <summary>
        /// Once the closest player is beyond distanceDeActivate, the whole boss is taken down, with
        /// every part removed through Remove.
        /// </summary>
        public override void Deactivate(Object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        /// <summary>
        /// Runs once per frame in this order: shared timers, the phase-two lob shot, activation,
        /// the state machine, the phase-one explosion sequence, the DYING sequence, then the base
        /// update, the Kill check and contact damage. On the frame that ends the phase-one sequence
        /// it returns early, and everything after that point is skipped for that frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float arrivalDelay, swayAmplitude, sway;

            // Globals.ScreenShake is a shared flag. Once it is set, this boss clears it after
            // _SHAKETIME ms of accumulated frame time and zeroes the counter for the next shake.
            if (Globals.ScreenShake)
            {
                _elapsedScreenShake += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedScreenShake >= _SHAKETIME)
                {
                    _elapsedScreenShake = 0;
                    Globals.ScreenShake = false;
                }
            }

            // Counts invulnerability down by the frame's whole milliseconds. TakeDamage accepts
            // hits again as soon as the value is no longer positive.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
            }
            // Keeps the energy bar in step with _life every frame once the display exists, so eye
            // damage and refills show without any extra call.
            if (p._overlayEnergyDisplay != null)
            {
                p._overlayEnergyDisplay.SetEnergyHealth(Life);
            }
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            _totalelapsedTime += gameTime.ElapsedGameTime.Milliseconds;

            // Two seconds after the escape capsule spawns, it gets an upward velocity of 20. Its
            // gravity was turned off at spawn, so nothing pulls it back down.
            if (capsuleTimer)
            {
                _elapsedCapsule += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedCapsule >= 2000)
                {
                    capsuleTimer = false;
                    _capsuleB.LinearVelocity = Vector3.Up * 20;
                }
            }

            // Phase two only. Every 1500 ms, once startPhaseTwo is set and while no capsule exists
            // and dying has not started, _wahwee fires a lob shot at the closest player.
            if (!phaseone)
            {
                float phase2postFiringTime = 1500;

                _elapsedPhase2 += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsedPhase2 >= phase2postFiringTime && !predying && startPhaseTwo
                    && _capsule == null && _state != WILYMACHINE2STATE.DYING && !_dying)
                {
                    AudioPlayer.PlaySfx("wily_machine_top_projectile");
                    _wahwee.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                    // The offsets from the body centre to the closest player's sprite give the
                    // target (x, y) for the launch-angle formula.
                    float xOffset = ClosestPlayer().Robot.Sprite.Body.Position.X - Body.Body.Position.X;
                    float yOffset = ClosestPlayer().Robot.Sprite.Body.Position.Y - Body.Body.Position.Y;
                    //Initial Firing Angle
                    float firingAngle = 200;
                    // In the formula, the value named firingAngle acts as launch speed v = 200 and
                    // this value as gravity g = 170.
                    float gravity = 170;
                    float angle;
                    Vector3 u;

                    // Solves for the steeper of the two launch angles that reach (x, y): atan((v²
                    // + sqrt(v⁴ − g(g·x² + 2·y·v²))) / (g·x)). Example, x = 100 and y = 0: v² =
                    // 40000, the square-root argument is 1.6e9 − 2.89e8 = 1.311e9, its root ≈
                    // 36208, the ratio is 76208 / 17000 ≈ 4.48, and the angle ≈ 1.35 rad, about
                    // 77°. With x = 0 the division gives +infinity, so the angle is π/2, straight
                    // up.
                    angle = (float)Math.Atan((firingAngle * firingAngle + Math.Sqrt(firingAngle * firingAngle * firingAngle * firingAngle - gravity * (gravity * xOffset * xOffset + 2 * yOffset * (firingAngle * firingAngle)))) / (gravity * xOffset));
                    // A target out of reach makes the square-root argument negative and the angle
                    // NaN. The shot then falls back to a horizontal direction.
                    if (Single.IsNaN(angle))
                        angle = 0;
                    u = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0);
                    // For a target on the left, g·x is negative, so the angle comes out negative.
                    // Negating both components turns (cos, sin) into a direction pointing left and
                    // up. Example: an angle of −1.35 gives (−0.22, 0.98).
                    if (xOffset < 0)
                        u = new Vector3(-(float)Math.Cos(angle), -(float)Math.Sin(angle), 0);

                    u.Normalize();
                    // The projectile starts 12 units above _wahwee and 10 units along +Z from it.
                    WMProjectile3 p = new WMProjectile3(Vector3.Zero, this);
                    p.Shoot(_wahwee.Body.Position + new Vector3(0, 12, 10), u);

                    //reset time
                    while (_elapsedPhase2 >= phase2postFiringTime)
                    {
                        // Subtracting instead of zeroing keeps the leftover time, so 1520 ms
                        // becomes 20 ms and the 1500 ms cadence does not drift with frame length.
                        _elapsedPhase2 -= phase2postFiringTime;
                    }
                }
            }

            // Activate is retried each frame until it sets _activated. After that only Deactivate
            // is checked, and it may remove the boss.
            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }

            // The sway is sin(_totalelapsedTime / 250), which repeats every 2π·250 ≈ 1571 ms and
            // is scaled by 10 units when applied to the arms. ARRIVING shows for 3000 ms before it
            // starts fading in.
            arrivalDelay = 3000f;
            swayAmplitude = 10f;
            sway = (float)Math.Sin(_totalelapsedTime / 250f);



            // In phase two, once the refilled bar reports full, _wahwee's personal rule goes back
            // to Defer. Its group rules then decide its collisions again, after the NoBroadPhase
            // setting applied during the explosion sequence.
            if (p._overlayEnergyDisplay != null)
            {
                if (p._overlayEnergyDisplay.FullHealth() && !phaseone)
                {
                    if (_wahwee != null)
                    {
                        _wahwee.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;
                    }
                }
            }

            switch (_state)
            {
                // Fade-in: nothing shows for 3000 ms, then transparency rises by 0.25 every 750 ms
                // and reaches 1 at 5250 ms. The energy bar is created on the first frame past that
                // point, and the boss moves to IDLE only once the display reports full health.
                // TakeDamage rejects every hit as long as the state is ARRIVING.
                case WILYMACHINE2STATE.ARRIVING:
                    if (_elapsedTime < arrivalDelay)
                    {
                        _sprite.TransValue = 0;
                        _rightArm.TransValue = 0;
                        _leftArm.TransValue = 0;
                        _eyeL.TransValue = 0;
                        _eyeR.TransValue = 0;
                    }
                    else if (_elapsedTime < arrivalDelay + 750)
                    {
                        _sprite.TransValue = 0.25f;
                        _rightArm.TransValue = 0.25f;
                        _leftArm.TransValue = 0.25f;
                        _eyeL.TransValue = 0.25f;
                        _eyeR.TransValue = 0.25f;
                    }
                    else if (_elapsedTime < arrivalDelay + 1500)
                    {
                        _sprite.TransValue = 0.5f;
                        _rightArm.TransValue = 0.5f;
                        _leftArm.TransValue = 0.5f;
                        _eyeL.TransValue = 0.5f;
                        _eyeR.TransValue = 0.5f;
                    }
                    else if (_elapsedTime < arrivalDelay + 2250)
                    {
                        _sprite.TransValue = 0.75f;
                        _rightArm.TransValue = 0.75f;
                        _leftArm.TransValue = 0.75f;
                        _eyeL.TransValue = 0.75f;
                        _eyeR.TransValue = 0.75f;
                    }
                    else
                    {
                        // SetupIngameMenus creates the display, which is then anchored top-middle,
                        // given this boss's frame and set to show 28.
                        if (p._overlayEnergyDisplay == null)
                        {
                            p.SetupIngameMenus();

                            p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                            p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);
                            p._overlayEnergyDisplay.SetEnergyHealth(28);
                        }
                        else if (p._overlayEnergyDisplay.FullHealth())
                        {
                            _state = WILYMACHINE2STATE.IDLE;
                            if (phaseone)
                                _elapsedTime = 0;
                        }
                        _sprite.TransValue = 1f;
                        _rightArm.TransValue = 1f;
                        _leftArm.TransValue = 1f;
                        _eyeL.TransValue = 1f;
                        _eyeR.TransValue = 1f;
                    }

                    break;
                // The arms follow the body with a sway of up to 10 units, moving in opposite
                // directions. Each arm's velocity is set to 50 times its displacement this frame,
                // so the kinematic box carries its motion into contacts; for example, a 0.2-unit
                // step gives a velocity of 10.
                case WILYMACHINE2STATE.IDLE:
                    {
                        float startR = _rightArm.Body.Position.X;
                        _rightArm.Body.Position = Body.Body.Position + new Vector3(-50 - sway * swayAmplitude, YPosHand, 0);
                        float end = _rightArm.Body.Position.X;
                        _rightArm.Body.LinearVelocity = Vector3.UnitX * ((end - startR) * 50);

                        startR = _leftArm.Body.Position.X;
                        _leftArm.Body.Position = Body.Body.Position + new Vector3(50 + sway * swayAmplitude, YPosHand, 0);
                        end = _leftArm.Body.Position.X;
                        _leftArm.Body.LinearVelocity = Vector3.UnitX * ((end - startR) * 50);

                        // An attack starts only after IDLETIME and when |sway| < 0.1, meaning each
                        // arm is within 1 unit of its ±50 rest offset. Every attack therefore
                        // begins from nearly the same arm positions, and the arm velocities are
                        // zeroed first.
                        if (_elapsedTime > IDLETIME && Math.Abs(sway) < 0.1f && !predying)
                        {
                            _rightArm.Body.LinearVelocity = Vector3.Zero;
                            _leftArm.Body.LinearVelocity = Vector3.Zero;
                            Random r = new Random();
                            int attack = 0;
                            // Rotation: 0 picks BROFISTUP at a random depth of 25 or 37, 1 and 3
                            // pick EYEATTACK, and 2 picks BROFISTWAVE. Phase two remaps 1 to 2 and
                            // 3 to 0, so it alternates fist and shock wave and never uses the
                            // eyes. Example, phase two from 0: pick 0, the counter goes to 1 and
                            // is remapped to 2, pick 2, the counter goes to 3 and is remapped to
                            // 0, pick 0.
                            if (CurrentAttack >= 4)
                            {
                                CurrentAttack = 0;
                            }
                            if (!phaseone)
                            {
                                if (CurrentAttack == 1)
                                    CurrentAttack = 2;
                                else if (CurrentAttack == 3)
                                    CurrentAttack = 0;
                            }

                            switch (CurrentAttack++)
                            {
                                case 0:
                                    // Random.Next(0, 2) returns 0 or 1, which chooses between the
                                    // two BROFISTUP drop depths set just below.
                                    attack = r.Next(0, 2);
                                    break;
                                case 1:
                                    attack = 3;
                                    break;
                                case 2:
                                    attack = 2;
                                    break;
                                case 3:
                                    attack = 3;
                                    break;
                            }
                            // The hand and shock sub-states are reset before each attack, so a new
                            // attack always begins at its first sub-phase. The eye sub-state is
                            // reset by its own POSTWAIT step instead.
                            hands = WILYMACHINEHANDS.GOINGDOWN;
                            shock = WILYMACHINESHOCKWAVE.GOINGDOWNLEFT;
                            if (attack == 0)
                            {
                                YOffsetBroFist = 25;
                                _state = WILYMACHINE2STATE.BROFISTUP;
                            }
                            else if (attack == 1)
                            {
                                YOffsetBroFist = 37;
                                _state = WILYMACHINE2STATE.BROFISTUP;
                            }
                            else if (attack == 3)
                            {

                                _state = WILYMACHINE2STATE.EYEATTACK;
                            }
                            else if (attack == 2)
                            {
                                YOffsetBroFist = 37;
                                _state = WILYMACHINE2STATE.BROFISTWAVE;
                            }
                            _elapsedTime = 0;
                        }
                    }
                    break;
                // Left slam, rise, pause, then right slam and rise. Each arm drops by
                // YOffsetBroFist (37) in 200 ms and rises again over 1000 ms, and only the Y of
                // one arm changes at a time.
                case WILYMACHINE2STATE.BROFISTWAVE:

                    switch (shock)
                    {
                        case WILYMACHINESHOCKWAVE.GOINGDOWNLEFT:
                            // Crush check, run on every frame of the drop. For each collision pair
                            // of this arm that involves the Player group, a contact point below
                            // the arm's centre counts as a hit from above. Every registered player
                            // whose sprite tag equals the other entity's tag, except the boss's
                            // own entry, then takes damageVal.
                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _leftArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _leftArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y < _leftArm.Body.Position.Y)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }
                            // Quadratic ease-in over 200 ms: s = (t/200)², so t = 100 gives 0.25,
                            // a quarter of the drop. The frame on which s passes 1 snaps to full
                            // depth, because Lerp would overshoot: t = 216 gives s ≈ 1.17, which
                            // would be −43 instead of −37.
                            float s = (_elapsedTime / 200f);
                            s *= s;

                            float currOffset = MathHelper.Lerp(0, -YOffsetBroFist, s);
                            if (s > 1)
                            {
                                currOffset = -YOffsetBroFist;
                                shock = WILYMACHINESHOCKWAVE.GOINGUPPAUSELEFT;
                                _elapsedTime = 0;
                                // The landing starts the screen shake and spawns two shock waves,
                                // 12 units to either side of the arm and 7 units below it,
                                // launched with opposite Shoot flags.
                                Globals.ScreenShake = true;
                                startLeftX = _leftArm.Body.Position.X;

                                AudioPlayer.PlaySfx("impact_a");

                                WMProjectile2ShockWave p = new WMProjectile2ShockWave(_leftArm.Body.Position +
                                    new Vector3(-12, -7, 0), this);
                                p.Shoot(false);

                                WMProjectile2ShockWave p2 = new WMProjectile2ShockWave(_leftArm.Body.Position +
                                    new Vector3(12, -7, 0), this);
                                p2.Shoot(true);
                            }
                            // Only Y follows the drop. X keeps its current value, Z is forced to
                            // 0, and the height is measured from the body centre.
                            _leftArm.Body.Position = new Vector3(_leftArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            break;
                        case WILYMACHINESHOCKWAVE.GOINGUPPAUSELEFT:
                            // This pause lasts just over 1 ms, which works out to a single frame.
                            if (_elapsedTime > 1)
                            {
                                _elapsedTime = 0;
                                shock = WILYMACHINESHOCKWAVE.GOINGUPLEFT;
                            }

                            break;
                        case WILYMACHINESHOCKWAVE.GOINGUPLEFT:
                            // Sine ease-in over 1000 ms: s = 1 − cos(t/1000 · π/2) exceeds 1 only
                            // once t passes 1000. On that frame the arm snaps back to rest height
                            // and MIDWAIT begins.
                            s = (_elapsedTime / 1000f);
                            s = 1 - (float)Math.Cos(s * MathHelper.Pi * .5f);
                            currOffset = MathHelper.Lerp(-YOffsetBroFist, 0, s);
                            if (s > 1)
                            {
                                currOffset = 0;
                                shock = WILYMACHINESHOCKWAVE.MIDWAIT;
                                _elapsedTime = 0;
                                startLeftX = _leftArm.Body.Position.X;
                            }
                            _leftArm.Body.Position = new Vector3(_leftArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);

                            break;
                        // Gap of MIDWAITTIME (500 ms) between the end of the first rise and the
                        // start of the second slam.
                        case WILYMACHINESHOCKWAVE.MIDWAIT:
                            if (_elapsedTime > MIDWAITTIME)
                            {
                                _elapsedTime = 0;
                                shock = WILYMACHINESHOCKWAVE.GOINGDOWNRIGHT;
                            }
                            break;
                        // Same drop, crush check, landing and rise as the left slam, applied to
                        // _rightArm. Its shock waves use mirrored offsets and flags.
                        case WILYMACHINESHOCKWAVE.GOINGDOWNRIGHT:
                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _rightArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _rightArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y < _rightArm.Body.Position.Y)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }
                            s = (_elapsedTime / 200f);
                            s *= s;

                            currOffset = MathHelper.Lerp(0, -YOffsetBroFist, s);
                            if (s > 1)
                            {
                                currOffset = -YOffsetBroFist;
                                Globals.ScreenShake = true;
                                shock = WILYMACHINESHOCKWAVE.GOINGUPPAUSERIGHT;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;

                                AudioPlayer.PlaySfx("impact_a");


                                WMProjectile2ShockWave p = new WMProjectile2ShockWave(_rightArm.Body.Position +
                                    new Vector3(12, -7, 0), this);
                                p.Shoot(true);

                                WMProjectile2ShockWave p2 = new WMProjectile2ShockWave(_rightArm.Body.Position +
                                    new Vector3(-12, -7, 0), this);
                                p2.Shoot(false);
                            }
                            _rightArm.Body.Position = new Vector3(_rightArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            break;
                        case WILYMACHINESHOCKWAVE.GOINGUPPAUSERIGHT:
                            if (_elapsedTime > 1)
                            {
                                _elapsedTime = 0;
                                shock = WILYMACHINESHOCKWAVE.GOINGUPRIGHT;
                            }

                            break;
                        // When the second arm is back up, the attack ends. Resetting
                        // _totalelapsedTime restarts the sway at sin(0) = 0, which matches arms
                        // sitting at their rest offsets.
                        case WILYMACHINESHOCKWAVE.GOINGUPRIGHT:
                            s = (_elapsedTime / 1000f);
                            s = 1 - (float)Math.Cos(s * MathHelper.Pi * .5f);
                            currOffset = MathHelper.Lerp(-YOffsetBroFist, 0, s);
                            if (s > 1)
                            {
                                currOffset = 0;
                                shock = WILYMACHINESHOCKWAVE.GOINGDOWNLEFT;
                                _state = WILYMACHINE2STATE.IDLE;
                                _totalelapsedTime = 0;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;
                            }
                            _rightArm.Body.Position = new Vector3(_rightArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            break;
                    }
                    break;

                // The arms keep swaying through the eye attack, but their velocities are 5 and −20
                // times the sway value rather than being derived from displacement.
                case WILYMACHINE2STATE.EYEATTACK:
                    _rightArm.Body.Position = Body.Body.Position + new Vector3(-50 - sway * swayAmplitude, YPosHand, 0);
                    _rightArm.Body.LinearVelocity = Vector3.UnitX * sway * 5f;
                    _leftArm.Body.Position = Body.Body.Position + new Vector3(50 + sway * swayAmplitude, YPosHand, 0);
                    _leftArm.Body.LinearVelocity = Vector3.UnitX * sway * -20f;
                    switch (eyes)
                    {
                        // PREWAIT counts from the timer reset that IDLE made when it chose this
                        // attack.
                        case WILYMACHINEEYES.PREWAIT:
                            if (_elapsedTime > PREWAITPROJTIME)
                            {
                                eyes = WILYMACHINEEYES.SHOOT1;
                            }
                            break;
                        // Each eye that is still visible and drawn fires one WMProjectile2 at the
                        // closest player's current sprite position. The sound plays even when both
                        // eyes are gone. Resetting the timer here makes MIDWAIT count from this
                        // shot.
                        case WILYMACHINEEYES.SHOOT1:
                            _elapsedTime = 0;
                            AudioPlayer.PlaySfx("wily_machine_eye_projectile");
                            eyes = WILYMACHINEEYES.MIDWAIT;
                            if (_eyeL.Visible && _eyeL.toDraw)
                            {
                                WMProjectile2 p = new WMProjectile2(_eyeL.Body.Position + new Vector3(0, 0, 0), this);
                                p.Shoot(ClosestPlayer().Robot.Sprite.Body.Position);
                            }
                            if (_eyeR.Visible && _eyeR.toDraw)
                            {
                                WMProjectile2 p2 = new WMProjectile2(_eyeR.Body.Position + new Vector3(0, 0, 0), this);
                                p2.Shoot(ClosestPlayer().Robot.Sprite.Body.Position);
                            }
                            break;
                        case WILYMACHINEEYES.MIDWAIT:
                            if (_elapsedTime > MIDWAITETIME)
                            {
                                eyes = WILYMACHINEEYES.SHOOT2;
                            }
                            break;
                        case WILYMACHINEEYES.SHOOT2:
                            _elapsedTime = 0;
                            AudioPlayer.PlaySfx("wily_machine_eye_projectile");
                            eyes = WILYMACHINEEYES.POSTWAIT;
                            if (_eyeL.Visible && _eyeL.toDraw)
                            {
                                WMProjectile2 p = new WMProjectile2(_eyeL.Body.Position + new Vector3(0, 0, 0), this);
                                p.Shoot(ClosestPlayer().Robot.Sprite.Body.Position);
                            }
                            if (_eyeR.Visible && _eyeR.toDraw)
                            {
                                WMProjectile2 p2 = new WMProjectile2(_eyeR.Body.Position + new Vector3(0, 0, 0), this);
                                p2.Shoot(ClosestPlayer().Robot.Sprite.Body.Position);
                            }
                            break;
                        // The whole eye attack takes about 300 + 500 + 300 = 1100 ms plus the two
                        // single-frame shot steps. The eye sub-state is left at PREWAIT, ready for
                        // the next eye attack.
                        case WILYMACHINEEYES.POSTWAIT:
                            if (_elapsedTime > POSTWAITTIME)
                            {
                                eyes = WILYMACHINEEYES.PREWAIT;
                                _state = WILYMACHINE2STATE.IDLE;
                                _elapsedTime = 0;
                            }
                            break;
                    }
                    break;
                // YOfsetUp is the horizontal distance, 37 units, that each arm slides toward the
                // centre and later back out.
                case WILYMACHINE2STATE.BROFISTUP:
                    float YOfsetUp = 37;
                    switch (hands)
                    {
                        case WILYMACHINEHANDS.GOINGDOWN:

                            // Both arms run the crush check during the drop, so a player under
                            // either fist takes damage.
                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _leftArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _leftArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y < _leftArm.Body.Position.Y)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _rightArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _rightArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y < _rightArm.Body.Position.Y)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }

                            // Quintic smootherstep over 1000 ms, 6s⁵ − 15s⁴ + 10s³, which starts
                            // and ends with zero speed; t = 500 gives exactly 0.5. It exceeds 1
                            // only once t passes 1000. On that frame both arms snap to full depth
                            // and their X positions are recorded for the slide.
                            float s = (_elapsedTime / 1000f);
                            s = s * s * s * (s * (6f * s - 15f) + 10f);



                            float currOffset = MathHelper.Lerp(0, -YOffsetBroFist, s);
                            if (s > 1)
                            {
                                currOffset = -YOffsetBroFist;
                                hands = WILYMACHINEHANDS.GOINGCENTER;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;
                                startLeftX = _leftArm.Body.Position.X;
                            }
                            _rightArm.Body.Position = new Vector3(_rightArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            _leftArm.Body.Position = new Vector3(_leftArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            break;
                        // During the slide the hit test becomes a side check: any contact whose Y
                        // lies within ±12.3 of the arm centre counts. That band sits just inside
                        // the 12.5 half-height of the 25-unit box.
                        case WILYMACHINEHANDS.GOINGCENTER:

                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _leftArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _leftArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y <= _leftArm.Body.Position.Y + 12.3f && contactContainerList[j].Contact.Position.Y >= _leftArm.Body.Position.Y - 12.3f)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _rightArm.Body.CollisionInformation.Pairs)
                            {
                                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                                {
                                    continue;
                                }
                                var otherEntry = (pair.BroadPhaseOverlap.EntryA != _rightArm.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB);
                                var other = otherEntry as Collidable;
                                var otherEntity = (otherEntry as Collidable) as EntityCollidable;
                                var contactContainerList = pair.Contacts;
                                if (contactContainerList != null)
                                {
                                    bool damageEn = false;

                                    for (var j = 0; j < contactContainerList.Count; j++)
                                    {
                                        if (contactContainerList[j].Contact.Position.Y <= _rightArm.Body.Position.Y + 12.3f && contactContainerList[j].Contact.Position.Y >= _rightArm.Body.Position.Y - 12.3f)
                                        {
                                            damageEn = true;
                                        }
                                    }
                                    if (damageEn)
                                    {

                                        for (int k = 0; k < MM25DGame.Instance.Players.Count; ++k)
                                        {
                                            if (MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag != null && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(otherEntity.Entity.Tag) && MM25DGame.Instance.Players[k].Robot != this)
                                            {
                                                MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                            }
                                        }
                                    }
                                }
                            }

                            // Cubic ease-in over 750 ms. Starting from rest offsets of about ±50,
                            // the 37-unit slide leaves the centres near ±13, 26 units apart, so
                            // the 25-unit boxes end roughly 1 unit from touching.
                            s = (_elapsedTime / 750f);
                            s = s * s * s;
                            // On the finishing frame the arms are not moved again and stay where
                            // the previous frame left them. Their velocities are zeroed and the
                            // impact sound plays.
                            if (s > 1)
                            {
                                s = 1;
                                hands = WILYMACHINEHANDS.PREUPPAUSE;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;
                                startLeftX = _leftArm.Body.Position.X;

                                AudioPlayer.PlaySfx("impact_a");
                                _leftArm.Body.LinearVelocity = Vector3.Zero;
                                _rightArm.Body.LinearVelocity = Vector3.Zero;
                            }
                            else
                            {
                                float x1 = MathHelper.Lerp(0, YOfsetUp, s);
                                float x2 = MathHelper.Lerp(0, -YOfsetUp, s);

                                {
                                    // The velocity is again 50 times this frame's displacement, so
                                    // contacts see the arm moving toward the centre.
                                    float start = _rightArm.Body.Position.X;

                                    _rightArm.Body.Position = new Vector3(startRightX + x1, _rightArm.Body.Position.Y, 0);

                                    float end = _rightArm.Body.Position.X;
                                    _rightArm.Body.LinearVelocity = Vector3.UnitX * ((end - start) * 50);
                                }

                                {
                                    float start = _leftArm.Body.Position.X;

                                    _leftArm.Body.Position = new Vector3(startLeftX + x2, _leftArm.Body.Position.Y, 0);

                                    float end = _leftArm.Body.Position.X;
                                    _leftArm.Body.LinearVelocity = Vector3.UnitX * ((end - start) * 50);
                                }
                            }

                            break;
                        // Holds both arms together at the bottom for 1000 ms before they rise.
                        case WILYMACHINEHANDS.PREUPPAUSE:
                            s = (_elapsedTime / 1000f);
                            if (_elapsedTime > 1000)
                            {
                                _elapsedTime = 0;
                                hands = WILYMACHINEHANDS.GOINGUP;
                            }
                            break;
                        // Rises with the same smootherstep over 1000 ms. The finishing frame
                        // breaks out before writing positions, but smootherstep flattens near 1,
                        // so the arms are already within a tiny margin of rest height.
                        case WILYMACHINEHANDS.GOINGUP:
                            s = (_elapsedTime / 1000f);
                            s = s * s * s * (s * (6f * s - 15f) + 10f);



                            currOffset = MathHelper.Lerp(-YOffsetBroFist, 0, s);
                            if (s > 1)
                            {
                                currOffset = 0;
                                hands = WILYMACHINEHANDS.GOINGBACK;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;
                                startLeftX = _leftArm.Body.Position.X;
                                break;
                            }
                            _rightArm.Body.Position = new Vector3(_rightArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            _leftArm.Body.Position = new Vector3(_leftArm.Body.Position.X, Body.Body.Position.Y + YPosHand + currOffset, 0);
                            _leftArm.Body.LinearVelocity = Vector3.Zero;
                            _rightArm.Body.LinearVelocity = Vector3.Zero;
                            break;
                        // Slides each arm 37 units back out from its recorded X. On completion
                        // both arms snap to exactly ±50 at rest height, the state returns to IDLE,
                        // and _totalelapsedTime resets so the next IDLE frame's zero sway matches
                        // the snapped positions. The velocities set there still use the sway value
                        // computed earlier this frame.
                        case WILYMACHINEHANDS.GOINGBACK:
                            s = (_elapsedTime / 1000f);
                            s = s * s * s * (s * (6f * s - 15f) + 10f);


                            if (s > 1)
                            {
                                s = 1;
                                hands = WILYMACHINEHANDS.GOINGDOWN;
                                _state = WILYMACHINE2STATE.IDLE;
                                _totalelapsedTime = 0;
                                _elapsedTime = 0;
                                startRightX = _rightArm.Body.Position.X;
                                startLeftX = _leftArm.Body.Position.X;

                                _rightArm.Body.Position = Body.Body.Position + new Vector3(-50 - (0) * swayAmplitude, YPosHand, 0);
                                _rightArm.Body.LinearVelocity = Vector3.UnitX * sway * 5f;
                                _leftArm.Body.Position = Body.Body.Position + new Vector3(50 + (0) * swayAmplitude, YPosHand, 0);
                                _leftArm.Body.LinearVelocity = Vector3.UnitX * sway * -20f;

                            }
                            else
                            {
                                float x1 = MathHelper.Lerp(0, YOfsetUp, s);
                                float x2 = MathHelper.Lerp(0, -YOfsetUp, s);

                                {
                                    float start = _rightArm.Body.Position.X;

                                    _rightArm.Body.Position = new Vector3(startRightX - x1, _rightArm.Body.Position.Y, 0);

                                    float end = _rightArm.Body.Position.X;
                                    _rightArm.Body.LinearVelocity = Vector3.UnitX * ((end - start) * 50);
                                }

                                {
                                    float start = _leftArm.Body.Position.X;

                                    _leftArm.Body.Position = new Vector3(startLeftX - x2, _leftArm.Body.Position.Y, 0);

                                    float end = _leftArm.Body.Position.X;
                                    _leftArm.Body.LinearVelocity = Vector3.UnitX * ((end - start) * 50);
                                }
                            }
                            break;
                    }
                    break;
            }

            // End-of-phase-one sequence, timed by _elapsedTimeDeath: explosion waves at 0, 500 and
            // 1000 ms, then at 1500 ms life refills to 28 and phase two begins. The state machine
            // keeps running meanwhile, so an attack already under way finishes, but IDLE starts no
            // new one.
            if (predying)
            {
                if (firstWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a");

                    // Each branch creates three ExplosionB effects at offsets from the sprite
                    // body. Only the unmirrored non-DEPTH branch spreads them apart; the others
                    // stack all three at one point, which rises by 10 with each wave.
                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                          ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }

                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-15, 15, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(25, 17, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(2, 60, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }
                    firstWaveExplosionsDeath = false;
                }

                _elapsedTimeDeath += gameTime.ElapsedGameTime.Milliseconds;

                // Each wave fires once, guarded by its own flag and by the 500 ms and 1000 ms
                // thresholds on the sequence timer.
                if (_elapsedTimeDeath >= 500 && secondWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a");

                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                          ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }

                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(7, 12, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(23, 40, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-20, 45, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }

                    secondWaveExplosionsDeath = false;
                }

                // The third wave also switches the hull to the "IdleBothDestroyed" sequence. It
                // moves _wahwee to 55.5 above the body and 6 along −Z, and takes it out of
                // collisions with NoBroadPhase until phase two's full-health check sets Defer.
                if (_elapsedTimeDeath >= 1000 && thirdWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a");

                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                          ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }

                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 56, 0),
                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(13, 60, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(2, 70, 0),
                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }

                    thirdWaveExplosionsDeath = false;

                    Sprite.setAnimationSequence("IdleBothDestroyed", false, 0, 0, -1, true);
                    _wahwee.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                    _wahwee.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                    _wahwee.Body.Position = Body.Body.Position + new Vector3(0, 55.5f, -6);


                }

                // At 1500 ms phase two begins: life and the bar go back to 28, predying and
                // phaseone are cleared, and the hull is fully shown. The return ends this Update
                // early, so base.Update, the Kill check and MakeDamage are skipped for this one
                // frame.
                if (_elapsedTimeDeath >= 1500)
                {

                    predying = false;

                    Life = 28;
                    p._overlayEnergyDisplay.SetEnergyHealth(28);
                    _wahwee.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                    _wahwee.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                    phaseone = false;


                    _sprite.TransValue = 1;
                    firstWaveExplosionsDeath = false;
                    secondWaveExplosionsDeath = false;
                    thirdWaveExplosionsDeath = false;
                    return;
                }

            }

            // startPhaseTwo waits until the refilled bar reports full health, so phase-two shots
            // begin only after the refill.
            if (!phaseone)
            {
                if (p._overlayEnergyDisplay.FullHealth() && !startPhaseTwo)
                {
                    startPhaseTwo = true;
                }
            }


            // Final death: the arms stop and leave collisions, the timer gets a second addition
            // each frame, and the eight bursts fire on schedule. Kill does not reset _elapsedTime,
            // so the count continues from wherever the interrupted state left it, and several
            // early bursts can fire on the same frame. Because of the doubled rate, the 7000 ms
            // schedule takes about 3500 ms of game time when counted from zero.
            if (_state == WILYMACHINE2STATE.DYING)
            {

                _leftArm.Body.LinearVelocity = Vector3.Zero;
                _rightArm.Body.LinearVelocity = Vector3.Zero;

                _leftArm.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                _rightArm.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;

                // Each burst fires only once, because its flag is cleared before the effects are
                // created.
                for (int i = 0; i < explosionsDeath.Length; i++)
                {
                    if (_elapsedTime >= explosionsTimers[i] && explosionsDeath[i])
                    {
                        explosionsDeath[i] = false;
                        AudioPlayer.PlaySfx("explosion_a");

                        // Bursts differ only in their offsets, chosen by index, orientation and
                        // mirroring. In the DEPTH orientation the spread runs along Z instead of
                        // X.
                        switch (i)
                        {
                            case 0:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, -15),
                                          ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, 20),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, -20),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-13, -50, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(13, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -30, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(60, 21, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-70, 17, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 60, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            case 1:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, -10),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 20),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 10),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, -20),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 10, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(20, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -15, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-30, -10, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(40, 15, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 57, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(30, -10, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-50, 5, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(17, 33, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            // From burst 2 on, the mirrored and DEPTH branches all share one
                            // offset set. In the unmirrored non-DEPTH branch, bursts 4 to 7 repeat
                            // the offsets of bursts 0 to 3.
                            case 3:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(85, 15, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-75, -5, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 55, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }

                            case 4:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(60, 21, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-70, 17, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 60, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(-30, -10, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(40, 15, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 57, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(30, -10, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-50, 5, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(17, 33, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                            case 7:
                                {
                                    if (GetOrientation() == Orientation.DEPTH)
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }

                                    else
                                    {
                                        if (_sprite.MirrorHz)
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1),
                                           ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                        else
                                        {
                                            ExplosionEffect e = new ExplosionEffect(Sprite.Body.Position + new Vector3(85, 15, 0),
                                            ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e2 = new ExplosionEffect(Sprite.Body.Position + new Vector3(-75, -5, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                            ExplosionEffect e3 = new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 55, 0),
                                                ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }

                // Once the last burst has fired and the fade has reached 0, the hull and _wahwee
                // stop drawing and the arms are removed. On the first such frame the escape
                // capsule spawns, and once it is off screen the AIControl's destroy update runs
                // every frame.
                if (explosionsDeath[explosionsDeath.Length - 1] == false && _sprite.TransValue == 0)
                {
                    _sprite.toDraw = false;
                    _wahwee.toDraw = false;
                    if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_rightArm.Body))
                        _rightArm.Remove();
                    if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_leftArm.Body))
                        _leftArm.Remove();
                    if (_sprite.TransValue == 0)
                    {
                        _sprite.toDraw = false;
                        if (_capsule == null)
                        {
                            // A sphere of radius 3 at _wahwee's position, moved 5 units along +Z,
                            // with no collision pairs and no gravity. It stays where it spawned
                            // until capsuleTimer gives it velocity 2000 ms later.
                            _capsuleB = new Sphere(_wahwee.Body.Position, 3);
                            _capsuleB.Position = new Vector3(_capsuleB.Position.X, _capsuleB.Position.Y, _capsuleB.Position.Z + 5);
                            MM25DGame.Instance.PhysicsSystem.Add(_capsuleB);
                            _capsuleB.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                            _capsule = new SpriteObject(_capsuleB);
                            _capsule.TextureResizeFactor = 0.3f;
                            _capsule.AnimationSet = Globals.AnimationSets[_className];
                            capsuleTimer = true;
                            _capsule.setAnimationSequence("EscapePod", false, 0, 0, -1, true);
                            _capsuleB.IsAffectedByGravity = false;

                            _aicontrol.SetTimeAfterDestroyed(1f);
                        }
                        else if (!_capsule.OnScreen())
                        {
                            _aicontrol.OnDestroyUpdate(gameTime);
                        }


                    }
                }

                // Fade-out by _elapsedTime: 0.75 after 1000, 0.5 after 3000, 0.25 after 5000 and 0
                // after 7000. The capsule check above reads TransValue before this step, so the
                // capsule appears on the frame after the hull reaches 0.
                if (_elapsedTime > 7000)
                {
                    _wahwee.TransValue = 0;
                    _rightArm.TransValue = 0;
                    _leftArm.TransValue = 0;
                    _sprite.TransValue = 0;
                }
                else if (_elapsedTime > 5000)
                {
                    _wahwee.TransValue = 0.25f;
                    _rightArm.TransValue = 0.25f;
                    _leftArm.TransValue = 0.25f;
                    _sprite.TransValue = 0.25f;
                }
                else if (_elapsedTime > 3000)
                {
                    _wahwee.TransValue = 0.5f;
                    _rightArm.TransValue = 0.5f;
                    _leftArm.TransValue = 0.5f;
                    _sprite.TransValue = 0.5f;
                }
                else if (_elapsedTime > 1000)
                {
                    _sprite.TransValue = 0.75f;
                    _wahwee.TransValue = 0.75f;
                    _rightArm.TransValue = 0.75f;
                    _leftArm.TransValue = 0.75f;
                }
            }



            // The base update runs after all of this boss's own state handling for the frame.
            base.Update(gameTime);


            // Kill fires on the first frame life is at or below zero. In phase one, life stays at
            // zero through the explosion sequence, and Kill's own predying guard keeps the
            // repeated calls from doing anything.
            if (_life <= 0.0f && _state != WILYMACHINE2STATE.DYING && _state != WILYMACHINE2STATE.PREDYING)
            {
                Kill();
            }
            if (!_activated) return;

            // Contact damage through MakeDamage is turned off while predying.
            if (_state != WILYMACHINE2STATE.DYING && _state != WILYMACHINE2STATE.PREDYING)
            {
                if (!predying)
                {
                    MakeDamage();
                }
            }

        }
        /// <summary>
        /// First death, in phase one: switch to the phase-two weaknesses and start predying; later
        /// calls during predying do nothing. In phase two: pause the stage timer if one exists,
        /// enter DYING only once, switch _wahwee to its panic sequence and stop the main body.
        /// </summary>
        public override void Kill()
        {
            if (phaseone)
            {
                if (!predying)
                {
                    ChangeWeaknesses();
                    predying = true;
                }
            }
            else if (!_dying)
            {
                if (StageScreen.Instance != null && StageScreen.Instance.TimeC != null)
                {
                    StageScreen.Instance.TimeC.Pause(true);
                }
                _dying = true;
                _state = WILYMACHINE2STATE.DYING;
                _wahwee.setAnimationSequence("IdleWahweePanic", false, 0, 0, -1, true);
                _sprite.Body.LinearVelocity = Vector3.Zero;
            }
        }

        /// <summary>
        /// Removes every part along with the boss. _wahwee and the eyes are always removed; the
        /// arms are removed only if still in the physics space, since the DYING path may already
        /// have taken them out.
        /// </summary>
        public override void Remove()
        {
            _wahwee.Remove();
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_rightArm.Body))
                _rightArm.Remove();
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_leftArm.Body))
                _leftArm.Remove();
            _eyeR.Remove();
            _eyeL.Remove();
            base.Remove();
        }

        /// <summary>
        /// Returns −1 for a rejected hit and the resulting life otherwise. Hits are rejected during
        /// ARRIVING or PREDYING and while invulnerable. The multiplier comes from damageChart,
        /// defaulting to 1 for weapons not listed. A zero multiplier or zero damage returns Life
        /// without starting invulnerability; any other hit starts the 375 ms window before it is
        /// applied.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object other)
        {
            if (_state == WILYMACHINE2STATE.ARRIVING || _state == WILYMACHINE2STATE.PREDYING)
                return -1;
            if (_invSoFar > 0)
                return -1;
            float multiplier = damageChart.ContainsKey(did) ? damageChart[did] : 1;
            if (multiplier != 0 && damage != 0)
                _invSoFar = _invTime;
            else return Life;

            // An eye hit subtracts damage × multiplier from that eye as a float. At zero the eye
            // explodes, leaves collisions and is hidden; otherwise it flashes for one frame.
            // Example: QUICKBOOMERANG dealing 2 with its multiplier of 2 takes the left eye from
            // 14 to 10, and _life becomes (int)(10 + 14) = 24.
            if (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity).Equals(_eyeL.Body))
            {
                _LifeLeftEye -= damage * multiplier;
                if (_LifeLeftEye <= 0)
                {
                    _LifeLeftEye = 0;
                    _eyeL.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                    ExplosionEffect e = new ExplosionEffect(_eyeL.Body.Position + new Vector3(0, 0, 0),
                        ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                    _eyeL.AlwaysVisible = false;
                    _eyeL.Visible = false;
                    _eyeL.toDraw = false;
                }
                else _eyeL.dissapearOneFrame = true;
                // Truncation means fractional eye damage can bring _life to 0 before both pools
                // are empty; for example, 0.4 + 0.5 truncates to 0 and triggers Kill.
                _life = (int)(_LifeLeftEye + _LifeRightEye);
            }
            else if (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity).Equals(_eyeR.Body))
            {
                _LifeRightEye -= damage * multiplier;
                if (_LifeRightEye <= 0)
                {
                    _LifeRightEye = 0;
                    _eyeR.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                    ExplosionEffect e = new ExplosionEffect(_eyeR.Body.Position + new Vector3(0, 0, 0),
                        ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                    _eyeR.AlwaysVisible = false;
                    _eyeR.toDraw = false;
                    _eyeR.Visible = false;
                }
                else _eyeR.dissapearOneFrame = true;
                _life = (int)(_LifeLeftEye + _LifeRightEye);
            }
            else
            {
                // Any other tagged body: damage is rounded up after the multiplier and life is
                // clamped at 0. Example: 1 damage with SHADOWBLADE's 2 removes 2, and 0.3 with a
                // multiplier of 2 gives 0.6, rounded up to 1. This branch returns without playing
                // the hurt sound.
                if (multiplier <= 0.0f || damage < 0.0f)
                    return -1;
                int finalDamage = (int)Math.Ceiling(damage * multiplier);
                _life = MathHelper.Clamp(_life - finalDamage, 0f, _life);
                if (damage * multiplier > 0)
                    _wahwee.dissapearOneFrame = true;
                return _life;
            }
            // Only eye hits reach this sound, and they return the updated combined life.
            AudioPlayer.PlaySfx("player_hurt");
            return _life;
        }
    }
}
