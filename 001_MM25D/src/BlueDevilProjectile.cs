using System;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// A projectile fired by a Blue Devil.
    /// </summary>
    public class BlueDevilProjectile : Projectile
    {
        /// <summary>
        /// The projectile's starting position.
        /// </summary>
        Vector3 startpos;

        /// <summary>
        /// Intended endpoint in 3D space the projectile is travelling towards.
        /// </summary>
        Vector3 endpos = Vector3.Zero;

        /// <summary>
        /// Direction in which the projectile is moving.
        /// </summary>
        private Vector3 dir, origin;

        public float SPEED = 140;

        /// <summary>
        /// Deploy a new Blue Devil projectile. Follows standard conventions of all projectile classes.
        /// </summary>
        /// <param name="position">Initial position in 3D space</param>
        public BlueDevilProjectile(Vector3 position, float init, bool ZAxis, Robot owner, float _SPEED)
            : base(new Sphere(position, 4), damageID.PETITSNAKEY, ZAxis, owner)
        {
            Damage = 3;
            _body.IsAffectedByGravity = true;
            pierces = true;
            _maxLifeTime = 1.5f;
            startpos = position;
            CenterOffsetY = -6;
            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["BlueDevil"];
            setAnimationSequence("Projectile", false, 0, 0, -1, true);

            this.Body.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.EWeapons;

            // A speed of zero keeps the default of 140.
            if (_SPEED != 0)
                SPEED = _SPEED;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            this.Body.Tag = tag;
        }

        /// <summary>
        /// Shoot the projectile forward.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            AudioPlayer.PlaySfx("bluedevil_projectile");
            origin = Position;
            Vector3 Dir = target -Position;
            // If target equals Position the difference is the zero vector, and normalizing it
            // gives no usable direction.
            Dir.Normalize();
            dir = Dir;
            _body.LinearVelocity = Dir * SPEED;
        }

        /// <summary>
        /// Updates the projectile's properties.
        /// </summary>
        /// <param name="gameTime">The engine's GameTime.</param>
        public override void Update(GameTime gameTime)
        {
            // A projectile whose owner is gone or dead is removed before anything else runs this
            // frame.
            if (owner == null || owner.Life <= 0)
            {
                Remove();
                return;
            }

            // Lifetime grows with game speed, so at half speed the 1.5 second limit takes 3 real
            // seconds.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // Lifetime alone does not remove the projectile while it is still onscreen; only
            // _terminate removes it early.
            if ((_lifeTime >= _maxLifeTime && !Onscreen) || _terminate)
            {
                Remove();
            }

            if (isActive)
                _body.LinearVelocity = dir * SPEED * Globals.speedPlayer;

            base.Update(gameTime);
        }
    }
}
