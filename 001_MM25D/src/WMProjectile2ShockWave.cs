/*
 * Defines a ground shock wave fired sideways: a piercing 5 by 8 by 5 box that deals 4 damage. It
 * moves at 125 units per second along the X axis. It removes itself after 3.5 seconds or when
 * terminated.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class WMProjectile2ShockWave : Projectile
    {
        public static bool STARTWAVEUP = true;

        Vector3 endpos = Vector3.Zero;

        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;

        public WMProjectile2ShockWave(Vector3 position, Robot owner)
            : base(new Box(position, 5f, 8f, 5f), damageID.SNIPERARMOR, false, owner)
        {
            Damage = 4;
            pierces = true;
            _body.IsAffectedByGravity = true;
            // Same lifetime and damage as WMProjectile2, but the collision shape is a box instead
            // of a sphere.
            _maxLifeTime = 3500.0f;
            startpos = position;
            Body.Position = position;

            TextureResizeFactor = .3f;

            AnimationSet = Globals.AnimationSets["WilyMachine"];
            setAnimationSequence("ShockWave", false, 0, 0, -1, true);
            CenterOffsetY = -7.5f;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _lifeTime = 0;
        }

        public override void Shoot(Vector3 Position, Vector3 dir)
        {
            origin = Position;
            direction = dir;
        }

        public void Shoot(bool rightarm)
        {
            origin = Body.Position;
            // rightarm picks both the travel direction and the sprite mirroring: true sends the
            // wave along +X, mirrored, and false along -X, unmirrored.
            if(rightarm)
            {
                MirrorHz = true;
                direction = Vector3.UnitX;
            }
            else
            {
                direction = -Vector3.UnitX;
                MirrorHz = false;
            }
        }


        public override void Update(GameTime gameTime)
        {
            if (this.isActive)
                _body.LinearVelocity = direction * 125.0f;
            _lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
