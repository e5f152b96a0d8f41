/*
 * Builds a player or enemy shot. Its collision radius, sprite sequence, vertical offset, damage
 * and damage ID are all chosen from the charge level in the constructor. Shoot only records the
 * direction. Update then drives the physics body along that direction at a fixed speed scaled by
 * Globals.speedEnemy. Once the shot is no longer active, Update counts a 1.5 second lifetime and
 * removes the shot when it runs out. A pending termination removes it at once, and the base update
 * runs last each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;

namespace MM25D
{
    public class PharaohShot : Projectile
    {

        Vector3 startpos;
        Vector3 InitialDir;
        private int level;
        /// <summary>
        /// Sphere radius follows charge: 3 gives 5.75, 2 gives 4.25, and any other value, including
        /// 0 or 4, gives 2.4. The damage ID passed here is overwritten below according to level.
        /// </summary>
        public PharaohShot(Vector3 position, float init, bool player, bool ZAxis, Robot owner, int charge)
            : base(new Sphere(position, charge == 3 ? 5.75f : (charge == 2 ? 4.25f : 2.4f)), damageID.PHARAOHSHOTS, ZAxis, owner)
        {
            level = charge;

            // Player shots and enemy shots are placed in separate collision groups, Weapons and
            // EWeapons.
            if (player)
            {
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            }
            else
            {
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            }
            // Lifetime is in seconds here, 1.5, and Update only adds to it after the shot stops
            // being active.
            this._maxLifeTime = 1500 / 1000f;
            this._dist = 40;
            startpos = position;


            this._player = player;
            FullRotateZ = owner.Sprite.FullRotateZ;
            this.TextureResizeFactor = 0.3f;
            this.CenterOffsetY = -15;
            AnimationSet = Globals.AnimationSets["Pharaoh Shot"];
            // Only the largest charge keeps flying after a kill, through DoNotDestroyIfKills.
            if (level == 3)
            {
                setAnimationSequence("Big", false);
                this.CenterOffsetY = -11;
                this.DoNotDestroyIfKills = true;
                this.Damage = 3;
                this._did = damageID.PHARAOHSHOTL;
            }
            else if (level == 2)
            {
                setAnimationSequence("Medium", false);
                this.CenterOffsetY = -17;
                this.Damage = 2;
                this._did = damageID.PHARAOHSHOTM;
            }
            else
            {
                this.Damage = 1;
                setAnimationSequence("Small", false);
                this.CenterOffsetY = -12;
                this._did = damageID.PHARAOHSHOTS;
            }
            this.speed = 190;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }


        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;

            InitialDir = Direction;
        }

        public override void Update(GameTime gameTime)
        {
            if (isActive)
            {
                _body.LinearVelocity = _flyDirection * speed * Globals.speedEnemy;
            }
            if (!isActive)
            {
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
                if (_lifeTime >= _maxLifeTime)
                {
                    Remove();
                }
            }
            if (_terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
