using Microsoft.Xna.Framework;

namespace MM25D
{
    /// <summary>
    /// Switches the character's body between its standing height and its crouching height,
    /// keeping the feet in place; standing up is refused under a low ceiling.
    /// </summary>
    public class StanceManager
    {
        private readonly CharacterController _character;
        private readonly float _standingHeight, _crouchingHeight;

        public StanceManager(CharacterController character, float crouchingHeight)
        {
            _character = character;
            _standingHeight = character.Body.Height;
            _crouchingHeight = crouchingHeight;
            CurrentStance = DesiredStance = Stance.Standing;
        }

        public Stance CurrentStance { get; private set; }

        public Stance DesiredStance { get; set; }

        /// <summary>
        /// Moves towards DesiredStance. Returns false when there is nothing to do or standing up is
        /// blocked; otherwise changes the height and gives the position that keeps the feet where
        /// they were, which the caller sets.
        /// </summary>
        public bool UpdateStance(out Vector3 newPosition)
        {
            newPosition = _character.Body.Position;
            if (CurrentStance == DesiredStance)
                return false;
            float change = (_standingHeight - _crouchingHeight) / 2;
            if (DesiredStance == Stance.Standing)
            {
                float radius = _character.Body.Radius * 0.9f;
                Vector3 top = newPosition + new Vector3(0, _character.Body.Height / 2, 0);
                foreach (Vector3 offset in new[] { Vector3.Zero, Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ })
                    if (_character.rayCast(top + offset * radius, Vector3.Up, change * 2))
                        return false;
                _character.Body.Height = _standingHeight;
                newPosition.Y += change;
            }
            else
            {
                _character.Body.Height = _crouchingHeight;
                newPosition.Y -= change;
            }
            CurrentStance = DesiredStance;
            return true;
        }
    }
}
