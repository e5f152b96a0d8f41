/*
 * Declares an internal class whose only member is an empty public constructor, with no fields or
 * behaviour tying it to the types it imports.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities;
using MM25D.Weapons;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D.StageObjects;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Content;
namespace MM25D.Weapons
{
    class TornadoAirMan
    {
        public TornadoAirMan()
        {
        }
    }
}
