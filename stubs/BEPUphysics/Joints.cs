// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints
{
    /// <summary>
    /// Base of constraints the space keeps; IsActive switches them on or off.
    /// </summary>
    public abstract class SolverUpdateable : ISpaceObject
    {
        protected SolverUpdateable()
        {
            IsActive = true;
        }

        public bool IsActive { get; set; }

        public ISpace Space { get; set; }

        public object Tag { get; set; }

        public virtual void OnAdditionToSpace(ISpace newSpace)
        {
        }

        public virtual void OnRemovalFromSpace(ISpace oldSpace)
        {
        }

        /// <summary>
        /// Called by the space after the contact solver, before positions are integrated.
        /// </summary>
        internal virtual void SolveVelocity()
        {
        }

        /// <summary>
        /// Called by the space after positions are integrated.
        /// </summary>
        internal virtual void CorrectPosition()
        {
        }
    }
}

namespace BEPUphysics.Constraints.TwoEntity.Joints
{
    using BEPUphysics.Constraints;

    /// <summary>
    /// Keeps a point of entity A on a plane fixed in the world (entity B is always null in the
    /// game). Only dynamic bodies are held; rotation is not constrained.
    /// </summary>
    public class PointOnPlaneJoint : SolverUpdateable
    {
        private readonly Entity _entity;
        private readonly Vector3 _normal;
        private readonly float _target;

        public PointOnPlaneJoint(Entity connectionA, Entity connectionB, Vector3 planeAnchor, Vector3 planeNormal, Vector3 pointAnchor)
        {
            _entity = connectionA ?? connectionB;
            _normal = Vector3.Normalize(planeNormal);
            Vector3 offset = _entity == null ? Vector3.Zero : pointAnchor - _entity.Position;
            _target = Vector3.Dot(planeAnchor - offset, _normal);
        }

        private bool IsHolding
        {
            get { return IsActive && _entity != null && _entity.IsDynamic && _entity.Space != null && _entity.Space == Space; }
        }

        internal override void SolveVelocity()
        {
            if (IsHolding)
            {
                _entity.LinearVelocity -= _normal * Vector3.Dot(_entity.LinearVelocity, _normal);
            }
        }

        internal override void CorrectPosition()
        {
            if (IsHolding)
            {
                _entity.MoveBy(_normal * (_target - Vector3.Dot(_entity.Position, _normal)));
            }
        }
    }

    /// <summary>
    /// Ball-socket joint; the game only keeps lists of them and removes them.
    /// </summary>
    public class BallSocketJoint : SolverUpdateable
    {
    }
}
