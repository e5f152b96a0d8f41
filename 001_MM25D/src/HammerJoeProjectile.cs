/*
 * A sledgehammer projectile: a sphere of radius 2.5 that flies along the direction given to Shoot
 * at 140 units per second, scaled by Globals.speedPlayer. Update removes it after 10.5 scaled
 * seconds, when it leaves the screen, or when it is flagged to terminate. The constructor tags the
 * body with this projectile and hooks PairCreated. Any tagged MegaBusterProjectile whose
 * broad-phase pair with it is created is then told hitInvincible.
 */
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MM25D
{
    public class HammerJoeProjectile : Projectile
    {
        Vector3 startpos, InitialDir;
        Vector3 endpos = Vector3.Zero;
        public HammerJoeProjectile(Vector3 position, bool mirror, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2.5f), damageID.HAMMERJOE, ZAxis, owner)
        {
            Damage = 2;
            _maxLifeTime = 10.5f;
            startpos = position;
            Size = 20;
            pierces = true;
            CenterOffsetY = -54;
            MirrorHz = mirror;
            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["HammerJoe"];
            setAnimationSequence("SledgeHammer", false, 0, 0, -1, true);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            EntityTag _newTag = new EntityTag();
            _newTag.Owner = this;
            _newTag.Type = EntityTag.EntityType.WeaponProjectile;
            Body.Tag = _newTag;
            Body.CollisionInformation.Events.PairCreated += Events_PairCreated;
        }

        private void Events_PairCreated(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            // Returns early unless the other entry is an entity collidable whose entity exists and
            // carries an EntityTag, so static geometry and untagged bodies are ignored.
            if (!(other is EntityCollidable) ||
                (other as EntityCollidable).Entity == null ||
                (other as EntityCollidable).Entity.Tag == null ||
                !((other as EntityCollidable).Entity.Tag is EntityTag))
                return;
            if (((other as EntityCollidable).Entity.Tag as EntityTag).Owner is MegaBusterProjectile)
            {
                ((((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MegaBusterProjectile)).hitInvincible();
            }
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            // InitialDir has to be set here, because Update overwrites the velocity from it on
            // every active frame.
            InitialDir = Direction;
            _body.LinearVelocity = Direction * (140);
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics) return;
            // The lifetime counts seconds scaled by game speed, so at speedPlayer 0.5 the
            // 10.5-unit lifespan takes 21 real seconds.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (isActive)
            {
                // The velocity is rewritten each active frame instead of being left to the solver,
                // so contacts and gravity cannot bend the path. At speedPlayer 0.5 it moves at 70
                // units per second.
                _body.LinearVelocity = InitialDir * (140) * Globals.speedPlayer;
            }
            if (_lifeTime >= _maxLifeTime || !Onscreen || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
