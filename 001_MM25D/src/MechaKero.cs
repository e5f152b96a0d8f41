/*
 * Drives a hopping enemy on a character controller with its own gravity. Each Update may remove it
 * when no player is near, runs the base update, and stops early when MoveUp returns true.
 * Otherwise it applies custom gravity, counts down the pause after landing, jumps every
 * SLEEPINGTIME milliseconds toward the nearer of the first two players, steers horizontally while
 * airborne, and rebuilds velocity from that steering plus any platform speed. Kill drops a random
 * power-up.
 */
using System;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class MechaKero : Robot
    {
        private float SLEEPINGTIME = 1700;
        private float HORIZONTALSPEED = 20; //Speed to make the jump
        private float JUMPINGHEIGHT = 140; //Height for the jump
        private float landingTime = 100;//time when on land mechakero is still not move
        private float _elapsed;
        private CharacterController _body;
        /// <summary>
        /// Milliseconds since the last jump, scaled by Globals.speedPlayer and compared with
        /// SLEEPINGTIME.
        /// </summary>
        private float remUpdTime;
        /// <summary>
        /// Post-landing countdown; it ticks only while supported and returns to Idle at zero.
        /// </summary>
        private float landtime;
        private bool dir;
        /// <summary>
        /// Lets the landing code run once per touchdown.
        /// </summary>
        private bool wasSupported;
        public MechaKero()
        {
            _className = "MechaKero";
            _life = 1;
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            damageID = damageID.MECHAKERO;
            damageVal = 3.0f;
        }


        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new CharacterController(parameters.Position, 5.0f, 5.0f, 5.0f, 1.0f, 0.04f, MM25D.CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _body.JumpSpeed = JUMPINGHEIGHT;
            // Engine gravity is off because Update adds gravity itself, scaled by
            // Globals.speedPlayer.
            _body.Body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _body.Body.Tag = new EntityTag{Owner=this, Type = EntityTag.EntityType.EnemyRobot};
            _body.Body.CollisionInformation.CollisionRules.Group = MM25D.CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.Body.Position = parameters.Position;
            UniqueName = parameters.UniqueName;
            

            _sprite = new SpriteObject(_body.Body);
            // Ground offset; Update uses -20 while airborne and restores -52 on landing.
            _sprite.CenterOffsetY = -52;
            _sprite.MirrorHz = true;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);
            dir = false;

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);
            _activated = true;
            MM25DGame.Instance.Components.Add(this);


        }

        public override void Deactivate(object sender)
        {


            // Removed once the nearest player is farther than distanceDeActivate.
            if(DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }

        }

        public override void StartTimeSlow()
        {
            _body.Body.LinearVelocity = _body.Body.LinearVelocity * 0.5f;
        }

        public override void StopTimeSlow()
        {
            // Doubling undoes the halving from StartTimeSlow.
            _body.Body.LinearVelocity = _body.Body.LinearVelocity * 2.0f;
        }

        public override void Update(GameTime gameTime)
        {
            if (_activated)
            {

                Deactivate(null);

            }

            base.Update(gameTime);


            if(MoveUp())
            {
                return;
            }

            // Not scaled by frame time: at speedPlayer 1 this takes 6.5 off the Y velocity every
            // frame.
            _body.Body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
   
            _body.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Globals.speedPlayer;

            if (landtime > 0 && _body.IsSupported)
            {
                landtime -= gameTime.ElapsedGameTime.Milliseconds;
                if (landtime <= 0)
                {
                    landtime = 0;
                    _sprite.setAnimationSequence("Idle", false);
                }
            }

            #region remUpdTime
            {
                // At 16 ms frames and speedPlayer 1 the total reaches 1700 on the 107th frame,
                // when the jump fires.
                remUpdTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (remUpdTime >= this.SLEEPINGTIME)
                {
                    // Players[0] must exist; only the first two players are compared.
                    float m1Dist = Vector3.Distance(Sprite.Body.Position, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position);
                    int closest = 0;
                    if (MM25DGame.Instance.Players.Count > 1 && Vector3.Distance(Sprite.Body.Position, MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position) < m1Dist)
                    { closest = 1; }
                    Vector3 jumpDirection = Sprite.Body.Position - MM25DGame.Instance.Players[closest].Robot.Sprite.Body.Position;
                    // Component-wise product, so the sum below is the dot product with Right. With
                    // Right (1,0,0), the robot at x 50 and the player at x 20, the sum is 30, dir
                    // becomes false, and the jump steers toward negative X, toward the player.
                    jumpDirection *= MM25DGame.Instance.Camera.Right(this);
                    if (jumpDirection.X+jumpDirection.Y + jumpDirection.Z > 0)
                    {
                        if (InvertMovement())
                        {
                            dir = false;//Left
                        }
                        else
                        {
                            dir = false;//Left
                        }
                    }
                    else
                    {
                        if (InvertMovement())
                        {
                            dir = true;//Right
                        }
                        else
                        {
                            dir = true;//Right
                        }
                    }
                    _body.Jump();
                    remUpdTime = 0.0f;
                }
            }
            #endregion //remUpdTime

            {
                if (!_body.isTouchingGround())
                {
                    _sprite.CenterOffsetY = -20;
                    _sprite.setAnimationSequence("Jump", false);
                    // Steering is set only when no wall lies ahead in the jump direction;
                    // otherwise the last MovementDirection stays.
                    if (!_body.HitWallFront((dir?1:-1)))
                    {
                        if(CurrentIgnoredAxisISZ())
                        {
                            _body.MovementDirection = new Vector3(HORIZONTALSPEED, 0, 0) * (dir ? 1 : -1);
                        }
                        else
                        {
                            _body.MovementDirection = new Vector3(0, 0, HORIZONTALSPEED) * (dir ? 1 : -1);
                        }
                    }
                    wasSupported = false;
                }
                // Runs on the first grounded frame after being airborne: steering stops and the
                // landing pause begins.
                if (_body.isTouchingGround() && !wasSupported)
                {
                    _sprite.CenterOffsetY = -52;
                    _body.MovementDirection = Vector3.Zero;
                    wasSupported = true;
                    _sprite.setAnimationSequence("Land", false);
                    landtime = this.landingTime;
                }
            }

            // Horizontal velocity is three times the steering plus platform speed, scaled by
            // speedPlayer, so a steering of 20 gives 60 units per second; Y keeps the gravity
            // result.
            _body.Body.LinearVelocity = new Vector3(( _body.MovementDirection.X * 3.0f + AditionalLinearSpeed.X) * Globals.speedPlayer
                    , _body.Body.LinearVelocity.Y
                    , ((AditionalLinearSpeed.Z + _body.MovementDirection.Z*3.0f) * Globals.speedPlayer));

            if (_life <= 0)
            {
                Kill();
            }

            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (InvertMovement())
            {
                _sprite.MirrorHz = !dir;
            }
            else
            {
                _sprite.MirrorHz = dir;
            }
            MakeDamage();

            // Platform speed is cleared unless the robot stands on an active Raft.
            if (_body.isTouchingGround() && _body.SupportFinder.SupportData.HasValue)
            {
                Entity supportEntity = _body.SupportFinder.SupportData.Value.Entity;
                Raft raft = null;
                if (supportEntity != null && supportEntity.Tag is EntityTag)
                {
                    raft = (supportEntity.Tag as EntityTag).Owner as Raft;
                }
                if (raft == null || !raft.IsActive())
                {
                    AditionalLinearSpeed = Vector3.Zero;
                }
            }
        }

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }




        public override float TakeDamage(damageID did, float damage)
        {
            // A tornado shot stops the body and sets IsGoingUp before the base damage handling.
            if (did == damageID.TORNADOSHOT)
            {
                this.Sprite.CenterOffsetY = 52f;
                this.Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }
    }
}
