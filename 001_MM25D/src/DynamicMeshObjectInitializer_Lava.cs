/*
 * Turns a MeshObject into lava. It converts the mesh to fluid, puts its body in the LavaBlock
 * group, tags it as Lava and hooks a contact handler. For each new contact, the handler finds the
 * other entity and skips non-entities, two enemy groups, weapons and untagged bodies. It then acts
 * on the tag's owner: robots are removed or killed, damageable owners take maximum lava damage,
 * raft blocks turn dynamic, projectiles are removed and non-static power-ups are disabled. A
 * ShadowManProjectile is removed and a RisingLava is spawned in its place.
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
    #region DynamicMeshObjectInitializer_Lava

    /// <summary>
    /// DynamicMeshObjectInitializer_Lava
    /// </summary>
    public class DynamicMeshObjectInitializer_Lava : DynamicMeshObjectInitializerBase
    {

        #region Members

        Entity _body;
        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="meshObject">MeshObject</param>
        public override void Initialize(MeshObject meshObject)
        {
            // Conversion happens before the body is read, so _body and the handler hookup use the
            // body the mesh holds after ConvertToFluid.
            meshObject.ConvertToFluid();
            _body = meshObject.Body;
            EntityTag tag;
            tag = new EntityTag();
            meshObject.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            // BEPU collision rules for the LavaBlock group decide which pairs ever reach the
            // contact handler.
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
            // Picks whichever broad-phase entry is this lava body, and the next line takes the
            // other one. The handler therefore does not depend on the order of EntryA and EntryB.
            Collidable item = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
           
            Collidable collidable = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable entityCollidable1 = item as EntityCollidable;
            EntityCollidable entityCollidable2 = collidable as EntityCollidable;
            // Leaves when the other side is not an entity or has no entity, or belongs to
            // NABSEnemies or InvincibleEnemies, so those enemies are never hurt here.
            if (entityCollidable2 == null || entityCollidable2.Entity == null || (item == null || collidable == null) || (collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies || collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies))
                return;
            Entity entity1 = entityCollidable1.Entity;
            Entity key = entityCollidable2.Entity;
            // Untagged entities are ignored. Weapons and disposed weapons return before any owner
            // handling.
            if (key.Tag != null)
            {
                if (key.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons || key.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.DisposedWeapons)
                    return;
                if (key.Tag is EntityTag)
                {
                    EntityTag entityTag = (EntityTag)key.Tag;
                    if (entityTag.Owner is Robot)                                               // robot death
                    {
                        // ProtoMan is killed through Kill; every other Robot is removed outright.
                        if (!(entityTag.Owner is ProtoMan))
                            (entityTag.Owner as Robot).Remove();
                        else
                            (entityTag.Owner as Robot).Kill();
                    }
                    else
                    {
                        // Deals int.MaxValue damage with the LAVA id. A damageable owner still
                        // goes through the raft, projectile and power-up checks below.
                        if (entityTag.Owner is IDamageable)
                            (entityTag.Owner as IDamageable).DoDamage(damageID.LAVA, int.MaxValue);
                        if (entityTag.Owner is Raft)
                        {
                            // Each raft block becomes dynamic with mass 200, so physics takes over
                            // and the raft falls apart.
                            foreach (MeshObject block in (entityTag.Owner as Raft).Blocks)
                                block.Body.BecomeDynamic(200f);
                        }
                        else
                        {
                            if (entityTag.Owner is Projectile)
                                (entityTag.Owner as Projectile).Remove();
                            if (entityTag.Owner is PowerUp)
                            {
                                PowerUp powerUp = (PowerUp)entityTag.Owner;
                                


                                // Static power-ups are left alone; only non-static ones are
                                // disabled.
                                if (!powerUp.isStatic)
                                {
                                 
                                    powerUp.SetToDisable();
                                }
                            }
                            // An exact type match, so subtypes of ShadowManProjectile skip this
                            // branch. The new RisingLava spawns at the touching entity's position.
                            if (entityTag.Owner != null && entityTag.Owner.GetType().Equals(typeof(ShadowManProjectile)))
                            {
                                (entityTag.Owner as ShadowManProjectile).Remove();
                                RisingLava newLava = new RisingLava(key.Position); //games 3.0 new lava when die by shodow man
                                MM25DGame.Instance.Components.Add((IGameComponent)newLava);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same pairing logic as the contact handler but with no group or null filtering.
        /// It kills every robot, ProtoMan included, and only damages other owners.
        /// </summary>
        private void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            Collidable item = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;

            Collidable collidable = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable entityCollidable1 = item as EntityCollidable;
            EntityCollidable entityCollidable2 = collidable as EntityCollidable;
            

            Entity entity1 = entityCollidable1.Entity;
            Entity key = entityCollidable2.Entity;
            if (key.Tag != null && key.Tag is EntityTag)
            {
                EntityTag entityTag = (EntityTag)key.Tag;
                if (entityTag.Owner is Robot)           //    robot enters laval = kill it
                {
                    (entityTag.Owner as Robot).Kill();
                }
                else
                {
                    if (entityTag.Owner is IDamageable)
                        (entityTag.Owner as IDamageable).DoDamage(damageID.LAVA, int.MaxValue);
                }
            }

        }
    }

    #endregion
}
