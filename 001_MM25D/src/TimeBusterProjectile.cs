/*
 * Time Buster shot: a box body in the EWeapons group that ramps its speed linearly to full over
 * its first 100 scaled milliseconds, then flies straight. While it exists, every
 * MegaBusterProjectile that forms a collision pair with it has hitInvincible called. Shoot stores
 * the direction, and Update drives the speed ramp, advances the timers and removes the shot once
 * it is no longer Visible or _terminate is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;

namespace MM25D
{
    public class TimeBusterProjectile : Projectile
    {
        bool player;

        Vector3 startpos;
        private Vector3 endpos = Vector3.Zero;

        Vector3 InitialDir;
        /// <summary>
        /// Length of the speed ramp, in milliseconds of _elapsed.
        /// </summary>
        private float TIMEUNTILSPEEDREACH = 100;
        private float BULLETSPEED = 150;

        private float _elapsed;
        private float SPEED;

        public TimeBusterProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Box(position, 10, 6, 10), damageID.TIMEBUSTER, ZAxis, owner)
        {
            AlwaysVisible = false;
            _maxLifeTime = 1.5f;
            startpos = position;

            this.player = player;
            // Piercing stays on, so player StarCrash stars do not call hitInvincible on this shot.
            pierces = true;

            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            CenterOffsetY = -49;

            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["TimeBuster"];

            // The owner must be a ProtoMan; for any other owner the cast gives null and this call
            // throws.
            if ((owner as ProtoMan).NewBody.isFullyTouchingGround())
            {

                setAnimationSequence("Projectile1", false, 0, 0f, -1, true);
                // Only the animation depends on ground contact. Both branches fly at BULLETSPEED,
                // 150.
                SPEED = BULLETSPEED;
            }
            else
            {
                SPEED = BULLETSPEED;
                setAnimationSequence("Projectile2", false, 0, 0f, -1, true);
            }

            MirrorHz = owner.Sprite.MirrorHz;

            this.Body.CollisionInformation.Events.PairCreated += Events_PairCreated;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }

        /// <summary>
        /// Runs when the broad phase first pairs this body with another, which happens as soon as
        /// their bounding boxes overlap and before any contact is confirmed.
        /// </summary>
        void Events_PairCreated(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.BroadPhaseEntries.BroadPhaseEntry other, BEPUphysics.NarrowPhaseSystems.Pairs.NarrowPhasePair pair)
        {
            if (other is BEPUphysics.Collidables.MobileCollidables.EntityCollidable &&
                (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity != null &&
                (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag is EntityTag)
            {
                if ((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is MegaBusterProjectile))
                {
                    (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as MegaBusterProjectile).hitInvincible();
                }
            }
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;

            InitialDir = Direction;
            // Full speed is set at once, but the next Update replaces it with the ramped value.
            _body.LinearVelocity = InitialDir * SPEED;
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            // _elapsed is kept in milliseconds and _lifeTime in seconds. Both are scaled by
            // speedPlayer, and both stop while physics is paused.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_active)
            {
            if (_elapsed >= TIMEUNTILSPEEDREACH)
            {
                _body.LinearVelocity = InitialDir * SPEED;
            }
            else
            {
                // Linear ramp: at an _elapsed of 50, the speed is 50 / 100 * 150 = 75 along
                // InitialDir. A non-unit direction scales the speed as well.
                float speedtoreach = (_elapsed / TIMEUNTILSPEEDREACH) * SPEED;
                _body.LinearVelocity = InitialDir * MathHelper.Clamp(speedtoreach, 0, SPEED);
            }
            }
            

            // The shot is removed whenever it is not Visible or _terminate is set.
            if ((_lifeTime >= _maxLifeTime && !Visible) || _terminate || !Visible)
                Remove();
            base.Update(gameTime);
        }
    }
}
