// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Materials
{
    /// <summary>
    /// Material of a pair; the default means no friction and no bounce.
    /// </summary>
    public class InteractionProperties
    {
        internal float KineticFriction = 0;
    }
}

namespace BEPUphysics.CollisionTests
{
    /// <summary>
    /// One contact point. Normal points from the pair's A side to its B side.
    /// </summary>
    public class Contact
    {
        public Vector3 Position;
        public Vector3 Normal;
        public float PenetrationDepth;

        /// <summary>
        /// Distance still between the shapes of a contact found within the margin (depth 0).
        /// </summary>
        internal float Gap;

        /// <summary>
        /// The normal as the narrow phase found it, before any handler edited Normal.
        /// </summary>
        internal Vector3 FoundNormal;
    }

    public struct ContactData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public float PenetrationDepth;
    }
}

namespace BEPUphysics.BroadPhaseSystems
{
    /// <summary>
    /// The two entries of a pair, in a fixed order.
    /// </summary>
    public struct BroadPhaseOverlap
    {
        internal BroadPhaseOverlap(BroadPhaseEntry a, BroadPhaseEntry b)
        {
            EntryA = a;
            EntryB = b;
        }

        public BroadPhaseEntry EntryA { get; }

        public BroadPhaseEntry EntryB { get; }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    public abstract class NarrowPhasePair
    {
        internal NarrowPhasePair(BroadPhaseEntry a, BroadPhaseEntry b)
        {
            BroadPhaseOverlap = new BroadPhaseOverlap(a, b);
        }

        public BroadPhaseOverlap BroadPhaseOverlap { get; }

        /// <summary>
        /// The pair's own rule, computed when it is created; a value written here sticks.
        /// </summary>
        public CollisionRule CollisionRule { get; set; }
    }

    public struct ContactInformation
    {
        public Contact Contact;
    }

    /// <summary>
    /// The contacts of a pair.
    /// </summary>
    public class ContactCollection : IEnumerable<ContactInformation>
    {
        internal readonly List<Contact> List = new List<Contact>();

        public int Count
        {
            get { return List.Count; }
        }

        public ContactInformation this[int index]
        {
            get { return new ContactInformation { Contact = List[index] }; }
        }

        public IEnumerator<ContactInformation> GetEnumerator()
        {
            for (int i = 0; i < List.Count; i++)
            {
                yield return new ContactInformation { Contact = List[i] };
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A narrow-phase pair of two entity collidables, with its contacts and events.
    /// </summary>
    public class CollidablePairHandler : NarrowPhasePair
    {
        private const float DefaultFriction = 0.3f;
        private readonly ContactCollection _contacts = new ContactCollection();
        private readonly Vector3[] _positions = new Vector3[2];
        private readonly EntityCollidable _a;
        private readonly EntityCollidable _b;
        private int _versionA = -1;
        private int _versionB = -1;

        internal CollidablePairHandler(Space space, EntityCollidable a, EntityCollidable b, CollisionRule rule)
            : base(a, b)
        {
            OwnerSpace = space;
            _a = a;
            _b = b;
            CollisionRule = rule;
            Friction = DefaultFriction;
        }

        public ContactCollection Contacts
        {
            get { return _contacts; }
        }

        public Collidable CollidableA
        {
            get { return _a; }
        }

        public Collidable CollidableB
        {
            get { return _b; }
        }

        public Entity EntityA
        {
            get { return _a.Entity; }
        }

        public Entity EntityB
        {
            get { return _b.Entity; }
        }

        internal Space OwnerSpace { get; set; }

        /// <summary>
        /// The last step in which the broad phase still saw this pair.
        /// </summary>
        internal int LastSeenStep { get; set; }

        internal float Friction { get; private set; }

        internal EntityCollidable A
        {
            get { return _a; }
        }

        internal EntityCollidable B
        {
            get { return _b; }
        }

        public void UpdateMaterialProperties(InteractionProperties properties)
        {
            Friction = properties.KineticFriction;
        }

        /// <summary>
        /// Removes every contact; the collision-ended event follows after the step.
        /// </summary>
        public void ClearContacts()
        {
            RemoveContacts();
            _versionA = -1;
        }

        /// <summary>
        /// Runs the narrow phase for this pair now.
        /// </summary>
        public void UpdateCollision(float dt)
        {
            Vector3 normal;
            float depth;
            int count = ContactGenerator.Test(_a, _b, _positions, out normal, out depth);
            _versionA = _a.Entity.PoseVersion;
            _versionB = _b.Entity.PoseVersion;
            List<Contact> contacts = _contacts.List;
            bool initial = contacts.Count == 0;
            if (count == 0)
            {
                RemoveContacts();
            }
            else if (!initial && Vector3.Dot(contacts[0].FoundNormal, normal) <= 0.8f)
            {
                // The bodies now touch on another side: these are new contacts.
                contacts.Clear();
            }
            if (contacts.Count > count)
            {
                contacts.RemoveRange(count, contacts.Count - count);
            }
            for (int i = 0; i < count; i++)
            {
                if (i < contacts.Count)
                {
                    Fill(contacts[i], normal, depth, _positions[i]);
                }
                else
                {
                    Contact contact = new Contact();
                    Fill(contact, normal, depth, _positions[i]);
                    contacts.Add(contact);
                    OnContactAdded(contact);
                }
            }
            if (initial && count > 0)
            {
                RaiseBoth(PairEvent.DetectingInitialCollision);
                Defer(() => RaiseBoth(PairEvent.InitialCollisionDetected));
            }
            if (contacts.Count > 0)
            {
                RaiseBoth(PairEvent.PairTouching);
            }
            if (_a.Events.HasTouchingHandlers || _b.Events.HasTouchingHandlers)
            {
                Defer(() => RaiseBoth(PairEvent.PairUpdated));
            }
        }

        /// <summary>
        /// A new contact: creating-contact handlers run now and may edit it; contact-created
        /// handlers run after the step with a copy.
        /// </summary>
        private void OnContactAdded(Contact contact)
        {
            _a.Events.OnCreatingContact(_b, this, contact);
            _b.Events.OnCreatingContact(_a, this, contact);
            ContactData data = new ContactData { Position = contact.Position, Normal = contact.Normal, PenetrationDepth = contact.PenetrationDepth };
            Defer(delegate
            {
                _a.Events.OnContactCreated(_b, this, data);
                _b.Events.OnContactCreated(_a, this, data);
            });
        }

        private static void Fill(Contact contact, Vector3 normal, float depth, Vector3 position)
        {
            contact.Position = position;
            contact.Normal = normal;
            contact.FoundNormal = normal;
            contact.PenetrationDepth = Math.Max(depth, 0);
            contact.Gap = Math.Max(-depth, 0);
        }

        /// <summary>
        /// Whether the narrow phase can be skipped: neither body moved since the last update and
        /// nobody listens to per-step events. Only pairs of two kinematic bodies (stage blocks) are skipped.
        /// </summary>
        internal bool IsUnchanged
        {
            get
            {
                return !_a.Entity.IsDynamic && !_b.Entity.IsDynamic
                    && _versionA == _a.Entity.PoseVersion && _versionB == _b.Entity.PoseVersion
                    && !_a.Events.HasTouchingHandlers && !_b.Events.HasTouchingHandlers;
            }
        }

        internal void OnCreated()
        {
            RaiseBoth(PairEvent.CreatingPair);
            Defer(() => RaiseBoth(PairEvent.PairCreated));
        }

        internal void RemoveContacts()
        {
            if (_contacts.Count > 0)
            {
                _contacts.List.Clear();
                Defer(() => RaiseBoth(PairEvent.CollisionEnded));
            }
        }

        private void RaiseBoth(PairEvent kind)
        {
            _a.Events.Raise(kind, _b, this);
            _b.Events.Raise(kind, _a, this);
        }

        private void Defer(System.Action action)
        {
            if (OwnerSpace != null)
            {
                OwnerSpace.Defer(action);
            }
        }
    }
}
