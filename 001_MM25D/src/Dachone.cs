/*
 * Runs a patrolling enemy that slides back and forth between two points and fires a four-shot fan
 * of beams at intervals. Init builds two physics boxes that share one owner tag. The small body
 * carries the sprite, the controller and the patrol velocity. A larger box, moved under the body
 * every frame, deals a second source of contact damage. Update handles activation, death, contact
 * damage, a two-timer volley cycle that spawns DachoneProjectile instances, the walking sound and
 * the patrol velocity. Remove takes the extra box out of the physics space on top of the base
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using static MM25D.CollisionDefinitions;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class Dachone : Robot
    {
        /// <summary>
        /// Patrol speed in units per second before the Globals.speedPlayer scale; it is written as
        /// a velocity every frame, so the physics step turns it into distance.
        /// </summary>
        private float SPEED = 22f;
        /// <summary>
        /// Scaled milliseconds counted in _elapsedTime before a new volley may start; that count
        /// restarts only when a volley ends.
        /// </summary>
        private float SHOOTINGINTERVAL = 2500;
        /// <summary>
        /// Gap in scaled milliseconds between the four shots of one volley, counted in
        /// _elapsedTime2.
        /// </summary>
        private float SHOOTINGINTERVAL2 = 500;
        private float _elapsedTime2 = 0;
        private float _elapsedTime = 0;
        /// <summary>
        /// Small box that the sprite, the character controller and the depth-plane joint all
        /// follow.
        /// </summary>
        private Box _body;
        /// <summary>
        /// Larger box in the InvincibleEnemies group; this class only repositions it under _body
        /// and deals contact damage from it.
        /// </summary>
        private Box _box;
        private EnemyCharacterController _ecc;
        private float PROJECTILESPEED = 100;
        /// <summary>
        /// Handle of the last walking sound; null until the first one plays.
        /// </summary>
        private SoundEffectInstance walks;
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }

        Vector3 startPos;
        Vector3 endPos;
        /// <summary>
        /// Patrol heading. It is false at spawn, but the first Update finds the body within 2 units
        /// of startPos and flips it to true, so the walk begins toward endPos.
        /// </summary>
        bool movingTowardsEnd = false;

        /// <summary>
        /// True during a volley; shots counts the beams already fired in it, from 0 up to 4.
        /// </summary>
        bool shoting = false;
        int shots = 0;

        public Dachone()
            : base()
        {
            _className = "Dachone";
            _life = 7f;
            this.damageID = MM25D.damageID.DACHONE;
            this.damageVal = 8;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // The explicit cast throws if the spawner passes any other parameter type, so this
            // enemy needs SpawnableParameters_Jamacy to supply both patrol ends.
            SpawnableParameters_Jamacy jamacy_parameters = (SpawnableParameters_Jamacy)parameters;
            
            startPos = jamacy_parameters.startPos;
            endPos = jamacy_parameters.endPos;

            _body = new Box(jamacy_parameters.startPos, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;
            _body.IsAffectedByGravity = false;

            // _box has twice the body's edge length and no gravity; Update keeps it 20 units below
            // the body.
            _box = new Box(jamacy_parameters.startPos, 20f, 20f, 20f);
            _box.CollisionInformation.CollisionRules.Group = CollisionGroups.InvincibleEnemies;
            _box.IsAffectedByGravity = false;

            // Multipliers per incoming weapon: tornado shot and laser trident deal half, the small
            // pharaoh shot 1.5 times, and the medium and large pharaoh shots double.
            damageChart.Add(MM25D.damageID.MEGABUSTER, 1f);
            damageChart.Add(MM25D.damageID.TIMEBUSTER, 1f);
            damageChart.Add(MM25D.damageID.STARCRASH, 1f);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1f);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 0.5f);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 1f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 2f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 2f);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0.5f);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_box);

            this.UniqueName = parameters.UniqueName;

            // Both boxes carry the same tag, so a collision with either one resolves to this
            // Dachone as owner.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor means collisions cannot spin the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3( 0, 0, 0, 0, 0, 0, 0, 0, 0 );

            _box.Tag = tag;
            _box.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -20f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Walk", false, 0, 0, -1, true);

            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            // Joint to the world that holds the body on the plane through its spawn point with
            // normal +Z, fixing its Z coordinate while X and Y stay free.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);

            // Inverted spawns start with the sprite mirrored; the shot code below picks its fan
            // from InvertMovement rather than from this flag.
            Sprite.MirrorHz = parameters.inverted;
        }

        public override void Deactivate(object sender)
        {
            // Once the nearest player is farther than distanceDeActivate the enemy is removed
            // outright; it never switches back to inactive.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        
        public override void Update(GameTime gameTime)
        {
            if (CurrentIgnoredAxisISZ())
            {
                // Keeps _box 20 below the body and 5 toward +X. For example, a body at (0,40,0) on
                // the Z-ignored axis puts the box at (5,20,0).
                _box.Position = _body.Position - new Vector3(-5, 20, 0);
            }
            else
            {
                // On the other axis the 5-unit shift moves to -Z, and the sprite is offset to
                // match.
                _box.Position = _body.Position - new Vector3(0, 20, 5);
                Sprite.CenterOffsetZ = -5f;
            }

            // Activate is retried each frame until it succeeds; once active, each frame checks the
            // removal distance, and both checks can run in the same frame.
            if (!_activated)
            {
                Activate(null);
            }
            if (_activated)
            {
                Deactivate(null);
            }
            base.Update(gameTime);

            if (_life <= 0)
            {
                Kill();
            }

            // Contact damage is dealt from the body and from _box, so touching either one applies
            // damageVal.
            MakeDamage();
            MakeDamage(_box, damageID.DACHONE, damageVal);

            // This keeps counting while a volley is in progress; it is zeroed only after the
            // fourth shot.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (_elapsedTime >= SHOOTINGINTERVAL && shoting == false)
            {
                shoting = true;
                shots = 0;
                _elapsedTime2 = 0;
            }

            // Volley shots advance only while the sprite is on screen; off screen the volley
            // pauses with its shot count kept.
            if (shoting && this.Sprite.Onscreen)
            {
                _elapsedTime2 += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                // Subtracting the interval instead of zeroing keeps the leftover time, so a 620 ms
                // frame fires one shot and carries 120 ms toward the next.
                if (_elapsedTime2 >= SHOOTINGINTERVAL2)
                {
                    Vector3 Dir;
                    if (InvertMovement())
                    {
                        // AngleToRotate values 0, 30, 45 and 60 only turn the beam's sprite and
                        // box; the flight direction comes from Dir alone.
                        switch (shots)
                        {
                            case 0:
                                Dir = MM25DGame.Instance.Camera.Right(this);
                                // Beams spawn 11 units below the body and fly along Dir at
                                // PROJECTILESPEED.
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, !CurrentIgnoredAxisISZ(), _sprite.MirrorHz, owner: this, AngleToRotate: 0).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 1:
                                // For example, with Right = (1,0,0) this gives (1,-3,0),
                                // normalized to about (0.32,-0.95,0), a steep downward beam; case
                                // 3 gives the shallow (3,-1,0).
                                Dir = MM25DGame.Instance.Camera.Right(this) - Vector3.UnitY * 3;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, !CurrentIgnoredAxisISZ(), _sprite.MirrorHz, owner: this, AngleToRotate: 30).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 2:
                                Dir = MM25DGame.Instance.Camera.Right(this) - Vector3.UnitY * 1;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, !CurrentIgnoredAxisISZ(), _sprite.MirrorHz, owner: this, AngleToRotate: 45).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 3:
                                Dir = MM25DGame.Instance.Camera.Right(this) * 3 - Vector3.UnitY * 1;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, !CurrentIgnoredAxisISZ(), _sprite.MirrorHz, owner: this, AngleToRotate: 60).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                        }
                    }
                    else
                    {
                        // Mirrored fan toward negative camera-right. Here case 1 is the shallow
                        // (-3,-1) slope and case 3 the steep (-1,-3) one, the reverse order of the
                        // branch above.
                        switch (shots)
                        {
                            case 0:
                                Dir = -MM25DGame.Instance.Camera.Right(this);
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, true, !CurrentIgnoredAxisISZ(), owner: this, AngleToRotate: 0).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 1:
                                Dir = -MM25DGame.Instance.Camera.Right(this) * 3 - Vector3.UnitY * 1;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, true, !CurrentIgnoredAxisISZ(), owner: this, AngleToRotate: 30).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 2:
                                Dir = -MM25DGame.Instance.Camera.Right(this) - Vector3.UnitY * 1;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, true, !CurrentIgnoredAxisISZ(), owner: this, AngleToRotate: 45).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                            case 3:
                                Dir = -MM25DGame.Instance.Camera.Right(this) - Vector3.UnitY * 3;
                                Dir.Normalize();
                                new DachoneProjectile(_sprite.Body.Position + new Vector3(0f, -11f, 0f), 0f, true, !CurrentIgnoredAxisISZ(), owner: this, AngleToRotate: 60).Shoot(_sprite.Body.Position, Dir, PROJECTILESPEED);
                                break;
                        }
                    }
                    _elapsedTime2 -= SHOOTINGINTERVAL2;
                    shots++;
                }
                // After the fourth beam the volley ends and both timers restart, so the next
                // volley begins SHOOTINGINTERVAL later.
                if (shots >= 4)
                {
                    shoting = false;
                    _elapsedTime = 0;
                    _elapsedTime2 = 0;
                }
            }
            else
            {
                // The walk clip is not looped, so a new one starts once the last has stopped, and
                // only while on screen and not in an on-screen volley.
                if (walks == null || walks.State == SoundState.Stopped)
                {
                    if (this.Sprite.Onscreen)
                    {
                        walks = AudioPlayer.PlayNonLoopedSfx("dachone_walk");
                    }
                }
            }

            // The 2-unit window around each end flips the heading; it only triggers if the body
            // actually passes within 2 units of that point.
            if ( movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2 )
            {
                movingTowardsEnd = false;
            }
            else if ( !movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2 )
            {
                movingTowardsEnd = true;
            }

            // Direction comes from the fixed start-to-end line, not from the current position.
            // startPos and endPos must differ, because a zero difference has no direction to
            // normalize to.
            Vector3 dir = Vector3.Zero;
            dir = endPos - startPos;
            if (!movingTowardsEnd)
            {
                dir = dir * -1f;
            }
            dir.Normalize();

            _body.LinearVelocity = dir * SPEED * Globals.speedPlayer;
        }

        public override void Kill()
        {
            base.Kill();
            // The drop is placed at the body's position after base.Kill has run.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override void Remove()
        {
            base.Remove();
            // The check skips removal once _box is no longer in the physics space, for example if
            // Remove runs a second time.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_box))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_box);
            }
        }
    }
}
