/*
 * Turns a level mesh object into a conveyor surface. Initialize replaces its physics body with a
 * new Box of the same size, hooks a touch handler, puts the body in the stage-block collision
 * group and tags it as a stage block with Conveyor as the extra value. While a pair has contacts,
 * the handler writes a sideways speed into a touching ProtoMan's additional linear speed, or into
 * a touching power-up's linear speed. SetSide and SetSpeed only change fields, and the handler
 * reads them each time it runs, so new values apply from the next touch on.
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
    public class DynamicMeshObjectInitializer_ConveyorBelt : DynamicMeshObjectInitializerBase
    {
        /// <summary>
        /// Holds the Box created in Initialize, not the body the mesh object arrived with. The
        /// touch handler compares pair entries against this box's collidable to tell which side of
        /// the pair is the belt.
        /// </summary>
        private Entity _body;
        /// <summary>
        /// When true, the push follows the camera's right vector for the target. When false, it
        /// follows the opposite direction.
        /// </summary>
        bool side;
        /// <summary>
        /// Belt speed before any scaling, 10 until SetSpeed runs. Pushes on the player are also
        /// multiplied by Globals.speedPlayer.
        /// </summary>
        float Speed = 10;
        public void SetSide(bool right)
        {
            side = right;
        }
        /// <summary>
        /// Maps a level index to a speed through a fixed table: 0 gives 10, 2 gives 20 and 9 gives
        /// 90. Any value outside 0 to 9, including negatives, falls to the default of 50.
        /// </summary>
        public void SetSpeed(int speed)
        {
            switch (speed)
            {
                case 0:
                    Speed = 10;
                    break;
                case 1:
                    Speed = 15f;
                    break;
                case 2:
                    Speed = 20f;
                    break;
                case 3:
                    Speed = 30f;
                    break;

                case 4:
                    Speed = 40f;
                    break;

                case 5:
                    Speed = 39f;
                    break;

                case 6:
                    Speed = 60f;
                    break;

                case 7:
                    Speed = 70f;
                    break;

                case 8:
                    Speed = 80f;
                    break;
                case 9:
                    Speed = 90f;
                    break;
                default:
                    Speed = 50;
                    break;
            }
        }
        /// <summary>
        /// Must run before any touch event, because the handler reads _body.
        /// </summary>
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;

            // The old body leaves the physics space before the replacement is added, so only one
            // body for this mesh object is simulated. The incoming body must be a Box; otherwise
            // the as-casts yield null and reading Width throws.
            MM25DGame.Instance.PhysicsSystem.Remove(_body);
            _body = new Box(_body.Position, (_body as Box).Width, ((_body as Box).Height), (_body as Box).Length);
            meshObject.Body = _body as Box;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            // The handler is attached to the new box, so events from the removed body never reach
            // it.
            meshObject.Body.CollisionInformation.Events.PairTouching += Events_PairTouching;

            meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;

            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.StageBlock;
            tag.extra = EntityTag.EntityType.Conveyor;
            meshObject.Body.Tag = tag;
        }
        public override void Remove()
        {
        }
        void Events_PairTouching(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // Orders the pair so that entry is the belt's own collidable and entry2 is the other
            // party, whichever broad-phase slot each one landed in.
            Collidable entry = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable entry2 = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable collidable = entry as EntityCollidable;
            EntityCollidable collidable2 = entry2 as EntityCollidable;
            // Skips partners that are not entities, and enemies in the NABSEnemies and
            // InvincibleEnemies groups.
            if (collidable2 != null
                && collidable2.Entity != null
                && entry != null
                && entry2 != null
                && entry2.CollisionRules.Group != CollisionDefinitions.CollisionGroups.NABSEnemies
                && entry2.CollisionRules.Group != CollisionDefinitions.CollisionGroups.InvincibleEnemies)
            {
                Entity ent1 = collidable.Entity;
                Entity ent2 = collidable2.Entity;
                // Acts only once the narrow phase has produced contacts, not when the bounding
                // boxes merely overlap.
                if (pair.Contacts.Count > 0)
                {
                    if (ent2.Tag != null && ent2.Tag is EntityTag)
                    {
                        EntityTag tag = (EntityTag)(ent2.Tag);
                        // Only IDamageable owners in the Player group qualify, and of those only a
                        // ProtoMan gets pushed.
                        if (tag.Owner is IDamageable && ent2.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                        {
                            IDamageable damageable = (IDamageable)tag.Owner;
                            ProtoMan pm = tag.Owner as ProtoMan;
                            if (pm != null)
                            {
                                if (side)
                                {
                                    // Assigns rather than adds, so each touch replaces the
                                    // previous value. For example, Speed 20 with side true gives
                                    // Right(pm) * 20 * Globals.speedPlayer.
                                    pm.AditionalLinearSpeed = MM25DGame.Instance.Camera.Right(pm) * Speed * Globals.speedPlayer;
                                }
                                else
                                {
                                    pm.AditionalLinearSpeed = MM25DGame.Instance.Camera.Right(pm) * -Speed * Globals.speedPlayer;
                                }
                            }
                        }
                        // Checked separately from the player branch. The direction comes from the
                        // camera's right vector for the first player's robot, and the speed is not
                        // scaled by Globals.speedPlayer.
                        if (ent2.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PowerUp)
                        {
                            PowerUp powerUp = tag.Owner as PowerUp;
                            if (side)
                            {
                                powerUp.SetLinearSpeed(MM25DGame.Instance.Camera.Right(MM25DGame.Instance.Players[0].Robot) * Speed);
                            }
                            else
                            {
                                powerUp.SetLinearSpeed(MM25DGame.Instance.Camera.Right(MM25DGame.Instance.Players[0].Robot) * -Speed);
                            }
                        }
                    }
                }
            }
        }
    }
}
