namespace MM25D
{
    /// <summary>
    /// The character's step height, by which its bounding box reaches up and down so that the
    /// surfaces around its feet are paired before the body touches them.
    /// </summary>
    public class StepManager
    {
        private readonly CharacterController _character;

        public StepManager(CharacterController character)
        {
            _character = character;
        }

        public float MaximumStepHeight
        {
            get { return 2f; }
        }
    }
}
