/*
 * A small enemy bullet: a sphere of radius 2 moving at a constant 100 units per second along the
 * direction given to Shoot. A contact with a StageBlock flags it to terminate through its body
 * tag's owner. Update then removes it, or removes it once 1.5 scaled seconds have passed and it is
 * offscreen.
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

namespace MM25D
{
    public class HoverProjectile : Projectile
    {
        Vector3 endpos = Vector3.Zero;
        bool player;
        Vector3 startpos, InitialDir;
        public HoverProjectile(Vector3 position, float init,
            bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2), damageID.NEWSHOTMAN, ZAxis, owner)
        {
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            TextureResizeFactor = 0.25f;
            AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.CenterOffsetX = 0;
            this.CenterOffsetY = -7;
            setAnimationSequence("buster", false, 0, 0, -1, true);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            Body.CollisionInformation.Events.ContactCreated +=
                new ContactCreatedEventHandler<EntityCollidable>(Events_ContactCreated);
        }
        /// <summary>
        /// ContactCreated fires for each new contact, so the first contact with a stage block sets
        /// Terminate.
        /// </summary>
        private void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, ContactData contact)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                (((sender.Entity.Tag as EntityTag).Owner) as HoverProjectile).Terminate = true;
            }
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * 100;
        }
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics) return;
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (isActive)
            {
                // Velocity is rewritten each active frame and is not scaled by
                // Globals.speedPlayer, unlike the lifetime.
                _body.LinearVelocity = InitialDir * 100;
            }
            // Expiry needs both conditions, so a bullet still on screen outlives 1.5 seconds until
            // it hits a wall or leaves the screen.
            if ((_lifeTime >= _maxLifeTime && !Onscreen) || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
