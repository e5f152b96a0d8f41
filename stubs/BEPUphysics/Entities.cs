// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.MathExtensions;
using BEPUphysics.PositionUpdating;
using Microsoft.Xna.Framework;

namespace BEPUphysics.PositionUpdating
{
    public enum PositionUpdateMode
    {
        Discrete,
        Passive,
        Continuous
    }
}

namespace BEPUphysics.Entities
{
    /// <summary>
    /// A body: kinematic (moved only by code and its velocity) or dynamic (gravity and contacts).
    /// Bodies never rotate by themselves; orientation changes only through the setters.
    /// </summary>
    public class Entity : ISpaceObject
    {
        private readonly EntityCollidable _collisionInformation;
        private readonly EntityActivity _activityInformation = new EntityActivity();
        private readonly SpinLock _locker = new SpinLock();
        private Vector3 _position;
        private Quaternion _orientation = Quaternion.Identity;
        private float _mass;
        private bool _isDynamic;

        internal Entity(EntityCollidable collisionInformation, Vector3 position, float mass)
        {
            _collisionInformation = collisionInformation;
            _collisionInformation.Entity = this;
            _position = position;
            IsAffectedByGravity = true;
            // Both tensors stay identity here whatever the shape and mass, whereas BEPUphysics v1
            // derives a dynamic body's inertia tensor from its shape's volume distribution scaled
            // by its mass.
            LocalInertiaTensor = Matrix3X3.Identity;
            LocalInertiaTensorInverse = Matrix3X3.Identity;
            if (mass > 0)
            {
                BecomeDynamic(mass);
            }
            else
            {
                BecomeKinematic();
            }
            PoseChanged();
        }

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                PoseChanged();
            }
        }

        public Quaternion Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = Quaternion.Normalize(value);
                PoseChanged();
            }
        }

        /// <summary>
        /// The orientation as a matrix. A zero matrix (set by some enemies) counts as identity.
        /// </summary>
        public Matrix3X3 OrientationMatrix
        {
            get { return Matrix3X3.FromMatrix(Matrix.CreateFromQuaternion(_orientation)); }
            set { Orientation = value.IsZero ? Quaternion.Identity : Quaternion.CreateFromRotationMatrix(value.ToMatrix()); }
        }

        /// <summary>
        /// Rotation and translation; a scale in the matrix is ignored.
        /// </summary>
        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(_orientation) * Matrix.CreateTranslation(_position); }
            set
            {
                Vector3 scale;
                Quaternion rotation;
                Vector3 translation;
                if (value.Decompose(out scale, out rotation, out translation))
                {
                    _orientation = Quaternion.Normalize(rotation);
                }
                _position = translation;
                PoseChanged();
            }
        }

        public Vector3 LinearVelocity { get; set; }

        public Vector3 AngularVelocity { get; set; }

        public Vector3 LinearMomentum
        {
            get { return LinearVelocity * (_isDynamic ? _mass : 0); }
            set { LinearVelocity = _isDynamic ? value / _mass : Vector3.Zero; }
        }

        public float LinearDamping { get; set; }

        public bool IsAffectedByGravity { get; set; }

        public bool IgnoreShapeChanges { get; set; }

        /// <summary>
        /// Setting this does not update LocalInertiaTensorInverse in this stub, unlike BEPUphysics
        /// v1, which inverts the new tensor into it.
        /// </summary>
        public Matrix3X3 LocalInertiaTensor { get; set; }

        public Matrix3X3 LocalInertiaTensorInverse { get; set; }

        public PositionUpdateMode PositionUpdateMode { get; set; }

        public bool IsDynamic
        {
            get { return _isDynamic; }
        }

        public float Mass
        {
            get { return _isDynamic ? _mass : 0; }
            set
            {
                // A value of zero or less is ignored here, and a positive value does not make a
                // kinematic body dynamic. In BEPUphysics v1 a non-positive mass makes the body
                // kinematic, and a positive mass makes a kinematic body dynamic.
                if (value > 0)
                {
                    _mass = value;
                }
            }
        }

        internal float InverseMass
        {
            get { return _isDynamic ? 1 / _mass : 0; }
        }

        public object Tag { get; set; }

        public EntityCollidable CollisionInformation
        {
            get { return _collisionInformation; }
        }

        public Space Space { get; internal set; }

        ISpace ISpaceObject.Space
        {
            get { return Space; }
            set { Space = value as Space; }
        }

        public EntityActivity ActivityInformation
        {
            get { return _activityInformation; }
        }

        public SpinLock Locker
        {
            get { return _locker; }
        }

        /// <summary>
        /// Counts pose changes, so that pairs of two unmoved bodies can skip their narrow phase.
        /// </summary>
        internal int PoseVersion { get; private set; }

        internal ConvexShape Shape
        {
            get { return _collisionInformation.ConvexShapeBase; }
        }

        public void BecomeDynamic(float mass)
        {
            // A mass of zero or less becomes 1 in this stub, whereas BEPUphysics v1 throws an
            // InvalidOperationException for a dynamic body with a non-positive mass.
            _mass = mass > 0 ? mass : 1;
            _isDynamic = true;
            CollisionRules rules = _collisionInformation.CollisionRules;
            if (rules.Group == null || rules.Group == CollisionRules.DefaultKinematicGroup)
            {
                rules.Group = CollisionRules.DefaultDynamicGroup;
            }
        }

        public void BecomeDynamic(float mass, Matrix3X3 localInertiaTensor)
        {
            BecomeDynamic(mass);
            LocalInertiaTensor = localInertiaTensor;
        }

        public void BecomeKinematic()
        {
            _isDynamic = false;
            CollisionRules rules = _collisionInformation.CollisionRules;
            if (rules.Group == null || rules.Group == CollisionRules.DefaultDynamicGroup)
            {
                rules.Group = CollisionRules.DefaultKinematicGroup;
            }
        }

        void ISpaceObject.OnAdditionToSpace(ISpace newSpace)
        {
        }

        void ISpaceObject.OnRemovalFromSpace(ISpace oldSpace)
        {
        }

        internal void PoseChanged()
        {
            PoseVersion++;
            _collisionInformation.UpdateBoundingBox(_position, _orientation);
        }

        internal void MoveBy(Vector3 offset)
        {
            if (offset != Vector3.Zero)
            {
                _position += offset;
                PoseChanged();
            }
        }
    }

    /// <summary>
    /// An entity whose collidable has the more specific type T.
    /// </summary>
    public class Entity<T> : Entity where T : EntityCollidable
    {
        internal Entity(T collisionInformation, Vector3 position, float mass)
            : base(collisionInformation, position, mass)
        {
        }

        public new T CollisionInformation
        {
            get { return (T)base.CollisionInformation; }
        }
    }

    /// <summary>
    /// Activity state; bodies never sleep here.
    /// </summary>
    public class EntityActivity
    {
        public bool IsActive
        {
            get { return true; }
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    /// <summary>
    /// Box: Width along X, Height along Y, Length along Z.
    /// </summary>
    public class Box : Entity<ConvexCollidable<BoxShape>>
    {
        public Box(Vector3 position, float width, float height, float length)
            : this(position, width, height, length, 0)
        {
        }

        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(new ConvexCollidable<BoxShape>(new BoxShape(width, height, length)), position, mass)
        {
        }

        public float Width
        {
            get { return CollisionInformation.Shape.Width; }
            set { CollisionInformation.Shape.Width = value; PoseChanged(); }
        }

        /// <summary>
        /// Height has no setter in this stub, unlike Width and Length here and unlike the
        /// BEPUphysics v1 Box, where it can be set.
        /// </summary>
        public float Height
        {
            get { return CollisionInformation.Shape.Height; }
        }

        public float Length
        {
            get { return CollisionInformation.Shape.Length; }
            set { CollisionInformation.Shape.Length = value; PoseChanged(); }
        }

        public float HalfWidth
        {
            get { return Width * 0.5f; }
        }

        public float HalfHeight
        {
            get { return Height * 0.5f; }
        }

        public float HalfLength
        {
            get { return Length * 0.5f; }
        }
    }

    public class Sphere : Entity<ConvexCollidable<SphereShape>>
    {
        public Sphere(Vector3 position, float radius)
            : this(position, radius, 0)
        {
        }

        public Sphere(Vector3 position, float radius, float mass)
            : base(new ConvexCollidable<SphereShape>(new SphereShape(radius)), position, mass)
        {
        }

        public float Radius
        {
            get { return CollisionInformation.Shape.Radius; }
            set { CollisionInformation.Shape.Radius = value; PoseChanged(); }
        }
    }

    /// <summary>
    /// Cylinder along the local Y axis.
    /// </summary>
    public class Cylinder : Entity<ConvexCollidable<CylinderShape>>
    {
        public Cylinder(Vector3 position, float height, float radius, float mass)
            : base(new ConvexCollidable<CylinderShape>(new CylinderShape(height, radius)), position, mass)
        {
        }

        public float Height
        {
            get { return CollisionInformation.Shape.Height; }
            set { CollisionInformation.Shape.Height = value; PoseChanged(); }
        }

        public float Radius
        {
            get { return CollisionInformation.Shape.Radius; }
            set { CollisionInformation.Shape.Radius = value; PoseChanged(); }
        }
    }
}
