/*
 * A small spark projectile that deals no damage but stuns a ProtoMan it touches. It stays still
 * until its animation sequence reports two frames, then moves at a fixed speed along the direction
 * given to Shoot. A collision handler subscribed in the constructor removes it on contact with the
 * Player collision group. It is also removed when off screen, or once it has been inactive for 1.5
 * scaled seconds.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.MathExtensions;
#endregion

namespace MM25D 
{ 
    public class SparkProjectile : Projectile    
    {
        Vector3 startpos;
        Vector3 endpos = Vector3.Zero;        
        Vector3 InitialDir;
        
        public SparkProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(
                position,
                2f), damageID.SPARKMAN, ZAxis, owner)
        {
            this.Damage = 0;
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;            
            // Lifetime is measured in seconds of time scaled by Globals.speedPlayer and counted
            // only while the projectile is inactive.
            this._maxLifeTime = 1.5f;
            this._dist = 40f;
            this.startpos = position;
            this._player = player;
            // Subscribing here makes Events_InitialCollisionDetected run when contact with another
            // collidable begins.
            this.Body.CollisionInformation.Events.InitialCollisionDetected += new BEPUphysics.Collidables.Events.InitialCollisionDetectedEventHandler<BEPUphysics.Collidables.MobileCollidables.EntityCollidable>(Events_InitialCollisionDetected);

            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["SparkBusterProjectile"];
            this.setAnimationSequence("ProjectileA", true, 0, 0f, -1, true);

            speed = 85f;
        }
        
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            this._flyDirection = Direction;
            this.InitialDir = Direction;
        }

        void Events_InitialCollisionDetected(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                // Assumes the player collidable's Tag is a CharacterSynchronizer whose body Tag is
                // an EntityTag owned by a ProtoMan. The sound plays only when the target is not
                // already stunned, so hitting a stunned target is silent.
                if (!((((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Stunned))                
                    AudioPlayer.PlaySfx("enker_discharge_big");
                
                (((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Stunned = true;
                this.Remove();
                return;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Velocity is set only while the current sequence has exactly two frames, and it is
            // not scaled by Globals.speedPlayer: a diagonal such as (0.707,0.707,0) at speed 85
            // gives about (60,60,0).
            if (getAnimationSequence() != null && getAnimationSequence().NumFrames == 2 && this.isActive)
            {              
                    this._body.LinearVelocity = _flyDirection * speed;
            }

            if (!Onscreen)
            {
                this.Remove();
            }

            if (!this.isActive)
            {
                this._lifeTime += ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer);
                if (this._lifeTime >= this._maxLifeTime)
                {
                    this.Remove();
                }
            }
            base.Update(gameTime);
        }
    }
}
