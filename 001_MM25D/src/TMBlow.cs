/*
 * A tornado gust that rises from its spawn point and damages robots in the player collision group
 * on contact. Its upward speed ramps linearly from 0 to FINALSPEED over TIMETOSPEEDUP milliseconds
 * and then holds. Construction switches the owning TornadoBuster active. The gust whose index is 3
 * switches it back off when it is removed, which happens only once LIFETIME has passed and the
 * sprite is off screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables;



namespace MM25D
{
    public class TMBlow:SpriteObject
    {
        
        /// <summary>
        /// LIFETIME and TIMETOSPEEDUP are milliseconds, matching the ElapsedGameTime.Milliseconds
        /// sum kept in _lifetime.
        /// </summary>
        float LIFETIME = 1000; /*1 sec*/
        float FINALSPEED = 200;
        float TIMETOSPEEDUP = 1000;
        float _lifetime;
        TornadoBuster parent;
        Dictionary<Robot, float> enemiesHit;
        int _index;
        public TMBlow(Vector3 position, float width, float depth, bool xaxis, TornadoBuster p, int index, bool physics = true) :
            base(new Box(position, 10, 10, 10))
        {
            _index = index;
            _size = 20;
            parent = p;
            // Marks the launcher active for as long as this set of gusts exists; it is cleared
            // again in Update by the gust with index 3.
            parent.SetActive(true);
            enemiesHit = new Dictionary<Robot, float>();
            
            TextureResizeFactor = 0.3f; 
            this.AnimationSet = Globals.AnimationSets["TornadoBlow"];
            setAnimationSequence("Blow", false, 0, 0, -1, true);
            
            
            // With physics off, no body is added and no contact handler is attached, so the gust
            // never deals damage.
            if (physics)
            {
                MM25DGame.Instance.PhysicsSystem.Add(Body);
                ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
                Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;

                EntityTag et = new EntityTag();
                et.Owner = this;
                et.Type = EntityTag.EntityType.TornadoBlow;
                et.extra = "Blow";
                Body.Tag = et;
            }
            if(xaxis)
            {
                RotateZ = xaxis;   
            }
        }
        void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, ContactData contact)
        {
            // Damage is applied only when the other collidable is in the Player group, is an
            // entity with a tag, and that tag's owner is a Robot; it deals 4 points with the
            // TORNADOSHOT id on every contact the engine creates.
            if ((((BroadPhaseEntry)other).CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player) && other is EntityCollidable && ((EntityCollidable)other).Entity != null && ((EntityCollidable)other).Entity.Tag != null
                && (((EntityCollidable)other).Entity.Tag as EntityTag).Owner is Robot)
            {
                ((((EntityCollidable)other).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(damageID.TORNADOSHOT, 4);

            }
        }
        
        public override void Update(GameTime gameTime)
        {
            _lifetime += gameTime.ElapsedGameTime.Milliseconds;

            // Linear ramp: at 500 ms the upward speed is Lerp(0, 200, 0.5) = 100, and from 1000 ms
            // on it stays at 200.
            if(_lifetime < TIMETOSPEEDUP)
            {
                Body.LinearVelocity = Vector3.Up * MathHelper.Lerp(0, FINALSPEED, _lifetime / TIMETOSPEEDUP);
            }
            else
            {
                Body.LinearVelocity = Vector3.Up * FINALSPEED;
            }


            TextureResizeFactor = 0.3f;

            // Both conditions are needed, so a gust still on screen keeps rising past its lifetime
            // until it leaves the view.
            if (_lifetime > LIFETIME && !OnScreen())
            {
                if (_index == 3)
                {
                    parent.SetActive(false);
                }
               Remove();
            }
            base.Update(gameTime);
        }

    }
}
