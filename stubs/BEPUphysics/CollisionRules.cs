// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries;

namespace BEPUphysics.CollisionRuleManagement
{
    /// <summary>
    /// How two entries interact; a larger value means less interaction.
    /// </summary>
    public enum CollisionRule
    {
        Defer = 0,
        Normal = 1,
        NoSolver = 2,
        NoNarrowPhaseUpdate = 3,
        NoNarrowPhasePair = 4,
        NoNarrowPhasePairCreation = NoNarrowPhasePair,
        NoBroadPhase = 5
    }

    /// <summary>
    /// A group of entries; group pairs carry rules. Compared by reference.
    /// </summary>
    public class CollisionGroup
    {
    }

    /// <summary>
    /// An unordered pair of groups.
    /// </summary>
    public struct CollisionGroupPair : IEquatable<CollisionGroupPair>
    {
        private readonly CollisionGroup _a;
        private readonly CollisionGroup _b;

        public CollisionGroupPair(CollisionGroup a, CollisionGroup b)
        {
            _a = a;
            _b = b;
        }

        public bool Equals(CollisionGroupPair other)
        {
            return (_a == other._a && _b == other._b) || (_a == other._b && _b == other._a);
        }

        public override bool Equals(object obj)
        {
            return obj is CollisionGroupPair && Equals((CollisionGroupPair)obj);
        }

        public override int GetHashCode()
        {
            return (_a == null ? 0 : _a.GetHashCode()) ^ (_b == null ? 0 : _b.GetHashCode());
        }
    }

    /// <summary>
    /// The rules of one entry: its group, its personal rule and its rules for specific other entries.
    /// </summary>
    public class CollisionRules
    {
        internal static readonly CollisionGroup DefaultDynamicGroup = new CollisionGroup();
        internal static readonly CollisionGroup DefaultKinematicGroup = new CollisionGroup();
        private static readonly Dictionary<CollisionGroupPair, CollisionRule> _groupRules = CreateGroupRules();

        private readonly Dictionary<CollisionRules, CollisionRule> _specific = new Dictionary<CollisionRules, CollisionRule>();

        public static Dictionary<CollisionGroupPair, CollisionRule> CollisionGroupRules
        {
            get { return _groupRules; }
        }

        public CollisionGroup Group { get; set; }

        public CollisionRule Personal { get; set; }

        public Dictionary<CollisionRules, CollisionRule> Specific
        {
            get { return _specific; }
        }

        private static Dictionary<CollisionGroupPair, CollisionRule> CreateGroupRules()
        {
            Dictionary<CollisionGroupPair, CollisionRule> rules = new Dictionary<CollisionGroupPair, CollisionRule>();
            rules.Add(new CollisionGroupPair(DefaultKinematicGroup, DefaultKinematicGroup), CollisionRule.NoBroadPhase);
            return rules;
        }

        /// <summary>
        /// The rule between two entries: specific, then personal, then group, then Normal.
        /// </summary>
        internal static CollisionRule Resolve(BroadPhaseEntry a, BroadPhaseEntry b)
        {
            return Resolve(a.CollisionRules, b.CollisionRules);
        }

        internal static CollisionRule Resolve(CollisionRules ra, CollisionRules rb)
        {
            CollisionRule rule;
            CollisionRule specificA = ra._specific.Count > 0 && ra._specific.TryGetValue(rb, out rule) ? rule : CollisionRule.Defer;
            CollisionRule specificB = rb._specific.Count > 0 && rb._specific.TryGetValue(ra, out rule) ? rule : CollisionRule.Defer;
            CollisionRule result = Max(specificA, specificB);
            if (result == CollisionRule.Defer)
            {
                result = Max(ra.Personal, rb.Personal);
            }
            if (result == CollisionRule.Defer && ra.Group != null && rb.Group != null)
            {
                _groupRules.TryGetValue(new CollisionGroupPair(ra.Group, rb.Group), out result);
            }
            // The fallback is fixed at Normal in this stub, whereas BEPUphysics v1 falls back to
            // its settable CollisionRules.DefaultCollisionRule, which starts as Normal.
            return result == CollisionRule.Defer ? CollisionRule.Normal : result;
        }

        private static CollisionRule Max(CollisionRule a, CollisionRule b)
        {
            return a > b ? a : b;
        }
    }
}
