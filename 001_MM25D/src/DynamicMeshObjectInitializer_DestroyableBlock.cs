/*
 * Marks a level mesh object as a destroyable block. Initialize keeps the body the mesh object
 * already has and attaches an EntityTag whose owner is the mesh object and whose type is
 * DestroyableBlock. Remove does nothing.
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
	public class DynamicMeshObjectInitializer_DestroyableBlock : DynamicMeshObjectInitializerBase
	{
		private Entity _body;
		public override void Initialize(MeshObject meshObject)
		{
			_body = meshObject.Body;

			EntityTag tag = new EntityTag();
			tag.Owner = meshObject;
			tag.Type = EntityTag.EntityType.DestroyableBlock;
			// Replaces any tag the body carried before, so after this call the body is identified
			// only as a destroyable block owned by this mesh object.
			meshObject.Body.Tag = tag;
		}
		public override void Remove()
		{

		}
	}
}
