using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities;
using MM25D.Weapons;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D.StatusEffects;
using BEPUutilities;
using MM25D.Stages;
using MM25D.Specials;
using MM25D.StageObjects;
using MM25D.StageObjects.Batiri;
using MM25D.StageObjects.Som;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Nuclex.Input;
using MM25D.StageObjects.Cenopi;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Content;

namespace MM25D.Weapons
{
}
