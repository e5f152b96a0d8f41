/*
 * A boomerang projectile thrown in an upward arc. Shoot launches its sphere body at 300 units up
 * with a 60-unit sideways push, and each Update takes 20 units off the vertical speed, so the
 * projectile rises and then falls back. It does nothing until Shoot has been called, and it
 * removes itself once its scaled lifetime reaches the maximum.
 */
using System;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;

namespace MM25D
{
    public class BelmontBoomerangProjectile : Projectile
    {
        Vector3 dir, pos;
        bool shot, right, ZAxis;
        float _elapsedtime = 0;
        public BelmontBoomerangProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3), damageID.QUICKBOOMERANG, ZAxis, owner)
        {
            CenterOffsetY = -20;
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;
            Body.Tag = tag;
            pos = position;
            _player = player;
            this.owner = owner;
            this.ZAxis = ZAxis;
            this.FullRotateZ = owner.Sprite.FullRotateZ;
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["Quick Boomerang"];
            this.setAnimationSequence("BBAMQuick", false, 0, 0, -1, true);
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            shot = true;
            _flyDirection = Direction;
            dir = Direction;
            angle = 0;
            // A positive X or Z counts as right; a direction with both at zero or below goes left.
            if (dir.X > 0 || dir.Z > 0)
            {
                right = true;
            }
            else
            {
                right = false;
            }
            // The sideways push goes along X when the owner's ignored axis is Z, and along Z
            // otherwise. For example, a throw to the right with the push along X starts at
            // velocity (60, 300, 0).
            if (this.owner.CurrentIgnoredAxisISZ())
                _body.LinearVelocity = new Vector3(0, 300, 0) + new Vector3(right ? 60 : -60, 0, 0);
            else
                _body.LinearVelocity = new Vector3(0, 300, 0) + new Vector3(0, 0, right ? 60 : -60);
        }

        float angle = 180f;
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            if (!shot)
                return;
            // Lifetime is counted in seconds, scaled by the global player speed factor.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_lifeTime >= _maxLifeTime)
            {
                // Removal does not return, so gravity and base.Update still run on this frame.
                Remove();
            }
            // Gravity is applied per update, not per second: 300 / 20 = 15 updates bring the
            // launch's vertical speed to zero, ignoring other forces.
            _body.LinearVelocity += new Vector3(0, -20, 0);
            base.Update(gameTime);
        }
    }
}
