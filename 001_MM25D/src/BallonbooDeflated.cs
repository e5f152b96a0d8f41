/*
 * A deflated balloon enemy that wakes when a player comes within range, then flies sideways along
 * the camera's right axis and turns around when it passes the closest player or nears the left or
 * right edge of the view. Init builds a gravity-free box body held on a plane by a point-on-plane
 * joint, wraps it in a sprite and registers both with the physics system and the game components.
 * Update runs a three-state machine: FLYINGSTRAIGHT sets a constant velocity and decides when to
 * turn, ROTATINGDEA eases that velocity to zero while drifting up or down, and ROTATINGACC eases
 * it back up in the reversed direction. _elapsedTimer times both turning phases and linearSpeed
 * carries the cruise velocity between states. After four completed turns it keeps flying straight.
 */
#region using statements

using System;
using System.Dynamic;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;
using MM25DContentLibBase;

#endregion

namespace MM25D
{
    public class BallonbooDeflated : Robot
    {
        /// <summary>
        /// Movement phases: cruising, slowing to a stop, then speeding back up the other way.
        /// </summary>
        enum stateBB
        {
            FLYINGSTRAIGHT,
            ROTATINGDEA,
            ROTATINGACC
        };


        /// <summary>
        /// Cruise speed, multiplied by Globals.speedPlayer and applied along the camera's right
        /// axis.
        /// </summary>
        float CHASINGSPEED = 200;
        /// <summary>
        /// Length of each turning phase, in scaled milliseconds, used as the divisor for the
        /// interpolation factor t.
        /// </summary>
        float ROTATETIME = 1000f;
        float YSPEED = 20f;
        float _elapsedTimer = 10f;
        Vector3 forward = Vector3.Zero;

        private float _elapsedTime;
        float currentAngle;

        /// <summary>
        /// Limit on completed turns; once _changes reaches it, the straight-flight branch returns
        /// before any turn checks.
        /// </summary>
        float CHANGES = 4f;
        Box _body;


        stateBB _state;

        bool _rightdir;

        /// <summary>
        /// Chosen each straight-flight frame from whether the player is level with or above the
        /// body, and used to drift vertically during both turning phases.
        /// </summary>
        bool rotatingUp = true;

        /// <summary>
        /// Cruise velocity captured in straight flight; it is the start of the slow-down lerp and,
        /// after being negated, the end of the speed-up lerp.
        /// </summary>
        Vector3 linearSpeed;
        Vector3 originalPos;

        float _elapsedUpdatePlayerPos;
        Vector3 targetPos;
        int _changes;

        /// <summary>
        /// Base stats: three life, contact damage of three, and a deactivation distance of 200.
        /// </summary>
        public BallonbooDeflated()
            : base()
        {
            _className = "BallonbooDeflated";
            _life = 3f;
            damageID = damageID.BALLONBOO;
            damageVal = 3f;
            distanceDeActivate = 200;
        }

        /// <summary>
        /// A tornado shot lifts the sprite offset and stops the body before normal damage is
        /// applied.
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

        public override void Init(SpawnableParametersBase parameters)
        {
            // Reuses the current _rightdir field, which stays false unless it was set earlier, so
            // this overload spawns the enemy heading along +Camera.Right.
            Init(parameters, _rightdir);
        }

        public void Init(SpawnableParametersBase parameters, bool rightdir)
        {
            _rightdir = rightdir;

            if (rightdir == true)
            {
                currentAngle = MathHelper.ToRadians(180);
            }
            distanceActivate = 130;
            // Passing a mass (10) makes the 15-unit cube dynamic, so velocities set in Update move
            // it.
            _body = new Box(parameters.Position, 15f, 15, 15f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                    
            _body.IsAffectedByGravity = false;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            UniqueName = parameters.UniqueName;

            originalPos = parameters.Position;

            _sprite = new SpriteObject(_body);

            _sprite.CenterOffsetY = -2;
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets["Ballonboo"];
            _sprite.Size = 5;
            _sprite.setAnimationSequence("Burst", false, 0, 0, -1, true);

            // Both joint points start at the spawn position with a Z-axis normal, holding the body
            // on the plane through its starting Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            if (parameters.XAxisBounded == true)
            {
                SetAxis((Orientation.DEPTH));
            }

                          
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
            _sprite.Size = 5;

            // Seeds the target with the closest player's position at spawn time.
            targetPos = ClosestPlayer().Robot.Sprite.Body.Position;
        }

        public override void Deactivate(object sender)
        {
            // Only an enemy that has been activated and has left the screen is removed; one that
            // never woke stays in place.
            if (_activated == true && Sprite.OnScreen() == false)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {      
            // When MoveUp returns true, the whole frame is skipped, including the death check and
            // all movement.
            if (MoveUp())
            {
                return;
            }

            _sprite.CenterOffsetY = -20;

            if (_life <= 0)
            {
                Kill();
            }

            Deactivate(null);
            // Activate is called every frame while the closest player is nearer than 130 units.
            if (DistanceToClosestPlayer() < distanceActivate)
            {
                Activate(this);
            }

            if (!_activated)
            {
            }
            else
            {

                base.Update(gameTime);
                // All timers advance by frame milliseconds scaled by Globals.speedPlayer, so game
                // speed changes stretch or shrink every phase.
                _elapsedTimer += (float)gameTime.ElapsedGameTime.Milliseconds *
                    Globals.speedPlayer;

                _elapsedTime += (float)gameTime.ElapsedGameTime.Milliseconds *
                 Globals.speedPlayer;
                _elapsedUpdatePlayerPos += (float)gameTime.ElapsedGameTime.Milliseconds *
                    Globals.speedPlayer;

                // The sprite is mirrored only in natural, non-inverted orientation: mirrored when
                // _rightdir is true.
                if (InvertMovement() == false)
                {
                    if (GetOrientation() == Orientation.NATURAL)
                    {
                        if (_rightdir)
                    {
                        Sprite.MirrorHz = true;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                    }
                    }
                }

                MakeDamage();

                targetPos = ClosestPlayer().Robot.Sprite.Body.Position;

                // Zeroing the inverse inertia tensor every frame stops collisions from spinning
                // the box.
                _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
                Robot r = ClosestPlayer().Robot;

                float speed = CHASINGSPEED;
                if (_state == stateBB.FLYINGSTRAIGHT)
                {
                    // _rightdir false flies along Camera.Right and true flies against it.
                    if (_rightdir == false)
                    {
                        _body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * speed * Globals.speedPlayer;
                    }
                    else
                    {
                        _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * speed * Globals.speedPlayer;
                    }

                    linearSpeed = _body.LinearVelocity;
                    // The turn timer starts from zero when a turn begins.
                    _elapsedTimer = 0;
                    var v = _body.LinearVelocity;
                    v.Normalize();
                    // Casts a ray along the current heading and measures the distance to the view
                    // frustum's right and left planes; each result is null when that plane is not
                    // hit ahead.
                    Ray leftVect = new Ray(_body.Position, v);
                    Nullable<float> distRight;
                    Nullable<float> distLeft;
                    distRight = leftVect.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
                    distLeft = leftVect.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);


                    float closestWallDist = float.MaxValue;

                    if (distRight.HasValue)
                        closestWallDist = distRight.Value;
                    if (distLeft.HasValue && distLeft.Value < closestWallDist)
                        closestWallDist = distLeft.Value;

                    // Example: 30 units from the left plane with two turns done gives 30 < 40 and
                    // 2 < 4, so a slow-down starts this same frame.
                    if (closestWallDist < 40f && _changes < CHANGES)
                    {
                        _state = stateBB.ROTATINGDEA;
                    }

                    // Past the turn limit the enemy keeps its cruise velocity and rotatingUp is no
                    // longer updated.
                    if (_changes >= CHANGES)
                    {
                        return;
                    }

                    // Decides whether the enemy has passed the player on the active axis. With
                    // _rightdir false it turns once its X is greater than the player's, or its Z
                    // is smaller; with _rightdir true the comparisons reverse. Inverted DEPTH uses
                    // Z and non-inverted NATURAL uses X.
                    if (InvertMovement())
                    {
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_rightdir == false)
                            {
                                if (_body.Position.Z < r.Sprite.Body.Position.Z)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }

                            }
                            else
                            {
                                if (_body.Position.Z > r.Sprite.Body.Position.Z)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }
                            }
                        }
                        else
                        {
                            if (_rightdir == false)
                            {
                                if (_body.Position.X > r.Sprite.Body.Position.X)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }

                            }
                            else
                            {
                                if (_body.Position.X < r.Sprite.Body.Position.X)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (GetOrientation() == Orientation.NATURAL)
                        {
                            if (_rightdir == false)
                            {
                                if (_body.Position.X > r.Sprite.Body.Position.X)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }

                            }
                            else
                            {
                                if (_body.Position.X < r.Sprite.Body.Position.X)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }
                            }
                        }
                        else
                        {
                            if (_rightdir == false)
                            {
                                if (_body.Position.Z < r.Sprite.Body.Position.Z)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }

                            }
                            else
                            {
                                if (_body.Position.Z > r.Sprite.Body.Position.Z)
                                {
                                    _state = stateBB.ROTATINGDEA;
                                }
                            }
                        }

                    }

                    targetPos = r.Sprite.Body.Position;
                    if (targetPos.Y >= _body.Position.Y)
                    {
                        rotatingUp = true;
                    }
                    else
                    {
                        rotatingUp = false;
                    }

                }

                // With no else between the states, a slow-down chosen above also runs its first
                // step in the same frame.
                if (_state == stateBB.ROTATINGDEA)
                {
                    // This adds to the increment at the top of the active block, so after the
                    // first frame the timer grows twice per frame here. At speedPlayer 1 and 16 ms
                    // frames it gains 32 per frame and reaches 1000 in about 31 frames.
                    _elapsedTimer += (float)gameTime.ElapsedGameTime.Milliseconds *
          Globals.speedPlayer;

                    float t = _elapsedTimer / ROTATETIME;
                    // At the end of the slow-down, the count goes up, the direction flips and
                    // linearSpeed is negated so the speed-up heads the other way.
                    if (t >= 1f)
                    {
                        _elapsedTimer = 0;
                        _state = stateBB.ROTATINGACC;
                        _changes++;
                        _rightdir = !_rightdir;
                        linearSpeed *= -1;
                        return;
                    }
                    // Example: linearSpeed (200,0,0) and speedPlayer 1 at t = 0.5 give (100,0,0),
                    // plus 20 up or down from YSPEED.
                    _body.LinearVelocity = Vector3.Lerp(linearSpeed, Vector3.Zero, t) * Globals.speedPlayer;
                    if (rotatingUp)
                    {
                        _body.LinearVelocity += Vector3.Up * YSPEED * Globals.speedPlayer;
                    }
                    else
                    {
                        _body.LinearVelocity -= Vector3.Up * YSPEED * Globals.speedPlayer;
                    }
                }

                if (_state == stateBB.ROTATINGACC)
                {
                    _elapsedTimer += (float)gameTime.ElapsedGameTime.Milliseconds *
         Globals.speedPlayer;

                    float t = _elapsedTimer / ROTATETIME;
                    // Once the speed-up finishes, straight flight resumes and sets the velocity
                    // again from the camera axis and the flipped _rightdir.
                    if (t >= 1f)
                    {
                        _elapsedTimer = 0;
                        _state = stateBB.FLYINGSTRAIGHT;
                        return;
                    }
                    // Mirrors the slow-down: velocity grows from zero to the negated linearSpeed
                    // as t goes from 0 to 1.
                    _body.LinearVelocity = Vector3.Lerp(Vector3.Zero, linearSpeed, t) * Globals.speedPlayer;
                    if (rotatingUp)
                    {
                        _body.LinearVelocity += Vector3.Up * YSPEED * Globals.speedPlayer;
                    }
                    else
                    {
                        _body.LinearVelocity -= Vector3.Up * YSPEED * Globals.speedPlayer;
                    }
                }


            }
        }

        public override void Kill()
        {
            base.Kill();
            // After the base kill, a random power-up drop is spawned at the body's position with
            // the sprite's Z rotation.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        private void ChaseTarget(Robot r)
        {
            // Builds a unit heading toward the robot in the vertical plane of play. The horizontal
            // delta is X when the ignored axis is Z and Z otherwise. currentAngle is atan2 of the
            // height delta over that delta. Example: 10 across and 10 up gives π/4 and a heading
            // of about (0.707, 0.707, z) before the Z term is normalized in.
            forward = (r.Sprite.Body.Position - _body.Position);

            float angle;

            if (CurrentIgnoredAxisISZ())
            {
                angle = (r.Sprite.Body.Position.X - _body.Position.X);
            }
            else
            {
                angle = (r.Sprite.Body.Position.Z - _body.Position.Z);

            }

            currentAngle = (float)Math.Atan2((r.Sprite.Body.Position.Y - _body.Position.Y), angle);


            // X and Y come from the angle, but Z keeps the raw offset, so Normalize scales all
            // three together.
            forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
            forward.Normalize();
        }

        /// <summary>
        /// Shifts an angle by whole turns into [-π, π]. Example: 4 rad becomes 4 − 2π ≈ −2.283.
        /// Exactly ±π is returned unchanged.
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

            return radians;
        }
    }
}
