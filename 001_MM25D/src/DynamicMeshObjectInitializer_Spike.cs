/*
 * Turns a level mesh object into a spike hazard. Initialize replaces its body with a slightly
 * smaller Box in the stage-block group, hooks a touch handler and tags the body as a Spike. On
 * contact, the handler sorts out the other party. A damageable player takes int.MaxValue damage
 * unless it is grounded above the spike and supported by a non-spike entity. A StageBlockEnemies
 * hover is asked whether it is destroyed, a pair whose other collidable is in NABSEnemies is
 * dropped from the broad phase, and a PottonHead owner is killed. Override switches the damage
 * kind.
 */
using System;
using System.Collections.Generic;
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
    public class DynamicMeshObjectInitializer_Spike : DynamicMeshObjectInitializerBase
    {
        /// <summary>
        /// When true, damage uses damageID.KILL instead of SPIKES. The amount is int.MaxValue
        /// either way.
        /// </summary>
        private bool _override = false;
        private Entity _body;
        public bool Override
        {
            get { return _override; }
            set { _override = value; }
        }

        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;

            MM25DGame.Instance.PhysicsSystem.Remove(_body);
            // Width and length shrink to 96% and height to 99%, about the same centre. For
            // example, a 2 x 1 x 2 box becomes 1.92 x 0.99 x 1.92.
            _body = new Box(_body.Position, (_body as Box).Width * 0.96f, ((_body as Box).Height * 0.99f), (_body as Box).Length * 0.96f);
            meshObject.Body = _body as Box;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            // The group is set on the new body; none of the removed body's collision rules carry
            // over.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;


            meshObject.Body.CollisionInformation.Events.PairTouching += Events_PairTouching;

            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.Spike;
            meshObject.Body.Tag = tag;
        }
        public override void Remove()
        {

        }
        void Events_PairTouching(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // Orders the pair so that entry is the spike's own collidable and entry2 is the other
            // party.
            Collidable entry = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable entry2 = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable collidable = entry as EntityCollidable;
            EntityCollidable collidable2 = entry2 as EntityCollidable;
            if (collidable2 != null && collidable2.Entity != null && entry != null && entry2 != null 
                && entry2.CollisionRules.Group != CollisionDefinitions.CollisionGroups.NABSEnemies
                && entry2.CollisionRules.Group != CollisionDefinitions.CollisionGroups.InvincibleEnemies)
            {



                Entity ent1 = collidable.Entity;
                Entity ent2 = collidable2.Entity;

                if (pair.Contacts.Count > 0)
                {

                    if (ent2.Tag != null && ent2.Tag is EntityTag)
                    {
                        EntityTag tag = (EntityTag)(ent2.Tag);
                        if (tag.Owner is IDamageable && ent2.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                        {
                            IDamageable damageable = (IDamageable)tag.Owner;
                            // A target with no life left is ignored, so repeated touch events do
                            // not damage it again.
                            if (damageable.Life <= 0)
                                return;
                            ProtoMan pm = tag.Owner as ProtoMan;
                            if (pm != null)
                            {
                                // Refreshes the supports before IsOnGround and SupportData are
                                // read, so both reflect current contacts.
                                pm.NewBody.SupportFinder.UpdateSupports();
                                // The player's feet are at centre Y minus half the height. For
                                // example, a spike centred at Y 0 and a player centred at 1.5 with
                                // height 2 give feet at 0.5, which is above 0, so the support
                                // check follows.
                                if (pm.IsOnGround() && (pm.NewBody.Position.Y - (pm.NewBody.Body.Height / 2f)) > _body.Position.Y)
                                {
                                    if (pm.NewBody.SupportFinder.SupportData != null)
                                    {
                                        if (pm.NewBody.SupportFinder.SupportData.Value.Entity != null)
                                        {
                                            if ((pm.NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Type != EntityTag.EntityType.Spike)
                                            {

                                                // A grounded player whose feet are above the spike
                                                // and whose support entity is not a spike takes no
                                                // damage. If the support entity is itself a spike,
                                                // execution falls through to the damage below.
                                                return;
                                            }
                                        }
                                    }
                                }
                                // The damage kind depends on Override; the amount is int.MaxValue
                                // on both branches.
                                if (!_override)
                                {
                                    damageable.DoDamage(damageID.SPIKES, int.MaxValue);



                                }
                                else
                                {
                                    damageable.DoDamage(damageID.KILL, int.MaxValue);
                                }
                            }
                            else
                            {
                                // Damageable players that are not a ProtoMan skip the standing
                                // check and take the same damage.
                                if (!_override)
                                {
                                    damageable.DoDamage(damageID.SPIKES, int.MaxValue);

                                }
                                else
                                {
                                    damageable.DoDamage(damageID.KILL, int.MaxValue);
                                }
                            }
                        }
                        else if (tag.Type == EntityTag.EntityType.StageBlockEnemies)
                        {
                            // Each hover type decides from the pair whether it is destroyed.
                            if (tag.Owner is Hover)
                            {
                                (tag.Owner as Hover).CheckIfDestroy(pair);
                            }
                            if (tag.Owner is DHover)
                            {
                                (tag.Owner as DHover).CheckIfDestroy(pair);
                            }
                            
                        }
                        else if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies)
                        {
                            
                            // Tests other, the collidable passed in by the event, rather than
                            // entry2. On a match, the pair's rule is set to NoBroadPhase.
                            pair.CollisionRule = CollisionRule.NoBroadPhase;
                        }
                        else
                        {
                            // Any other tagged entity is affected only if its owner is a
                            // PottonHead, which is killed; other owners are left alone.
                            if (tag.Owner is PottonHead)
                            {
                                (tag.Owner as PottonHead).Kill();
                            }
                               
                        }
                    }
                }
            }
            else
            {
                // Pairs that fail the guard get NoNarrowPhasePair. These are non-entity partners,
                // the two excluded enemy groups and pairs with null entries.
                pair.CollisionRule = CollisionRule.NoNarrowPhasePair;
            }
        }
    }
}
