/*
 * Runs a boomerang blade that flies straight at speed 150 until it is _dist from its start, then
 * reverses and is removed once it has travelled more than _dist back from the turning point.
 * Player-fired blades subscribe to contact creation: hitting a HammerJoeProjectile destroys both
 * with an explosion, and on the return leg contact with its own BadBoxArtMegaMan owner deals 2
 * damage. Shoot must run before Update because it sets the flight direction and the reverse
 * direction that Update compares against.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;
using static MM25D.CollisionDefinitions;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    public class ShadowBlade : Projectile
    {
        Vector3 startpos;

        Vector3 InitialDir;

        Vector3 endpos = Vector3.Zero;

        /// <summary>
        /// The ZAxis flag goes to the base along with a radius 4 sphere body.
        /// </summary>
        public ShadowBlade(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 4.0f), damageID.SHADOWBLADE, ZAxis, owner)
        {
            if (player)
            {
                ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionGroups.Weapons;
            }
            else
            {
                ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionGroups.EWeapons;
            }
            _maxLifeTime = 1.50f;
            _dist = 40;
            startpos = position;
            _player = player;
            FullRotateZ = owner.Sprite.FullRotateZ;

            TextureResizeFactor = 0.3f;
            // Shifts the drawn sprite 15 units down from the body centre.
            CenterOffsetY = -15.0f;
            this.AnimationSet = Globals.AnimationSets["Shadow Blade"];
            setAnimationSequence("Star", false, 0, 0.0f, -1, true);
            speed = 150.0f;
            // Only player-fired blades react to contacts through this handler.
            if (player)
            {
                Body.CollisionInformation.Events.CreatingContact += new BEPUphysics.Collidables.Events.CreatingContactEventHandler<BEPUphysics.Collidables.MobileCollidables.EntityCollidable>(Events_CreatingContact);
            }
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
        }

        /// <summary>
        /// Handles contacts as they are created: enemy-weapon contacts are checked for a
        /// HammerJoeProjectile and player-group contacts for the owning BadBoxArtMegaMan.
        /// </summary>
        private void Events_CreatingContact(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.Contact contact)
        {
            if (((BroadPhaseEntry)other).CollisionRules.Group == CollisionGroups.EWeapons)
            {
                ConvexCollidable col = other as ConvexCollidable;
                if (col == null)
                {
                    return;
                }
                EntityTag tag = col.Entity.Tag as EntityTag;
                if (tag != null)
                    if (tag.Owner != null)
                        if (tag.Owner is HammerJoeProjectile)
                        {
                            (tag.Owner as HammerJoeProjectile).Terminate = true;
                            Terminate = true;
                            new ExplosionEffect(Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, owner.GetOrientation(), 0.0f);
                            AudioPlayer.PlaySfx("damage_enemy");
                        }
            }
            else if (((BroadPhaseEntry)other).CollisionRules.Group == CollisionGroups.Player)
            {
                // Player contact counts only on the return leg, when the flight direction has been
                // flipped to -InitialDir.
                if (_flyDirection == -InitialDir)
                {
                    ConvexCollidable col = other as ConvexCollidable;
                    if (col == null)
                    {
                        return;
                    }
                    EntityTag tag = col.Entity.Tag as EntityTag;

                    if (tag.Owner != null)
                        if (tag.Owner is BadBoxArtMegaMan)
                            if (owner == tag.Owner)
                                (tag.Owner as BadBoxArtMegaMan).DoDamage(damageID.SHADOWBLADE, 2.0f);
                }
            }


        }


        /// <summary>
        /// Stores the direction for both legs; if it has a vertical part plus an X or Z part, range
        /// grows to 56.56, about 40 times the square root of 2.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            if (Direction.X != 0.0f && Direction.Y != 0.0f)
            {
                _dist = 56.56f;
            }
            if (Direction.Z != 0.0f && Direction.Y != 0.0f)
            {
                _dist = 56.56f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (isActive)
            {
                // Velocity is reset every frame, so only _flyDirection steers the blade.
                _body.LinearVelocity = _flyDirection * speed * Globals.speedEnemy;
            }
            // At _dist from the start the blade turns back and records endpos; while it stays at
            // or beyond _dist, endpos keeps updating to the farthest point.
            if (Vector3.Distance(startpos, _body.Position) >= _dist && isActive)
            {
                _flyDirection = -InitialDir;
                endpos = _body.Position;
            }
            // With _dist 40, a blade that turned at 40 units is removed after moving over 40 units
            // back toward its start.
            if (Vector3.Distance(endpos, _body.Position) > _dist && _flyDirection == -InitialDir && isActive)
            {
                Remove();
            }
            // Inactive blades count _lifeTime up, scaled by the player speed factor, until the 1.5
            // s limit removes them.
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
