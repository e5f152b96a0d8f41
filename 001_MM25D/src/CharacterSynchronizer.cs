using BEPUphysics;
using BEPUphysics.Entities;

namespace MM25D
{
    /// <summary>
    /// Tag of a character's collidable: the body it belongs to, and an id that orders the locks of
    /// characters touching each other.
    /// </summary>
    public class CharacterSynchronizer : ICharacterTag
    {
        private static long _nextInstanceId;

        /// <summary>
        /// Guards changes of the motion constraints' support data.
        /// </summary>
        public static SpinLock ConstraintAccessLocker = new SpinLock();

        public CharacterSynchronizer(Entity body)
        {
            Body = body;
            InstanceId = System.Threading.Interlocked.Increment(ref _nextInstanceId);
        }

        public Entity Body { get; private set; }

        public long InstanceId { get; private set; }
    }
}
