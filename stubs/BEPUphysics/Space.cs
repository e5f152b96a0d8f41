// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    public interface ISpaceObject
    {
        ISpace Space { get; set; }

        object Tag { get; set; }

        void OnAdditionToSpace(ISpace newSpace);

        void OnRemovalFromSpace(ISpace oldSpace);
    }

    public interface ISpace
    {
        void Add(ISpaceObject spaceObject);

        void Remove(ISpaceObject spaceObject);

        bool RayCast(Ray ray, float maximumLength, IList<RayCastResult> outputRayCastResults);

        bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, IList<RayCastResult> outputRayCastResults);
    }

    public struct RayHit
    {
        public Vector3 Location;
        /// <summary>
        /// T is internal and there is no Normal here, unlike BEPUphysics, whose RayHit has
        /// Location, Normal and T as public fields, so callers cannot read a hit normal from this
        /// stub.
        /// </summary>
        internal float T;
    }

    public struct RayCastResult
    {
        public RayHit HitData;
        public BroadPhaseEntry HitObject;
    }

    public class ForceUpdater
    {
        public Vector3 Gravity { get; set; }
    }

    public class BoundingBoxUpdater
    {
        /// <summary>
        /// Raised every step once the bounding boxes are up to date, before the broad phase.
        /// </summary>
        public event Action Finishing;

        internal void OnFinishing()
        {
            Finishing?.Invoke();
        }
    }

    public class SpaceObjectBuffer
    {
        internal SpaceObjectBuffer(Space space)
        {
            Space = space;
        }

        /// <summary>
        /// This buffer only holds its Space. BEPUphysics's SpaceObjectBuffer also has Add and
        /// Remove to queue objects during a step, and this stub leaves that to Space.Add and
        /// Space.Remove, which buffer while _isStepping is set.
        /// </summary>
        public Space Space { get; }
    }

    /// <summary>
    /// Lock of an entity. The game runs on one thread, so it does nothing.
    /// </summary>
    public class SpinLock
    {
        /// <summary>
        /// BEPUphysics's SpinLock spins until the lock is free. Here Enter and Exit return at once,
        /// so they give no exclusion between threads.
        /// </summary>
        public void Enter()
        {
        }

        public void Exit()
        {
        }
    }

    public static class Toolbox
    {
        public const float Epsilon = 1e-7f;

        public static Vector3 GetVelocityOfPoint(Vector3 point, Entity entity)
        {
            return entity.LinearVelocity + Vector3.Cross(entity.AngularVelocity, point - entity.Position);
        }
    }

    /// <summary>
    /// The world: steps of 1/60 s with gravity, broad and narrow phase, events and a contact solver.
    /// Objects added or removed while a step runs (from event handlers) are taken in after it.
    /// </summary>
    public class Space : ISpace, IDisposable
    {
        private const float TimeStep = 1f / 60f;
        private const int MaximumStepsPerUpdate = 3;

        private readonly List<Entity> _entities = new List<Entity>();
        private readonly List<ISpaceObject> _objects = new List<ISpaceObject>();
        private readonly List<IBeforeSolverUpdateable> _beforeSolver = new List<IBeforeSolverUpdateable>();
        private readonly List<IEndOfTimeStepUpdateable> _endOfStep = new List<IEndOfTimeStepUpdateable>();
        private readonly List<SolverUpdateable> _constraints = new List<SolverUpdateable>();
        private readonly UpdateableManager _manager = new UpdateableManager();
        private readonly Dictionary<long, CollidablePairHandler> _pairs = new Dictionary<long, CollidablePairHandler>();
        private readonly List<KeyValuePair<bool, ISpaceObject>> _pending = new List<KeyValuePair<bool, ISpaceObject>>();
        private readonly List<Action> _deferred = new List<Action>();
        private readonly ForceUpdater _forceUpdater = new ForceUpdater();
        private readonly BoundingBoxUpdater _boundingBoxUpdater = new BoundingBoxUpdater();
        private readonly SpaceObjectBuffer _spaceObjectBuffer;
        private readonly Solver _solver = new Solver();
        private float _accumulatedTime;
        private bool _isStepping;
        private int _stepNumber;

        public Space()
        {
            _spaceObjectBuffer = new SpaceObjectBuffer(this);
            _forceUpdater.Gravity = new Vector3(0, -9.81f, 0);
        }

        public ReadOnlyList<Entity> Entities
        {
            get { return new ReadOnlyList<Entity>(_entities); }
        }

        public ForceUpdater ForceUpdater
        {
            get { return _forceUpdater; }
        }

        public BoundingBoxUpdater BoundingBoxUpdater
        {
            get { return _boundingBoxUpdater; }
        }

        public SpaceObjectBuffer SpaceObjectBuffer
        {
            get { return _spaceObjectBuffer; }
        }

        public void Add(ISpaceObject spaceObject)
        {
            if (IsBuffered(true, spaceObject))
            {
                return;
            }
            Entity entity = spaceObject as Entity;
            if (entity != null)
            {
                // An entity that already has a space is skipped silently here, whereas BEPUphysics
                // throws ArgumentException when an object that already belongs to a space is
                // added.
                if (entity.Space != null)
                {
                    return;
                }
                _entities.Add(entity);
            }
            else
            {
                // A second add of a non-entity object is likewise ignored, where BEPUphysics would
                // throw ArgumentException.
                if (spaceObject.Space != null || _objects.Contains(spaceObject))
                {
                    return;
                }
                _objects.Add(spaceObject);
                AddToLists(spaceObject);
            }
            spaceObject.Space = this;
            spaceObject.OnAdditionToSpace(this);
        }

        public void Remove(ISpaceObject spaceObject)
        {
            if (IsBuffered(false, spaceObject))
            {
                return;
            }
            Entity entity = spaceObject as Entity;
            if (entity != null)
            {
                // Removing an entity that belongs to another space or to none returns quietly,
                // unlike BEPUphysics, which throws ArgumentException when the object does not
                // belong to this space.
                if (entity.Space != this)
                {
                    return;
                }
                _entities.Remove(entity);
                RemovePairsOf(entity.CollisionInformation);
            }
            else if (_objects.Remove(spaceObject))
            {
                _beforeSolver.Remove(spaceObject as IBeforeSolverUpdateable);
                _endOfStep.Remove(spaceObject as IEndOfTimeStepUpdateable);
                _constraints.Remove(spaceObject as SolverUpdateable);
                ISpaceUpdateable updateable = spaceObject as ISpaceUpdateable;
                if (updateable != null && updateable.Managers != null)
                {
                    updateable.Managers.Remove(_manager);
                }
            }
            else
            {
                // An unknown non-entity object is also ignored instead of throwing.
                return;
            }
            spaceObject.Space = null;
            spaceObject.OnRemovalFromSpace(this);
        }

        /// <summary>
        /// Advances the simulation by dt in fixed steps of 1/60 s, at most three a call.
        /// </summary>
        public void Update(float dt)
        {
            _accumulatedTime += dt;
            int steps = 0;
            // A small tolerance lets a frame of 16.6666 ms (TimeSpan ticks) count as one step.
            while (_accumulatedTime >= TimeStep - 1e-4f && steps < MaximumStepsPerUpdate)
            {
                Step(TimeStep);
                _accumulatedTime -= TimeStep;
                steps++;
            }
            if (steps == MaximumStepsPerUpdate)
            {
                _accumulatedTime = Math.Min(_accumulatedTime, 0);
            }
        }

        public bool RayCast(Ray ray, float maximumLength, IList<RayCastResult> outputRayCastResults)
        {
            return RayCast(ray, maximumLength, null, outputRayCastResults);
        }

        /// <summary>
        /// Adds every entry the ray hits within maximumLength (in units of the direction's length),
        /// nearest first. Collision rules are ignored; the filter decides.
        /// </summary>
        public bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, IList<RayCastResult> outputRayCastResults)
        {
            List<RayCastResult> hits = new List<RayCastResult>();
            // Only entities are tested. BEPUphysics's ray cast also goes through static
            // broad-phase entries such as static meshes and terrain, while non-entity objects
            // added here are never hit.
            foreach (Entity entity in _entities)
            {
                EntityCollidable collidable = entity.CollisionInformation;
                float t;
                if ((filter == null || filter(collidable)) && RayTester.Test(ray, maximumLength, entity, out t))
                {
                    RayHit hit = new RayHit { Location = ray.Position + ray.Direction * t, T = t };
                    hits.Add(new RayCastResult { HitData = hit, HitObject = collidable });
                }
            }
            hits.Sort((x, y) => x.HitData.T.CompareTo(y.HitData.T));
            foreach (RayCastResult hit in hits)
            {
                outputRayCastResults.Add(hit);
            }
            return hits.Count > 0;
        }

        public void Dispose()
        {
            _pending.Clear();
            _deferred.Clear();
            foreach (CollidablePairHandler pair in _pairs.Values)
            {
                pair.A.PairList.Clear();
                pair.B.PairList.Clear();
            }
            _pairs.Clear();
            foreach (Entity entity in _entities)
            {
                entity.Space = null;
            }
            foreach (ISpaceObject spaceObject in _objects)
            {
                spaceObject.Space = null;
            }
            _entities.Clear();
            _objects.Clear();
            _beforeSolver.Clear();
            _endOfStep.Clear();
            _constraints.Clear();
        }

        /// <summary>
        /// Queues an event for the end of the current (or next) step.
        /// </summary>
        internal void Defer(Action action)
        {
            _deferred.Add(action);
        }

        /// <summary>
        /// During a step, additions and removals wait until the step has ended. Null is ignored.
        /// </summary>
        private bool IsBuffered(bool add, ISpaceObject spaceObject)
        {
            if (spaceObject == null)
            {
                return true;
            }
            if (_isStepping)
            {
                _pending.Add(new KeyValuePair<bool, ISpaceObject>(add, spaceObject));
            }
            return _isStepping;
        }

        private void AddToLists(ISpaceObject spaceObject)
        {
            if (spaceObject is IBeforeSolverUpdateable)
            {
                _beforeSolver.Add((IBeforeSolverUpdateable)spaceObject);
            }
            if (spaceObject is IEndOfTimeStepUpdateable)
            {
                _endOfStep.Add((IEndOfTimeStepUpdateable)spaceObject);
            }
            if (spaceObject is SolverUpdateable)
            {
                _constraints.Add((SolverUpdateable)spaceObject);
            }
            ISpaceUpdateable updateable = spaceObject as ISpaceUpdateable;
            if (updateable != null && updateable.Managers != null)
            {
                updateable.Managers.Add(_manager);
            }
        }

        private void Step(float dt)
        {
            _isStepping = true;
            try
            {
                ApplyGravity(dt);
                UpdateBoundingBoxes(dt);
                UpdateBroadPhase();
                UpdateNarrowPhase(dt);
                foreach (IBeforeSolverUpdateable updateable in _beforeSolver.ToArray())
                {
                    if (updateable.IsUpdating)
                    {
                        updateable.Update(dt);
                    }
                }
                _solver.Solve(_pairs.Values, _constraints, this, dt);
                _solver.Integrate(_entities, _constraints, dt);
                Action[] deferred = _deferred.ToArray();
                _deferred.Clear();
                foreach (Action action in deferred)
                {
                    action();
                }
                foreach (IEndOfTimeStepUpdateable updateable in _endOfStep.ToArray())
                {
                    if (updateable.IsUpdating)
                    {
                        updateable.Update(dt);
                    }
                }
            }
            finally
            {
                _isStepping = false;
                FlushPending();
            }
        }

        private void FlushPending()
        {
            while (_pending.Count > 0)
            {
                KeyValuePair<bool, ISpaceObject> next = _pending[0];
                _pending.RemoveAt(0);
                if (next.Key)
                {
                    Add(next.Value);
                }
                else
                {
                    Remove(next.Value);
                }
            }
        }

        private void ApplyGravity(float dt)
        {
            foreach (Entity entity in _entities)
            {
                if (entity.IsDynamic && entity.IsAffectedByGravity)
                {
                    entity.LinearVelocity += _forceUpdater.Gravity * dt;
                }
            }
        }

        private void UpdateBoundingBoxes(float dt)
        {
            foreach (Entity entity in _entities)
            {
                EntityCollidable collidable = entity.CollisionInformation;
                collidable.UpdateBoundingBox(entity.Position, entity.Orientation);
                if (entity.IsDynamic && entity.PositionUpdateMode == PositionUpdating.PositionUpdateMode.Continuous)
                {
                    // Swept boxes find what a fast body will reach during this step.
                    BoundingBox box = collidable.BoundingBox;
                    Vector3 sweep = entity.LinearVelocity * dt;
                    collidable.BoundingBox = new BoundingBox(box.Min + Vector3.Min(sweep, Vector3.Zero), box.Max + Vector3.Max(sweep, Vector3.Zero));
                }
            }
            _boundingBoxUpdater.OnFinishing();
        }

        /// <summary>
        /// Sweep and prune along X; pairs whose boxes no longer overlap, or whose entries' rule
        /// became NoNarrowPhasePair or more, are removed.
        /// </summary>
        private void UpdateBroadPhase()
        {
            _stepNumber++;
            // Only entities take part, so unlike BEPUphysics, where static meshes and terrain are
            // broad-phase entries, non-entity objects added to this Space get no collision pairs.
            EntityCollidable[] sorted = new EntityCollidable[_entities.Count];
            float[] keys = new float[sorted.Length];
            for (int i = 0; i < sorted.Length; i++)
            {
                sorted[i] = _entities[i].CollisionInformation;
                keys[i] = sorted[i].BoundingBox.Min.X;
            }
            Array.Sort(keys, sorted);
            for (int i = 0; i < sorted.Length; i++)
            {
                EntityCollidable a = sorted[i];
                BoundingBox boxA = a.BoundingBox;
                for (int j = i + 1; j < sorted.Length && keys[j] <= boxA.Max.X; j++)
                {
                    EntityCollidable b = sorted[j];
                    BoundingBox boxB = b.BoundingBox;
                    if (boxB.Min.Y > boxA.Max.Y || boxB.Max.Y < boxA.Min.Y || boxB.Min.Z > boxA.Max.Z || boxB.Max.Z < boxA.Min.Z)
                    {
                        continue;
                    }
                    CollisionRule rule = CollisionRules.Resolve(a, b);
                    if (rule >= CollisionRule.NoNarrowPhasePair)
                    {
                        continue;
                    }
                    long key = PairKey(a, b);
                    CollidablePairHandler pair;
                    if (!_pairs.TryGetValue(key, out pair))
                    {
                        pair = CreatePair(key, a, b, rule);
                    }
                    pair.LastSeenStep = _stepNumber;
                }
            }
            List<long> stale = new List<long>();
            foreach (KeyValuePair<long, CollidablePairHandler> entry in _pairs)
            {
                if (entry.Value.LastSeenStep != _stepNumber)
                {
                    stale.Add(entry.Key);
                }
            }
            foreach (long key in stale)
            {
                RemovePair(key);
            }
        }

        private void UpdateNarrowPhase(float dt)
        {
            CollidablePairHandler[] pairs = new CollidablePairHandler[_pairs.Count];
            _pairs.Values.CopyTo(pairs, 0);
            foreach (CollidablePairHandler pair in pairs)
            {
                if (pair.OwnerSpace == this && pair.CollisionRule < CollisionRule.NoNarrowPhaseUpdate && !pair.IsUnchanged)
                {
                    pair.UpdateCollision(dt);
                }
            }
        }

        private static long PairKey(EntityCollidable a, EntityCollidable b)
        {
            long low = Math.Min(a.Id, b.Id);
            long high = Math.Max(a.Id, b.Id);
            return (high << 32) | low;
        }

        private CollidablePairHandler CreatePair(long key, EntityCollidable a, EntityCollidable b, CollisionRule rule)
        {
            if (a.Id > b.Id)
            {
                EntityCollidable swap = a;
                a = b;
                b = swap;
            }
            CollidablePairHandler pair = new CollidablePairHandler(this, a, b, rule);
            _pairs.Add(key, pair);
            a.PairList.Add(pair);
            b.PairList.Add(pair);
            pair.OnCreated();
            return pair;
        }

        private void RemovePair(long key)
        {
            CollidablePairHandler pair = _pairs[key];
            _pairs.Remove(key);
            pair.A.PairList.Remove(pair);
            pair.B.PairList.Remove(pair);
            pair.RemoveContacts();
            pair.OwnerSpace = null;
        }

        private void RemovePairsOf(EntityCollidable collidable)
        {
            foreach (CollidablePairHandler pair in collidable.PairList.ToArray())
            {
                RemovePair(PairKey(pair.A, pair.B));
            }
        }
    }
}
