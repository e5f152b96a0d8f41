/*
 * Sets up rising lava. Its body gets the LavaBlock group, a Lava tag and a contact handler, but
 * unlike plain lava it is not converted to fluid at setup. The handler mostly matches the plain
 * lava one, with three differences. Weapon groups are not filtered, power-ups are disabled even
 * when static, and touching a raft while the lava is not moving up converts this mesh to fluid.
 */
#region Using Clauses

using System;
using System.Collections.Generic;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MM25DContentLibBase;

#endregion

namespace MM25D
{
    #region DynamicMeshObjectInitializer_LavaRising

    /// <summary>
    /// DynamicMeshObjectInitializer_LavaRising
    /// </summary>
    public class DynamicMeshObjectInitializer_LavaRising : DynamicMeshObjectInitializerBase
    {

        #region Members

        Entity _body;
        /// <summary>
        /// Kept so the contact handler can convert this mesh to fluid later.
        /// </summary>
        private MeshObject _meshobject;
        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="meshObject">MeshObject</param>
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;
            _meshobject = meshObject;
            EntityTag tag;
            tag = new EntityTag();
            // Hooked to the body the mesh holds at setup; a later ConvertToFluid does not re-hook
            // it.
            meshObject.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.LavaBlock;
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.Lava;
            meshObject.Body.Tag = tag;

        }

        public override void Remove()
        {

        }
        #endregion




        private void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, ContactData contact)
        {
            Collidable item = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable collidable = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable entityCollidable1 = item as EntityCollidable;
            EntityCollidable entityCollidable2 = collidable as EntityCollidable;
            // Non-entities, ownerless entities and the NABSEnemies and InvincibleEnemies groups
            // are skipped. Weapons are not, so a weapon whose owner is a Projectile gets removed.
            if (entityCollidable2 == null || entityCollidable2.Entity == null || (item == null || collidable == null) || (collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies || collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies))
                return;
            Entity entity1 = entityCollidable1.Entity;
            Entity key = entityCollidable2.Entity;
            if (key.Tag != null && key.Tag is EntityTag)
            {
                EntityTag entityTag = (EntityTag)key.Tag;
                if (entityTag.Owner is Robot)       // robot death
                {
                    // ProtoMan is killed; any other Robot is removed.
                    if (!(entityTag.Owner is ProtoMan))
                        (entityTag.Owner as Robot).Remove();
                    else
                        (entityTag.Owner as Robot).Kill();
                }
                else
                {
                    if (entityTag.Owner is IDamageable)
                        (entityTag.Owner as IDamageable).DoDamage(damageID.LAVA, int.MaxValue);
                    if (entityTag.Owner is Raft)
                    {
                        foreach (MeshObject block in (entityTag.Owner as Raft).Blocks)
                            block.Body.BecomeDynamic(200f);
                        // Rising lava that hits a raft stays solid; it turns to fluid only while
                        // stopped or sinking. For example, Y velocity 0.5 skips the conversion,
                        // and 0 converts.
                        if (_body.LinearVelocity.Y <= 0f)
                            _meshobject.ConvertToFluid();
                    }
                    else
                    {
                        if (entityTag.Owner is Projectile)
                            (entityTag.Owner as Projectile).Remove();
                        // Disabled with no isStatic check, unlike plain lava.
                        if (entityTag.Owner is PowerUp)
                            (entityTag.Owner as PowerUp).SetToDisable();
                        if (entityTag.Owner != null && entityTag.Owner.GetType().Equals(typeof(ShadowManProjectile)))
                        {
                            (entityTag.Owner as ShadowManProjectile).Remove();
                            // Spawns another RisingLava at the projectile's position as a new game
                            // component.
                            RisingLava newLava = new RisingLava(key.Position); //games 3.0 new lava when die by shodow man
                            MM25DGame.Instance.Components.Add((IGameComponent)newLava);
                        }
                    }
                }
            }
        }
    }

    #endregion
}
