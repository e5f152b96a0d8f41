/*
 * Turns a level mesh object into an invisible time zone. Initialize rebuilds its body as a
 * same-size Box, sets its personal rule to NoNarrowPhaseUpdate and its group to Water, hides the
 * mesh and tags the body as Time, with the Time object w in the tag's extra field. SetSpeed picks
 * a value from a table and writes it into w.Speed. The Speed field is only copied into w by
 * SetSpeed, so its starting value of 10 never reaches w unless SetSpeed is called.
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
    public class DynamicMeshObjectInitializer_Time : DynamicMeshObjectInitializerBase
    {
        Entity _body;
        float Speed = 10;
        Time w = new Time();
        /// <summary>
        /// Indices 0 to 8 map to 0.1 through 0.9 in steps of 0.1, so 3 gives 0.4. Index 9 gives
        /// 0.1, and any other value gives 1.
        /// </summary>
        public void SetSpeed(int speed)
        {
            switch (speed)
            {
                case 0:
                    Speed = 0.1f;
                    break;
                case 1:
                    Speed = 0.2f;
                    break;
                case 2:
                    Speed = 0.3f;
                    break;
                case 3:
                    Speed = 0.4f;
                    break;

                case 4:
                    Speed = .5f;
                    break;

                case 5:
                    Speed = .6f;
                    break;

                case 6:
                    Speed = .7f;
                    break;

                case 7:
                    Speed = .8f;
                    break;

                case 8:
                    Speed = .9f;
                    break;
                case 9:
                    Speed = 0.1f;
                    break;
                default:
                    Speed = 1f;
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
            // Places w in the tag, whose type is set to Time.
            tag.extra = w;
            tag.Type = EntityTag.EntityType.Time;
            meshObject.Body.Tag = tag;
        }
        public override void Remove()
        {

        }
    }
}
