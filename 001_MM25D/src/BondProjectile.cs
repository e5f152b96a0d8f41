/*
 * A glue projectile that sets the Glued flag on a ProtoMan player it touches and then removes
 * itself. One Shoot overload lobs it on a ballistic arc toward a target, with gravity added by
 * hand in Update; a falling lob that touches a stage block stops and sits there until its lifetime
 * runs out. The other overload fires it from a wall at a fixed speed along a given direction,
 * optionally after a delay. A wall shot is removed when it hits a stage block. Update handles the
 * delay, the owner's death, the per-mode velocity and the lifetime cap.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class BondProjectile : Projectile
    {
        float BULLETSPEED = 145;
        Vector3 endpos = Vector3.Zero;
        float DELAY;
        float elapsedDelay = 0;
        bool player;
        bool move = true;
        Vector3 startpos = Vector3.Zero;
        /// <summary>
        /// For size 0 the sphere is centred 2 units below the position with radius 3; for any other
        /// size it is centred 5 units above with radius 1.5.
        /// </summary>
        public BondProjectile(Vector3 position, bool player, bool ZAxis, Robot owner, int size)
            : base(new Sphere(position - new Vector3(0, (size == 0) ? 2 : -5, 0), (size == 0) ? 3 : 1.5f, 8), damageID.GLUE, ZAxis, owner)
        {
            GetsDestroyed = true;
            DoNotDestroyIfKills = true;
            AlwaysVisible = true;
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            Damage = 0f;
            if (size == 0)
                CenterOffsetY = -18f;
            else
                CenterOffsetY = -25f;

            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["BondMan"];
            if (size == 0)
                setAnimationSequence("ProjectileBig", false, 0, 0f, -1, true);
            else
                setAnimationSequence("Projectile", false, 0, 0f, -1, true);
            this.owner = owner;
            // Owner is filled in further down, before the tag is attached to the body.
            EntityTag tag = new EntityTag();
            InitialPos = position;
            Body.CollisionInformation.Events.DetectingInitialCollision += Events_DetectingInitialCollision;
            Body.CollisionInformation.Events.InitialCollisionDetected += Events_InitialCollisionDetected;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            Body.IsAffectedByGravity = false;
            tag.Owner = this;
            Body.Tag = tag;
            // 1500 / .5f is 3000. Update adds milliseconds to _lifeTime, so this is a 3000 ms cap,
            // and it replaces the 1.5 set earlier in the constructor.
            _maxLifeTime = 1500 / .5f;

        }

        void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                // Only a lobbed shot that is already falling sticks; a rising lob passes through.
                // The lifetime restarts, so a landed blob lasts a further 3000 ms.
                if (!fromWall && Body.LinearVelocity.Y < 0)
                {
                    _lifeTime = 0;
                    _maxLifeTime = 1500 / .5f;
                    move = false;
                }
            }
        }

        void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                (((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Glued = true;
                Remove();
            }
            else if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                // Lobbed shots are not removed here; the detecting handler has already stopped
                // them on the block.
                if (fromWall)
                    Remove();
            }
        }
        Vector3 InitialPos;
        Vector3 targetPos;
        public override void Shoot(Vector3 Position, Vector3 TargetPosition)
        {
            targetPos = TargetPosition;
            // (!m || i) && (!m || !i) reduces to !m, so the projectile always faces opposite to
            // the owner's sprite mirror flag.
            MirrorHz = (!owner.Sprite.MirrorHz || owner.InvertMovement()) && (!owner.Sprite.MirrorHz || !(owner.InvertMovement()));
            FullRotateZ = owner.Sprite.FullRotateZ;
            fromWall = false;
            float xDiff = TargetPosition.X - Position.X;
            float yDiff = TargetPosition.Y - Position.Y;
            float v = 100;
            float a = 85;
            // This is the launch-angle formula for speed v and gravity a, using the high-arc (+)
            // root. For xDiff 100 and yDiff 0, the discriminant is 1e8 − 72,250,000 = 27,750,000,
            // its root is about 5268, and atan(15268 / 8500) is about 1.06 rad, roughly 61°.
            float theta = (float)(Math.Atan((v * v + Math.Sqrt(v * v * v * v - a * (a * xDiff * xDiff + 2 * yDiff * v * v)))
              / (a * xDiff)));

            // A target out of reach makes the square root NaN; theta then ends at 0, a flat shot.
            if (float.IsNaN(theta))
            {
                theta = (float)(Math.Atan((v * v - Math.Sqrt(v * v * v * v - a * (a * xDiff * xDiff + 2 * yDiff * v * v)))
                    / (a * xDiff)));
                if (float.IsNaN(theta))
                    theta = 0f;
            }



            Vector3 Direction = new Vector3((float)Math.Cos(theta),
                (float)Math.Sin(theta), 0);
            // When the target is to the left, xDiff makes theta negative. Negating both components
            // turns (cos, −sin) into (−cos, +sin), an upward arc to the left.
            if (xDiff < 0)
                Direction = new Vector3(-(float)Math.Cos(theta),
                    -(float)Math.Sin(theta), 0);
            if (Direction != Vector3.Zero)
                Direction.Normalize();


            Body.LinearVelocity = Direction * v;
            AudioPlayer.PlaySfx("bondman_projectile");
        }

        bool fromWall = false;

        /// <summary>
        /// In wall mode, direction is multiplied by BULLETSPEED in every Update and is not
        /// normalised here. A positive delay parks the body at the origin until Update moves it
        /// back to startpos.
        /// </summary>
        public void Shoot(Vector3 direction, float delay)
        {
            targetPos = direction;
            fromWall = true;
            if (delay > 0)
            {
                Body.Position = new Vector3(0, 0, 0);
                DELAY = delay;
            }
            else
                AudioPlayer.PlaySfx("bondman_projectile");
        }
        public override void Update(GameTime gameTime)
        {
            // The delay clock counts from the first Update, not from the Shoot call.
            elapsedDelay += gameTime.ElapsedGameTime.Milliseconds;


            // This runs once, because DELAY is zeroed. Until then the early return skips
            // everything else, including the lifetime count.
            if (elapsedDelay > DELAY && DELAY > 0)
            {
                Body.Position = startpos;
                AudioPlayer.PlaySfx("bondman_projectile");
                DELAY = 0;
            }
            else if (DELAY > 0)
                return;

            // There is no return after Remove, so the rest of this Update still runs.
            if (owner == null || owner.IsRemoved() || owner.Life <= 0)
                Remove();
            // While physics is paused the lifetime stops counting too.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            _lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (!fromWall)
            {
                // Engine gravity is switched off for this body, so gravity is added by hand and
                // scaled by the frame time and Globals.speedEnemy.
                Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedEnemy);
                if (!move)
                    Body.LinearVelocity = Vector3.Zero;
            }
            else if (move)
                Body.LinearVelocity = targetPos * BULLETSPEED;
            else
                Body.LinearVelocity = Vector3.Zero;

            // Leaving visibility also removes the projectile before the 3000 ms cap.
            if (_lifeTime >= _maxLifeTime || !Visible)
                Remove();
            base.Update(gameTime);
        }
    }
}
