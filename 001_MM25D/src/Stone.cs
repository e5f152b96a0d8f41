/*
 * Moves a projectile along an outward spiral around a fixed rotation point. It skips physics
 * velocity and writes its position directly each frame from an angle and a growing radius. Each
 * frame it first checks contacts with enemy weapons and makes any non-piercing enemy projectile it
 * touches call hitInvincible. It then adds elapsed milliseconds to its lifetime and removes itself
 * after 3000. Remove also takes its sphere out of the physics space if the space still holds it.
 * PowerStone creates three of these with indices 0, 1 and 2, so their starting angles are 90
 * degrees apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.DataStructures;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class Stone : Projectile
    {
        private int _rot;

        public bool IsShot;

        public Vector3 Rotationpoint;

        private float radius = 10;
        float DISTANCE = 10;
        Vector3 _dir;
        float angle;

        Sphere _sphere;

        /// <summary>
        /// The stone starts out piercing, is not destroyed on hit and survives kills. Shoot later
        /// turns piercing off.
        /// </summary>
        public Stone(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3), damageID.STARCRASH, ZAxis, owner)
        {
            AlwaysVisible = true;
            pierces = true;
            _sphere = Body as Sphere;
            GetsDestroyed = false;
            DoNotDestroyIfKills = true;
            // Unlike PharaohShot, lifetime here is counted in milliseconds, so 3000 means three
            // seconds.
            _maxLifeTime = 3000;
            this._rot = (int)init;
            FullRotateZ = owner.Sprite.FullRotateZ;
            // init values 0, 1 and 2 give starting angles of 0, 90 and 180 degrees; any other
            // value leaves angle at 0.
            switch ((int)init)
            {
                case 0:
                    angle = 0;

                    break;
                case 1:
                    angle = 90;

                    break;
                case 2:
                    angle = 180;
                    break;
                default:
                    break;
            }

            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["Star Crash"];

            this.setAnimationSequence("Star", false);
            this._player = player;
            Rotationpoint = position;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            Size = 10;
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;
            Body.Tag = tag;
            if (_sphere != null)
            {
                _sphere.Tag = tag;
            }

        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            pierces = false;
            // When the owner's movement is inverted, the X and Z parts of the direction are
            // negated and Y is kept.
            if (this.owner.InvertMovement())
            {
                Direction = Direction * new Vector3(-1, 1, -1);
            }
            _dir = Direction;
            IsShot = true;
            _flyDirection = Direction;
        }
        /// <summary>
        /// Update behavior
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
            {
                //Only pairs involving enemy weapons are of interest
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons))
                {
                    if (!pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons))
                        continue;

                }

                if (pair.Contacts.Count > 0)
                {
                    // Picks whichever entry of the pair is not this stone's own collidable.
                    EntityCollidable ent = (pair.BroadPhaseOverlap.EntryA == Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;

                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (ent.Entity.Tag != null && ent.Entity.Tag is EntityTag)
                        {
                            if ((ent.Entity.Tag as EntityTag).Owner is Projectile && !((ent.Entity.Tag as EntityTag).Owner as Projectile).Pierces)
                                ((ent.Entity.Tag as EntityTag).Owner as Projectile).hitInvincible();
                        }
                    }
                }
            }

            lifeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (lifeTime >= _maxLifeTime)
            {
                Remove();
                return;
            }

            Vector3 moving = Vector3.Zero;
            // RotateZ chooses the orbit plane: Y with Z, or Y with X. Example: with the rotation
            // point at the origin, radius 10, angle 90 and RotateZ false, the result is X = 10, Y
            // = 0, Z = 0. Angle 0 places the stone 10 above the point.
            if (this.RotateZ)
            {
                moving.Z = Rotationpoint.Z + (radius * (float)Math.Sin(MathHelper.ToRadians(angle)));
                moving.X = Rotationpoint.X;
            }
            else
            {
                moving.X = Rotationpoint.X + (radius * (float)Math.Sin(MathHelper.ToRadians(angle)));
                moving.Z = Rotationpoint.Z;
            }

            moving.Y = Rotationpoint.Y + (radius * (float)Math.Cos(MathHelper.ToRadians(angle)));
            this.Body.Position = moving;
            // Angle grows by one degree per millisecond, about 2.8 turns per second. Milliseconds
            // is an int, so the radius step uses integer division: a 16 ms frame adds 2, while a 7
            // ms frame adds nothing.
            angle += gameTime.ElapsedGameTime.Milliseconds / 1f;
            radius += gameTime.ElapsedGameTime.Milliseconds / 8;



            base.Update(gameTime);
        }

        public override void Remove()
        {
            if (_sphere != null)
            {

                // Membership is checked first so the space is only asked to remove a sphere it
                // still holds.
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_sphere))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(_sphere);
                }
            }

            base.Remove();
        }
    }
}
