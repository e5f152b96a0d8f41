/*
 * Defines a lobbed projectile owned by a WilyMachine2: a small dynamic sphere launched at 200
 * units per second. It follows a gravity arc that Update adds by hand. It ignores time slowing and
 * is removed once its lifetime ends or it is terminated while off screen, or as soon as its owner
 * is dying.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class WMProjectile3 : Projectile
    {
        public static bool STARTWAVEUP = true;

        Vector3 endpos = Vector3.Zero;

        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;
        WilyMachine2 _owner;

        public WMProjectile3(Vector3 position, Robot owner)
            : base(new Sphere(position, 1f), damageID.SNIPERARMOR, false, owner)
        {
            Damage = 3;
            pierces = true;
            _owner = owner as WilyMachine2;
            AlwaysVisible = true;
            _body.IsAffectedByGravity = true;
            _maxLifeTime = 10000.0f;
            // Dynamic body with mass 10, so the physics engine integrates its velocity between
            // updates.
            _body.BecomeDynamic(10f);
            AffectedByTimeMan = false;
            startpos = position;
            speed = 200f;
            Body.Position = position; 
        
            TextureResizeFactor = .3f;

            AnimationSet = Globals.AnimationSets["WilyMachine"];
            setAnimationSequence("ProjectileB", false, 0, 0, -1, true);
            CenterOffsetY = -7.5f;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _lifeTime = 0;
        }

        /// <summary>
        /// Left empty so that time-slow effects do not change this projectile.
        /// </summary>
        public override void StartTimeSlow()
        {
            
        }

        public override void StopTimeSlow()
        {
            
        }

        public override void Shoot(Vector3 Position, Vector3 dir)
        {
            origin = Position;
            direction = dir;
            Body.Position = origin;
            // Only the initial velocity is set here; later changes come from the gravity term
            // added in Update.
            Body.LinearVelocity = dir * speed;
        }

        public override void Update(GameTime gameTime)
        {
            _lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            // Lifetime still advances before this early return when no physics system exists.
            if (MM25DGame.Instance.PhysicsSystem == null)
                return;
            // Each update adds gravity times the frame's seconds, e.g. 0.016 of the gravity vector
            // for a 16 ms frame.
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * (float)gameTime.ElapsedGameTime.TotalSeconds; //Add gravity model.

            // && binds tighter than ||, so expiry or termination counts only while off screen,
            // whereas a dying owner removes the projectile wherever it is.
            if ((_lifeTime >= _maxLifeTime || _terminate) && !OnScreen() || _owner.State == WILYMACHINE2STATE.DYING)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
