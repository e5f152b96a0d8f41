/*
 * A flying enemy that moves straight along the camera's backward direction. When a player comes
 * within PLAYERDISTANCE, it starts spinning, launches a separate propeller body upward, and climbs
 * diagonally for UPTIMER milliseconds. After that it homes in on the closest player. The homing
 * keeps a heading angle and turns it toward the target by at most ROTATESPEED radians per
 * UPDATETIMER tick, in the X–Y or Z–Y plane depending on which axis is ignored. The propeller has
 * its own box and sprite, which are deleted when it leaves the screen or the enemy is removed.
 * Init must run before Update, because it creates _body and _sprite.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.DataStructures;
using BEPUphysics.MathExtensions;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class Taketento : Robot
    {
        
        /// <summary>
        /// Update only moves forward through the phases, from STRAIGHT to GOINGUP to CHASING.
        /// </summary>
        private TaketentoState State;
        
        /// <summary>
        /// Halves the propeller's velocity, and StopTimeSlow doubles it again, so the original
        /// speed returns only when the two calls are paired.
        /// </summary>
        public override void StartTimeSlow()
        {
            base.StartTimeSlow();
            if (spriteo != null)
            {
                spriteo.Body.LinearVelocity *= 0.5f;
            }
        }

        public override void StopTimeSlow()
        {
            base.StopTimeSlow();
            if (spriteo != null)
            {
                spriteo.Body.LinearVelocity *= 2f;
            }
        }

        /// <summary>
        /// A TORNADOSHOT hit stops the body and moves the sprite offset to 42 before normal damage
        /// handling. Update resets the offset to -12 at its start on every frame.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }

            return base.TakeDamage(did, damage);
        }

        /// <summary>
        /// Millisecond accumulators scaled by Globals.speedPlayer: _elapsedTimeUp times the climb,
        /// and _elapsedTimer times the heading updates.
        /// </summary>
        private float _elapsedTimeUp;
        private float _elapsedTime;


        /// <summary>
        /// Speeds are multiplied by Globals.speedPlayer wherever they are used; times are in
        /// milliseconds, so UPTIMER is 500 and UPDATETIMER is 50.
        /// </summary>
        private float CHASINGSPEED=40;
        private float MOVESPEED=40;
        private float ROTATESPEED=0.15f;
        private float UPTIMER=0.5f*1000;
        private float UPSPEED = 20;
        private float TIMETOACCELERATEUP = 0.2f * 1000;
        private float UPDATETIMER = 0.05f*1000;
        /// <summary>
        /// It starts at 500, so heading updates begin on the first CHASING frame. Each frame
        /// subtracts at most 50, so at about 16 ms per frame the backlog takes about 15 frames to
        /// drain, and the heading is recomputed on every one of those frames.
        /// </summary>
        private float _elapsedTimer = 0.5f * 1000;
        private Vector3 forward = Vector3.Zero;
        private float PLAYERDISTANCE=50;
        private float SPEEDPROPELLER = 70;
        /// <summary>
        /// Heading in radians, kept in [-π, π] by WrapAngle.
        /// </summary>
        private float currentAngle;
        private BEPUphysics.Entities.Prefabs.Box _body;
        /// <summary>
        /// Lets the first heading update turn fully onto the target without the ROTATESPEED clamp;
        /// it is cleared after that use.
        /// </summary>
        private bool freeRot = true;
        private BEPUphysics.Entities.Prefabs.Box _body2;
        private SpriteObject spriteo;

        Vector3 originalPos;
        public Taketento()
            : base()
        {
            _className = "Taketento";
            _life = 2;
            this.damageID = damageID.TAKETENTO;
            this.damageVal = 4;
        }

        /// <summary>
        /// The propeller is a 4×7×4 box in the EWeapons group whose owner tag is this enemy. It is
        /// built without a mass, which BEPU treats as kinematic, so it keeps the upward velocity
        /// set here.
        /// </summary>
        public void CreatePropeller(Vector3 position)
        {
            _body2 = new Box(position, 4, 7, 4);
            MM25DGame.Instance.PhysicsSystem.Add(_body2);
            spriteo = new SpriteObject(_body2);
            spriteo.CenterOffsetY = -2;
            spriteo.TextureResizeFactor = 300f / 1000;
            spriteo.AnimationSet = Globals.AnimationSets["Taketento"];
            spriteo.setAnimationSequence("Propeller", false, 0, 0, -1, true);               
            _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            EntityTag e = new EntityTag();
            e.Owner = this;
            _body2.Tag = e;
            _body2.LinearVelocity = Vector3.Up * SPEEDPROPELLER * Globals.speedPlayer;
            if (!CurrentIgnoredAxisISZ())
            {
                spriteo.RotateZ = true;
            }
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            this.State = TaketentoState.STRAIGHT;
            // Replaced by float.MaxValue at the end of Init.
            distanceActivate = PLAYERDISTANCE;
            
            _body = new Box(parameters.Position, 8, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.IsAffectedByGravity = false;
            
            EntityTag e = new EntityTag();
            e.Owner = this;
            _body.Tag = e;

            UniqueName = parameters.UniqueName;
            originalPos = parameters.Position;
            _sprite = new SpriteObject(this._body);
            _sprite.CenterOffsetY = -2;
            
            _sprite.TextureResizeFactor = 300f / 1000;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            

            

            this.Sprite.Size = 5;
            _sprite.setAnimationSequence("Fly", false, 0, 0, -1, true);



            // Keeps the body on the plane through its spawn point with normal +Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                this.SetAxis(Orientation.DEPTH);

            if (parameters.mirrored)
                this.setInvertMovement(parameters.mirrored);

            Sprite.MirrorHz = parameters.mirrored;

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            



            this.damageChart.Add(damageID.SHADOWBLADE, 2);
            this.damageChart.Add(damageID.PHARAOHSHOTS, 1);
            this.damageChart.Add(damageID.PHARAOHSHOTM, 1);
            this.damageChart.Add(damageID.PHARAOHSHOTL, 1);
            this.damageChart.Add(damageID.STARCRASH, 2);

            

            MM25DGame.Instance.Components.Add(this);

            // The value left in effect after Init.
            distanceActivate = float.MaxValue;
        }

        public override void Deactivate(object sender)
        {
            ;
        }

        /// <summary>
        /// Points forward straight at r with no turn limit, measuring the angle in X–Y or Z–Y like
        /// Update does.
        /// </summary>
        private void ChaseTarget(ProtoMan r)
        {
            forward = r.NewBody.Position - _body.Position;

            float radians;

            if (CurrentIgnoredAxisISZ())
            {
                float xDistance = r.NewBody.Position.X - _body.Position.X;
                radians = (float)Math.Atan2((double)(r.NewBody.Position.Y - _body.Position.Y), (double)xDistance);
            }
            else
            {
                float zDistance = r.NewBody.Position.Z - _body.Position.Z;
                radians = (float)Math.Atan2((double)(r.NewBody.Position.Y - _body.Position.Y), (double)zDistance);
            }



            currentAngle = radians;

            forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
            forward.Normalize();
        }

        
        /// <summary>
        /// The proximity trigger runs before the activation check, and MoveUp can end the frame
        /// before anything else happens.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Activate(null);
            Deactivate(null);
            _sprite.CenterOffsetY = -12;
            Vector3 OffsetPos = new Vector3(0, 8, 0);
            if (MoveUp())
                return;
            // STRAIGHT can be seen here only once, so the propeller is created a single time.
            if (DistanceToClosestPlayer() < PLAYERDISTANCE && this.State == TaketentoState.STRAIGHT)
            {
                _sprite.setAnimationSequence("Spinning", false, 0, 0, -1, true);
                this.State = TaketentoState.GOINGUP;
                CreatePropeller(_body.Position + OffsetPos);
            }

            if (!_activated)
                return;



            if (spriteo != null && !spriteo.Onscreen)
            {
                DeletePropeller();
            }
            base.Update(gameTime);
            // Kill does not return; the movement code below still runs for this frame.
            if (_life <= 0)
            {
                Kill();

            }
            
            this.MakeDamage();
            // The velocity is UPSPEED up plus MOVESPEED backward, rescaled to CHASINGSPEED. With
            // 20 up and 40 sideways, the direction is about 26.6° above horizontal at speed 40.
            if (this.State == TaketentoState.GOINGUP)
            {
                _elapsedTimeUp += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                _body.LinearVelocity = new Vector3(0, UPSPEED, 0) * Globals.speedPlayer;
                _body.LinearVelocity += -MM25DGame.Instance.Camera.Right(this) * MOVESPEED*Globals.speedPlayer;

                Vector3 direction = _body.LinearVelocity;
                direction.Normalize();
                _body.LinearVelocity = direction * CHASINGSPEED * Globals.speedPlayer;


                if (_elapsedTimeUp >= UPTIMER)
                {
                    
                    this.State = TaketentoState.CHASING;
                }
            }


            if (this.State == TaketentoState.CHASING)
            {
                // A zero inverse inertia stops collisions from rotating the box.
                _body.LocalInertiaTensorInverse = default(Matrix3X3);

                ProtoMan chaseman = (this.ClosestPlayer().Robot as ProtoMan);

                _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (_elapsedTimer >= UPDATETIMER)
                {
                    _elapsedTimer -= UPDATETIMER;


                    if (this.CurrentIgnoredAxisISZ())
                    {
                        float xDistance = chaseman.NewBody.Position.X - _body.Position.X;
                        float radians = (float)Math.Atan2((double)(chaseman.NewBody.Position.Y - _body.Position.Y), (double)xDistance);
                        // The turn is the target angle minus the current one, wrapped so the
                        // shorter way is taken. A target of 170° from a current -170° gives 340°,
                        // which wraps to -20°, and the clamp then cuts it to -0.15 rad, about
                        // -8.6°.
                        radians -= currentAngle;
                        radians = WrapAngle(radians);
                        

                        
                        if (freeRot)
                        {
                            freeRot = false;
                        }
                        else
                        {
                            radians = MathHelper.Clamp(radians, -ROTATESPEED, ROTATESPEED);
                        }
                        currentAngle += radians;

                        currentAngle = WrapAngle(currentAngle);

                        forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
                        forward.Normalize();
                        

                    }
                    else
                    {
                        float zDistance = chaseman.NewBody.Position.Z - _body.Position.Z;
                        float radians = (float)Math.Atan2((double)(chaseman.NewBody.Position.Y - _body.Position.Y), (double)zDistance);
                        radians -= currentAngle;
                        radians = WrapAngle(radians);

                        if (freeRot)
                        {
                            freeRot = false;
                        }
                        else
                        {
                            radians = MathHelper.Clamp(radians, -ROTATESPEED, ROTATESPEED);
                        }

                        currentAngle += radians;

                        currentAngle = WrapAngle(currentAngle);
                        // The Z–Y heading goes into the Z and Y components, keeping forward's X.
                        forward = new Vector3(forward.X , (float)Math.Sin(currentAngle), (float)Math.Cos(currentAngle));
                        forward.Normalize();
                    }
                }

                float speed = CHASINGSPEED;
                if (speed > CHASINGSPEED)
                    speed = CHASINGSPEED;

                // Within 1 unit of the player the body is stopped.
                if (this.DistanceToClosestPlayer() < 1)
                {
                    this._body.LinearVelocity = Vector3.Zero;
                    return;
                }
                this._body.LinearVelocity = forward * speed * Globals.speedPlayer;

            }
            else if (this.State == TaketentoState.STRAIGHT)
            {
                // Moves backward along the camera's Right vector.
                this._body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * MOVESPEED * Globals.speedPlayer;
            }
        }
        public override void Kill()
        {
            base.Kill();
            // The power-up drops at the last body position after the base Kill.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
        /// <summary>
        /// Adds or subtracts 2π until the angle lies in [-π, π]; 4 rad becomes about -2.283.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            float degrees = MathHelper.ToDegrees(radians);
            return radians;
        }

        /// <summary>
        /// With no propeller it only clears the field, so both Update and Remove can call it.
        /// </summary>
        private void DeletePropeller()
        {
            if (spriteo != null)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body2);
                this.spriteo.Dispose();
            }
            spriteo = null;

        }
        /// <summary>
        /// The propeller is removed first, so its physics box does not outlive the enemy.
        /// </summary>
        public override void Remove()
        {
            DeletePropeller();
            base.Remove();
        }
    }
}
