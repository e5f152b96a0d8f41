/*
 * Defines the sphere projectile that SniperArmor fires. The constructor sets its damage, its
 * 1.5-second lifetime, its sprite and its enemy-weapon collision group. Shoot turns a target point
 * into a fixed unit direction, and Update keeps pushing the body along that direction until the
 * lifetime runs out or the projectile is flagged to terminate.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;



namespace MM25D
{
    public class SAProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 origin;
        private Vector3 direction;
        private Vector3 endpos = Vector3.Zero;


        public SAProjectile(Vector3 position, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2.0f), damageID.SNIPERARMOR, ZAxis, owner)
        {
            Damage = 2;
            _body.IsAffectedByGravity = true;
            _maxLifeTime = 1.5f;
            startpos = position;
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.setAnimationSequence("buster", false, 0,0 );
            CenterOffsetY = -7.5f;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        public override void Shoot(Vector3 Position, Vector3 target)
        {
            AudioPlayer.PlaySfx("sniperarmor_shoot");
            origin = Position;
            direction = target - Position;
            // Normalizing makes the speed 240 times Globals.speedPlayer whatever the distance to
            // the target, so only the angle of the target point matters.
            direction.Normalize();
            _body.LinearVelocity = direction * 240 * Globals.speedPlayer;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            if (isActive)
            {
                // The velocity is rewritten on every active frame, so gravity on the body cannot
                // build up across frames and the flight stays straight.
                _body.LinearVelocity = direction * 240 * Globals.speedPlayer;
            }
            // Lifetime advances in scaled time, so a slowed game lengthens the flight.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_lifeTime >= _maxLifeTime || _terminate)
                Remove();
            base.Update(gameTime);
        }
    }
}
