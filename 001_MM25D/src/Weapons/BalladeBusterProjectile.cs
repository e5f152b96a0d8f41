/*
 * The Ballade bomb projectile, which runs in one of two modes depending on whether it was
 * launched. A launched bomb flies at constant speed and explodes on hitting a stage block,
 * touching a player-group body, or overlapping a destructible weapon shot. A bomb that was never
 * launched is a mine: it waits until its life time runs out or a player-group body touches it. It
 * then plays a four-phase flashing animation that ends in an explosion. Every explosion spawns an
 * effect, plays a sound and removes the projectile.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D.Weapons
{
    public class BalladeBusterProjectile : Projectile
    {
        /// <summary>
        /// Flashing stages. Each stage counts animation loops in repetitions before moving on, and
        /// PHASE4 ends in Explode.
        /// </summary>
        private enum phase { PHASE1, PHASE2, PHASE3, PHASE4}
        float BULLETSPEED = 165;
        Vector3 startpos;
        Vector3 endpos = Vector3.Zero;
        
        bool player;
        Vector3 InitialDir;
        phase _phase = phase.PHASE1;
        int repetitions;
        bool flashing = false;
        float _elapsed;
        /// <summary>
        /// Set when a launched bomb touches a player-group body; the explosion then happens at the
        /// start of the next Update.
        /// </summary>
        bool shouldExplode = false;

   

        public BalladeBusterProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner) :
            base(new Sphere(position, 3), damageID.BALLADE, ZAxis, owner)
        {
           
           
            Damage = 5;

            _flyDirection = Vector3.Zero;
            AlwaysVisible = false;
            // 1.5 seconds applies to a mine. Shoot replaces it with 3000 for launched bombs,
            // compared against the seconds summed into _lifeTime.
            _maxLifeTime = 1.5f;
            GetsDestroyed = false;
            startpos = position;
          
            this.player = player;
            AffectedByTimeMan = false;

            CenterOffsetY = -43;

            TextureResizeFactor = 0.25f;

            ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            this.AnimationSet = Globals.AnimationSets["Ballade"];
            
            FullRotateZ = owner.Sprite.FullRotateZ;
            setAnimationSequence("Projectile", false, 0, 0, -1, true);

            EntityTag et = new EntityTag();
            et.Owner = this;
            Body.Tag = et;

            this.owner = owner;
        }

        /// <summary>
        /// Only a launched bomb gets a non-zero fly direction; that is the test the collision and
        /// timeout checks below use to tell bombs from mines.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            this.InitialDir = Direction;
            _body.LinearVelocity = InitialDir * BULLETSPEED; /*Speed Adjustment*/
            this._maxLifeTime = 3000f;
            
        }

        public override void Update(GameTime gameTime)
        {

            // While physics updates are paused, the bomb neither flashes, checks collisions nor
            // ages.
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }


            if (shouldExplode)
            {
                Explode();
                return;
            }

            if (flashing)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                
                switch(_phase)
                {
                    case phase.PHASE1:
                        {
                            // PHASE1 runs one loop: when the frame reaches 3 it rewinds to frame
                            // 1, and after the first rewind moves to PHASE2.
                            if (this.currentFrame >= 3)
                            {
                                this.currentFrame = 1;
                                repetitions++;
                                if (repetitions >= 1)
                                {
                                    _phase = phase.PHASE2;
                                    repetitions = 0;
                                    this.SwapAnimationSequence("ProjectileFlash");
                                    break;
                                }
                            }
                            // Frame 1 shows the flash sequence and other frames the normal one,
                            // which makes the sprite blink once per loop.
                            if (currentFrame == 1)
                            {
                                this.SwapAnimationSequence("ProjectileFlash");
                            }
                            else
                            {
                                this.SwapAnimationSequence("Projectile");
                            }
                    
                            break; 
                        }
                    case phase.PHASE2:
                        {
                            if (this.currentFrame >= 3)
                            {
                                this.currentFrame = 1;
                                repetitions++;
                                // PHASE2 runs three loops before moving on, so the blinking lasts
                                // longer here than in the other phases.
                                if (repetitions >= 3)
                                {
                                    _phase = phase.PHASE3;
                                    repetitions = 0;
                                    this.SwapAnimationSequence("ProjectileFlash");
                                    break;
                                }
                            }
                            if (currentFrame == 1)
                            {
                                this.SwapAnimationSequence("ProjectileFlash");
                            }
                            else
                            {
                                this.SwapAnimationSequence("Projectile");
                            }
                            break;
                        }
                    case phase.PHASE3:
                        {
                            // PHASE3 rewinds once the frame passes 2 and moves on after one loop.
                            if (currentFrame > 2)
                            {
                                currentFrame = 1;
                                repetitions++;
                                if (repetitions >= 1)
                                {
                                    _phase = phase.PHASE4;
                                    repetitions = 0;
                                    this.SwapAnimationSequence("ProjectileFlash");
                                    break;
                                }
                            }
                            if (currentFrame == 1)
                            {
                                this.SwapAnimationSequence("ProjectileFlash");
                            }
                            else
                            {
                                this.SwapAnimationSequence("Projectile");
                            }
                            break;
                        }
                    case phase.PHASE4:
                        {
                            // In the last phase the bomb explodes as soon as the frame passes 2.
                            if (currentFrame > 2)
                            {
                                this.Explode();
                            }
                            break;
                            
                        }
                }
            }

            foreach (CollidablePairHandler pair in this.Body.CollisionInformation.Pairs)
            {

                // Each pair is checked on both ends, since this bomb may sit on either side.
                // Overlapping a projectile in the Weapons group always explodes the bomb, and
                // terminates the other shot only if that shot is marked GetsDestroyed.
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Weapons))
                {
                    if (((pair.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag != null) && ((pair.BroadPhaseOverlap.EntryA as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag is EntityTag) && ((pair.BroadPhaseOverlap.EntryA as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Projectile)  //Enemy's shot or a player shot
                    {
                        if ((((pair.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag as EntityTag).Owner as Projectile).GetsDestroyed)
                        {
                            (((pair.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag as EntityTag).Owner as Projectile).Terminate = true;
                        }
                        Explode();
                        
                    }
                }


                if (pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Weapons))
                {
                    if (((pair.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag != null) && ((pair.BroadPhaseOverlap.EntryB as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag is EntityTag) && ((pair.BroadPhaseOverlap.EntryB as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Projectile)
                    {
                        if ((((pair.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag as EntityTag).Owner as Projectile).GetsDestroyed)
                        {
                            (((pair.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag as EntityTag).Owner as Projectile).Terminate = true;
                        }
                        Explode();
                    } 
                }
            }

            foreach (CollidablePairHandler pair in this.Body.CollisionInformation.Pairs)
            {

                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock)
                    || pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                {
                    // Terrain only sets off launched bombs; a mine resting against a block stays
                    // put.
                    if (this._flyDirection != Vector3.Zero)
                    {
                        Explode();
                    }
                }
            }

            foreach (CollidablePairHandler pair in this.Body.CollisionInformation.Pairs)
            {
               
                // A player-group touch makes a flying bomb explode on the next update, while a
                // mine only starts its flashing countdown.
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)
                    || pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
               
                    if (this._flyDirection != Vector3.Zero)
                {
                        shouldExplode = true;
                    }
                    else
                    {
                        flashing = true;
                    }
                }
                
               
            }

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (_active)
            {
                // Velocity is reapplied every frame so the bomb keeps a constant speed along its
                // launch direction; a mine has a zero direction and therefore stays still.
                _body.LinearVelocity = InitialDir * BULLETSPEED; /*Speed Adjustment*/
            }
            
            
            // A mine that reaches its life time without being touched begins flashing on its own.
            if (_lifeTime >= _maxLifeTime && _flyDirection == Vector3.Zero && !flashing)
            {
                flashing = true;
            }

            base.Update(gameTime);
        }

        void Explode()
        {
            // The effect is placed at the bomb's current position and uses the owner's
            // orientation.
            ExplosionEffect e = new ExplosionEffect(this.Body.Position, ExplosionEffect.ExplosionType.ExplosionC, owner.GetOrientation(), 0);
            AudioPlayer.PlaySfx("ballade_bomb_explode");
            
            this.Remove();
        }
    }
}
