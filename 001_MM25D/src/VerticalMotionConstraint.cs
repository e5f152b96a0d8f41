using BEPUphysics.Constraints;

namespace MM25D
{
    /// <summary>
    /// Keeps the character on its support vertically. The controller switches it off before every
    /// solver step, so it only carries the support data.
    /// </summary>
    public class VerticalMotionConstraint : SolverUpdateable
    {
        private readonly CharacterController _character;

        public VerticalMotionConstraint(CharacterController character)
        {
            _character = character;
        }

        public SupportData SupportData { get; set; }
    }
}
