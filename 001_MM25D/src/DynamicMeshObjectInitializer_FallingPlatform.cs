/*
 * Turns a mesh object into a platform that drops a short time after a player stands on it, and
 * that kills damageable things it lands on while falling. Initialize takes the object's physics
 * body, locks its rotation, tags it and hooks its touch event. It then registers the component so
 * that Update runs each frame. Update watches which body each ProtoMan player is supported by,
 * counts the delay and makes the body dynamic with a downward push. Events_PairTouching handles
 * crush damage and pits, and Reset returns the body to its original position as kinematic.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class DynamicMeshObjectInitializer_FallingPlatform : GameComponent
    {
        MeshObject meshObject;
        /// <summary>
        /// Update sets this when a player stands on the body and clears it once the delay has
        /// passed. Events_PairTouching also reads it as one condition for crush damage.
        /// </summary>
        bool falling = false;
        /// <summary>
        /// Counts milliseconds scaled by Globals.speedPlayer while falling is set. Only Reset sets
        /// it back to zero, so once it is past TIMEFALLING, any later frame with a player on the
        /// platform pushes the body again at once.
        /// </summary>
        private float _elapsedTime = 0f;
        /// <summary>
        /// Delay before the drop, in scaled milliseconds. At speedPlayer 1 with 16 ms frames, the
        /// drop starts on the 16th frame of standing, since 16 × 16 = 256 &gt; 250.
        /// </summary>
        float TIMEFALLING = 250;

        Entity _body;
        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }
        public DynamicMeshObjectInitializer_FallingPlatform()
            : base(MM25DGame.Instance)
        {

        }

        public void Initialize(MeshObject meshObject)
        {
            this.meshObject = meshObject;
            _body = meshObject.Body;

            // A zero inverse inertia tensor gives the body infinite rotational inertia, so
            // contacts can push it but never spin it.
            _body.LocalInertiaTensorInverse = new Matrix3X3();

            // The physics engine raises this event for each pair while it stays in contact, so
            // crushing and pit handling are checked on every such frame.
            _body.CollisionInformation.Events.PairTouching += Events_PairTouching;

            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.FallingPlatform;
            meshObject.Body.Tag = tag;

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {

            // Only robots that are ProtoMan are checked. Any one of them whose support entity is
            // this body starts the drop, and several players standing on it just set the same
            // flag.
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                ProtoMan prot = MM25DGame.Instance.Players[i].Robot as ProtoMan;
                if (prot != null)
                {
                    if (prot.NewBody.SupportFinder.HasSupport)
                    {
                        if (prot.NewBody.SupportFinder.SupportData != null)
                        {
                            if (prot.NewBody.SupportFinder.SupportData != null)
                            {
                                if (prot.NewBody.SupportFinder.SupportData.Value.Entity != null)
                                {
                                    if (prot.NewBody.SupportFinder.SupportData.Value.Entity.Equals(_body))
                                    {
                                        falling = true;
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // This is set again every frame so that rotation stays locked after the body turns
            // dynamic.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            if (falling)
            {
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (_elapsedTime > TIMEFALLING)
                {
                    if (_body.IsDynamic == false)
                    {
                        // On the first drop, mass 100 lets gravity act and an extra -80 Y
                        // velocity, scaled by speedPlayer, starts the fall quickly. If the body is
                        // already dynamic, only the push is added.
                        _body.BecomeDynamic(100);
                        _body.LinearVelocity += new Vector3(0, -80f, 0f) * Globals.speedPlayer;
                    }
                    else
                    {
                         _body.LinearVelocity += new Vector3(0, -80f, 0f) * Globals.speedPlayer;
                    }

                   
                    
                    // Clearing the flag here ends the delay; crush damage in Events_PairTouching
                    // continues while the dynamic body is falling.
                    falling = false;
                }
            }
            base.Update(gameTime);
        }

        public void Reset()
        {
            _elapsedTime = 0f;
            // The body is made kinematic before its position and velocity are restored. Clearing
            // falling and the timer means the next player to stand on it starts a fresh delay.
            _body.BecomeKinematic();
            _body.Position = meshObject.OriginalPosition;
            _body.LinearVelocity = Vector3.Zero;
            falling = false;
        }

        void Events_PairTouching(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {

            // The pair can list the two entries in either order, so a is whichever entry is this
            // platform and b is the other.
            Collidable a = ((pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation) ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable b = ((pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation) ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
            EntityCollidable ea = a as EntityCollidable;
            EntityCollidable eb = b as EntityCollidable;

            // Non-entity collidables, such as static geometry, are ignored, as are the two enemy
            // groups named here.
            if (eb == null || eb.Entity == null || a == null || b == null || b.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies || b.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies)
            {
                return;
            }
              Entity en = ea.Entity;
              Entity other2 = eb.Entity;

              if (other2.Tag != null && other2.Tag is EntityTag)
              {
                  EntityTag et = (EntityTag)other2.Tag;
                  // Players are never crushed. Any other IDamageable owner takes int.MaxValue
                  // explosion damage while the delay is running, or while the body is dynamic and
                  // moving down faster than 10 units per second. For example, a Y velocity of -80
                  // qualifies but -5 does not.
                  if (et.Owner is IDamageable && other2.CollisionInformation.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Player)
                  {
                      if (falling == true || (_body.IsDynamic && _body.LinearVelocity.Y < -10f))
                      {
                          (et.Owner as IDamageable).DoDamage(damageID.EXPLOSION, int.MaxValue);
                      }
                  }
                  if (other2.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Pit)
                  {
                      // Touching a pit parks the platform at float.MaxValue on every axis, stopped
                      // and kinematic, which keeps it out of play until Reset moves it back.
                      _body.Position = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                      _body.LinearVelocity = Vector3.Zero;
                        _body.BecomeKinematic();
                  }
              }
            return;
        
        }
    }
}
