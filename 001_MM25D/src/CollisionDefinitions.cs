/*
 * Sets up the collision filtering for the BEPUphysics engine: a fixed set of shared CollisionGroup
 * objects, plus a table that tells the engine how each listed pair of groups may interact. A body
 * takes part by being given one of the static groups. Init then fills the library's global
 * CollisionRules.CollisionGroupRules table, one pair at a time, through addCollitionRule. Init has
 * to run once, before bodies that use these groups start colliding, because the engine reads this
 * table when it decides how two bodies interact. Pairs that are never listed get no group rule, so
 * their behaviour comes from the library's other rule sources and its default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    /// <summary>
    /// A static holder with no state of its own apart from the group objects; its only effect is on
    /// the library's global rule table.
    /// </summary>
    public static class CollisionDefinitions
    {
        #region Colisions Groups

        /// <summary>
        /// Each field is its own CollisionGroup instance, so groups are told apart by object
        /// identity and not by name. The static initializer creates them the first time the nested
        /// class is touched, which Init does, and they keep the same instances for the rest of the
        /// process. Instances of the class itself carry nothing.
        /// </summary>
        public class CollisionGroups
        {
            public CollisionGroups()
            { }

            public static CollisionGroup LavaBlock = new CollisionGroup();
            public static CollisionGroup LavaFluid = new CollisionGroup();
            public static CollisionGroup PushableBlock = new CollisionGroup();
            public static CollisionGroup PushableBlockGhost = new CollisionGroup();
            public static CollisionGroup PushableBlockStop = new CollisionGroup();
            public static CollisionGroup ElevatorStop = new CollisionGroup();
            public static CollisionGroup LavaDrop = new CollisionGroup();
            public static CollisionGroup TPlayer = new CollisionGroup();
            public static CollisionGroup Player = new CollisionGroup();
            public static CollisionGroup Raft = new CollisionGroup();
            public static CollisionGroup Pit = new CollisionGroup();
            public static CollisionGroup Water = new CollisionGroup();
            public static CollisionGroup Gravity = new CollisionGroup();
            public static CollisionGroup RaftStatic = new CollisionGroup();
            public static CollisionGroup Springers = new CollisionGroup();
            public static CollisionGroup NCEnemies = new CollisionGroup();
            public static CollisionGroup CEnemies = new CollisionGroup();
            public static CollisionGroup Weapons = new CollisionGroup();
            public static CollisionGroup DisposedWeapons = new CollisionGroup();
            public static CollisionGroup EWeapons = new CollisionGroup();
            public static CollisionGroup EDWeapons = new CollisionGroup();
            public static CollisionGroup Triggers = new CollisionGroup();
            public static CollisionGroup Buttons = new CollisionGroup();
            public static CollisionGroup DButtons = new CollisionGroup();
            public static CollisionGroup StageBlock = new CollisionGroup();
            public static CollisionGroup StageBlockNoWeapons = new CollisionGroup();
            public static CollisionGroup StageBlockEnemies = new CollisionGroup();
            public static CollisionGroup QuickSandP1 = new CollisionGroup();
            public static CollisionGroup QuickSandP2 = new CollisionGroup();
            public static CollisionGroup QuickSandEnemies = new CollisionGroup();
            public static CollisionGroup Bubble = new CollisionGroup();
            public static CollisionGroup NABSEnemies = new CollisionGroup();
            public static CollisionGroup InvincibleEnemies = new CollisionGroup();
            public static CollisionGroup Ladder = new CollisionGroup();
            public static CollisionGroup PowerUp = new CollisionGroup();
            public static CollisionGroup Door = new CollisionGroup();
            public static CollisionGroup EnemyExplosion = new CollisionGroup();
            public static CollisionGroup StageHazard = new CollisionGroup();
            public static CollisionGroup ProtoShield = new CollisionGroup();
        }

        /// <summary>
        /// Wraps the two groups in a CollisionGroupPair key and stores the rule under that key in
        /// the library's shared dictionary. Add is used rather than the indexer, so a key that is
        /// already present throws ArgumentException instead of replacing the old rule. This makes a
        /// second call to Init fail at startup rather than quietly leave the table unchanged.
        /// </summary>
        private static void addCollitionRule(CollisionGroup a, CollisionGroup b, CollisionRule c)
        {
            CollisionGroupPair cgp = new CollisionGroupPair(a, b);
            CollisionRules.CollisionGroupRules.Add(cgp, c);
        }

        /// <summary>
        /// Registers every group pair rule in one pass. From least to most restrictive, the rule
        /// values mean: Normal lets the solver push bodies apart; NoSolver still builds contacts,
        /// so collision events fire, but the bodies pass through each other; NoNarrowPhaseUpdate
        /// keeps a pair but computes no contacts; NoNarrowPhasePair reports only the broad-phase
        /// overlap; NoBroadPhase drops the pair entirely. Each call writes its own key, so the
        /// order of calls does not change the result.
        /// </summary>
        public static void Init()
        {
            // ProtoShield fully blocks EWeapons and EDWeapons (Normal). It makes contacts with
            // NCEnemies and NABSEnemies without pushing them (NoSolver). Player, Bubble, Weapons,
            // CEnemies and InvincibleEnemies are invisible to it, so it neither blocks nor reports
            // them.
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.EWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.EDWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.NCEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.NABSEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.Player, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.Bubble, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.ProtoShield, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);

            // PushableBlock and Bubble skip each other before the broad phase, so neither one sees
            // the other.
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.Bubble, CollisionRule.NoBroadPhase);

            // StageHazard is solid for Player: the solver pushes them apart. It is not an overlap
            // that only raises events.
            addCollitionRule(CollisionGroups.StageHazard, CollisionGroups.Player, CollisionRule.Normal);

            // QuickSandEnemies is ignored by Player but is solid for NCEnemies and Weapons. The
            // same shape can therefore hold back enemies and shots while the player walks through
            // it.
            addCollitionRule(CollisionGroups.QuickSandEnemies, CollisionGroups.Player, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.QuickSandEnemies, CollisionGroups.NCEnemies, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.QuickSandEnemies, CollisionGroups.Weapons, CollisionRule.Normal);

            // EnemyExplosion is dropped against terrain of each of the StageBlock kinds, against
            // Door, Weapons and PushableBlock, and against NCEnemies, so the explosion never
            // collides with any of these.
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.StageBlock, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.StageBlockNoWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.StageBlockNoWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.StageBlockEnemies, CollisionRule.NoBroadPhase);
            // Raft and RaftStatic make contacts but are never pushed apart by the solver, so a
            // raft can overlap its static counterpart while events still fire.
            addCollitionRule(CollisionGroups.Raft, CollisionGroups.RaftStatic, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.Door, CollisionRule.NoBroadPhase); 
            // Player is the only group in this run that keeps contacts with EnemyExplosion.
            // NoSolver gives collision events without a push, while every other pair here is
            // dropped before the broad phase.
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.Player, CollisionRule.NoSolver); 
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.Weapons, CollisionRule.NoBroadPhase); 
            addCollitionRule(CollisionGroups.EnemyExplosion, CollisionGroups.PushableBlock, CollisionRule.NoBroadPhase); 

            // PowerUp and Weapons ignore the Water and Gravity groups entirely, so these volumes
            // have no effect on them through contacts.
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Water, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Bubble, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Water, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Gravity, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Gravity, CollisionRule.NoBroadPhase);

            // A Weapons body makes contacts with a PushableBlock, but the solver does not shove
            // the block. The hit can be detected without moving the block.
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.Weapons, CollisionRule.NoSolver);

            // PushableBlockGhost is invisible to both PushableBlock and Player. Enemy weapon
            // groups (EWeapons, EDWeapons) also pass straight through pushable blocks.
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.PushableBlockGhost, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.PushableBlockGhost, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);

            // PushableBlock and PowerUp never interact, so a block does not carry or stop a
            // power-up.
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.PowerUp, CollisionRule.NoBroadPhase);

            // PushableBlockStop treats each group differently: Player passes untouched, CEnemies
            // get contacts without a push, NCEnemies are ignored, and Springers are physically
            // stopped (Normal).
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.Player, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.CEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.Springers, CollisionRule.Normal);

            // Water and Bubble only make contacts with NABSEnemies. Bubble against Water stops at
            // the broad-phase overlap, so there is no narrow-phase pair and no contact.
            addCollitionRule(CollisionGroups.Water, CollisionGroups.NABSEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.NABSEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            // Bubble makes contacts with StageBlock but is not pushed back by it. It skips Ladder
            // and every enemy group except NABSEnemies.
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.StageBlock, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.Ladder, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.Springers, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Bubble, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);

            // StageHazard ignores NABSEnemies entirely. Gravity only makes contacts with them,
            // without any push.
            addCollitionRule(CollisionGroups.StageHazard, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Gravity, CollisionGroups.NABSEnemies, CollisionRule.NoSolver);

            // PushableBlockStop makes contacts with NABSEnemies without blocking them, while
            // PushableBlock ignores NABSEnemies completely.
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.NABSEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.PushableBlock, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // InvincibleEnemies touching PushableBlockStop get contacts only, and Weapons pass
            // through it unseen.
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.InvincibleEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.PushableBlockStop, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);

            // Ladder, NCEnemies, Springers and InvincibleEnemies all make contacts with Player
            // without the solver pushing either side. Touching them can be detected while the
            // player moves freely through them.
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.InvincibleEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.Player, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Player, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Player, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.Player, CollisionRule.NoSolver);

            // LavaFluid is invisible to Player, NCEnemies and NABSEnemies.
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.Player, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // LavaDrop skips LavaBlock, LavaFluid and other LavaDrop bodies. The LavaDrop–LavaDrop
            // entry uses the same group on both sides, which stops members of that group from
            // colliding with each other. PowerUp also ignores LavaFluid.
            addCollitionRule(CollisionGroups.LavaDrop, CollisionGroups.LavaBlock, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaDrop, CollisionGroups.LavaFluid, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.LavaFluid, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaDrop, CollisionGroups.LavaDrop, CollisionRule.NoBroadPhase);

            // Player gets contacts with PowerUp but is not pushed by it. Weapons ignore PowerUp
            // entirely.
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Player, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);

            // Same-group rule: PowerUp bodies never collide with one another.
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.PowerUp, CollisionRule.NoBroadPhase);

            // PowerUp skips enemy weapons and every enemy group listed here. CEnemies also skip
            // EWeapons and EDWeapons, so enemy shots pass through them.
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Springers, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);

            // Buttons and DButtons ignore all three of CEnemies, NCEnemies and NABSEnemies, so
            // enemies never touch them.
            addCollitionRule(CollisionGroups.Buttons, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Buttons, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Buttons, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            addCollitionRule(CollisionGroups.DButtons, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.DButtons, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.DButtons, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);

            // Together with the run above, this leaves PowerUp with no contact at all against any
            // enemy group named in the file.
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.CEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.Springers, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Ladder, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);

            // Player weapons never collide with each other. CEnemies, by contrast, are fully solid
            // against Player.
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.Player, CollisionRule.Normal);

            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.Weapons, CollisionRule.NoSolver);

            addCollitionRule(CollisionGroups.NABSEnemies, CollisionGroups.Weapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Weapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Weapons, CollisionRule.NoSolver);

            // Player makes contacts without push with Weapons and with both enemy weapon groups.
            // NCEnemies against enemy weapons stop at broad-phase overlap, so they get no
            // contacts.
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Player, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.EWeapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.EDWeapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.EWeapons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.EDWeapons, CollisionRule.NoNarrowPhasePair);

            // Triggers, Water and Gravity stop at broad-phase overlap for NCEnemies, Springers and
            // CEnemies. The overlap is found, but no narrow-phase pair is made, so these volumes
            // create no contacts with those groups.
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Triggers, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Gravity, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.EWeapons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.EDWeapons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Triggers, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Gravity, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.Triggers, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.CEnemies, CollisionGroups.Gravity, CollisionRule.NoNarrowPhasePair);

            addCollitionRule(CollisionGroups.Player, CollisionGroups.Triggers, CollisionRule.NoBroadPhase); 
            addCollitionRule(CollisionGroups.Player, CollisionGroups.Water, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.Gravity, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.Water, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.Gravity, CollisionRule.NoBroadPhase);

            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.Triggers, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.Gravity, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.StageBlock, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.StageBlockNoWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.TPlayer, CollisionGroups.Door, CollisionRule.Normal);

            // Enemy weapon groups never collide with themselves or each other, and they pass
            // through NABSEnemies.
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EDWeapons, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EDWeapons, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // Pit is ignored by Raft, PowerUp, Springers and StageBlock. NCEnemies are the one
            // group listed here that make contacts with it.
            addCollitionRule(CollisionGroups.Raft, CollisionGroups.Pit, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.PowerUp, CollisionGroups.Pit, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.Pit, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Pit, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.StageBlock, CollisionGroups.Pit, CollisionRule.NoBroadPhase);

            // Raft is solid against both kinds of stage block.
            addCollitionRule(CollisionGroups.Raft, CollisionGroups.StageBlock, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.Raft, CollisionGroups.StageBlockNoWeapons, CollisionRule.Normal);

            // LavaBlock bodies skip one another. Both lava groups ignore every weapon group, so
            // shots pass through lava.
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.LavaBlock, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.Weapons, CollisionRule.NoBroadPhase);

            // Triggers, Water, Gravity, Buttons and DButtons overlap each other only at the broad
            // phase, so volumes and buttons build no narrow-phase pairs among themselves.
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.Triggers, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.Water, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.Gravity, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.DButtons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Water, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Water, CollisionGroups.DButtons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Gravity, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Gravity, CollisionGroups.DButtons, CollisionRule.NoNarrowPhasePair);
            // Weapons reach Buttons only as an overlap. DisposedWeapons overlap the button groups
            // too, but are dropped entirely against Door, themselves, EWeapons, Player, Weapons
            // and every enemy group named here.
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.DButtons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.Door, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.DisposedWeapons, CollisionGroups.Player, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.NABSEnemies, CollisionGroups.DisposedWeapons, CollisionRule.NoBroadPhase);
            // Enemy weapon groups overlap Buttons but ignore DButtons entirely. EWeapons ignore
            // InvincibleEnemies, while EDWeapons still get the overlap with them.
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.DButtons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EDWeapons, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.EDWeapons, CollisionGroups.DButtons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EDWeapons, CollisionGroups.InvincibleEnemies, CollisionRule.NoNarrowPhasePair);
            // Same-group rule for Buttons: overlap only. Triggers, by contrast, ignore NABSEnemies
            // entirely.
            addCollitionRule(CollisionGroups.Buttons, CollisionGroups.Buttons, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Triggers, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // StageBlock makes contacts with EWeapons without blocking them but ignores EDWeapons.
            // StageBlockNoWeapons ignores both. All three stage block groups ignore NABSEnemies.
            addCollitionRule(CollisionGroups.StageBlock, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase); 
            addCollitionRule(CollisionGroups.StageBlock, CollisionGroups.EWeapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.StageBlock, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.StageBlockNoWeapons, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.StageBlockNoWeapons, CollisionGroups.EWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.StageBlockNoWeapons, CollisionGroups.EDWeapons, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.StageBlockEnemies, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // InvincibleEnemies never collide with NABSEnemies or with each other.
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);

            // Door ignores NABSEnemies.
            addCollitionRule(CollisionGroups.Door, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // This is the only pair given NoNarrowPhaseUpdate: Player and NABSEnemies keep a
            // narrow-phase pair, but its contacts are not computed. The enemy groups below,
            // including each with itself, stop at the broad-phase overlap.
            addCollitionRule(CollisionGroups.Player, CollisionGroups.NABSEnemies, CollisionRule.NoNarrowPhaseUpdate);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.NABSEnemies, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.NABSEnemies, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.NABSEnemies, CollisionGroups.NABSEnemies, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.NCEnemies, CollisionGroups.NCEnemies, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.NCEnemies, CollisionRule.NoNarrowPhasePair);
            addCollitionRule(CollisionGroups.Springers, CollisionGroups.Springers, CollisionRule.NoNarrowPhasePair);
            // LavaBlock ignores NABSEnemies.
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.NABSEnemies, CollisionRule.NoBroadPhase);

            // Player gets contacts with Bubble but is not pushed by it. Both Weapons and EWeapons
            // ignore Bubble.
            addCollitionRule(CollisionGroups.Player, CollisionGroups.Bubble, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Bubble, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.EWeapons, CollisionGroups.Bubble, CollisionRule.NoBroadPhase);
            // These Normal entries make Player solid against StageBlock, StageBlockNoWeapons and
            // Door. They also make the two stage block groups solid against each other.
            // StageBlockEnemies is invisible to Player.
            addCollitionRule(CollisionGroups.Player, CollisionGroups.StageBlock, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.StageBlockNoWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.StageBlock, CollisionGroups.StageBlockNoWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.StageBlockEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Player, CollisionGroups.Door, CollisionRule.Normal);

            // LavaBlock ignores InvincibleEnemies but is solid for NCEnemies and Springers.
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.NCEnemies, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.Springers, CollisionRule.Normal);

            // Weapons make contacts with InvincibleEnemies without push. LavaFluid and NCEnemies
            // ignore InvincibleEnemies.
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.InvincibleEnemies, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.InvincibleEnemies, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.InvincibleEnemies, CollisionGroups.NCEnemies, CollisionRule.NoBroadPhase);

            // LavaBlock is solid for Raft. NABSEnemies and Weapons ignore the raft.
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.Raft, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.NABSEnemies, CollisionGroups.Raft, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.Raft, CollisionRule.NoBroadPhase);

            // Weapons make contacts without push with EWeapons but are solid against EDWeapons.
            // Both lava groups ignore PushableBlock, which ends the rule set.
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.EWeapons, CollisionRule.NoSolver);
            addCollitionRule(CollisionGroups.Weapons, CollisionGroups.EDWeapons, CollisionRule.Normal);
            addCollitionRule(CollisionGroups.LavaBlock, CollisionGroups.PushableBlock, CollisionRule.NoBroadPhase);
            addCollitionRule(CollisionGroups.LavaFluid, CollisionGroups.PushableBlock, CollisionRule.NoBroadPhase);
        }
        #endregion
    }
}
