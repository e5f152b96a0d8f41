using BEPUphysics.Constraints;
using Microsoft.Xna.Framework;

namespace MM25D
{
    /// <summary>
    /// The character's horizontal motion goal. The controller switches it off before every
    /// solver step and sets velocities itself, so it only carries the support data.
    /// </summary>
    public class HorizontalMotionConstraint : SolverUpdateable
    {
        private readonly CharacterController _character;

        public HorizontalMotionConstraint(CharacterController character)
        {
            _character = character;
        }

        public SupportData SupportData { get; set; }

        public Vector2 MovementDirection { get; private set; }
    }
}
