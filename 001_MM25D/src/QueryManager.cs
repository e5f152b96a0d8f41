using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    /// <summary>
    /// The character's environment queries. The stance queries are rays cast from the body's
    /// current size, so there are no query shapes to rebuild.
    /// </summary>
    public class QueryManager
    {
        private readonly CharacterController _character;

        public QueryManager(CharacterController character)
        {
            _character = character;
        }

        public void UpdateQueryShapes()
        {
        }

        /// <summary>
        /// Drops the contacts of the body's pairs and the supports found from them, as after a
        /// teleport.
        /// </summary>
        public void ClearContacts()
        {
            foreach (CollidablePairHandler pair in _character.Body.CollisionInformation.Pairs)
                pair.ClearContacts();
            _character.SupportFinder.ClearSupportData();
        }
    }
}
