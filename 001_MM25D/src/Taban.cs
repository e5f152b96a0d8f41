/*
 * Runs a flying enemy that rests idle until a player comes within PLAYERDISTANCE, then chases the
 * closest player and fires a PetitSnakeyProjectile every TIMERSHOOTING milliseconds. It switches
 * to rising when it leaves the screen, deals damage, or is hit by TORNADOSHOT. While rising, it
 * returns to idle on touching a StageBlock. Its collision group marks each phase:
 * InvincibleEnemies while idle, NABSEnemies while chasing and NCEnemies while rising. LASERTRIDENT
 * damage is 0 while idle and 1 once activated. Init must run before Update, which steps this state
 * machine each frame.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;


namespace MM25D
{
    public class Taban : Robot
    {
        private float TIMERSHOOTING = 2000, IDLETIMER = 1000, GOINGUPSPEED = 40, CHASINGSPEED = 20;
        private float ROTATESPEED = 100;
        /// <summary>
        /// _elapsedTimer starts at 500, above UPDATETIMER's 300, so the first chasing frame steers
        /// at once; after that the heading updates every 300 ms.
        /// </summary>
        private float UPDATETIMER = 300, _elapsedTimer = 500;
        /// <summary>
        /// Time over which the chase speed ramps from 0 to CHASINGSPEED.
        /// </summary>
        private float ACCELERATIONTIME = 1000;
        /// <summary>
        /// Also handed to the base class as the activation distance.
        /// </summary>
        private float PLAYERDISTANCE = 46.9f;

        private Vector3 forward = Vector3.Zero;

        private TabanState State;

        private float _elapsedShoot, _elapsedIdle, _elapsedTime, currentAngle;

        private BEPUphysics.Entities.Prefabs.Box _body;
        private Vector3 originalPos;

        public Taban()
        {
            _className = "Taban";
            _life = 2;
            this.damageID = damageID.TABAN;
            damageVal = 3f;
        }

        /// <summary>
        /// A TORNADOSHOT hit stops the body and shifts the sprite offset before normal damage
        /// applies; Update returns early while MoveUp() reports true.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42f;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;

            }
            return base.TakeDamage(did, damage);
        }
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            State = TabanState.IDLE;
            distanceActivate = PLAYERDISTANCE;
            // An 8-unit box with gravity off, so the enemy hovers wherever its velocity leaves it.
            _body = new Box(parameters.Position, 8f, 8f, 8f);
            // Starts in the invincible group; it only leaves it when activated or after dealing
            // damage.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body.IsAffectedByGravity = false;

            EntityTag t = new EntityTag();
            t.Owner = this;
            _body.Tag = t;

            this.UniqueName = parameters.UniqueName;

            damageChart.Add(damageID.SHADOWBLADE, 3f);
            damageChart.Add(damageID.STARCRASH, 2f);
            damageChart.Add(damageID.LASERTRIDENT, 0f);

            originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -10;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.Size = 5f;
            _sprite.setAnimationSequence("Idle", false);

            // Keeps the box on the Z plane through its spawn point.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);

            // Starting the idle timer full lets the first approach by a player activate it at
            // once.
            _elapsedIdle = IDLETIMER;
        }

        public override void Deactivate(object sender)
        {

        }


        /// <summary>
        /// Returns false without firing when the closest player's position is exactly the origin.
        /// </summary>
        private bool Shoot()
        {
            Vector3 target = new Vector3();

            target = this.ClosestPlayer().Robot.Sprite.Body.Position;

            if (target == Vector3.Zero) { return false; }

            Vector3 bullpos;

            // Picks one of four spawn offsets from the sprite's mirror and invert flags. The
            // projectile is then aimed from the body position toward the target.
            if (_sprite.MirrorHz)
            {
                if (_sprite.Invert)
                {
                    bullpos = _sprite.Body.Position - new Vector3(-5, -20, 0);
                }
                else
                {
                    bullpos = _sprite.Body.Position - new Vector3(-4, -20, 0);
                }

            }
            else
            {
                if (_sprite.Invert)
                {
                    bullpos = _sprite.Body.Position + new Vector3(-3, -20, 0);
                }
                else
                {
                    bullpos = _sprite.Body.Position + new Vector3(0, 0, 0);
                }
            }

            new PetitSnakeyProjectile(bullpos, 0, Sprite.RotateZ, this) { SPEED = 100 }.Shoot(_sprite.Body.Position, target);
            return true;
        }

        public override void Update(GameTime gameTime)
        {
            // While MoveUp reports true, the rest of the frame is skipped.
            if (MoveUp())
            {
                return;
            }
            if (_life <= 0) { Kill(); }

            Deactivate(null);

            // Dealing damage sends the enemy upward and into the NCEnemies group.
            if (MakeDamage())
            {
                State = TabanState.GOINGUP;
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            }
            // Reactivation needs a player in range and at least IDLETIMER ms of idle time, so
            // after landing it rests about 1000 ms before chasing again.
            if (DistanceToClosestPlayer() < PLAYERDISTANCE && _elapsedIdle >= IDLETIMER)
            {
                Activate(this);
                if (State != TabanState.CHASING && State != TabanState.GOINGUP)
                {
                    // Makes LASERTRIDENT effective only once the enemy has left idle.
                    damageChart[damageID.LASERTRIDENT] = 1;
                    _sprite.setAnimationSequence("Transition", false, 0, 0f, -1, false);
                    AudioPlayer.PlaySfx("taban_flight");
                    _sprite.setNextAnimationSequence("Fly");
                    State = TabanState.CHASING;
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                    _elapsedIdle = 0;
                }

            }
            if (State == TabanState.IDLE)
            {

                // Idle time is scaled by Globals.speedPlayer, and the LASERTRIDENT multiplier is
                // put back to 0 each idle frame.
                _elapsedIdle += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                damageChart[damageID.LASERTRIDENT] = 0f;
            }

            // A chaser that leaves the screen gives up and rises.
            if (State == TabanState.CHASING && !Sprite.Onscreen)
            {
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                State = TabanState.GOINGUP;
            }
            // Nothing below runs, including the base update, until the base class has activated
            // the enemy.
            if (!_activated) return;


            base.Update(gameTime);

            _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (State == TabanState.CHASING)
            {
                // Unlike the other timers, this one is not scaled by Globals.speedPlayer.
                // Subtracting keeps the overshoot, so 2016 ms fires once and keeps 16 ms toward
                // the next shot.
                _elapsedShoot += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedShoot >= TIMERSHOOTING)
                {
                    _elapsedShoot -= TIMERSHOOTING;
                    Shoot();
                }

                // A zero inverse inertia tensor stops collisions from spinning the box; it is
                // applied again on every chasing frame.
                _body.LocalInertiaTensorInverse = default(Matrix3X3);
                Robot r = this.ClosestPlayer().Robot;
                if (_elapsedTimer >= UPDATETIMER)
                {
                    _elapsedTimer -= UPDATETIMER;

                    // Steering happens in the plane of the current axis, using X when Z is ignored
                    // and Z otherwise. The turn is wrapped so the heading turns the short way:
                    // from 3.0 rad toward -3.0 rad the raw -6.0 wraps to about +0.28.
                    if (CurrentIgnoredAxisISZ())
                    {
                        float dx = r.Sprite.Body.Position.X - _body.Position.X;
                        float dAngle = WrapAngle((float)(Math.Atan2(r.Sprite.Body.Position.Y - _body.Position.Y, dx) - currentAngle));

                        dAngle = MathHelper.Clamp(dAngle, -ROTATESPEED, ROTATESPEED);

                        currentAngle = WrapAngle(currentAngle + dAngle);

                        forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
                        forward.Normalize();
                    }
                    else
                    {
                        float dx = r.Sprite.Body.Position.Z - _body.Position.Z;
                        float dAngle = WrapAngle((float)(Math.Atan2(r.Sprite.Body.Position.Y - _body.Position.Y, dx) - currentAngle));

                        dAngle = MathHelper.Clamp(dAngle, -ROTATESPEED, ROTATESPEED);

                        currentAngle = WrapAngle(currentAngle + dAngle);

                        forward = new Vector3(forward.X, (float)Math.Sin(currentAngle), (float)Math.Cos(currentAngle));
                        forward.Normalize();
                    }

                }
                // The speed ramps linearly with time. With speedPlayer at 1, the ramp reaches 10
                // at 500 ms and is capped at 20 from 1000 ms; the velocity then multiplies by
                // speedPlayer once more.
                float speed = MathHelper.Lerp(0, CHASINGSPEED * Globals.speedPlayer, _elapsedTime / (ACCELERATIONTIME * Globals.speedPlayer));

                if (speed > CHASINGSPEED * Globals.speedPlayer) speed = CHASINGSPEED * Globals.speedPlayer;
                // Within 5 units of the player it stops in place instead of pushing into them.
                if (DistanceToClosestPlayer() < 5f)
                {
                    _body.LinearVelocity = Vector3.Zero;
                    return;
                }
                _body.LinearVelocity = forward * speed * Globals.speedPlayer;



            }
            else if (State == TabanState.GOINGUP)
            {
                // Rises at a constant speed until any collision pair has a StageBlock entry on
                // either side.
                _body.LinearVelocity = Vector3.Up * GOINGUPSPEED * Globals.speedPlayer;
                foreach (CollidablePairHandler cp in _body.CollisionInformation.Pairs)
                {
                    if (!cp.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                        if (!cp.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                            continue;

                    // Steps 4.1 units down off the block, then resets to idle, invincible and
                    // motionless, with the shoot timer cleared.
                    _body.Position += Vector3.Down * 4.1f;
                    _sprite.setAnimationSequence("Idle", false);
                    State = TabanState.IDLE;
                    _elapsedShoot = 0;
                    _body.LinearVelocity = Vector3.Zero;
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                }

            }

        }
        public override void Kill()
        {
            // The random power-up drop happens at the body's position after base.Kill.
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
        private void ChaseTarget(ProtoMan r)
        {
            forward = (r.NewBody.Position - _body.Position);
            float dx;
            if (CurrentIgnoredAxisISZ())
            {
                dx = r.NewBody.Position.X - _body.Position.X;
            }
            else
            {
                dx = r.NewBody.Position.Z - _body.Position.Z;
            }
            float ang = (float)Math.Atan2(r.NewBody.Position.Y - _body.Position.Y, dx);
            currentAngle = ang;
            forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
            forward.Normalize();
        }

        /// <summary>
        /// Adds or subtracts 2π until the angle lies within [-π, π]; for example, 4 rad becomes
        /// about -2.28 rad.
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
            MathHelper.ToDegrees(radians);
            return radians;
        }
    }
}
