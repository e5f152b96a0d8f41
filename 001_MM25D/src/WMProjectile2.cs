/*
 * Defines an aimed projectile: a piercing sphere of radius 5 that deals 4 damage. It is driven at
 * a constant 175 units per second toward a target chosen at Shoot time. It removes itself after
 * 3.5 seconds or when terminated.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class WMProjectile2 : Projectile
    {
        public static bool STARTWAVEUP = true;

        Vector3 endpos = Vector3.Zero;

        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;

        public WMProjectile2(Vector3 position, Robot owner)
            : base(new Sphere(position, 5f), damageID.SNIPERARMOR, false, owner)
        {
            Damage = 4;
            pierces = true;
            _body.IsAffectedByGravity = true;
            _maxLifeTime = 3500.0f;
            startpos = position;
            Body.Position = position;

            TextureResizeFactor = .3f;

            AnimationSet = Globals.AnimationSets["WilyMachine"];
            setAnimationSequence("Projectile", false, 0, 0, -1, true);
            CenterOffsetY = -7.5f;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _lifeTime = 0;
        }

        public override void Shoot(Vector3 Position, Vector3 dir)
        {
            origin = Position;
            direction = dir;
        }

        public void Shoot(Vector3 targetPos)
        {
            // Aims from the body's current position, so the projectile must already be placed
            // there; normalizing makes the speed independent of the distance to the target.
            origin = Body.Position;


            direction = targetPos - origin;
            direction.Normalize();
        }


        public override void Update(GameTime gameTime)
        {
            if (this.isActive)
                _body.LinearVelocity = direction * 175.0f;
            // Adds whole milliseconds of frame time, e.g. 16 for a 16.7 ms frame, so about 219
            // such frames reach the 3500 ms limit.
            _lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                Remove();
            }
           base.Update(gameTime);
        }
    }
}
