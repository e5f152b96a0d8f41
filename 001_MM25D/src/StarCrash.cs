/*
 * Spinning star projectile that circles a moving centre point until it is shot, then carries that
 * circle along a straight line. The constructor picks an orbit slot. For enemy owners it also adds
 * a second, larger sphere to the physics space that stays at the centre. Update first advances a
 * shared spin angle. It then moves the centre: before Shoot it follows the owner's body, after
 * Shoot it travels along the stored direction. Finally it places the body on the circle and
 * applies contact effects: enemy stars damage touching players, while player stars call
 * hitInvincible on touching non-piercing enemy-weapon projectiles.
 */
using System;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class StarCrash : Projectile
    {
        public bool IsShot = false;
        public Vector3 Rotationpoint;
        /// <summary>
        /// Orbit slot taken from the constructor's init. Slots 0 to 3 sit 90 degrees apart, and
        /// enemy stars also use 4 to 7 at the 45-degree offsets between them.
        /// </summary>
        private int _rot;
        private Vector3 _dir;
        /// <summary>
        /// Spin angles in degrees, each wrapped to [0, 360). Only X feeds the orbit position.
        /// </summary>
        private Vector3 Rotations;
        /// <summary>
        /// For player stars this is the body itself. For enemy stars it is a separate radius-20
        /// sphere that is added to the physics space and kept at the orbit centre.
        /// </summary>
        private Sphere _sphere;
        /// <summary>
        /// Orbit radius. Update overwrites it every frame, with 20 for enemy stars and 15 for
        /// player stars, before any position is computed.
        /// </summary>
        private float DISTANCE = 10;

        public StarCrash(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3f), damageID.STARCRASH, ZAxis, owner)
        {
            AlwaysVisible = true;
            pierces = true;

            _sphere = Body as Sphere;

            GetsDestroyed = false;
            DoNotDestroyIfKills = true;
            
            // The float init is truncated, so 2.9 gives slot 2.
            _rot = (int)init;
            FullRotateZ = owner.Sprite.FullRotateZ;
            TextureResizeFactor = 0.3f;

            AnimationSet = Globals.AnimationSets["Star Crash"];
            setAnimationSequence("Star", false, 0, 0f, -1, true);
            Rotations = new Vector3(0, 0, 0);
            // Slots above 3 are not drawn, but they still move and run the contact checks in
            // Update.
            if (_rot > 3)
            {
                toDraw = false;
            }
            _player = player;
            if (player == false)
            {
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                this.Damage = 4;
                // Enemy stars swap _sphere for a larger sphere at the owner's position in the same
                // collision group. It is added to the physics space here, and Remove takes it out
                // again.
                _sphere = new Sphere(owner.Sprite.Body.Position, 20f);
                _sphere.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                MM25DGame.Instance.PhysicsSystem.Add(_sphere);
            }

            else
            {
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            }
            Size = 10f;
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;
            Body.Tag = tag;
            // Both bodies carry the same tag, so either one resolves back to this projectile.
            if (_sphere != null)
            {
                _sphere.Tag = tag;
            }
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // Firing turns piercing off.
            pierces = false;

            // Mirrors the X and Z of the direction for owners with inverted movement, so (1,0,0)
            // becomes (-1,0,0); Y is kept.
            if (this.owner.InvertMovement())
                Direction *= new Vector3(-1, 1, -1);

            _dir = Direction;
            IsShot = true;
            _flyDirection = Direction;
        }

        public override void Update(GameTime gameTime)
        {
            float starSpeed = 7;
            float Shotsspeed = 7;
            if (!_player)
            {
                DISTANCE = 20;
            }
            else
                DISTANCE = 15;
            // This return comes before the spin and timers advance, so a paused physics step
            // freezes the star in place.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            // Each frame adds 7 * speedEnemy degrees. With speedEnemy 1, a full turn takes 52
            // frames (360 / 7 = 51.4, rounded up).
            Rotations.X = (Rotations.X + starSpeed * Globals.speedEnemy) % 360;
            Rotations.Y = (Rotations.Y + starSpeed * Globals.speedEnemy) % 360;
            Rotations.Z = (Rotations.Z + starSpeed * Globals.speedEnemy) % 360;
            if (!_player)
            {
                // Every broad-phase pair that has a Player-group entry and at least one contact is
                // resolved to the other entity. Each player whose robot body tag equals that
                // entity's tag then takes 6 STARMAN damage. This runs every frame, so TakeDamage
                // is called again for as long as the contact lasts.
                foreach (var t in Body.CollisionInformation.Pairs)
                {
                    if (!(t.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)
                        || t.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)))
                        continue;
                    if (t.Contacts.Count == 0)
                        continue;
                    var temp = (t.BroadPhaseOverlap.EntryA == Body.CollisionInformation ? t.BroadPhaseOverlap.EntryA : t.BroadPhaseOverlap.EntryB) as Collidable;

                    // This is the entry that is not this body, cast to EntityCollidable so its
                    // Entity tag can be compared with the players' tags.
                    var tem2 = ((t.BroadPhaseOverlap.EntryA == Body.CollisionInformation) ? t.BroadPhaseOverlap.EntryB : t.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;

                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(tem2.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.STARMAN, 6);
                        }
                    }
                }
            }
            else
            {
                // For pairs with an EWeapons entry and contacts, the other entity's tag owner gets
                // hitInvincible if it is a Projectile whose Pierces is false. Piercing projectiles
                // pass untouched.
                foreach (var t in Body.CollisionInformation.Pairs)
                {
                    if (!(t.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons)
                        || t.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons)))
                        continue;

                    if (t.Contacts.Count == 0)
                        continue;
                    var temp = (t.BroadPhaseOverlap.EntryA == Body.CollisionInformation ? t.BroadPhaseOverlap.EntryA : t.BroadPhaseOverlap.EntryB) as Collidable;

                    var tem2 = ((t.BroadPhaseOverlap.EntryA == Body.CollisionInformation) ? t.BroadPhaseOverlap.EntryB : t.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;

                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (tem2.Entity.Tag != null && tem2.Entity.Tag is EntityTag && (tem2.Entity.Tag as EntityTag).Owner is Projectile && !((tem2.Entity.Tag as EntityTag).Owner as Projectile).Pierces)
                        {
                            ((tem2.Entity.Tag as EntityTag).Owner as Projectile).hitInvincible();
                        }
                    }
                }
            }
            var toSet = Vector3.Zero;
            if (IsShot)
            {
                // After Shoot, the centre moves by _dir / 5 * 7 * speedEnemy per frame. A unit
                // direction (1,0,0) at speedEnemy 1 gives 1.4 units along X per frame.
                Rotationpoint += ((_dir / 5) * Shotsspeed * Globals.speedEnemy);
                if (_sphere != null)
                {
                    _sphere.Position = Rotationpoint;
                }
            }
            else
            {
                if (_sphere != null)
                {
                    // Before Shoot, the centre tracks the owner's body, so the star circles the
                    // robot as it moves.
                    Rotationpoint = owner.Sprite.Body.Position;
                    _sphere.Position = owner.Sprite.Body.Position;
                }
            }


            // Each slot places the star at the centre plus DISTANCE * (sin a, cos a), where a is
            // Rotations.X plus the slot's phase. For an enemy star in slot 1 with Rotations.X at
            // 0, a is 90, sin is 1 and cos is 0, so the star sits 20 units along +X from the
            // centre.
            if (!_player)
            {
                if (_rot == 0)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians((float)Rotations.X));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians((float)Rotations.X));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 1)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 2)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 3)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 4)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 45));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 45));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 5)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 135));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 135));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 6)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 225));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 225));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 7)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 315));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 315));
                    toSet.Z = Rotationpoint.Z;
                }
            }
            else if (owner.CurrentIgnoredAxisISZ())
            {
                if (_rot == 0)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians((float)Rotations.X));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians((float)Rotations.X));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 1)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 2)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.Z = Rotationpoint.Z;
                }

                if (_rot == 3)
                {
                    toSet.X = Rotationpoint.X + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.Z = Rotationpoint.Z;
                }
            }
            else
            {
                // Otherwise the same circle lies in the ZY plane: the sine term goes to Z and X
                // stays at the centre.
                if (_rot == 0)
                {
                    toSet.Z = Rotationpoint.Z + DISTANCE * (float)Math.Sin(MathHelper.ToRadians((float)Rotations.X));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians((float)Rotations.X));
                    toSet.X = Rotationpoint.X;
                }

                if (_rot == 1)
                {
                    toSet.Z = Rotationpoint.Z + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 90));
                    toSet.X = Rotationpoint.X;
                }

                if (_rot == 2)
                {
                    toSet.Z = Rotationpoint.Z + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 180));
                    toSet.X = Rotationpoint.X;
                }

                if (_rot == 3)
                {
                    toSet.Z = Rotationpoint.Z + DISTANCE * (float)Math.Sin(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.Y = Rotationpoint.Y + DISTANCE * (float)Math.Cos(MathHelper.ToRadians(((float)Rotations.X) + 270));
                    toSet.X = Rotationpoint.X;
                }
            }
            // Only an active star is moved to the computed point.
            if(isActive)
            _body.Position = ( toSet);
            if (IsShot)
            {
                // Lifetime only counts after Shoot, so an orbiting star is never timed out here. A
                // shot star is removed after _maxLifeTime seconds, scaled by speedPlayer, or as
                // soon as it leaves the screen.
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
                if (_lifeTime >= _maxLifeTime || !Onscreen)
                    Remove();
            }

            base.Update(gameTime);
        }

        public override void Remove()
        {
            // Membership is checked first, so Remove only takes the sphere out of the physics
            // space while the space still holds it.
            if (_sphere != null)
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_sphere))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(_sphere);
                }
            base.Remove();
        }
    }
}
