// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System.Collections.Generic;
using BEPUphysics.Collidables.Events;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;

namespace BEPUphysics.BroadPhaseEntries
{
    /// <summary>
    /// Anything the broad phase knows: rules, an axis-aligned bounding box and a tag.
    /// </summary>
    public abstract class BroadPhaseEntry
    {
        private readonly CollisionRules _collisionRules = new CollisionRules();

        public CollisionRules CollisionRules
        {
            get { return _collisionRules; }
        }

        public BoundingBox BoundingBox { get; set; }

        public object Tag { get; set; }
    }
}

namespace BEPUphysics.Collidables
{
    using BEPUphysics.BroadPhaseEntries;

    /// <summary>
    /// A broad-phase entry that takes part in narrow-phase pairs.
    /// </summary>
    public abstract class Collidable : BroadPhaseEntry
    {
        internal readonly List<CollidablePairHandler> PairList = new List<CollidablePairHandler>();

        public ReadOnlyList<CollidablePairHandler> Pairs
        {
            get { return new ReadOnlyList<CollidablePairHandler>(PairList); }
        }
    }

    /// <summary>
    /// Static geometry group. The game only type-tests against it; nothing builds one.
    /// </summary>
    public class StaticGroup : Collidable
    {
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    /// <summary>
    /// The collidable of an entity, with its contact events.
    /// </summary>
    public abstract class EntityCollidable : Collidable
    {
        private static int _nextId;
        private readonly ContactEventManager<EntityCollidable> _events;
        private RigidTransform _worldTransform = new RigidTransform(Vector3.Zero);

        protected EntityCollidable()
        {
            Id = ++_nextId;
            _events = new ContactEventManager<EntityCollidable>(this);
        }

        public Entity Entity { get; internal set; }

        /// <summary>
        /// Creation number; orders the two sides of a pair.
        /// </summary>
        internal int Id { get; }

        public ContactEventManager<EntityCollidable> Events
        {
            get { return _events; }
        }

        public RigidTransform WorldTransform
        {
            get { return Entity == null ? _worldTransform : new RigidTransform { Position = Entity.Position, Orientation = Entity.Orientation }; }
            set
            {
                _worldTransform = value;
                UpdateBoundingBox(value.Position, value.Orientation);
            }
        }

        internal abstract ConvexShape ConvexShapeBase { get; }

        /// <summary>
        /// Recomputes the bounding box at the given pose.
        /// </summary>
        public void UpdateWorldTransform(ref Vector3 position, ref Quaternion orientation)
        {
            _worldTransform.Position = position;
            _worldTransform.Orientation = orientation;
            UpdateBoundingBox(position, orientation);
        }

        internal void UpdateBoundingBox(Vector3 position, Quaternion orientation)
        {
            Vector3 half = ConvexShapeBase.HalfExtentsIn(Matrix.CreateFromQuaternion(orientation));
            BoundingBox = new BoundingBox(position - half, position + half);
        }
    }

    /// <summary>
    /// A collidable made of one convex shape.
    /// </summary>
    public abstract class ConvexCollidable : EntityCollidable
    {
    }

    /// <summary>
    /// A collidable made of one convex shape of type T.
    /// </summary>
    public class ConvexCollidable<T> : ConvexCollidable where T : ConvexShape
    {
        private readonly T _shape;

        public ConvexCollidable(T shape)
        {
            _shape = shape;
        }

        public T Shape
        {
            get { return _shape; }
        }

        internal override ConvexShape ConvexShapeBase
        {
            get { return _shape; }
        }
    }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    /// <summary>
    /// A convex shape centred on its owner's position, described by its support function.
    /// </summary>
    public abstract class ConvexShape
    {
        public float CollisionMargin { get; set; }

        /// <summary>
        /// The farthest point of the shape along direction d, in the shape's local frame.
        /// </summary>
        internal abstract Vector3 LocalSupport(Vector3 d);

        /// <summary>
        /// Half extents of the world-space bounding box for the given rotation.
        /// </summary>
        internal Vector3 HalfExtentsIn(Matrix rotation)
        {
            Matrix inverse = Matrix.Transpose(rotation);
            return new Vector3(
                Vector3.Dot(Vector3.Transform(LocalSupport(Vector3.TransformNormal(Vector3.UnitX, inverse)), rotation), Vector3.UnitX),
                Vector3.Dot(Vector3.Transform(LocalSupport(Vector3.TransformNormal(Vector3.UnitY, inverse)), rotation), Vector3.UnitY),
                Vector3.Dot(Vector3.Transform(LocalSupport(Vector3.TransformNormal(Vector3.UnitZ, inverse)), rotation), Vector3.UnitZ));
        }
    }

    public class BoxShape : ConvexShape
    {
        public BoxShape(float width, float height, float length)
        {
            Width = width;
            Height = height;
            Length = length;
        }

        internal float Width { get; set; }

        internal float Height { get; set; }

        internal float Length { get; set; }

        internal Vector3 HalfExtents
        {
            get { return new Vector3(Width, Height, Length) * 0.5f; }
        }

        internal override Vector3 LocalSupport(Vector3 d)
        {
            Vector3 h = HalfExtents;
            return new Vector3(d.X < 0 ? -h.X : h.X, d.Y < 0 ? -h.Y : h.Y, d.Z < 0 ? -h.Z : h.Z);
        }
    }

    public class SphereShape : ConvexShape
    {
        public SphereShape(float radius)
        {
            Radius = radius;
        }

        internal float Radius { get; set; }

        internal override Vector3 LocalSupport(Vector3 d)
        {
            float length = d.Length();
            return length > 1e-12f ? d * (Radius / length) : new Vector3(0, Radius, 0);
        }
    }

    /// <summary>
    /// Cylinder along the local Y axis.
    /// </summary>
    public class CylinderShape : ConvexShape
    {
        public CylinderShape(float height, float radius)
        {
            Height = height;
            Radius = radius;
        }

        internal float Height { get; set; }

        public float Radius { get; set; }

        internal override Vector3 LocalSupport(Vector3 d)
        {
            float radial = (float)System.Math.Sqrt(d.X * d.X + d.Z * d.Z);
            Vector3 result = new Vector3(0, d.Y < 0 ? -Height * 0.5f : Height * 0.5f, 0);
            if (radial > 1e-12f)
            {
                result.X = d.X * Radius / radial;
                result.Z = d.Z * Radius / radial;
            }
            return result;
        }
    }
}
