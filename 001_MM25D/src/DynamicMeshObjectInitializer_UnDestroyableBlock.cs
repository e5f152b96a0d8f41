/*
 * Marks a level mesh object as an undestroyable block. Initialize keeps its existing body and
 * attaches an EntityTag whose owner is the mesh object and whose type is UnDestroyableBlock. No
 * body swap, collision-group change or event hook happens here, and Remove does nothing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.PositionUpdating;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using Microsoft.Xna.Framework.Input;


using BEPUphysics.Materials;


using Microsoft.Xna.Framework.Graphics;
using SpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace MM25D
{
	public class DynamicMeshObjectInitializer_UnDestroyableBlock : DynamicMeshObjectInitializerBase
	{
		private Entity _body;
		public override void Initialize(MeshObject meshObject)
		{
			_body = meshObject.Body;
			EntityTag tag = new EntityTag();
			tag.Owner = meshObject;
			tag.Type =  EntityTag.EntityType.UnDestroyableBlock;
			// Replaces any tag the body carried before, so afterwards the body is identified only
			// as an undestroyable block owned by this mesh object.
			meshObject.Body.Tag = tag;
		}
		public override void Remove()
		{

		}
	}
}
