/*
 * Spawns a rising drop of lava: a small dynamic box in the LavaDrop collision group, launched
 * upward at 100 units per second and drawn by a SpriteObject with the RisingLava animation. The
 * contact handler deals lethal LAVA damage to any damageable owner it touches, and the drop
 * disposes itself when it comes down onto lava or onto an untagged entity. Update also disposes it
 * once it has fallen back to or below its start height. Dispose releases the sprite and takes the
 * box out of the physics space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using static MM25D.CollisionDefinitions;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using BEPUphysics.CollisionTests;
using BEPUphysics.MathExtensions;
namespace MM25D
{
    public class RisingLava : GameComponent
    { 
        SpriteObject _sprite;  
        Box _b;
        /// <summary>
        /// The start height is the floor in Update below which a falling drop is disposed.
        /// </summary>
        Vector3 _startPos;
        float _elapsedTime;
        
        public RisingLava(Vector3 pos)
            : base(MM25DGame.Instance)
        {
            // A 10-unit cube of mass 10 is dynamic, so the space's gravity slows the upward push
            // and pulls the drop back down.
            _b = new Box(pos, 10, 10, 10, 10);
            _b.CollisionInformation.CollisionRules.Group = CollisionGroups.LavaDrop;


            _startPos = pos;
            _sprite = new SpriteObject(_b);
            _sprite.CenterOffsetY = 4;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["RisingLava"];
            _sprite.setAnimationSequence("Default", false, 0, 0.0f, -1, true);
            // add an upward velocity
            _b.LinearVelocity = new Vector3(0, 100, 0);
            MM25DGame.Instance.PhysicsSystem.Add(_b);
            _b.CollisionInformation.Events.ContactCreated += new ContactCreatedEventHandler<EntityCollidable>(Events_ContactCreated);
            
        }
        private void Events_ContactCreated(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            // A is whichever side of the pair is this drop's own collidable and B is the other
            // one; the handler's "other" argument is not used.
            Collidable A = ((pair.BroadPhaseOverlap.EntryA == _b.CollisionInformation) ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable B = ((pair.BroadPhaseOverlap.EntryA != _b.CollisionInformation) ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
            EntityCollidable entityColA = A as EntityCollidable;
            EntityCollidable entityColB = B as EntityCollidable;
            
            // Contacts with collidables that are not entities end here, with no damage and no
            // disposal.
            if (entityColA == null || entityColB == null)
                return;
            Entity entityA = entityColA.Entity;
            Entity entityB = entityColB.Entity;
            if (entityB.Tag != null)
            {
                if (entityB.Tag is EntityTag)
                {
                    EntityTag tag = (EntityTag)(entityB.Tag);
                    // int.MaxValue is passed as the amount, so any damageable owner hit by the
                    // drop receives the largest possible hit.
                    if (tag.Owner is IDamageable)
                    {
                        ((IDamageable)tag.Owner).DoDamage(damageID.LAVA, int.MaxValue);
                    }
                    // Hitting lava disposes the drop only while it is not rising, and returns
                    // either way; tagged entities of other types never dispose it here.
                    if(tag.Type == EntityTag.EntityType.Lava)
                    {
                        if(_b.LinearVelocity.Y <= 0)
                            Dispose();
                        return;
                    }
                    
                }
            }
            else
            {
                // An untagged entity disposes the drop only while it is strictly falling.
                if (_b.LinearVelocity.Y < 0)
                {
                    Dispose();
                }
            }
        }
        
        public override void Update(GameTime gameTime)
        {
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            // With a start Y of 50, the drop survives at Y 60 while rising, and is disposed on the
            // first update where its velocity is no longer upward and Y is at or below 50.
            if (_b.Position.Y <= _startPos.Y && _b.LinearVelocity.Y <= 0)
            {
                Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sprite.Dispose();
                // Dispose can be reached from the contact handler and from Update, so the box is
                // removed only while the space still contains it.
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_b))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(_b);
                }               
            }
            base.Dispose(disposing);
        }
    }
}
