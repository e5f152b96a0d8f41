/*
 * Turns a mesh into a physics block that can be pushed along a plane. Initialize replaces the mesh
 * body with a slightly smaller dynamic Box and adds a slightly larger ghost Box owned by the same
 * mesh. It also pins the block to a plane with a joint against the world, and sets tags and groups
 * on both boxes. The collision handlers copy the block's position into the ghost and change the
 * block's mass depending on what it hits. Remove takes both boxes out of the physics space if they
 * are still in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.BroadPhaseEntries;

namespace MM25D
{
    /// <summary>
    /// Initializes a pushable block feature on a mesh.
    /// </summary>
    public class DynamicMeshObjectInitializer_PushableBlocks : DynamicMeshObjectInitializerBase
    {
        /// <summary>
        /// Joint with a null second entity, so it holds the block to a plane through the world
        /// origin.
        /// </summary>
        PointOnPlaneJoint ZAxisJoint;
        Entity _body;
        /// <summary>
        /// Created without a mass, so it is kinematic. It moves only when the handlers copy _body's
        /// position into it.
        /// </summary>
        Entity _bodyClone;

        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;
            //shrink them by 4% in width and length but only 1% in height, otherwise they clump up on the ground
            _body = new Box(_body.Position, ((_body as Box).Width * .96f), ((_body as Box).Height * .99f), ((_body as Box).Length * .96f));
            // Example: a 50 x 20 x 50 box becomes 48 x 19.8 x 48.
            meshObject.Body = _body as Box;

            // Sized from the shrunk box, so a 48 x 19.8 x 48 block gets a 49 x 19.8 x 49 ghost.
            _bodyClone = new Box(_body.Position, (_body as Box).Width + 1, (_body as Box).Height, (_body as Box).Length + 1);
            meshObject.ExtraEntities.Add(_bodyClone);

            // Gives the block mass 40. The first InitialCollisionDetected call replaces it with
            // 10, or with 300 against a stop.
            meshObject.Body.BecomeDynamic(40);
            (meshObject.Body.CollisionInformation as ConvexCollidable<BoxShape>).Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);

			// Names containing "XAXIS" get the plane normal Right, which blocks motion along X.
			// All other names get Backward, which blocks motion along Z.
			if ((meshObject as DynamicMeshObject).Name.Contains("XAXIS"))
            {
                ZAxisJoint = new PointOnPlaneJoint(meshObject.Body, null, Vector3.Zero, Vector3.Right, Vector3.Zero);
            }
            else
            {
                ZAxisJoint = new PointOnPlaneJoint(meshObject.Body, null, Vector3.Zero, Vector3.Backward, Vector3.Zero);
            }
            MM25DGame.Instance.PhysicsSystem.Add(ZAxisJoint);

            EntityTag Entity = new EntityTag();
            Entity.Owner = meshObject;
            Entity.Type = EntityTag.EntityType.PushableBlock;
            meshObject.Body.Tag = Entity;

            EntityTag Entity2 = new EntityTag();
            Entity2.Owner = meshObject;
            Entity2.Type = EntityTag.EntityType.PushableBlockGhost;
            _bodyClone.Tag = Entity2;
            _bodyClone.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.PushableBlockGhost;
            MM25DGame.Instance.PhysicsSystem.Add(_bodyClone);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.PushableBlock;
            _body.LocalInertiaTensor = new BEPUphysics.MathExtensions.Matrix3X3();
            (meshObject.Body.CollisionInformation as ConvexCollidable<BoxShape>).Events.CollisionEnded += Events_CollisionEnded;
            (meshObject.Body.CollisionInformation as ConvexCollidable<BoxShape>).Events.PairUpdated += Events_PairTouching;
        }

        /// <summary>
        /// Fires on each update of a pair involving the block, so the ghost is kept at the block's
        /// position while the block overlaps anything.
        /// </summary>
        void Events_PairTouching(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            _bodyClone.Position = _body.Position;
        }

        /// <summary>
        /// Also copies the position when a collision ends, so the ghost matches where the block
        /// came to rest.
        /// </summary>
        void Events_CollisionEnded(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            _bodyClone.Position = _body.Position;
        }

        /// <summary>
        /// Each new collision first resets the mass to 10. Contacts with NABSEnemies or
        /// InvincibleEnemies entities stop there. Other entity contacts move the ghost to the block
        /// and set the mass from the other entity's tag type.
        /// </summary>
        void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            _body.Mass = 10;
            Collidable superCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryA : (pair).BroadPhaseOverlap.EntryB) as Collidable;
            Collidable subCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryB : (pair).BroadPhaseOverlap.EntryA) as Collidable;

            EntityCollidable myEntity = superCollidable as EntityCollidable;
            EntityCollidable subEntity = subCollidable as EntityCollidable;

            if ((subEntity != null &&
                      subEntity.Entity != null) &&
                      superCollidable != null && subCollidable != null &&
                      ((subCollidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies) || 
                       (subCollidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies)))
            {
            }
            else if (subEntity != null &&
                      subEntity.Entity != null &&
                      superCollidable != null && subCollidable != null)
            {
                Entity superEntity = myEntity.Entity;
                Entity theEntity = subEntity.Entity;
                _bodyClone.Position = _body.Position;
                if (theEntity.Tag != null && theEntity.Tag is EntityTag)
                {
                    EntityTag Tag = (EntityTag)theEntity.Tag;
                    // Touching a PushableBlockStop raises the mass to 300 and lowers the block 2
                    // units, for example from Y 50 to Y 48.
                    if (Tag.Type == EntityTag.EntityType.PushableBlockStop)
                    {
                        _body.Mass = 300;
                        _body.Position -= new Vector3(0, 2, 0);
                    }
                    else if (Tag.Type == EntityTag.EntityType.PushableBlock)
                    {
                        _body.Mass = 10;
                    }
                }
            }
        }
        /// <summary>
        /// Each box is removed only while the physics system still lists it and it belongs to the
        /// active space, so a repeated call skips it.
        /// </summary>
        public override void Remove()
        {
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_bodyClone) && _bodyClone.Space == MM25DGame.Instance.PhysicsSystem.SpaceObjectBuffer.Space)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_bodyClone);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body) && _body.Space == MM25DGame.Instance.PhysicsSystem.SpaceObjectBuffer.Space)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body);
            }
        }
    }
}
