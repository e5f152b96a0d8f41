/*
 * A QuickMan boomerang that flies out, passes a set point, stops and waits, then flies back toward
 * the closest player. Shoot aims it at 130 units per second. Update runs a small state machine
 * with forward, increasing and _elapsedTime, and removes the projectile when its scaled lifetime
 * runs out. SetRealTarget should be called before updates start, because realTarget otherwise
 * stays at the zero vector.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class QuickManProjectile : Projectile
    {
        /// <summary>
        /// Forward is true until the single wait-and-return has happened; increasing turns true
        /// once the projectile has come within 10 units of realTarget.
        /// </summary>
        bool forward = true;
        float _elapsedTime = 0;
        Vector3 startpos, endpos = Vector3.Zero, origin, target, realTarget;
        float waitingTime = 1000;
        bool increasing = false;

        public QuickManProjectile(Vector3 position, float init, bool ZAxis, Robot owner) :
            base(
                new Sphere(position, 2), // BoundingBox para Sphere
                damageID.QUICKBOOMERANG,// Damage
                ZAxis, owner)
        {
            Damage = 2;
            // Lifetime in milliseconds, counted at Globals.speedPlayer.
            _maxLifeTime = 10000;
            startpos = position;
            pierces = true;
            CenterOffsetY = -52;
            AlwaysVisible = true;
            TextureResizeFactor = .3f;
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("Quick Boomerang", false, 0, 0, -1, true);

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            Body.Tag = tag;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
         
            // Spin is set for the opposite of ZAxis.
            RotateZ = !ZAxis;
        }

        public void SetRealTarget(Vector3 realTarget)
        {
            this.realTarget = realTarget;
        }

        public override void Shoot(Vector3 origin, Vector3 target)
        {
            this.origin = origin;
            this.target = target - new Vector3(0, 20, 0);

            // The direction runs from the current body position to the given target; a zero
            // direction leaves the velocity at zero. Example: a target 30 units straight right
            // gives a velocity of (130, 0, 0).
            Vector3 dir = target - Body.Position;
            if (dir != Vector3.Zero)
                dir.Normalize();
            
            _body.LinearVelocity = dir * 130;

        }

        public override void Update(GameTime gameTime)
        {
            if (Vector3.Distance(realTarget, Body.Position ) < 10)
                increasing = true;

            if (forward && increasing)
            {
                // After passing within 10 units of realTarget, it keeps flying until it is more
                // than 30 units away or off screen. It then holds still each frame while the wait
                // time builds up.
                if (Vector3.Distance(realTarget, Body.Position) > 30 || !OnScreen() )
                {
                    Body.LinearVelocity = Vector3.Zero;
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;

                    // After 1000 ms it re-aims from where it stopped at the closest player's body.
                    // Because forward is now false, this wait happens only once.
                    if (_elapsedTime >= waitingTime)
                    {
                        forward = false;
                        _elapsedTime = 0;
                        Shoot(Body.Position, owner.ClosestPlayer().Robot.Sprite.Body.Position);
                    }
                }
            }
            // Example: at a speedPlayer of 0.5, the 10000 ms lifetime takes 20 real seconds.
            _lifeTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            if (_lifeTime >= _maxLifeTime || _terminate)
                Remove();

            base.Update(gameTime);
        }
    }
}
