/*
 * Drives a walking bomb enemy that stays pinned at its spawn point until activated, which it
 * allows only while it is above the nearest player. It then falls, turns once toward the first
 * player on landing, and walks at a fixed speed. It explodes into shrapnel when it hits a wall. If
 * it touches a water-surface trigger instead, it stops, bobs down and back up, flashes, and then
 * bursts upward in three directions. HirarianShrapnel carries the fragments: each moves at a
 * stored direction and speed until its lifetime runs out off screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.NarrowPhaseSystems.Pairs;

using BEPUphysics.DataStructures;
using BEPUphysics.BroadPhaseEntries;

namespace MM25D
{
    public class Hirarian427 : Robot
    {
        /// <summary>
        /// Scaled by 30 when applied, so the ground speed is 60 at speedPlayer 1.
        /// </summary>
        float WALKINGSPEED = 2;
        /// <summary>
        /// Damage set on the explosion effect from a wall hit.
        /// </summary>
        float EXPLOSIONDAMAGE = 5;
        /// <summary>
        /// True during the 900 ms bob after landing on water.
        /// </summary>
        private bool buoyancy;
        private Vector3 buoystartpos;
        float _elapsed;
        CharacterController _body;
        bool dir;
        MM25DContentLibBase.SpawnableParametersBase _params;
        /// <summary>
        /// Set after the first grounded frame, so the turn toward the player happens only once.
        /// </summary>
        bool firstfall;
        /// <summary>
        /// Set on touching water and never cleared; it stops walking, the extra gravity and wall
        /// explosions.
        /// </summary>
        bool floating;
        public Hirarian427()
        {
            _className = "Hirarian427";
            _life = 2;
            // Subtracted from the Y velocity on every non-floating Update, a fixed 3.5 per frame
            // that does not scale with frame time.
            AdditionalGravity = new Vector3(0, 3.5f, 0);
            damageID = damageID.HIRARIAN427;
            damageVal = 4;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {

            // Activation uses separate X and Y ranges of 50 each and a plain distance of 0.
            YdistanceActivate = 50;
            XdistanceActivate = 50;
            distanceActivate = 0;

            _params = parameters;
            _body = new CharacterController(parameters.Position, 6*2, 10, 5, 1, 0.04f, CollisionDefinitions.CollisionGroups.NCEnemies, this);

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            damageChart.Add(damageID.MEGABUSTER, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 2);
            // A quarter multiplier, and SEARCHSNAKE gets double.
            damageChart.Add(damageID.TORNADOSHOT, 1/4f);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 1);
            damageChart.Add(damageID.PHARAOHSHOTL, 1);
            damageChart.Add(damageID.LASERTRIDENT, 1);


            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Body.Tag = tag;

            setInvertMovement(parameters.inverted);

            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = 6 * 2;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            // dir true means walking toward +X or +Z; mirrored spawns start facing the other way.
            dir = !parameters.mirrored;

            MM25DGame.Instance.Components.Add(this);
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body.Body, null,
               _body.Position, new Vector3(0, 0, 1),
               _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
        }

        // activate
        public override void Activate(object sender)
        {
            base.Activate(sender);
            // Activation is cancelled while the body is lower than the closest player, so it only
            // drops on players below it.
            if (_body.Position.Y < ClosestPlayer().Robot.Sprite.Body.Position.Y)
            {
                _activated = false;
            }
            if(_activated)
            {
                _sprite.setAnimationSequence("Fall", true, 0, 0, -1, true);

                base.Activate(sender);
                AudioPlayer.PlaySfx("hirarian427_fall");
            }
        }

        // deactivate
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        // update
        public override void Update(GameTime gameTime)
        {
            
            // Activation and deactivation are polled every frame instead of relying on outside
            // events.
            if (!_activated) Activate(null);
            if (_activated) Deactivate(null);
            if (MoveUp())
            {
                return;
            }

            if (_life <= 0) Kill();

            // Until activated, the body is held at its spawn point with zero velocity and the rest
            // of the frame is skipped.
            if (!_activated)
            {
                _body.Position = _params.Position;
                _body.Body.LinearVelocity = Vector3.Zero;
                return;
            }

            // if it has support
            if (_body.SupportFinder.HasSupport)
            {
                _sprite.CenterOffsetY = -6 * 2;
                _sprite.setAnimationSequence("Walk", false, 0, 0f, -1, true);

                // check player's position
                if (!firstfall)
                {
                    // On the first grounded frame it faces Players[0], comparing X when horizontal
                    // and Z otherwise; on a tie it faces the negative direction.
                    if (GetOrientation() == Orientation.HORIZONTAL)
                    {
                        if (MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X > _body.Position.X)
                        {
                            dir = true;
                        }
                        else dir = false;
                    }
                    else
                    {
                        if (MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z > _body.Position.Z)
                        {
                            dir = true;
                        }
                        else dir = false;
                    }
                    firstfall = true;
                }
            }


            // buoancy state
            _elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // The timer is reset when floating starts and again after the bob, so the flashing
            // starts 400 ms after the bob and the explosion follows at 800 ms.
            if (floating && _elapsed >= 400f && !buoyancy)
            {
                _sprite.setAnimationSequence("FlashFast", false, 0, 0f, -1, true);
            }

            if (floating && _elapsed >= 800f && !buoyancy)
            {
                Explode(true);

            }

            if (buoyancy)
            {
                // Over 900 ms the angle runs 0 to 180 and the height is the start Y plus sin(-deg)
                // × 10, so it sinks to 10 below at 450 ms and is back at the start at 900 ms.
                float deg = MathHelper.Lerp(0, 180, _elapsed / 900f);
                if (deg >= 90)
                {
                    _sprite.setAnimationSequence("FlashSlow", false, 0, 0f, -1, true);

                    _sprite.CenterOffsetY = 3.5f * 2;
                }

                // The lerp is not clamped, so any frame that reaches 180 snaps the body back to
                // the start height and ends the bob.
                if (deg >= 180)
                {
                    buoyancy = false;
                    _body.Body.Position = buoystartpos;
                    _elapsed = 0;
                }
                else
                {
                    _body.Body.Position = new Vector3(_body.Body.Position.X,
                        buoystartpos.Y + ((float)Math.Sin(MathHelper.ToRadians(-(deg)))) * 10, _body.Body.Position.Z);
                }


            }

            // is head on the surface of the water
            if (!floating )
            {
                // Scans the current contact pairs for a Triggers-group entry; B is whichever entry
                // is not this body.
                foreach (CollidablePairHandler p in Sprite.Body.CollisionInformation.Pairs)
                {
                    if (p.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Triggers) ||
                            p.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Triggers))
                    {
                        Collidable A = ((p.BroadPhaseOverlap.EntryA == Sprite.Body.CollisionInformation) ? p.BroadPhaseOverlap.EntryA : p.BroadPhaseOverlap.EntryB) as Collidable;
                        Collidable B = ((p.BroadPhaseOverlap.EntryA == Sprite.Body.CollisionInformation) ? p.BroadPhaseOverlap.EntryB : p.BroadPhaseOverlap.EntryA) as Collidable;
                        EntityCollidable E = B as EntityCollidable;

                        if (E.Entity.Tag is EntityTag && (E.Entity.Tag as EntityTag).Type == EntityTag.EntityType.WaterSurface)
                        {
                            _body.Body.LinearVelocity = Vector3.Zero;

                            _body.Body.IsAffectedByGravity = false;

                            floating = true;
                            buoyancy = true;
                            // The splash is placed half the body height below its centre.
                            new ExplosionEffect(Sprite.Body.Position-new Vector3(0, _body.Body.Height / 2, 0), ExplosionEffect.ExplosionType.ExplosionSplash, GetOrientation());
                            if(Sprite.OnScreen())
                            {
                                AudioPlayer.PlaySfx("water_splash");
                            }
                            buoystartpos = _body.Body.Position;
                            _elapsed = 0;
                        }
                    }
                }
            }

            // remove additional gravity after falling
            if (!floating)
            {
                _body.Body.LinearVelocity-=AdditionalGravity;
            }

            base.Update(gameTime);

            // sprite direction and movement direction
            if (dir)
            {
                // The effect is MirrorHz = dir XOR InvertMovement().
                if (InvertMovement())
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
            }
            else
            {
                if (InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                {
                    _sprite.MirrorHz = false;
                }
            }

            if (!floating)
            {
                // It walks on X when Z is the ignored axis and on Z otherwise.
                if (CurrentIgnoredAxisISZ())
                {
                    _body.MovementDirection = new Vector3(WALKINGSPEED, 0, 0) * (dir ? 1 : -1);
                }
                else
                {
                    _body.MovementDirection = new Vector3(0, 0, WALKINGSPEED) * (dir ? 1 : -1);
                }
                if (_body.SupportFinder.HasSupport)
                {
                    // On ground the horizontal velocity is replaced outright, for example 2 × 30 =
                    // 60 at speedPlayer 1, and the vertical part is kept.
                    _body.Body.LinearVelocity = new Vector3(_body.MovementDirection.X * 30, _body.Body.LinearVelocity.Y, _body.MovementDirection.Z * 30) * Globals.speedPlayer;
                }
                else
                {
                    // In the air the X and Z velocity are zeroed, so it falls straight down.
                    _body.Body.LinearVelocity *= Vector3.Up;
                }
            }
            

            MakeDamage();
            

            // EXPLOSION LOGIC STARTS HERE

            if(_body.hitWall() && !floating)
            {
                // Explode removes the enemy, then a damaging blast is added 10 units above its
                // position.
                Explode(false);
                new ExplosionEffect(_body.Position + new Vector3(0,10,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation()).SetDamage(EXPLOSIONDAMAGE);
            }

        }

        // explosion
        public void Explode(bool water)
        {
            


            // On water, three fragments start 10 below the body at speed 100: one straight up and
            // two at 45° to each side of the camera's right.
            if (water)
            {
                new HirarianShrapnel(_body.Position + new Vector3(0, -10, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, (Vector3.Up), 100);
                new HirarianShrapnel(_body.Position + new Vector3(0, -10, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, (Vector3.Up+MM25DGame.Instance.Camera.Right(this)), 100);
                new HirarianShrapnel(_body.Position + new Vector3(0, -10, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, (Vector3.Up-MM25DGame.Instance.Camera.Right(this)), 100);
            }
            // shoot 2
            else if ((!dir && GetOrientation() == Orientation.HORIZONTAL) || (dir && GetOrientation() == Orientation.DEPTH))
            {
                // Horizontal with dir false, or depth with dir true, throws toward the camera's
                // right: one fragment level and one raised by 0.66 on Y.
                new HirarianShrapnel(_body.Position + new Vector3(0, -5/2f, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, (MM25DGame.Instance.Camera.Right(this)), 100);
                new HirarianShrapnel(_body.Position + new Vector3(0, -5/2f, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, ((Vector3.Up*0.66f) + MM25DGame.Instance.Camera.Right(this)), 100);
            }
            else
            {
                new HirarianShrapnel(_body.Position + new Vector3(0, -5/2f, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, (-MM25DGame.Instance.Camera.Right(this)), 100);
                new HirarianShrapnel(_body.Position + new Vector3(0, -5/2f, 0), 0f, GetOrientation() == Orientation.DEPTH, this).Shoot(_body.Position, ((Vector3.Up*0.66f) - MM25DGame.Instance.Camera.Right(this)), 100);

            }


            if (water)
            {
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0, 10, 0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation());
            }
            if (Sprite.OnScreen())
            {
                AudioPlayer.PlaySfx("explosion_a");
            }
            // Ends the enemy in every case, so each call produces one burst.
            Remove();
        }

        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            Remove();
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // A tornado hit stops the body, sets IsGoingUp and raises the sprite offset to 42; the
            // damage still goes through the base handling.
            if (did == damageID.TORNADOSHOT)
            {
                IsGoingUp = true;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                _sprite.CenterOffsetY = 6 * 7;
            }
            return base.TakeDamage(did, damage);
        }

    }


    /// <summary>
    /// Small damaging sphere with radius 2, no gravity and the NEOMETALL damage ID, dealing 2
    /// damage in the enemy-weapon group.
    /// </summary>
    public class HirarianShrapnel : Projectile
    {
        Vector3 startpos;
        Vector3 origin;
        Vector3 direction;
        Vector3 endpos = Vector3.Zero;
        float SPEED = 60;
        public HirarianShrapnel(Vector3 position, float init, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2), damageID.NEOMETALL, ZAxis, owner)
        {
            Damage = 2;
            _body.IsAffectedByGravity = false;
            _maxLifeTime = 1.5f;
            startpos = position;
            TextureResizeFactor = 0.3f;

            AnimationSet = Globals.AnimationSets["Hirarian427"];
            setAnimationSequence("Shrapnel", false, 0, 0, -1, true);
            CenterOffsetY = -3.75f*2;
            
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

        }
        /// <summary>
        /// Sets the velocity once at 60 from the normalised target; the per-frame update below then
        /// replaces it with the stored direction and SPEED.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            origin = Position;
            direction = target;
            direction.Normalize();
            _body.LinearVelocity = direction * 60f;
        }

        /// <summary>
        /// Only stores the normalised direction and speed; the velocity is applied by Update while
        /// the fragment is active.
        /// </summary>
        public void Shoot(Vector3 Position, Vector3 direction, float Speed)
        {
            origin = Position;
            this.direction = direction;
            this.direction.Normalize();
            SPEED = Speed;

        }

        // update
        public override void Update(GameTime gameTime)
        {
            // The lifetime counts weighted seconds, so slower game speed lengthens it.
            _lifeTime += (float)(gameTime.ElapsedGameTime.TotalSeconds) *Globals.speedPlayer;


            // An expired fragment that is still on screen lives on until it leaves the screen,
            // unless it is terminated.
            if ((_lifeTime >= _maxLifeTime && !OnScreen()) || _terminate)
            {
                Remove();
            }
            if (isActive)
            {
                // Reapplied every frame, so collisions cannot deflect the fragment's path.
                _body.LinearVelocity = direction * SPEED * Globals.speedPlayer;
            }
            base.Update(gameTime);
        }
    }
}
