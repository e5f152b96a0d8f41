// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System.Collections.Generic;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.UpdateableSystems
{
    public interface ISpaceUpdateable : ISpaceObject
    {
        List<UpdateableManager> Managers { get; }

        bool IsUpdating { get; set; }

        bool IsUpdatedSequentially { get; set; }
    }

    /// <summary>
    /// Updated every step after the narrow phase, before the solver.
    /// </summary>
    public interface IBeforeSolverUpdateable : ISpaceUpdateable
    {
        void Update(float dt);
    }

    /// <summary>
    /// Updated at the end of every step.
    /// </summary>
    public interface IEndOfTimeStepUpdateable : ISpaceUpdateable
    {
        void Update(float dt);
    }

    /// <summary>
    /// Keeps the updateables of a space; updating is always sequential here.
    /// </summary>
    public class UpdateableManager
    {
        public void SequentialUpdatingStateChanged(ISpaceUpdateable updateable)
        {
        }
    }

    /// <summary>
    /// Base of objects the space updates during its step.
    /// </summary>
    public class Updateable : ISpaceUpdateable
    {
        private readonly List<UpdateableManager> _managers = new List<UpdateableManager>();

        protected Updateable()
        {
            IsUpdating = true;
            IsUpdatedSequentially = true;
        }

        public object Tag { get; set; }

        public ISpace Space { get; private set; }

        ISpace ISpaceObject.Space
        {
            get { return Space; }
            set { Space = value; }
        }

        public bool IsUpdating { get; set; }

        public bool IsUpdatedSequentially { get; set; }

        public List<UpdateableManager> Managers
        {
            get { return _managers; }
        }

        public virtual void OnAdditionToSpace(ISpace newSpace)
        {
        }

        public virtual void OnRemovalFromSpace(ISpace oldSpace)
        {
        }
    }

    /// <summary>
    /// A body of fluid below a surface. Dynamic bodies whose centre is inside are slowed down
    /// and pushed up against gravity.
    /// </summary>
    public class FluidVolume : Updateable, IEndOfTimeStepUpdateable
    {
        private readonly CollisionRules _collisionRules = new CollisionRules();
        private readonly Vector3 _up;
        private readonly float _gravity;
        private readonly BoundingBox _region;
        private readonly float _linearDamping;

        /// <summary>
        /// angularDamping is ignored in this stub, so rotation is never damped, unlike BEPUphysics,
        /// whose fluid volume also damps angular velocity.
        /// </summary>
        public FluidVolume(Vector3 upVector, float gravity, List<Vector3[]> surfaceTriangles, float depth,
            float fluidDensity, float linearDamping, float angularDamping)
        {
            _up = upVector;
            _gravity = gravity;
            _linearDamping = linearDamping;
            Density = fluidDensity;
            List<Vector3> points = new List<Vector3>();
            foreach (Vector3[] triangle in surfaceTriangles)
            {
                points.AddRange(triangle);
            }
            BoundingBox surface = BoundingBox.CreateFromPoints(points);
            _region = new BoundingBox(surface.Min - _up * depth, surface.Max);
        }

        public CollisionRules CollisionRules
        {
            get { return _collisionRules; }
        }

        public float Density { get; set; }

        /// <summary>
        /// FlowForce, MaxFlowSpeed and FlowDirection are only stored in this stub, unlike
        /// BEPUphysics, which pushes submerged bodies along the flow.
        /// </summary>
        public float FlowForce { get; set; }

        public float MaxFlowSpeed { get; set; }

        public Vector3 FlowDirection { get; set; }

        void IEndOfTimeStepUpdateable.Update(float dt)
        {
            Space space = Space as Space;
            if (space == null)
            {
                return;
            }
            foreach (Entity entity in space.Entities)
            {
                if (!entity.IsDynamic || _region.Contains(entity.Position) == ContainmentType.Disjoint)
                {
                    continue;
                }
                CollisionRule rule = CollisionRules.Resolve(_collisionRules, entity.CollisionInformation.CollisionRules);
                if (rule >= CollisionRule.NoNarrowPhasePair)
                {
                    continue;
                }
                // Lift here depends only on gravity, density capped at 1 and dt, not on how much
                // of the body is under the surface, unlike BEPUphysics, which scales buoyancy by
                // the submerged volume.
                float lift = -_gravity * System.Math.Min(Density, 1f) * dt;
                entity.LinearVelocity = (entity.LinearVelocity + _up * lift) * System.Math.Max(0, 1 - _linearDamping * dt);
            }
        }
    }
}
