/*
 * A straight-flying projectile used by the eight-direction weapon, taking its animation set and
 * sequence from the caller. Shoot normalises the direction, and Update reapplies the velocity each
 * frame, scaled by the global enemy speed. Its life time advances with the global player speed,
 * and it is removed once that time passes 1.5 seconds and it is no longer visible.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D.Weapons
{
    public class EightBusterProjectile : Projectile
    {
        /// <summary>
        /// Public so the firing weapon can raise the speed after Shoot; Update uses the new value
        /// from the next frame on.
        /// </summary>
        public float BULLETSPEED = 16;
        Vector3 startpos;
        Vector3 endpos = Vector3.Zero;

        bool player;
        Vector3 InitialDir;
        

        public EightBusterProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner, string animSet, string anim) :
            base(new Sphere(position, 2), damageID.ELECN, ZAxis, owner)
        {
           
            AlwaysVisible = false;
            _maxLifeTime = 1.5f;

            startpos = position;

            this.player = player;

         
            CenterOffsetY = -54.5f;

            TextureResizeFactor = 0.3f;

            ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            this.AnimationSet = Globals.AnimationSets[animSet];

            FullRotateZ = owner.Sprite.FullRotateZ;
            setAnimationSequence(anim, false, 0, 0, -1, true);

            EntityTag et = new EntityTag();
            et.Owner = this;
            Body.Tag = et;

            this.owner = owner;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // Normalising gives diagonal directions, such as up plus camera right, the same speed
            // as straight ones.
            Direction.Normalize();

            _flyDirection = Direction;
            this.InitialDir = Direction;
            _body.LinearVelocity = InitialDir * BULLETSPEED; /*Speed Adjustment*/
            
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }

            // Life time advances at the player speed factor, so a change to that factor stretches
            // or shortens the time before removal.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            if (_active)
            {
                _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
            }
            // A projectile still visible after 1.5 seconds keeps flying until it leaves view.
            if (_lifeTime >= _maxLifeTime && !this.Visible)
            {
                this.Remove();

            }

            
            

            base.Update(gameTime);
        }
    }
}
