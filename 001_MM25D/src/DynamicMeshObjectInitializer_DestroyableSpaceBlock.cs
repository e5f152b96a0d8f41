/*
 * Tags a level mesh object's existing body as a destroyable space block, with the current HP value
 * stored in the tag's extra field. Once the tag is set, Initialize asks the mesh object to set up
 * its wires and door through SetWahweeWiresAndDoor. The body itself is not replaced, and Remove
 * does nothing.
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
    public class DynamicMeshObjectInitializer_DestroyableSpaceBlock : DynamicMeshObjectInitializerBase
    {
        public Entity _body;
        private MeshObject _meshObject;
        /// <summary>
        /// Read only once, in Initialize. The tag receives a copy of the value at that moment, so
        /// HP must be set before Initialize runs, and later changes to HP are not seen through the
        /// tag.
        /// </summary>
        public float HP = 5;
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;

            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.DestroyableSpaceBlock;
            tag.extra = HP;
            meshObject.Body.Tag = tag;
            _meshObject = meshObject;
            // Runs last, after the tag is attached and the mesh object is stored.
            _meshObject.SetWahweeWiresAndDoor();
        }
        public override void Remove()
        {
        }
    }
}
