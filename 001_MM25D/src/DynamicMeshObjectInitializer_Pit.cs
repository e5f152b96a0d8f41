/*
 * Turns a mesh into an invisible pit that disposes of whatever enters it. Initialize tags the body
 * as a Pit owned by the mesh, sets the Pit collision group and subscribes
 * Events_DetectingInitialCollision. When a pair first forms, that handler works out which overlap
 * entry is the pit and which is the other entity, then reads the other entity's EntityTag. A
 * ProtoMan in the Player group is killed, a pushable block is removed, and robots are removed
 * depending on their group and type. Last, the pair's rule is set to NoBroadPhase, which drops the
 * pair from further collision processing.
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
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    /// <summary>
    /// Initializes a pit feature on a mesh.
    /// </summary>
    public class DynamicMeshObjectInitializer_Pit : DynamicMeshObjectInitializerBase
    {
        /// <summary>
        /// The pit's own body. The handlers compare overlap entries against its
        /// CollisionInformation and get the pit mesh back through its Tag.
        /// </summary>
        Entity _body;
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;

            _body.CollisionInformation.Events.DetectingInitialCollision += Events_DetectingInitialCollision;

            EntityTag Entity = new EntityTag();
            Entity.Owner = meshObject;
            Entity.Type = EntityTag.EntityType.Pit;
            _body.Tag = Entity;

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Pit;

            meshObject.ShouldBeVisible = false;
        }

        /// <summary>
        /// Runs when BEPUphysics first detects a pair involving the pit, at a point where the
        /// pair's collision rule can still be changed.
        /// </summary>
        void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // BroadPhaseOverlap does not fix which entry is the pit, so both orders are checked.
            // The entry equal to the pit's own collidable becomes superCollidable and the other
            // entry becomes subCollidable.
            Collidable superCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryA : (pair).BroadPhaseOverlap.EntryB) as Collidable;
            Collidable subCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryB : (pair).BroadPhaseOverlap.EntryA) as Collidable;

            EntityCollidable myEntity = superCollidable as EntityCollidable;
            EntityCollidable subEntity = subCollidable as EntityCollidable;



            // Goes on only when the other side is an entity collidable. Static geometry fails the
            // EntityCollidable cast and skips straight to the NoBroadPhase rule at the end.
            if (subEntity != null && subEntity.Entity != null && superCollidable != null && subCollidable != null)
            {
                Entity superEntity = myEntity.Entity;
                Entity theEntity = subEntity.Entity;
                // Entities without an EntityTag trigger none of the checks, but their pair still
                // gets NoBroadPhase below.
                if (theEntity.Tag != null && theEntity.Tag is EntityTag)
                {
                    EntityTag Tag = (EntityTag)theEntity.Tag;
                    // The player is handled only while its body is in the Player collision group.
                    // A ProtoMan in any other group does not enter this branch.
                    if (Tag.Owner is ProtoMan && theEntity.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        ProtoMan mm = (ProtoMan)Tag.Owner;
                        // Reads the pit's UniqueName through the pit body's own tag, which
                        // Initialize set to point at the mesh.
                        string uniqueName = ((_body.Tag as EntityTag).Owner as MeshObject).UniqueName;
                        // Once Globals.ShesezMesh is true, touching the pit named
                        // "specialblock_pit_00006" removes that pit mesh instead of killing the
                        // player. The return also skips the robot checks below.
                        if (uniqueName.Equals("specialblock_pit_00006") && Globals.ShesezMesh) {
                            pair.CollisionRule = CollisionRule.NoBroadPhase;
                            ((_body.Tag as EntityTag).Owner as MeshObject).Remove();
                            return;
                        }
                        // Any pit whose name contains "sand" shows notification 14 before the
                        // kill.
                        if (uniqueName.Contains("sand")) {
                            AchievementNotification.ShowNotification(14);
                        }
                        // On a stage whose lowercased name contains "spark", a pit whose name
                        // contains "15" sets Globals.ShesezMesh. This enables the
                        // "specialblock_pit_00006" branch above for later contacts, but the player
                        // is still killed in this call.
                        if (StageScreen.Instance.StageName().ToLower().Contains("spark") && uniqueName.Contains("15")) {                           
                            Globals.ShesezMesh = true;
                        }
                        // Reached on every Player-group ProtoMan contact that did not take the
                        // early return.
                        mm.KillNoExplotion();

                    }

                    // The PushableBlock group test excludes the ghost box that follows a pushable
                    // block. The ghost has the same owner but is in the PushableBlockGhost group.
                    if (Tag.Owner is DynamicMeshObject && theEntity.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlock)
                    {
                        DynamicMeshObject dynamicMeshObject = (DynamicMeshObject)(Tag.Owner);
                        dynamicMeshObject.Remove();
                    }

                    // For a Robot, the group comes from its Sprite body rather than from the
                    // touching entity.
                    if (Tag.Owner is Robot && (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        (Tag.Owner as Robot).Remove();
                    }

                    // Robots outside the NABSEnemies and InvincibleEnemies groups are removed, and
                    // a SniperArmor among them first shows notification 16. The next test removes
                    // any Robot that is not MechaDragon, BlueDevilMP, BlueDevil or Sphinx,
                    // whatever its group.
                    if (Tag.Owner is Robot && (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.NABSEnemies &&
                                  (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.InvincibleEnemies)
                    {
                        if (Tag.Owner is SniperArmor) {
                            AchievementNotification.ShowNotification(16);
                        }
                        (Tag.Owner as Robot).Remove();
                    }
                    //Bosses no fall
                    if (Tag.Owner is Robot && 
                        (Tag.Owner is MechaDragon == false) &&
                        (Tag.Owner is BlueDevilMP == false) && 
                        (Tag.Owner is BlueDevil == false) &&
                        (Tag.Owner is Sphinx == false))
                     {
                         (Tag.Owner as Robot).Remove();
                     }
                }
            }
            // Applied to every pair that gets this far, whether it is tagged or not. The early
            // return above sets the same rule itself.
            pair.CollisionRule = CollisionRule.NoBroadPhase;
        }

        /// <summary>
        /// Repeats the checks of Events_DetectingInitialCollision with two differences. The
        /// "specialblock_pit_00006" branch only sets NoBroadPhase without removing the pit mesh,
        /// and the pair's rule is not changed at the end.
        /// </summary>
        void Events_PairTouching(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            Collidable superCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryA : (pair).BroadPhaseOverlap.EntryB) as Collidable;
            Collidable subCollidable = ((pair).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (pair).BroadPhaseOverlap.EntryB : (pair).BroadPhaseOverlap.EntryA) as Collidable;

            EntityCollidable myEntity = superCollidable as EntityCollidable;
            EntityCollidable subEntity = subCollidable as EntityCollidable;



            if (subEntity != null && subEntity.Entity != null && superCollidable != null && subCollidable != null)
            {
                Entity superEntity = myEntity.Entity;
                Entity theEntity = subEntity.Entity;
                if (theEntity.Tag != null && theEntity.Tag is EntityTag)
                {
                    EntityTag Tag = (EntityTag)theEntity.Tag;
                    if (Tag.Owner is ProtoMan && theEntity.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        ProtoMan mm = (ProtoMan)Tag.Owner;
                        string uniqueName = ((_body.Tag as EntityTag).Owner as MeshObject).UniqueName;
                        if (uniqueName.Equals("specialblock_pit_00006") && Globals.ShesezMesh) {
                            pair.CollisionRule = CollisionRule.NoBroadPhase;
                            return;
                        }
                        if (uniqueName.Contains("sand")) {
                            AchievementNotification.ShowNotification(14);
                        }
                        if (StageScreen.Instance.StageName().ToLower().Contains("spark") && uniqueName.Contains("15")) {                           
                            Globals.ShesezMesh = true;
                        }
                        mm.KillNoExplotion();
                    }

                    if (Tag.Owner is DynamicMeshObject && theEntity.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlock)
                    {
                        DynamicMeshObject dynamicMeshObject = (DynamicMeshObject)(Tag.Owner);
                        dynamicMeshObject.Remove();
                    }

                    if (Tag.Owner is Robot && (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        (Tag.Owner as Robot).Remove();
                    }

                    if (Tag.Owner is Robot && (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.NABSEnemies &&
                                  (Tag.Owner as Robot).Sprite.Body.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.InvincibleEnemies)
                    {
                        if (Tag.Owner is SniperArmor) {
                            AchievementNotification.ShowNotification(16);
                        }
                        (Tag.Owner as Robot).Remove();
                    }
                    //Bosses no fall
                    if (Tag.Owner is Robot && 
                        (Tag.Owner is MechaDragon == false) &&
                        (Tag.Owner is BlueDevilMP == false) && 
                        (Tag.Owner is BlueDevil == false) &&
                        (Tag.Owner is Sphinx == false))
                     {
                         (Tag.Owner as Robot).Remove();
                     }
                }
            }
        }


        public override void Remove()
        {
        }
    }
}
