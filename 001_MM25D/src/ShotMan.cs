/*
 * Runs a ShotMan enemy that switches between aiming low and aiming high and lobs up to six
 * projectiles in each phase. Init builds a 12-unit box, adds it to the physics space and the game
 * components, and holds it on a plane with no rotation. Each Update activates the enemy, or
 * removes it when the players are far away. It then scales its timers by any time-altering water
 * volume it overlaps and calls Shoot. Shoot fires only when the shot counter has reached 500 and
 * the phase's shot count is below MAXPROJ. The fields _elapsed, shootcounter, proj and aimup carry
 * the phase state between Update and Shoot.
 */
#region Using directives
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MM25DContentLibBase;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
#endregion

namespace MM25D
{
    public class ShotMan : Robot
    {
        private Vector3 _size = new Vector3(0.8f, 0.8f, 1f);
        /// <summary>
        /// Milliseconds spent in the current aim phase, scaled by intSpeed; Update compares it with
        /// TIMEUP and TIMEDOWN to flip aimup.
        /// </summary>
        private float _elapsed;

        private BEPUphysics.Entities.Prefabs.Box _body;

        Random r;

        /// <summary>
        /// Phase state: aimup picks the pose, TIMEUP and TIMEDOWN are the phase lengths in scaled
        /// milliseconds, proj counts shots in the phase, and shootcounter counts scaled
        /// milliseconds since the last shot. With 500 ms between shots and 3100 ms per phase, shots
        /// come at 500, 1000 … 3000 ms, which is six shots and equals MAXPROJ.
        /// </summary>
        bool aimup = false;
        float TIMEUP = 3100;
        float TIMEDOWN = 3100;
        /// <summary>
        /// It is not assigned in this class, so it stays 0 and the check in Update lets
        /// shootcounter advance on every frame.
        /// </summary>
        float STARTTIMESHOOTINGUP;
        int proj;
        int MAXPROJ = 6;
        float shootcounter;
        
        public ShotMan()
        {
            _className = "ShotMan";

            damageID = damageID.SHOTMAN;
            damageVal = 4f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // Supplies the 1-or-2 factor in each projectile's launch direction.
            r = new Random();
            _life = 3;

            UniqueName = parameters.UniqueName;

            // Box at the spawn point, 12 units on each side, with mass 20.
            _body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 12 , 12, 12, 20);

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            // Because the counter starts at 400 rather than 0, the first shot comes after only 100
            // scaled ms instead of 500.
            shootcounter = 400;

            damageChart.Add(MM25D.damageID.SHADOWBLADE, 3);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 3);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            distanceActivate = 120;

            // The plane has normal (0,0,1) and passes through the spawn point, so the joint keeps
            // the body's Z at its starting value.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("AimDown", false, 0, 0, -1, true);

            // Adding the enemy as a game component is what makes the game call Update on it each
            // frame.
            MM25DGame.Instance.Components.Add(this);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            // The tag lets collision code get from the physics body back to this enemy.
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            // A zero inverse inertia tensor means contacts never rotate the body, so the sprite
            // stays upright.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3() { };

            // Mirrored spawns flip both the sprite and the movement direction; Shoot then uses
            // InvertMovement to pick the muzzle side.
            if (parameters.mirrored)
            {
                this.setInvertMovement(true);
                Sprite.MirrorHz = true;
            }
        }

        /// <summary>
        /// Update calls this every frame while the enemy is activated; it removes the enemy once
        /// the nearest player is farther than distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        /// <summary>
        /// Time-scale factor for the current frame: 1 normally, and 0.2 or 2 inside a time water
        /// volume. Every timer increment in Update is multiplied by it.
        /// </summary>
        float intSpeed = 1;

        /// <summary>
        /// Update calls this every frame, so most calls do nothing. A shot fires only after 500
        /// scaled ms since the last one, and only while fewer than MAXPROJ shots have been fired in
        /// this phase.
        /// </summary>
        public void Shoot()
        {
            Vector3 Pos = _sprite.Body.Position;

            if (shootcounter >= 500 && proj < MAXPROJ)
            {
                AudioPlayer.PlaySfx("sniperarmor_shoot");

                 // Aim-up shots start 11 units above the body and 7 units to the side. The side
                 // axis is X when the orientation value is 0 and Z otherwise, and InvertMovement
                 // picks the sign.
                 if (aimup)
                    {
                        if ((int)GetOrientation() == 0)
                        {
                            if (InvertMovement())
                            {
                                Pos += new Vector3(7, 11, 0);
                            }
                            else
                            {
                                Pos += new Vector3(-7, 11, 0);
                            }
                        }
                        else
                        {
                            if (InvertMovement())
                            {
                                Pos += new Vector3(0, 11, -7);
                            }
                            else
                            {
                                Pos += new Vector3(0, 11, 7);
                            }
                        }

        // The direction is -CameraRight times 1 or 2, plus 10 up. ShotmanProjectile.Shoot
        // normalizes it, so the factor only changes the angle: (-1,10) rises more steeply than
        // (-2,10). Launch speed is 250 and damage is 2.
        new ShotmanProjectile(Pos, 0, false, GetOrientation() == Orientation.DEPTH, this) { Speed = 1, Damage = 2}.Shoot(Pos, (-MM25DGame.Instance.Camera.Right(this) * r.Next(1,3)) + Vector3.Up * 10, 250);
                    }
                    else
                    {
                        // Aim-down shots start 4 units up and 9.5 units to the side, with the same
                        // rule for axis and sign.
                        if ((int)GetOrientation() == 0)
                        {
                            if (InvertMovement())
                            {
                        Pos += new Vector3(9.5f, 4, 0);
                            }
                            else
                            {
                        Pos += new Vector3(-9.5f, 4, 0);
                            }
                        }
                        else
                        {
                            if (InvertMovement())
                            {
                        Pos += new Vector3(0, 4, -9.5F);
                            }
                            else
                            {
                        Pos += new Vector3(0, 4, 9.5F);
                            }
                        }
                // Flatter arc: -CameraRight times 2 plus 1 or 2 up, with launch speed 300 and
                // default damage.
                new ShotmanProjectile(Pos, 0, false, GetOrientation() == Orientation.DEPTH, this) { Speed = 1 }.Shoot(Pos, (-MM25DGame.Instance.Camera.Right(this) * 2) + Vector3.Up * r.Next(1,3), 300);
                    }
                // The counter is reset and the shot counted only when a shot actually fires; this
                // keeps the 500 ms spacing and the six-shot cap.
                shootcounter = 0;
                proj++;               
            }
                        
        }



        public override void Update(GameTime gameTime)
        {
            if (_life <= 0 || MM25DGame.Instance.PhysicsSystem == null)
            {
                Kill();
            }

            if (_activated == false
                ) Activate(null);
            if (_activated) Deactivate(null);
            // Nothing below runs while the sprite is off screen, including base.Update, so the
            // timers and shooting pause.
            if (!Sprite.OnScreen()) return;
            base.Update(gameTime);
            if (!_activated) return;
            // Reset every frame so that leaving a water volume returns the timers to normal speed.
            intSpeed = 1;

            // Scans the current collision pairs for a water volume; the other entry is whichever
            // side is not this body.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler cph in Sprite.Body.CollisionInformation.Pairs)
            {
                if (cph.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water)
                ||
                cph.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water))
                {
                    BroadPhaseEntry other = cph.BroadPhaseOverlap.EntryA != Sprite.Body.CollisionInformation ? cph.BroadPhaseOverlap.EntryA : cph.BroadPhaseOverlap.EntryB;
                    EntityCollidable i = (other as Collidable) as EntityCollidable;

                    if ((i.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Time && (i.Entity.Tag as EntityTag).Owner is MeshObject)
                    {
                        short n;
                        // The speed mode is the single digit just before the last underscore of
                        // the water mesh name. A 0 slows the timers to 0.2x, a 1 doubles them, and
                        // any other digit leaves them at 1.
                        n = Int16.Parse(((i.Entity.Tag as EntityTag).Owner as MeshObject).Mesh.Name.Substring((((i.Entity.Tag as EntityTag).Owner as MeshObject).Mesh.Name.LastIndexOf('_') - 1), 1));

                        switch (n)
                        {
                            case 0:
                                intSpeed = 0.2f;
                                _sprite.IntSpeed = intSpeed;
                                break;
                            case 1:
                                intSpeed = 2;
                                _sprite.IntSpeed = intSpeed;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            MakeDamage();

            // At 0.2x a 3100 ms phase takes 15500 ms of real time.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds * intSpeed;
            if (_elapsed >= STARTTIMESHOOTINGUP)
            {
                shootcounter += gameTime.ElapsedGameTime.Milliseconds * intSpeed;
            }

            Shoot();




            // When a phase reaches its length, the pose flips through a transition animation, and
            // proj, _elapsed and shootcounter restart so the new phase waits 500 ms before its
            // first shot. At most one of the two blocks runs per frame, because the first sets
            // _elapsed to 0.
            if (_elapsed >= TIMEUP && aimup)
            {
                proj = 0;

                        _sprite.setAnimationSequence("AimingDown", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("AimDown");
                        aimup = false;
                _elapsed = 0;
                shootcounter = 0;
            }
            if (_elapsed >= TIMEDOWN && !aimup)
            {
                proj = 0;
                        _sprite.setAnimationSequence("AimingUp", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("AimUp");
                        aimup = true;
                _elapsed = 0;
                shootcounter = 0;
            }
        }

        public override void Kill()
        {
            // Rolls a random power-up drop at the body's position, then calls base.Kill.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
