/*
 * Drives a flying enemy that homes in on the closest player in diagonal steps within a vertical
 * plane. Init builds a gravity-free 8-unit box and its sprite, adds a joint holding it to a Z
 * plane, and registers it with the physics system and game components. Each Update handles life
 * and distance-based activation and removal. It then turns the sprite toward the player, re-picks
 * a heading every UPDATETIMER scaled milliseconds, and sets velocity from the shared forward
 * vector and a ramped speed. OnGroundStage and OnCeilingtage probe below and above with rays so
 * the robot is pushed off floors and ceilings.
 */
using System;
using System.Collections.Generic;
using MM25DContentLibBase;
using BEPUphysics;
using BEPUphysics.CollisionTests;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.Collidables;
using static MM25D.CollisionDefinitions;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    /// <summary>
    /// Active between two thresholds: it activates once a player is within 130 units and is removed
    /// once activated and farther than 200.
    /// </summary>
    public class SpaceMetall : Robot
    {
        /// <summary>
        /// Top speed; the ramped speed in Update is capped here before being scaled by
        /// Globals.speedPlayer.
        /// </summary>
        private float CHASINGSPEED = 60;
        private float ROTATESPEED = 100f;
        /// <summary>
        /// Scaled milliseconds between heading re-picks.
        /// </summary>
        private float UPDATETIMER = 300f;
        /// <summary>
        /// Starts above UPDATETIMER, so the first active Update already picks a heading: 500 plus
        /// the frame time passes 300, leaving about 200 toward the next pick.
        /// </summary>
        private float _elapsedTimer = 500f;
        private float _elapsedTime = 0;
        /// <summary>
        /// Scaled milliseconds over which speed rises from 0 to CHASINGSPEED.
        /// </summary>
        private float ACCELERATIONTIME = 100f;
        private Vector3 forward = Vector3.Zero;
        /// <summary>
        /// Heading in radians in the movement plane; starts at 0 and sits on a ±45° or ±135°
        /// diagonal after the first re-pick.
        /// </summary>
        private float currentAngle;

        private Box _body;
        private Vector3 originalPos;
        
        public SpaceMetall()
        {
            _className = "SpaceMetall";
            _life = 1;

            damageID = damageID.SPACEMETALL;
            damageVal = 3;
            distanceDeActivate = 200;
        }

        /// <summary>
        /// Casts two rays down from the box centre, one to each side along the lateral axis, each
        /// HalfHeight + 14 long, which is 4 + 14 = 18 units for this box. Returns false when the
        /// body is in no space.
        /// </summary>
        public bool OnGroundStage()
        {
            Space space = _body.Space;
            if (space == null)
                return false;
            Ray ray;
            Ray ray2;
            // When CurrentIgnoredAxisISZ() is true the robot moves in the X-Y plane, so the rays
            // are offset along X by HalfWidth; otherwise along Z by HalfLength.
            if (CurrentIgnoredAxisISZ())
            {
                ray = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
                ray2 = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
            }
            else
            {
                ray = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength), Vector3.Down);
                ray2 = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength), Vector3.Down);
            }
            List<RayCastResult> ray1Results = new List<RayCastResult>();
            List<RayCastResult> ray2Results = new List<RayCastResult>();
            space.RayCast(ray, _body.HalfHeight + 14, ray1Results);
            space.RayCast(ray2, _body.HalfHeight + 14, ray2Results);
            bool grounded = false;
            foreach (RayCastResult rayR in ray1Results)
            {
                RayCastResult result = rayR;
                if (result.HitObject.CollisionRules.Group == MM25D.CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    // A StageBlock hit is skipped only when the hit point is within 1 unit of the
                    // centre height and the block's top is at or above the centre.
                    if (Math.Abs(result.HitData.Location.Y - _body.Position.Y) > 1 ||
                        _body.Position.Y > result.HitObject.BoundingBox.Max.Y)
                    {
                        grounded = true;
                    }
                }
                // A StaticGroup hit counts on its own; hits on any other kind of object count for
                // nothing.
                if (result.HitObject is StaticGroup)
                {
                    grounded = true;
                }
            }
            foreach (RayCastResult rayR in ray2Results)
            {
                RayCastResult result = rayR;
                if (result.HitObject.CollisionRules.Group == MM25D.CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(result.HitData.Location.Y - _body.Position.Y) > 1 ||
                        _body.Position.Y > result.HitObject.BoundingBox.Max.Y)
                    {
                        grounded = true;
                    }
                }
                if (result.HitObject is StaticGroup)
                {
                    grounded = true;
                }
            }
            return grounded;
        }

        /// <summary>
        /// Same test as OnGroundStage with both rays pointing up, reporting a ceiling within 18
        /// units of the centre.
        /// </summary>
        public bool OnCeilingtage()
        {
            Space space = _body.Space;
            if (space == null)
                return false;
            Ray ray;
            Ray ray2;
            if (CurrentIgnoredAxisISZ())
            {
                ray = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0), Vector3.Up);
                ray2 = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0, 0), Vector3.Up);
            }
            else
            {
                ray = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength), Vector3.Up);
                ray2 = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength), Vector3.Up);
            }
            List<RayCastResult> ray1Results = new List<RayCastResult>();
            List<RayCastResult> ray2Results = new List<RayCastResult>();
            space.RayCast(ray, _body.HalfHeight + 14, ray1Results);
            space.RayCast(ray2, _body.HalfHeight + 14, ray2Results);
            bool grounded = false;
            foreach (RayCastResult rayR in ray1Results)
            {
                RayCastResult result = rayR;
                if (result.HitObject.CollisionRules.Group == MM25D.CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(result.HitData.Location.Y - _body.Position.Y) > 1 ||
                        _body.Position.Y > result.HitObject.BoundingBox.Max.Y)
                    {
                        grounded = true;
                    }
                }
                if (result.HitObject is StaticGroup)
                {
                    grounded = true;
                }
            }
            foreach (RayCastResult rayR in ray2Results)
            {
                RayCastResult result = rayR;
                if (result.HitObject.CollisionRules.Group == MM25D.CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(result.HitData.Location.Y - _body.Position.Y) > 1 ||
                        _body.Position.Y > result.HitObject.BoundingBox.Max.Y)
                    {
                        grounded = true;
                    }
                }
                if (result.HitObject is StaticGroup)
                {
                    grounded = true;
                }
            }
            return grounded;
        }

        /// <summary>
        /// Must run before Update, which reads _body and _sprite.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {

            distanceActivate = 130;

            // An 8×8×8 box of mass 10; with gravity off it moves only by the velocity Update sets.
            _body = new Box(parameters.Position, 8, 8, 8, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.IsAffectedByGravity = false;

            // The tag lets code holding the physics body reach this robot as its owner.
            EntityTag ig = new EntityTag();
            ig.Owner = this;
            _body.Tag = ig;

            UniqueName = parameters.UniqueName;
            originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -2;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.Size = 5;
            _sprite.setAnimationSequence("Fly", false, 0, 0f, -1, true);

            // Joint to the world that keeps the body's anchor on the plane through its spawn point
            // with normal +Z, holding it at its spawn Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0f, 0f, 1f), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Removes the robot only once activated and with the closest player more than
        /// distanceDeActivate away; sender is not read.
        /// </summary>
        public override void Deactivate(object sender)
        {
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
            // Removal is checked before activation, so between 130 and 200 units an active robot
            // stays active and an idle one stays idle.
            Deactivate(null);
            if (DistanceToClosestPlayer() < distanceActivate)
            {
                this.Activate(this);
            }
            if (!_activated)
                return;
            // While MoveUp() reports true, no steering or velocity is set this frame.
            if (MoveUp())
                return;
            
            base.Update(gameTime);
            
            // Both timers scale by Globals.speedPlayer, so a slower game speed stretches the
            // re-pick interval and the speed ramp.
            _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            // When the player is at or past the robot along the lateral axis the mirror flag is
            // the opposite of InvertMovement(); otherwise it equals it.
            if ((this.CurrentIgnoredAxisISZ() ? !(this.Sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X > 0f) : !(this.Sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0f)))
            {
                if (this.InvertMovement())
                {
                    this.Sprite.MirrorHz = false;
                }
                else
                {
                    this.Sprite.MirrorHz = true;
                }
            }
            else if (this.InvertMovement())
            {
                this.Sprite.MirrorHz = true;
            }
            else
            {
                this.Sprite.MirrorHz = false;
            }
            MakeDamage();
            
            // A zero inverse inertia tensor gives the box infinite rotational inertia, so contacts
            // cannot spin it; it is reset every frame.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            
            Robot r = ClosestPlayer().Robot;
            
            if (_elapsedTimer >= UPDATETIMER)
            {
                // Subtracting rather than zeroing keeps the overshoot, so picks keep a steady
                // rhythm.
                _elapsedTimer -= UPDATETIMER;
                if (this.CurrentIgnoredAxisISZ())
                {
                    float num = 0f;
                    float num2 = r.Sprite.Body.Position.X - this._body.Position.X;
                    // Near a floor the vertical input is forced to +150 so the snapped diagonal
                    // points up; near a ceiling, -150 points it down. Otherwise it is the height
                    // difference to the player. Example: grounded with the player 20 units to the
                    // left, Atan2(150, -20) ≈ 97.6°, snapped to 135°, up and left.
                    if (this.OnGroundStage())
                    {
                        num = 150f;
                    }
                    else if (this.OnCeilingtage())
                    {
                        num = -150f;
                    }
                    else
                    {
                        num = r.Sprite.Body.Position.Y - this._body.Position.Y;
                    }
                    // WrapAngle snaps its result to one of four diagonals (±45°, ±135°), so the
                    // heading only ever moves in fixed diagonal steps. The turn is the
                    // diagonal nearest the target minus the current diagonal, so the turn is a
                    // multiple of 90°.
                    float x = MM25D.SpaceMetall.WrapAngle((float)Math.Atan2((double)num, (double)num2)) - this.currentAngle;
                    // Example: from 45° (0.785 rad) toward -135° the difference is -3.142 rad,
                    // inside the clamp, and WrapAngle(0.785 - 3.142) gives -135°.
                    x = MathHelper.Clamp(x, -this.ROTATESPEED, this.ROTATESPEED);
                    this.currentAngle = MM25D.SpaceMetall.WrapAngle(this.currentAngle + x);
                    // Cos drives X and sin drives Y; forward.Z is carried over from the previous
                    // vector before normalizing.
                    this.forward = new Vector3((float)Math.Cos((double)this.currentAngle), (float)Math.Sin((double)this.currentAngle), this.forward.Z);
                    this.forward.Normalize();
                }
                else
                {
                    // Same as the X branch with Z as the lateral axis and ±100 for floor and
                    // ceiling; once snapped, only the sign of the vertical input matters.
                    float num3 = 0f;
                    float num4 = r.Sprite.Body.Position.Z - this._body.Position.Z;
                    if (this.OnGroundStage())
                    {
                        num3 = 100f;
                    }
                    else if (this.OnCeilingtage())
                    {
                        num3 = -100f;
                    }
                    else
                    {
                        num3 = r.Sprite.Body.Position.Y - this._body.Position.Y;
                    }
                    float x2 = MM25D.SpaceMetall.WrapAngle((float)Math.Atan2((double)num3, (double)num4)) - this.currentAngle;
                    x2 = MathHelper.Clamp(x2, -this.ROTATESPEED, this.ROTATESPEED);
                    this.currentAngle = MM25D.SpaceMetall.WrapAngle(this.currentAngle + x2);
                    // Here cos drives Z and sin drives Y, while forward.X is carried over.
                    this.forward = new Vector3(this.forward.X, (float)Math.Sin((double)this.currentAngle), (float)Math.Cos((double)this.currentAngle));
                    this.forward.Normalize();
                }
            }
            
            // At speedPlayer 1, 50 ms gives Lerp(0, 60, 0.5) = 30; from 100 ms on the Lerp reaches
            // or passes 60 and is capped.
            float speed = MathHelper.Lerp(0, this.CHASINGSPEED, this._elapsedTime / this.ACCELERATIONTIME);
            if(speed > CHASINGSPEED)
                speed = CHASINGSPEED;

            // Within 1 unit of the player the robot stops instead of chasing.
            if(this.DistanceToClosestPlayer() < 1)
                this._body.LinearVelocity = Vector3.Zero;
            else
                this._body.LinearVelocity = this.forward * speed * Globals.speedPlayer;

            // Pushes of 20 up or down are added on top of the chase velocity; both apply if both
            // probes hit.
            if (OnGroundStage())
            {
                _body.LinearVelocity += new Vector3(0, 20, 0) * Globals.speedPlayer;
            }
            if (OnCeilingtage())
            {
                _body.LinearVelocity += new Vector3(0, -20, 0) * Globals.speedPlayer;
            }
        }

        public override void Kill()
        {
            base.Kill();
            // The drop happens after base.Kill(), at the body's last position.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
        

        /// <summary>
        /// A tornado shot deals no damage: it stops the body, shifts the sprite 42 units, sets
        /// IsGoingUp and returns 0. Other damage goes to the base class.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
                return 0;
            }
            return base.TakeDamage(did, damage);
        }

        /// <summary>
        /// Aims forward straight at r with no diagonal snapping, using the exact Atan2 of the
        /// vertical and lateral differences. Z is taken from the raw offset vector assigned just
        /// before.
        /// </summary>
        private void ChaseTarget(Robot r)
        {
            forward = r.Sprite.Body.Position - _body.Position;
            float dx;
            if (this.CurrentIgnoredAxisISZ())
            {
                dx = r.Sprite.Body.Position.X - _body.Position.X;
            }
            else
            {
                dx = r.Sprite.Body.Position.Z - _body.Position.Z;
            }
            float targetAngle = (float)Math.Atan2(r.Sprite.Body.Position.Y - _body.Position.Y, dx);

            this.currentAngle = targetAngle;
            this.forward = new Vector3((float)Math.Cos(this.currentAngle), (float)Math.Sin(this.currentAngle), this.forward.Z);
            forward.Normalize();
        }

        /// <summary>
        /// Normalizes into [-π, π], then snaps to the diagonal of the quadrant: [0°, 90°] to 45°,
        /// (90°, 180°] to 135°, [-90°, 0°) to -45° and below -90° to -135°. Both 0° and 90° give
        /// 45°.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            // The loops shift by 2π until the angle is in range, e.g. 4 rad becomes about -2.28
            // rad (-130.8°), which then snaps to -135°.
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            float ang = MathHelper.ToDegrees(radians);
            if (ang >= 0 && ang <= 90)
            {
                radians = MathHelper.ToRadians(45f);
            }
            else if (ang > 90 && ang <= 180)
            {
                radians = MathHelper.ToRadians(135f);
            }
            else if (ang < 0 && ang >= -90)
            {
                radians = MathHelper.ToRadians(-45f);
            }
            else if (ang < -90)
            {
                radians = MathHelper.ToRadians(-135f);
            }
            return radians;
        }
    }
}
