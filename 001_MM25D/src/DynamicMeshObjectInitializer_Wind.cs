/*
 * Turns a level mesh object into an invisible wind zone. Initialize rebuilds its body as a
 * same-size Box, sets its personal rule to NoNarrowPhaseUpdate and its group to Water, hides the
 * mesh and tags the body as Wind, with the Wind object w in the tag's extra field. SetSide writes
 * the direction into w.right, and SetSpeed writes a speed from a table into w.Speed. The class's
 * own Speed field starts at 10 but only reaches w through SetSpeed.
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
    public class DynamicMeshObjectInitializer_Wind : DynamicMeshObjectInitializerBase
    {
        Entity _body;
        float Speed = 10;
        /// <summary>
        /// Holds the direction flag and speed that SetSide and SetSpeed write.
        /// </summary>
        Wind w = new Wind();
        public void SetSide(bool right)
        {
            w.right = right;
        }
        /// <summary>
        /// Uses the same table as the conveyor belt except that index 0 gives 14. For example, 4
        /// gives 40, and any index outside 0 to 9 gives 50.
        /// </summary>
        public void SetSpeed(int speed)
        {
            switch (speed)
            {
                case 0:
                    Speed = 14f;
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
            w.Speed = Speed;
        }
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;

            // The old body leaves the physics space before the replacement is added. The incoming
            // body must be a Box for the size casts to succeed.
            MM25DGame.Instance.PhysicsSystem.Remove(_body);
            _body = new Box(_body.Position, (_body as Box).Width, ((_body as Box).Height), (_body as Box).Length);
            meshObject.Body = _body as Box;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            // With NoNarrowPhaseUpdate, overlapping bodies get a pair but no contact solving, so
            // they pass through the volume instead of being pushed out.
            meshObject.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
            meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Water;

            // Hidden, so only the volume's tag and physics remain.
            meshObject.ShouldBeVisible = false;


            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            // Places w in the tag, whose type is set to Wind.
            tag.extra = w;
            tag.Type = EntityTag.EntityType.Wind;
            meshObject.Body.Tag = tag;
        }
        public override void Remove()
        {
        }
    }
}
