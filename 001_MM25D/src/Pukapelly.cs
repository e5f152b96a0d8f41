/*
 * Drives a small flying enemy that waits, then dashes straight at the nearest player in a
 * repeating cycle. Init builds an 8×8×8 box body with gravity off and adds a plane joint, the
 * sprite and the game component. Each Update switches the enemy on and off by distance to the
 * closest player and turns the sprite to face that player. It then advances one timer that
 * switches between a 1000 ms rest and a 500 ms dash, counted in milliseconds scaled by
 * Globals.speedPlayer. OnGroundStage and OnCeilingtage cast two vertical rays from opposite edges
 * of the body and report stage contact.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.MathExtensions;
using MM25DContentLibBase;
using BEPUphysics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25D.Weapons;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class Pukapelly : Robot
    {
        public Pukapelly()
        {
            _className = "Pukapelly";
            // Two hit points. Update calls Kill once _life reaches zero or below.
            _life = 2;
            damageID = damageID.PUKAPELLY;
            damageVal = 3;
            // The enemy is removed beyond 200 units but switched on within 130 (set in Init). The
            // gap keeps it from toggling at one threshold.
            distanceDeActivate = 200;
        }

        /// <summary>
        /// Shared timer for both phases. It is reset to zero at each switch between resting and
        /// dashing.
        /// </summary>
        private float _elapsedTime;
        private float CHASINGSPEED = 60;
        private float SLEEPTIME = 1000;
        private float CHASETIME = 500;
        private Box _body;
        private bool sleeping = true;
        private Vector3 originalPos;

        /// <summary>
        /// Returns false when the body is in no physics space. When the ignored axis is Z the two
        /// rays start at the body's left and right X edges; otherwise they start at its front and
        /// back Z edges. Each ray reaches HalfHeight + 14 below the center, which with the 8-unit
        /// box is 18 units.
        /// </summary>
        public bool OnGroundStage()
        {
            BEPUphysics.Space s = _body.Space;
            if (s != null)
            {
                Ray ray;
                if (CurrentIgnoredAxisISZ())
                {
                    ray = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0),
                        Vector3.Down); 
                }
                else
                {
                    ray = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength),
                        Vector3.Down); 
                }

                Ray ray2;
                if (CurrentIgnoredAxisISZ())
                {
                    ray2 = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0, 0),
                        Vector3.Down); 
                }
                else
                {
                    ray2 = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength),
                        Vector3.Down); 
                }

                List<RayCastResult> results = new List<RayCastResult>();
                List<RayCastResult> results2 = new List<RayCastResult>();
                s.RayCast(ray, _body.HalfHeight + 14, results);
                s.RayCast(ray2, _body.HalfHeight + 14, results2);

                bool onGround = false;
                foreach (RayCastResult r in results)
                {
                    RayCastResult results3 = r;
                    if (results3.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        // A stage block counts when its hit point lies more than 1 unit above or
                        // below the body's center, or when the center is above the block's top
                        // face.
                        if (Math.Abs(results3.HitData.Location.Y - _body.Position.Y) > 1 || _body.Position.Y > results3.HitObject.BoundingBox.Max.Y)
                        {
                            onGround = true;
                        }
                    }

                    // touching a block?
                    if (results3.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        onGround = true;
                    }
                }

                foreach (RayCastResult r in results2)
                {
                    RayCastResult results3 = r;
                    if (results3.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        if (Math.Abs(results3.HitData.Location.Y - _body.Position.Y) > 1 || _body.Position.Y > results3.HitObject.BoundingBox.Max.Y)
                        {
                            onGround = true;
                        }
                    }

                    // touching a block?
                    if (results3.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        onGround = true;
                    }
                }

                return onGround;
            }

            return false;
        }

        /// <summary>
        /// Same two-ray test as OnGroundStage, but the rays point up, with the same length and the
        /// same hit rules.
        /// </summary>
        public bool OnCeilingtage()
        {
            BEPUphysics.Space s = _body.Space;
            if (s != null)
            {
                Ray ray;
                if (CurrentIgnoredAxisISZ())
                {
                    ray = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0),
                        Vector3.Up);
                }
                else
                {
                    ray = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength),
                        Vector3.Up);
                }

                Ray ray2;
                if (CurrentIgnoredAxisISZ())
                {
                    ray2 = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0, 0),
                        Vector3.Up);
                }
                else
                {
                    ray2 = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength),
                        Vector3.Up);
                }

                List<RayCastResult> results = new List<RayCastResult>();
                List<RayCastResult> results2 = new List<RayCastResult>();
                s.RayCast(ray, _body.HalfHeight + 14, results);
                s.RayCast(ray2, _body.HalfHeight + 14, results2);

                bool onCieling = false;
                foreach (RayCastResult r in results)
                {
                    RayCastResult results3 = r;
                    if (results3.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        if (Math.Abs(results3.HitData.Location.Y - _body.Position.Y) > 1 || _body.Position.Y > results3.HitObject.BoundingBox.Max.Y)
                        {
                            onCieling = true;
                        }
                    }

                    // touching a block?
                    if (results3.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        onCieling = true;
                    }
                }

                foreach (RayCastResult r in results2)
                {
                    RayCastResult results3 = r;
                    if (results3.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        if (Math.Abs(results3.HitData.Location.Y - _body.Position.Y) > 1 || _body.Position.Y > results3.HitObject.BoundingBox.Max.Y)
                        {
                            onCieling = true;
                        }
                    }

                    // touching a block?
                    if (results3.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        onCieling = true;
                    }
                }
                return onCieling;
            }

            return false;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            distanceActivate = 130;
            // Box of 8×8×8 with mass 10, centered on the spawn position. Gravity is turned off
            // below, so it only moves by the velocities Update sets.
            _body = new Box(
                parameters.Position,
                8,
                8,
                8,10);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.IsAffectedByGravity = false;
            
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            UniqueName = parameters.UniqueName;
            // Stored spawn position.
            originalPos = parameters.Position;


            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -2;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.Size = 5;
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            // Joint between the body and the world with plane normal (0,0,1) through the spawn
            // point, so the body's anchor stays at the spawn Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1),
                _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            // XAxisBounded switches the robot to the DEPTH orientation, which changes which axis
            // CurrentIgnoredAxisISZ reports as ignored.
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);

            // SHADOWBLADE and STARCRASH hits use a multiplier of 2 from the damage chart.
            damageChart.Add(damageID.SHADOWBLADE, 2);
            damageChart.Add(damageID.STARCRASH, 2);
        }

        public override void Deactivate(object sender)
        {
           
            
            // Removes the enemy only after it has been activated and the closest player is more
            // than 200 units away.
            if (_activated && distanceDeActivate < DistanceToClosestPlayer())
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
            {
                Kill();
            }
            // Runs the distance removal check before activation, so an enemy already too far away
            // is removed before it can be reactivated.
            Deactivate(null);

            if (DistanceToClosestPlayer() < distanceActivate)
            {
                Activate(this);
            }

            if (!_activated)
            {
                return;
            }
            base.Update(gameTime);

            // Off screen the enemy is held still, but its timer does not advance, so the rest or
            // dash phase resumes where it stopped.
            if (!Sprite.OnScreen())
            {
                _body.LinearVelocity = Vector3.Zero;
                return;
            }

            // Compares along X when Z is ignored, otherwise along Z. The mirror flag is set in
            // opposite senses for the two axes, so the sprite turns toward the player in both
            // orientations.
            bool  playerIsAfter;
            if (CurrentIgnoredAxisISZ())
            {
                playerIsAfter = Sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X <= 0;
            }
            else 
            {
                playerIsAfter = Sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z <= 0;
            }
            if (playerIsAfter)
            {
                if (CurrentIgnoredAxisISZ())
                {
                    Sprite.MirrorHz = true;
                }
                else
                {
                    Sprite.MirrorHz = false;
                }
            } else
            {
                if (CurrentIgnoredAxisISZ())
                {
                    Sprite.MirrorHz = false;
                }
                else
                {
                    Sprite.MirrorHz = true;
                }
            }

            MakeDamage();

            // A zero inverse inertia tensor gives the body no rotational response, so collisions
            // cannot spin the box.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            Robot clp = ClosestPlayer().Robot;
                
            Sprite.CenterOffsetY = -13;
            // Time scaled by Globals.speedPlayer. At speedPlayer 1 the enemy rests 1000 ms and
            // dashes 500 ms.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            // When the rest ends, the dash direction is fixed once toward the closest player and
            // does not follow them. At speedPlayer 1 the speed is 60 units per second for 0.5 s,
            // which covers about 30 units.
            if (_elapsedTime >= SLEEPTIME && sleeping)
            {
                _elapsedTime = 0;
                sleeping = false;
                Sprite.setAnimationSequence("Shoot", false, 0, 0, -1, true);
                Vector3 dirToPlayer =  ClosestPlayer().Robot.Sprite.Body.Position - _body.Position;
                dirToPlayer.Normalize();
                _body.LinearVelocity = dirToPlayer * CHASINGSPEED*Globals.speedPlayer;
            }

            // The dash stops after CHASETIME, and the timer starts the next rest from zero.
            if (_elapsedTime >= CHASETIME && !sleeping)
            {
                _elapsedTime = 0;
                sleeping = true;
                Sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                _body.LinearVelocity = Vector3.Zero;
            }
        }

        public override void Kill()
        {
            base.Kill();
            // The drop comes after base.Kill and uses the body position and sprite rotation at the
            // moment of death.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        } 
    }

    
}
