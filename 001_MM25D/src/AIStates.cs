/*
 * Declares the shared vocabulary the game's components exchange: state-machine enums for players,
 * enemies and bosses, contracts for objects that can be activated, controlled, damaged or spawned,
 * and value structs that carry BEPUphysics contact and support results. Several enums give extra
 * names to an existing value, so those names compare equal and a switch can hold only one case per
 * value. The structs are value types, so assigning one copies all of its fields, while the
 * Collidable and Entity fields inside still refer to the same physics objects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics;

namespace MM25D 
{
    /// <summary>
    /// Values in these state enums mean something only inside the enum that declares them;
    /// BattontonState, TabanState and TaketentoState, or HoverState and DHoverState, share member
    /// names but are separate types that need a cast to convert.
    /// </summary>
    public enum AIStates
    { Idle, Attack, Slide, RunToPoint }

    public enum AIStatesSparkMan
    { Idle, Attack1, Attack2, Jump }

    public enum BOState
    { MOVINGINTOPLACE, IDLE, IDLELASER, LOOKING, PREROTATING, ROTATING, ENDROTATING, POSTROTATING }

    public enum BattontonState
    { IDLE, CHASING, GOINGUP }

    /// <summary>
    /// Pressed_Down, Down and PressedZero all equal JustPressed (0), so comparing an input against
    /// any of them matches JustPressed.
    /// </summary>
    public enum ButtonStatePlus
    { JustPressed, Pressed, JustReleased, Released, Pressed_Down = JustPressed, Down = JustPressed, PressedZero = JustPressed }

    public enum DHoverState
    {
        IDLE, SINKING, RISING, WALKING
    }

    //Phases of the battle with Wily Castle Devil
    public enum DevilPhase
    {
        APPEARING, //When he comes up, right after going down
        PRESHOOTING, //When he puts up his head, right before shooting
        SHOOTING, //When he's shooting
        POSTSHOOTING, //When he puts his head down, slowly disappearing because he's going down
        BETWEENPROJECTILES, //When he's down and hidding between shooting
        STEAMSX, //When he's shooting the steam in the X axis
        STEAMSZ, //When he's shooting the steam in the Z axis
        AFTERSTEAMS //When he's hidding right after shooting the steam
    }

    public enum DevilPos
    { RIGHTX, RIGHTZ, LEFTX, LEFTZ, UP, LEFTRIGHT }

    public enum DevilState
    { DRAININGWATER, TELEPORTING, APPEARINGRIGHT,  APPEARINGLEFT, MOVELEFT, MOVERIGHT, STEAMS, APPEARINGTOP, SHOOTING,IDLE, DESTROYING }

    public enum DragonState
    {
        TELEPORTING, APPEARINGRIGHT, APPEARINGLEFT, MOVINGBOTTOM, APPEARINGTOP, SHOOTING, IDLE, NONVISIBLE, CHASING, //normal levelss
        FINALFIGHTCOMINGRIGHT, FINALFIGHTCOMINGLEFT, FINALFIGHTSHOOTING, FINALFIGHTRAMMING, FINALFIGHTGOINGUP, FINALFIGHTGOINGDOWN, DESTROYED //final fight
    }

    public enum EnemyStates
    { Hurt, Stun, Idle, TipToe, PreWalk, Walk, KeepAttacking, Jump, Sliding,Teleport,TeleportL,Ladder, TornadoPlatform, TeleportOutStart, TeleportOut, Nothing, PreTeleport, Curl, LookUp, TeleportTeleporter, ExitTeleportTeleporter, Dash }

    public enum ExpandDirection
    {
        Left,
        Right
    }

    public enum GameType
    {
        NORMAL, VERSUS, SCENARIO, BASIC = NORMAL, STAGE = NORMAL
    }

    public enum HoverState
    {
        IDLE, SINKING, RISING, WALKING
    }

    /// <summary>
    /// UniqueName is the key an activatable object is found by; the activate and deactivate calls
    /// receive the object that triggered them as sender.
    /// </summary>
    public interface IActivatable
    {
        string UniqueName { get; }
        void DoActivate(object sender);
        void DoDeactivate(object sender);
    }
    public interface ICharacterTag
    {
        long InstanceId { get; }
    }

    /// <summary>
    /// Control builds the PlayerInput for one Player on each GameTime step, and Remove detaches the
    /// controller.
    /// </summary>
    public interface IControl
    {
        PlayerInput Control(GameTime gt, Player p);
        void Remove();
    }

    /// <summary>
    /// ControlInput takes one frame's PlayerInput and answers with a bool; SolveInput then gets the
    /// same kind of input on the next frame.
    /// </summary>
    public interface IControllable
    {

        bool ControlInput(PlayerInput input);
        //Called after Controller Input (next frame)
        void SolveInput(PlayerInput input);

    }

    /// <summary>
    /// Life can be both read and written, so damage can be applied through DoDamage with a damageID
    /// and an amount, or by setting Life directly.
    /// </summary>
    public interface IDamageable
    {
        float Life
        {
            set;
            get;
        }
        void DoDamage(damageID did, float Damage);
    }
    public interface ISpawnable
    {
        //Called just after constructor has been called... everything is initialized but has not been added to the game yet
        void Init(MM25DContentLibBase.SpawnableParametersBase parameters);
        //Returns true if this object is no longer in the game
        bool IsRemoved();
    }
    //All movement made with multipliers. Avoid radical changes and let the compensation handle the transition
    public enum MovementMode
    {
        Traction, Sliding, Floating
    }

    public enum MummiraState
    {
        NONE, APPEARING, IDLE, SHOOTING, IDLEPOSTSHOOTING, DISAPPEARING
    }

    //It's a boss fight, who cares about codestyle
    public enum NeoMetallState
    { IDLE, RISING, SHOOTING, RUNNING, UNRISING }

    public enum OctoneState
    {
        IDLE, IDLESTAND, SHOOTING
    }

    public enum OnScreenAlign
    {
        TopLeft, TopRight, TopMiddle, Left = TopLeft
    }

    /// <summary>
    /// Only two distinct values exist, HORIZONTAL (0) and DEPTH (1); every other name here is 0, so
    /// it tests equal to HORIZONTAL, and converting 0 to a string yields just one of these names.
    /// </summary>
    public enum Orientation
    {
        HORIZONTAL,
        DEPTH,
        // Other names the code uses for the horizontal orientation.
        LATERAL = HORIZONTAL, LEFT = HORIZONTAL, WIDTH = HORIZONTAL, FLAT1 = HORIZONTAL, VERTICAL = HORIZONTAL,
        X = HORIZONTAL, CONTROLLED = HORIZONTAL, PLANE = HORIZONTAL, PROFILE = HORIZONTAL, LEFTRIGHT = HORIZONTAL,
        NB = HORIZONTAL, NATURAL = HORIZONTAL, NORMAL = HORIZONTAL
    }


    /// <summary>
    /// Holds one contact that does not support the character: the BEPU contact data, the collidable
    /// it touched and that collidable's entity.
    /// </summary>
    public struct OtherContact
    {
        public BEPUphysics.CollisionTests.ContactData Contact;
        public BEPUphysics.Collidables.Collidable Collidable;
        public BEPUphysics.Entities.Entity Entity;
    }
    //Returns if the AI phase is done, and what it used (so we know what delay to implement)
    public enum PMAIState
    { DOUBLEJUMP, JUMP,SHOOTINGJUMP, SHOOT, WAIT, WAITAFTERJUMP, DONE }

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly, unlike the public
    /// enums around it.
    /// </summary>
    enum PositionState
    {
        Accepted,
        Rejected,
        TooDeep,
        Obstructed,
        HeadObstructed,
        NoHit,
    }

    /// <summary>
    /// Nothing is 0, so a default or uninitialized PowerUpType means no drop.
    /// </summary>
    public enum PowerUpType
    {
        Nothing,
        LifeEnergySmall,
        LifeEnergyMedium,
        LifeEnergyBig,
        WeaponEnergySmall,
        WeaponEnergyMedium,
        WeaponEnergyBig,
        ExtraLife,
        EnergyTank,
        WeaponTank,
        WeaponPowerUp,
        PointsPowerUp,
        Special1,
        Special2,
        Special3,
        Special4,
        Special5,
        Special6
    }

    /// <summary>
    /// IDLE shares value 0 with CURL, so an idle Punk tests as curled.
    /// </summary>
    enum PunkState
    {
        CURL,
        BOUNCE,
        ROLL,
        ATTACK,
        UNCURL,
        IDLE = CURL
    }

    //Returns if the AI phase is done, and what it used (so we know what delay to implement)
    public enum QMAIState
    { HOP, JUMP, HORIZONTALJUMP, DASH, DONE }
    public enum SasoreenuState
    { RISE, WALK, DIG }

    public enum SparkState
    { IDLE, JUMPING, SHOOTING1, SHOOTING2, SHOOTING3 }

    public enum SphinxState
    { RISE, IDLE, SHOOT, SHOOTSPECIAL }

    public enum SplashState
    { TELEPORTING, IDLE, SINGING, MOVINGWITHTRIDENT, SHOOTING, LANDING }

    public enum Stance
    {
        Standing,
        Crouching
    }

    public enum State
    {
        IDLE, BLINK, WANTSTOSHOOT, SHOOTING
    }

    public enum StateAITimeMan
    {
        SWITCHSIDES, CHANGETIMEFLOW, JUMPANDSHOOT, SHOOTANDJUMP, SLOWJUMPSHOOT, SLOWSHOOTJUMP
    }

    public enum StateAITornadoMan
    {
        IDLE, HOVER, DIVE, SHOOT
    }

    /// <summary>
    /// A supporting contact: Support is the collidable standing under the character and HasTraction
    /// records whether it gives grip, which the Traction movement mode depends on.
    /// </summary>
    public struct SupportContact
    {
        public BEPUphysics.CollisionTests.ContactData Contact;
        public BEPUphysics.Collidables.Collidable Support;
        public bool HasTraction;
        public BEPUphysics.Entities.Entity Entity;
    }

    /// <summary>
    /// Sums up the support a character stands on, with contact point, surface normal, penetration
    /// Depth, traction flag and the supporting collidable and entity; WaterPlatform reads
    /// SupportObject from it to tell whether ProtoMan is standing on a platform.
    /// </summary>
    public struct SupportData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public bool HasTraction;
        public float Depth;
        public BEPUphysics.Collidables.Collidable SupportObject;
        public BEPUphysics.Entities.Entity Entity;
    }

    /// <summary>
    /// Support found by a ray cast instead of a contact: the BEPU RayHit together with the
    /// collidable hit and whether it gives traction.
    /// </summary>
    public struct SupportRayData
    {
        public BEPUphysics.RayHit HitData;
        public BEPUphysics.Collidables.Collidable HitObject;
        public bool HasTraction;
    }

    public enum TabanState
    { IDLE, CHASING, GOINGUP }

    public enum TaketentoState
    { STRAIGHT, CHASING, GOINGUP }

    public enum USE
    { DEATH, ENDOFLEVEL, ENDOFLEVELREMATCH, VSENDPOINTS, VSENDLIVES }
    /// <summary>
    /// Every field is an int and a new VSOptions starts with all of them at 0, so each setting has
    /// to be filled in explicitly.
    /// </summary>
    public struct VSOptions
    {
        public int GameMode;
        public int StartingWeapons;
        public int TimeLimit;
        public int PowerUps;
        public int LivesLimit;
        public int PointsLimit;
        public int playerpush;
    }

    public enum WILYMACHINESTATE
    { ARRIVING, PHASE1PATTERN1, PHASE1PATTERN2, PHASE2PATTERN1, PHASE2PATTERN2, PHASE1POSTPROJECTILE, PHASE2POSTPROJECTILE, PREDYING, DYING }

    public enum WahweeState
    {
        BEG,
        EYEBROW,
        IDLE,
        JUMP,
        RUN,
        RUNSCARED,
        TINKER,
        LADDER,
        UP,
        COMINGUP
    }

    /// <summary>
    /// Each weapon has its own bit, so flags combine with | and are tested with &amp;; for example
    /// ShadowBlade | TimeSlow = 0x01 | 0x04 = 0x05. AllWeaponsAvailable (0xFF) is all eight weapon
    /// bits set together.
    /// </summary>
    [Flags]
    public enum WeaponModifierFlags : int
    {
        None = 0x0,
        ShadowBlade = 0x01,
        SearchSnake = 0x02,
        TimeSlow = 0x04,
        PharaohShot = 0x08,
        StarCrash = 0x10,
        QuickBoomerang = 0x20,
        TornadoBlow = 0x40,
        LaserTrident = 0x80,
        AllWeaponsAvailable = 0xFF,
    }
    public enum WilyCapsuleState
    {
        START, FADINGIN, FADINGOUT, SHOOTDOWN, SHOOTSPIRAL, SHOOTSHOTS, DYING
    }

    /// <summary>
    /// No values are given, so each ID's number is its position in the list starting at 0; adding a
    /// name at the end keeps every earlier number unchanged.
    /// </summary>
    public enum damageID
    {
        ACID,
        ASTEROID,
        BALLADE,
        BALLONBOO,
        BATTONTON,
        BBITTER,
        BEAK,
        BIGSNAKEY,
        BIGOCTOPUS,
        BLUEDEVIL,
        BOND,
        BOUNDER,
        DACHONE,
        ELECN,
        ENKER,
        GABYOALL,
        GLUE,
        HAEHAEY,
        HAMMER,
        HIRARIAN427,
        HOVER,
        JETBOMB,
        LADDERPRESS,
        LEAFSHIELD,
        QUICKBOOMERANG,
        LASERTRIDENT,
        M422A,
        MECHADRAGON,
        METALLSWIM,
        PHARAOHSHOT,
        PHARAOHSHOTS,
        PHARAOHSHOTM,
        PHARAOHSHOTL,
        ENKERSHOT,
        ENKERSHOTS,
        ENKERSHOTM,
        ENKERSHOTL,
        POWERMUSCLER,
        PUNK,
        ROLLINGCUTTER,
        SEAMINE,
        SHADOWBLADE,
        SHADOWMAN,
        SHADOWMANSLIDING,
        SHIELDATTACKER,
        SPARKMANPROJ3,
        STARCRASH,
        STEAM,
        TABAN,
        TELLY,
        TIMEMAN,
        TORNADOSHOT,
        MEGABUSTER,
        PROTOBUSTER,
        BOLTONANDNUTTON,
        BOMBFLIER,
        BUBUKAN,
        DADA,
        FIRESNAKEY,
        GIREE,
        HAMMERJOE,
        HOLOGRAM,
        JAMACY,
        JUNKBLOCK,
        MECHAKERO,
        METALL,
        MUMMIRA,
        NEWSHOTMAN,
        NOMBRELLAN,
        OCTONE,
        OKOSUTOBON,
        PARASYU,
        PETERCHY,
        PETITSNAKEY,
        PHARAOHMAN,
        PICKETMANBULL,
        PIPI,
        POTTON,
        PUKAPELLY,
        QUICKMAN,
        SAKRETS,
        SASOREENU,
        SCWORMSPAWNER,
        SCWORM,
        SEARCHSNAKE,
        SHOTMAN,
        SNAKEMAN,
        SNIPERARMOR,
        SNIPERJOE,
        SNIPERJOEGREEN,
        SPACEMETALL,
        SPARKMAN,
        SPHINX,
        SPLASHFISH,
        SPLASHWOMAN,
        SPLASHWOMANTRIDENT,
        SPRINGER,
        STARMAN,
        TAKETENTO,
        TATEPAKKAN,
        TIMEBUSTER,
        TONDEALL,
        TORNADOMAN,
        TROPISH,
        YAMBOW,
        WALKINGBOMB,
        NEOMETALL,
        LAVA,
        SPIKES,
        EXPLOSION,
        WALLBLASTER,
        WILYMACHINE,
        WILYCAPSULE,
        KILL,
        DEBRIS,
        STUN
    }

    public enum phases
    {
        FIRSTCHASING,
        FIRSTWAIT,
        FIRSTSHOOTING,
        SECONDCHASING,
        SECONDWAIT,
        THIRDCHASING,
        SECONDSHOOTING,
        FOURTHCHASING,
        THIRDWAIT,
        FIFTHCHASING,
        THIRDSHOOTING,
        SIXTHCHASING,
        FOURTHWAIT,
        COMINGFROMRIGHT,
        COMINGFROMLEFT,
        LASTCHASE,
        FINALFIGHT,
    }
    /// <summary>
    /// The values run in X/Y pairs, X1=0 and Y1=1 up to X3=4 and Y3=5, with NONE=6 following the
    /// last pair.
    /// </summary>
    enum projectile3Status
    {
        X1 = 0,
        Y1 = 1,
        X2 = 2,
        Y2 = 3,
        X3 = 4,
        Y3 = 5,
        NONE = 6
    };
}
