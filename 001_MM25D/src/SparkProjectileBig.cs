/*
 * A larger damaging spark, with radius 5 and damage 4, that flies along the direction stored by
 * Shoot at a speed scaled by Globals.speedPlayer. Each Update sets its velocity while it is active
 * and removes it when it goes off screen. It is also removed once its inactive lifetime reaches
 * 1.5 seconds or once it is flagged to terminate.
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
    public class SparkProjectileBig : Projectile    
    {
        Vector3 startpos;
        Vector3 endpos = Vector3.Zero;        
        Vector3 InitialDir;
        
        public SparkProjectileBig(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(
                position,
                5f), damageID.SPARKMAN, ZAxis, owner)
        {
            this.Damage = 4;
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            this._maxLifeTime = 1.5f;
            this._dist = 40f;
            this.startpos = position;
            this._player = player;

            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["SparkBusterProjectile"];
            this.setAnimationSequence("ProjectileB", true, 0, 0f, -1, true);
            
            speed = 112f;
        }
        
        /// <summary>
        /// Only the direction is kept; the Position argument has no effect, so the body starts
        /// where the constructor placed it.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            this._flyDirection = Direction;
            this.InitialDir = Direction;
        }

        void Events_InitialCollisionDetected(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                (((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Glued = true;
                this.Remove();
                return;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (this.isActive)
            {                
                    // Velocity is refreshed on every active frame: direction (0.6,0.8,0) at
                    // speedPlayer 1 gives (67.2,89.6,0), and doubling speedPlayer doubles it.
                    this._body.LinearVelocity = _flyDirection * speed * Globals.speedPlayer;
            }

            if (!Onscreen)
            {
                this.Remove();
            }

            if (!this.isActive)
            {
                // Lifetime advances only while inactive, in seconds scaled by Globals.speedPlayer,
                // so at speedPlayer 2 the 1.5 limit is reached after 0.75 real seconds.
                this._lifeTime += ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer);
                if (this._lifeTime >= this._maxLifeTime)
                {
                    this.Remove();
                }
            }

            // This check also catches _terminate, which can end the projectile while it is still
            // active.
            if (this._lifeTime >= this._maxLifeTime || this._terminate) {
                this.Remove();
            }
            base.Update(gameTime);
        }
    }
}
