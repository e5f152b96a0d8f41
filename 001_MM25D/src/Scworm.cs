/*
 * A short-lived Scworm enemy, created and tracked by a ScwormSpawner. Init builds a
 * rotation-locked dynamic box, launches it upward and gives it a randomized sideways speed that
 * depends on which side of the closest player it starts. Update applies its own gravity, because
 * the engine's gravity is disabled for the body. It also removes the worm after a fixed number of
 * activated milliseconds and lifts the box back out of stage blocks it sinks into. Remove reports
 * back to the spawner before the base cleanup, so the spawner's live count drops.
 */
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;
using BEPUphysics.MathExtensions;
using System;

namespace MM25D
{
    public class Scworm : Robot
    {
        /// <summary>
        /// Lifetime in milliseconds, compared against _elapsed, which only grows while activated
        /// and not moving up.
        /// </summary>
        float TIMELIFE = 2000;
        /// <summary>
        /// Initial upward launch speed; Init multiplies it by Globals.speedPlayer.
        /// </summary>
        float YSPEED = 140;
        float HORIZONTALSPEED = 17;
        /// <summary>
        /// rd.Next(0, 10) excludes its upper bound, so the horizontal speed before scaling is 17 to
        /// 26.
        /// </summary>
        int RANDOMADDEDSPEED = 10;
        float _elapsed;
        /// <summary>
        /// Only X is used; its sign carries the direction and Init maps it onto world X or -Z.
        /// </summary>
        Vector2 MovementDirection;
        public SpriteObject Body { get { return _sprite; } }
        private Box _body;
        EnemyCharacterController _ecc;
        ScwormSpawner spawner;
        public Scworm(ScwormSpawner spawner)
            : base()
        {
            _className = "Scworm";
            // Extra downward pull subtracted every frame in Update until the controller reports
            // ground, where it is zeroed.
            AdditionalGravity = new Vector3(0, 6, 0);
            _life = 3f;
            this.spawner = spawner;
            damageID = damageID.SCWORM;
            damageVal = 2;
        }
        public override float TakeDamage(damageID did, float damage)
        {
            // A tornado shot stops the worm and sets IsGoingUp; damage is still passed on to the
            // base.
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }
        public override void StartTimeSlow()
        {
            // StopTimeSlow doubles the velocity again, reversing this halving.
            _body.LinearVelocity = _body.LinearVelocity * 0.5f;
        }
        public override void StopTimeSlow()
        {
            _body.LinearVelocity = _body.LinearVelocity * 2.0f;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            damageChart.Add(damageID.LASERTRIDENT, 1.5f);
            damageChart.Add(damageID.SEARCHSNAKE, 3);
            damageChart.Add(damageID.STARCRASH, 3);
            // Infinite thresholds make Activate succeed on the first check whenever distances are
            // finite.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            _body = new Box(parameters.Position, 7, 7, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // Mass 40; gravity is turned off because Update adds its own speed-scaled gravity.
            _body.BecomeDynamic(40);
            _body.IsAffectedByGravity = false;
            _body.LinearVelocity = new Vector3(0, YSPEED, 0);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            // A zero inverse inertia tensor gives the box no angular response, so collisions
            // cannot rotate it.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -51;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);

            MM25DGame.Instance.Components.Add(this);


            // Holds the body on the plane through its start point with normal Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);
            if (InvertMovement()) 
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }

            _ecc = new EnemyCharacterController(_body, _sprite);
            // Facing toward the player: in the Z-ignored mode, a worm at X=10 with the player at
            // X=50 gets 10-50<0, so MirrorHz is true; the depth mode compares Z and is then
            // flipped on the next branch.
            if (CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = _sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
            }
            else
            {
                _sprite.MirrorHz = _sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? false : true; ;
            }
            if (!CurrentIgnoredAxisISZ()) { _sprite.MirrorHz = !_sprite.MirrorHz; }
            Random rd = new Random();
            if (InvertMovement())
            {
                // Example: base 17 plus random 5 is 22; with inverted movement and MirrorHz true
                // this gives X = -22 before speed scaling.
                MovementDirection = new Vector2(HORIZONTALSPEED + rd.Next(0, RANDOMADDEDSPEED), 0) * (_sprite.MirrorHz ? -1 : 1);
            }
            else
            {
                MovementDirection = new Vector2(HORIZONTALSPEED + rd.Next(0, RANDOMADDEDSPEED), 0) * (_sprite.MirrorHz ? 1 : -1);
            }
            MovementDirection *= Globals.speedPlayer;
            if (CurrentIgnoredAxisISZ())
            {
                // Z-ignored mode moves along X; otherwise the horizontal speed goes into -Z, and Z
                // velocity is zeroed or X is zeroed respectively.
                _body.LinearVelocity = new Vector3(MovementDirection.X, _body.LinearVelocity.Y * Globals.speedPlayer, 0);
            }
            else
            {
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y * Globals.speedPlayer, -MovementDirection.X);
            }
        }
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                // Both axis distances must be below their thresholds.
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate ? true : false;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate ? true : false;
            }
        }
        public override void Update(GameTime gameTime)
        {
            // Activation is re-checked each frame until it succeeds.
            if (!_activated) { Activate(null); }
            base.Update(gameTime);
            // While MoveUp() is true, everything below is skipped: gravity, the death check, the
            // lifetime and the ground correction.
            if (MoveUp())
            {
                return;
            }
            // This is per frame rather than per second, scaled by speedPlayer squared.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            // World gravity times frame seconds, with speedPlayer applied three times in all.
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            if (_life <= 0)
            {
                Kill();
            }
            if (!_activated)
            {
                return;
            }
            // ElapsedGameTime.Milliseconds is only the millisecond part of the frame time, which
            // is fine for frames under one second.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Remove also notifies the spawner; the rest of this update still runs.
            if (_elapsed >= TIMELIFE) { Remove(); }
            if (_ecc.OnGround()) { AdditionalGravity = Vector3.Zero; }
            MakeDamage();

            // Ground correction: only exactly vertical normals from normally colliding pairs with
            // a stage block count. If the contact is below the center and penetrates more than 1,
            // the box is placed at contact Y + depth + 3.5.
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                foreach (BEPUphysics.NarrowPhaseSystems.Pairs.ContactInformation contact in pair.Contacts)
                {
                    if (contact.Contact.Normal == Vector3.Up || contact.Contact.Normal == Vector3.Down)
                    {
                        if (pair.CollisionRule == BEPUphysics.CollisionRuleManagement.CollisionRule.Normal)
                        {
                            if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                                    pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                            {
                                if (contact.Contact.Position.Y < (_body.Position.Y) && contact.Contact.PenetrationDepth > 1)
                                {
                                    _body.Position = new Vector3(_body.Position.X, contact.Contact.Position.Y + contact.Contact.PenetrationDepth + 3.5f, _body.Position.Z);
                                }
                            }
                        }
                    }
                }
            }
        }
        public override void Kill()
        {
            base.Kill();

            // The drop uses the body position after base.Kill has run.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
        public override void Remove()
        {
            // Freeing the spawner's slot first lets it spawn a replacement.
            spawner.DeleteScWorm(this);
            base.Remove();
        }
    }
}
