// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace BEPUphysics.Collidables.Events
{
    public delegate void ContactCreatedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair, ContactData contact);

    public delegate void CreatingContactEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair, Contact contact);

    public delegate void DetectingInitialCollisionEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public delegate void PairTouchingEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public delegate void CollisionEndedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public delegate void CreatingPairEventHandler<T>(T sender, BroadPhaseEntry other, NarrowPhasePair pair);

    public delegate void PairCreatedEventHandler<T>(T sender, BroadPhaseEntry other, NarrowPhasePair pair);

    public delegate void PairUpdatedEventHandler<T>(T sender, BroadPhaseEntry other, NarrowPhasePair pair);

    internal enum PairEvent
    {
        DetectingInitialCollision,
        InitialCollisionDetected,
        PairTouching,
        CollisionEnded,
        CreatingPair,
        PairCreated,
        PairUpdated
    }

    /// <summary>
    /// Contact events of one collidable. "…ing" events run at once during the step; the others
    /// are queued by the space and run after the step.
    /// </summary>
    public class ContactEventManager<T> where T : Collidable
    {
        private readonly T _owner;

        internal ContactEventManager(T owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The stub has only these nine events. The BEPUphysics v1 managers also offer events such
        /// as ContactRemoved, CollisionEnding and PairRemoved, which cannot be subscribed to here.
        /// </summary>
        public event ContactCreatedEventHandler<T> ContactCreated;

        public event CreatingContactEventHandler<T> CreatingContact;

        public event DetectingInitialCollisionEventHandler<T> DetectingInitialCollision;

        public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;

        public event PairTouchingEventHandler<T> PairTouching;

        public event CollisionEndedEventHandler<T> CollisionEnded;

        public event CreatingPairEventHandler<T> CreatingPair;

        public event PairCreatedEventHandler<T> PairCreated;

        public event PairUpdatedEventHandler<T> PairUpdated;

        internal bool HasTouchingHandlers
        {
            get { return PairTouching != null || PairUpdated != null; }
        }

        internal void OnContactCreated(Collidable other, CollidablePairHandler pair, ContactData contact)
        {
            ContactCreated?.Invoke(_owner, other, pair, contact);
        }

        internal void OnCreatingContact(Collidable other, CollidablePairHandler pair, Contact contact)
        {
            CreatingContact?.Invoke(_owner, other, pair, contact);
        }

        internal void Raise(PairEvent kind, Collidable other, CollidablePairHandler pair)
        {
            switch (kind)
            {
                case PairEvent.DetectingInitialCollision: DetectingInitialCollision?.Invoke(_owner, other, pair); break;
                case PairEvent.InitialCollisionDetected: InitialCollisionDetected?.Invoke(_owner, other, pair); break;
                case PairEvent.PairTouching: PairTouching?.Invoke(_owner, other, pair); break;
                case PairEvent.CollisionEnded: CollisionEnded?.Invoke(_owner, other, pair); break;
                case PairEvent.CreatingPair: CreatingPair?.Invoke(_owner, other, pair); break;
                case PairEvent.PairCreated: PairCreated?.Invoke(_owner, other, pair); break;
                case PairEvent.PairUpdated: PairUpdated?.Invoke(_owner, other, pair); break;
            }
        }
    }
}
