/*
 * Turns a mesh into an invisible water zone. Initialize takes the mesh's physics body, attaches an
 * EntityTag of type Water whose Owner is the mesh, and puts the body in the Water collision group,
 * so other code can recognise the zone by its tag or its group. No event handlers are attached,
 * and Remove leaves the body as it is.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.BroadPhaseEntries;

namespace MM25D
{
    /// <summary>
    /// Initializes a water zone on a mesh.
    /// </summary>
    public class DynamicMeshObjectInitializer_Water : DynamicMeshObjectInitializerBase
    {
        /// <summary>
        /// Set by Initialize and null until then.
        /// </summary>
        Entity _body;
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;


            EntityTag Entity = new EntityTag();
            Entity.Owner = meshObject;
            Entity.Type = EntityTag.EntityType.Water;
            _body.Tag = Entity;

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Water;

            meshObject.ShouldBeVisible = false;
        }

        public override void Remove()
        {
        }
    }
}
