/*
 * Defines a spherical enemy projectile that ignores gravity, plays a trident sound and animation,
 * and removes itself after a scaled lifetime. The constructor sets up the body, sprite and
 * collision group. Shoot sets the velocity once. Update only ages the projectile and then hands
 * off to the base update.
 */
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;

namespace MM25D
{
    public class LaserProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 origin;
        private Vector3 endpos = Vector3.Zero;

        public LaserProjectile(Vector3 position, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3), damageID.SPLASHWOMANTRIDENT, ZAxis, owner)
        {
            this.Damage = 6; 
            // Gravity is off, so the sphere keeps the straight-line velocity that Shoot gives it.
            _body.IsAffectedByGravity = false;
            this._maxLifeTime = 1.5f;
            this.startpos = position;
            CenterOffsetY = -10;
            TextureResizeFactor = 0.3f;

            AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.setAnimationSequence("Splash_trident", false, 0, 0, -1, true);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        public override void Shoot(Vector3 Position, Vector3 target)
        {
            AudioPlayer.PlaySfx("laser_trident");
            this.origin = Position;
            Vector3 pos = target - Position;
            pos = target; 
            // Velocity is the target argument scaled by 230; for example, a target of (1,0,0)
            // moves the sphere at 230 units per second along X.
            _body.LinearVelocity = pos * 230; 
        }

        public override void Update(GameTime gameTime)
        {
            // Lifetime advances in seconds scaled by game speed: with speedPlayer at 1 the shot
            // lasts 1.5 seconds, and at 0.5 it lasts 3. A set _terminate flag removes it at once.
            this._lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if(_lifeTime >= _maxLifeTime || _terminate)
                this.Remove();
            base.Update(gameTime);
        }

    }
}
