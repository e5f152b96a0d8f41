/*
 * Defines two enemy-group projectiles that move at a scripted, constant velocity rather than under
 * free physics. Shoot fixes each one's heading once. Every Update then writes the body's linear
 * velocity again from that heading and a speed, adds to the lifetime, and removes the projectile
 * after 10.5 seconds or when _terminate is set. Both pierce and stay alive on contact. Both skip
 * the whole update, lifetime included, while the game's UpdatePhysics flag is off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.DataStructures;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;

namespace MM25D
{
    public class PharaohManAirProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 endpos = Vector3.Zero;
        /// <summary>
        /// Starts at 100, but Shoot raises it to 200 before the first Update reads it.
        /// </summary>
        private float SPEED = 100f;
        private Vector3 direction;

        public PharaohManAirProjectile(Vector3 position, bool ZAxis)
            : base(new Sphere(position, 2f), damageID.PHARAOHSHOT, ZAxis, null)
        {
            GetsDestroyed = false;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            pierces = true;
            _body.Tag = tag;
            _maxLifeTime = 10.5f;
            startpos = position;
            TextureResizeFactor = 0.3f;
            CenterOffsetY = -10;
            AnimationSet = Globals.AnimationSets["PharaohMan"];
            setAnimationSequence("AirProjectile", false);
            Damage = 2;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            SPEED = 200f;
            // Direction is a target point, not a heading: for Position (0,0,0) and Direction
            // (30,40,0) the normalized heading is (0.6,0.8,0) and the velocity is (120,160,0).
            direction = Direction - Position;

            // Normalizing a zero vector would give NaN components, so a target equal to Position
            // leaves the projectile at rest.
            if (direction != Vector3.Zero)
                direction.Normalize();

            _body.LinearVelocity = direction * SPEED;
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Reapplied every frame, so any change the physics step makes to speed or heading is
            // undone on the next update.
            _body.LinearVelocity = direction * SPEED;

            if (_lifeTime >= _maxLifeTime || _terminate)
                Remove();
            base.Update(gameTime);
        }
    }

    public class PharaohManLandProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 endpos = Vector3.Zero;
        public float SPEED = 200f;
        public PharaohManLandProjectile(Vector3 position, bool ZAxis, bool mirror)
            : base(new Box(position, 10, 20, 10), damageID.PHARAOHSHOT, ZAxis, null)
        {
            Damage = 6f;
            GetsDestroyed = false;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            pierces = true;
            _maxLifeTime = 10.5f;
            startpos = position;
            TextureResizeFactor = 0.3f;
            CenterOffsetY = -27;
            MirrorHz = mirror;
            AnimationSet = Globals.AnimationSets["PharaohMan"];
            setAnimationSequence("LandProjectile", false);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            SPEED = 250f;
            _flyDirection = Direction;
            InitialDir = Direction;
            // Only the raw Direction is applied here, and the next Update scales it by SPEED. A
            // Direction of (1,0,0) becomes (250,0,0) and (2,0,0) becomes (500,0,0), so the
            // vector's length sets the final speed.
            _body.LinearVelocity = Direction;
        }

        private Vector3 InitialDir;

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            _body.LinearVelocity = InitialDir * SPEED;

            if (_lifeTime >= _maxLifeTime || _terminate)
                Remove();
            base.Update(gameTime);
        }
    }
}
