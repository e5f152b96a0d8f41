/*
 * Hover is a platform enemy that never loses life to hits and runs through a cycle of states. In
 * IDLE it fires a pair of shots in opposite directions along the camera's right axis. When a
 * player presses on it vertically it enters SINKING, then RISING, then WALKING. While walking it
 * slides along the right axis, carries its rider, and is killed by a stage-block wall on its
 * leading side. Update does all of this each frame: it locks rotation, handles activation, sets
 * velocity, times the shots, scans contact pairs, then interpolates the sink or the rise. _elapsed
 * is shared by the shot timer and by both interpolations, and it is reset on entering SINKING and
 * RISING.
 */
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using MM25DContentLibBase;

namespace MM25D
{
    public class Hover : Robot
    {
        /// <summary>
        /// Milliseconds since the last reset. In IDLE it times the shots, and in SINKING and RISING
        /// it drives the Y interpolation.
        /// </summary>
        protected float _elapsed;
        /// <summary>
        /// Shots fired in the current IDLE cycle. Update fires only while this is below 1 and
        /// clears it once SHOOTINGSPEED ms pass.
        /// </summary>
        protected float _shotsFired;
        protected HoverState state;
        public float SPEED = 35;
        public float SPEEDTOPLAYER = 35;
        /// <summary>
        /// World units the body drops below idlePos.Y while sinking. The rise then goes from that
        /// depth to 0.2 above idlePos.Y.
        /// </summary>
        public float SINKINGDEPTH = 4f;
        /// <summary>
        /// Milliseconds taken by the sink, and again by the rise, both measured against _elapsed.
        /// </summary>
        public float SINKINGTIME = 250;
        /// <summary>
        /// Milliseconds in IDLE after a shot pair before _shotsFired is cleared and the next pair
        /// can fire.
        /// </summary>
        public float SHOOTINGSPEED = 2000;
        protected Box _body;
        /// <summary>
        /// The position captured when a player lands on the hover. Both the sink and the rise
        /// interpolate Y relative to it.
        /// </summary>
        protected Vector3 idlePos;
        /// <summary>
        /// The spawn parameters are kept for their inverted flag, which reverses the walking
        /// direction and the player push.
        /// </summary>
        SpawnableParametersBase param;

        protected bool walking;

        public HoverState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Casts a ray straight down from the box's -X face when the ignored axis is Z, otherwise
        /// from its -Z face, with length HalfHeight + 11. For the 14-high box that is 18 below the
        /// center, or 11 below its bottom. Ground counts if any hit is a StaticGroup, or a
        /// StageBlock whose hit point is more than 1 from the body's Y or whose top is below the
        /// body's center. It returns false when the body is in no Space.
        /// </summary>
        public bool OnGroundStage()
        {
            Space _space = (Space)_body.Space;
            if (_space == null)
                return false;
            Ray myRay;
            if (CurrentIgnoredAxisISZ())
            {
                myRay = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
            }
            else
            {
                myRay = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength), Vector3.Down);
            }
            var results = new List<BEPUphysics.RayCastResult>();
            _space.RayCast(myRay, _body.HalfHeight + 11, results);
            bool flag = false;
            foreach (var x in results)
            {
                RayCastResult hit = x;
                if (hit.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(hit.HitData.Location.Y - _body.Position.Y) > 1 ||
                        _body.Position.Y > hit.HitObject.BoundingBox.Max.Y)
                        flag = true;
                }
                if (hit.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    flag = true;
                }
            }
            return flag;
        }

        public Hover()
        {
            state = HoverState.IDLE;
            _className = "Hover";
            // Walking off the stage subtracts this upward vector from the velocity every frame, so
            // at speedPlayer 1 it pulls down 5 units per second per frame.
            AdditionalGravity = new Vector3(0, 5, 0);
        }

        /// <summary>
        /// Builds a 12 wide, 14 high, 12 long box at the spawn position and registers the body, a
        /// plane joint and this component with the game. It groups and tags the body so contact
        /// scans can identify it, and gives it a HoverBuster.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            param = parameters;
            this._life = 3;
            damageID = MM25D.damageID.HOVER;
            damageVal = 2;
            UniqueName = parameters.UniqueName;
            _body = new Box(parameters.Position, 12, 14, 12);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 4;
            _sprite.TextureResizeFactor = 0.3f;
            distanceActivate = 80.0f;
            // A PointOnPlaneJoint with a +Z normal through the spawn point keeps the body's Z
            // fixed unless SetAxis changes the axis below.
            popjZ = new PointOnPlaneJoint(_body,
            null,
            _body.Position,
            new Vector3(0, 0, 1),
            _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            MM25DGame.Instance.Components.Add(this);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlockNoWeapons;
            EntityTag _newTag = new EntityTag();
            _newTag.Owner = this;
            _body.Tag = _newTag;
            _newTag.Type = EntityTag.EntityType.StageBlockEnemies;
            _weapon = new HoverBuster();
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            // A zero inverse inertia tensor stops all rotation. Update reapplies it every frame.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }

        /// <summary>
        /// Returns -1 for every damage type and never lowers _life.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            return -1f;
        }

        /// <summary>
        /// Returns true at the first penetrating contact whose normal is exactly straight up or
        /// down, in any pair where neither side is in the Player group. The comparison is exact, so
        /// a sloped normal never counts.
        /// </summary>
        public bool OnGround()
        {
            foreach (CollidablePairHandler i in _body.CollisionInformation.Pairs)
            {
                CollidablePairHandler pair = i;
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    if (!pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        foreach (ContactInformation y in pair.Contacts)
                        {
                            Contact c = y.Contact;
                            if (c.PenetrationDepth > 0)
                            {
                                if (c.Normal == Vector3.Up ||
                                    c.Normal == Vector3.Down)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            // Kill does not return, so the rest of this frame's update still runs.
            if (_life <= 0)
                Kill();
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0,
                0, 0, 0, 0);
            _body.OrientationMatrix = new Matrix3X3();
            // Deactivate runs only when _activated is true, so it can run in the same frame that
            // Activate sets it.
            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);

            // This lets the weapon count its reload down each frame.
            _weapon.UpdateByOwner(this, gameTime);

            // The hover moves only while WALKING and grounded: velocity becomes camera right ×
            // SPEED × speedPlayer, which is 35 units per second at speed 1, negated when inverted.
            // In every other case horizontal velocity is zeroed and the vertical velocity kept, so
            // IDLE, SINKING and RISING stay still horizontally.
            if ((state == HoverState.WALKING) && OnGroundStage())
            {
                if (!param.inverted)
                {
                    _body.LinearVelocity =
                        MM25DGame.Instance.Camera.Right(this) * SPEED * Globals.speedPlayer;
                }
                else
                {
                    _body.LinearVelocity =
                        -MM25DGame.Instance.Camera.Right(this) * SPEED * Globals.speedPlayer;
                }
            }
            else
            {
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, 0);
            }
            // After RISING the body is kinematic, so the solver applies no gravity and the fall is
            // integrated here. Each frame it loses AdditionalGravity × speedPlayer² and gains
            // physics gravity × elapsed seconds × speedPlayer³.
            if ((state == HoverState.WALKING) && !OnGroundStage())
            {
                _body.LinearVelocity -= (AdditionalGravity * Globals.speedPlayer) * Globals.speedPlayer;
                _body.LinearVelocity += (MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer) *
                    ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            }
            base.Update(gameTime);

            if (!_activated) return;
            // The Milliseconds component is a whole number, so fractions of a millisecond are
            // dropped each frame.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (state == HoverState.IDLE)
            {
                // The 0.3 threshold is in milliseconds, so the first pair fires on the first
                // activated IDLE frame. After that _elapsed restarts and _shotsFired is 1. The
                // else branch then waits past SHOOTINGSPEED (2000 ms) before clearing the counter,
                // and the next frame fires again.
                if (_elapsed > 0.3f && _shotsFired < 1)
                {
                    _shotsFired++;
                    Shoot();
                    _sprite.setAnimationSequence("Shoot", false, 0, 0, -1, true);
                    _sprite.setNextAnimationSequence("Move");
                    this._elapsed = 0;
                }
                else if (_elapsed > SHOOTINGSPEED)
                {
                    _elapsed = 0;
                    _shotsFired = 0;
                }
            }
            // One pass over all contact pairs detects the player and the walls; the sink and rise
            // follow it.
            foreach (CollidablePairHandler i in _body.CollisionInformation.Pairs)
            {
                CollidablePairHandler pair = i;
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    Collidable p;
                    // Takes whichever side of the pair is not this body as the player's
                    // collidable.
                    if (pair.BroadPhaseOverlap.EntryA != _body.CollisionInformation)
                    {
                        p = pair.BroadPhaseOverlap.EntryA as Collidable;
                    }
                    else
                    {
                        p = pair.BroadPhaseOverlap.EntryB as Collidable;
                    }
                    EntityCollidable b = p as EntityCollidable;
                    for (int j = 0; j < MM25DGame.Instance.Players.Count; j++)
                    {
                        // Matches the other entity to a player by comparing body tags, so j
                        // identifies which player's extra speed gets set below.
                        if (MM25DGame.Instance.Players[j].Robot.Sprite.Body.Tag.Equals(b.Entity.Tag))
                        {
                            // In IDLE, a penetrating contact with an exactly vertical normal
                            // starts SINKING. It switches the animation, restarts the clock and
                            // records idlePos as the sink origin.
                            if (state == HoverState.IDLE)
                            {
                                foreach (ContactInformation x in pair.Contacts)
                                {
                                    Contact c = x.Contact;
                                    if (c.PenetrationDepth > 0)
                                    {
                                        if (c.Normal == Vector3.Up || c.Normal == Vector3.Down)
                                        {
                                            state = HoverState.SINKING;
                                            _sprite.setAnimationSequence("Pressed", false, 0, 0, -1, true);
                                            _sprite.setNextAnimationSequence("Shoot");
                                            this._elapsed = 0;
                                            idlePos = _body.Position;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (state == HoverState.WALKING)
                                {
                                    foreach (ContactInformation x in pair.Contacts)
                                    {
                                        Contact c = x.Contact;
                                        if (c.PenetrationDepth > 0)
                                        {
                                            if (c.Normal == Vector3.Up || c.Normal == Vector3.Down)
                                            {
                                                // While the hover walks on the ground with
                                                // horizontal velocity, the rider gets
                                                // _aditionalLinearSpeed of SPEEDTOPLAYER ×
                                                // speedPlayer. It points along X when the ignored
                                                // axis is Z and along Z otherwise, and is negated
                                                // when inverted. The continue skips the zeroing
                                                // below, which clears the rider's extra speed in
                                                // every other vertical-contact case.
                                                if (OnGroundStage())
                                                {
                                                    if (_body.LinearVelocity.Z != 0 || _body.LinearVelocity.X != 0)
                                                    {
                                                        if (CurrentIgnoredAxisISZ())
                                                        {
                                                            MM25DGame.Instance.Players[j].Robot._aditionalLinearSpeed =
                                                            new Vector3((param.inverted) ?
                                                            -SPEEDTOPLAYER
                                                            :
                                                            SPEEDTOPLAYER, 0, 0) * Globals.speedPlayer;
                                                        }
                                                        else
                                                        {
                                                            MM25DGame.Instance.Players[j].Robot._aditionalLinearSpeed =
                                                            new Vector3(0, 0, (param.inverted) ?
                                                            -SPEEDTOPLAYER
                                                            :
                                                            SPEEDTOPLAYER) * Globals.speedPlayer;
                                                        }
                                                        continue;
                                                    }
                                                }
                                                MM25DGame.Instance.Players[j].Robot._aditionalLinearSpeed =
                                                    new Vector3(0, 0, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This check runs for every pair, not only player pairs, so the first penetrating
                // wall contact on the leading side kills the hover while it walks.
                if (state == HoverState.WALKING)
                {
                    if (pair.EntityA.CollisionInformation.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock) ||
                        pair.EntityB.CollisionInformation.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                    {
                        foreach (ContactInformation x in pair.Contacts)
                        {
                            Contact c = x.Contact;
                            if (c.PenetrationDepth > 0)
                            {

                                // A wall contact on the leading side ends the hover: -X/+Z when
                                // inverted, +X/-Z otherwise.
                                if (param.inverted)
                                {
                                    if (c.Normal == MM25DGame.Instance.Camera.Right(this) ||
                                    c.Normal == -MM25DGame.Instance.Camera.Right(this))
                                    {
                                        if (c.Position.X < _body.Position.X ||
                                        c.Position.Z > _body.Position.Z)
                                        {
                                            Kill();
                                        }
                                    }
                                }
                                else
                                {
                                    if (c.Normal == MM25DGame.Instance.Camera.Right(this) ||
                                                           c.Normal == -MM25DGame.Instance.Camera.Right(this))
                                    {
                                        if (c.Position.X > _body.Position.X ||
                                        c.Position.Z < _body.Position.Z)
                                        {
                                            Kill();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Sinking interpolates Y from idlePos.Y down by SINKINGDEPTH over SINKINGTIME. At
            // _elapsed 125 of 250 it sits 2 below idlePos.Y. Lerp is not clamped, so on the frame
            // _elapsed passes SINKINGTIME, Y goes slightly past the target.
            if (state == HoverState.SINKING)
            {
                _body.Position =
                new Vector3(_body.Position.X,
                    MathHelper.Lerp(idlePos.Y, idlePos.Y - SINKINGDEPTH,
                    _elapsed / SINKINGTIME),
                    _body.Position.Z);
                if (_elapsed >= SINKINGTIME)
                {
                    // The return ends this frame's update, so the rise begins cleanly next frame
                    // from _elapsed 0.
                    state = HoverState.RISING;
                    new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.HoverDust, GetOrientation(), 0);
                    _elapsed = 0;
                    return;
                }
            }
            // Rising interpolates from the sunk depth to 0.2 above idlePos.Y over the same
            // SINKINGTIME.
            if (state == HoverState.RISING)
            {
                _body.Position =
                new Vector3(_body.Position.X,
                    MathHelper.Lerp(idlePos.Y - SINKINGDEPTH, idlePos.Y + 0.2f,
                    _elapsed / SINKINGTIME),
                    _body.Position.Z);
                // At the top the body becomes kinematic, so only velocities set by Update move it.
                // _elapsed is not reset on entering WALKING.
                if (_elapsed >= SINKINGTIME)
                {
                    state = HoverState.WALKING;
                    _body.BecomeKinematic();
                    _sprite.setAnimationSequence("Move", false, 0, 0, -1, true);
                    _sprite.setNextAnimationSequence(null);
                    return;
                }
            }
        }

        /// <summary>
        /// Kills the hover on any penetrating contact in the given pair whose normal lies along the
        /// camera's right axis and whose point has a greater X or Z than the body's center. Unlike
        /// the wall check in Update, it tests neither the pair's collision group nor
        /// param.inverted.
        /// </summary>
        public void CheckIfDestroy(CollidablePairHandler pair)
        {
            foreach (ContactInformation x in pair.Contacts)
            {
                Contact c = x.Contact;
                if (c.PenetrationDepth > 0)
                {
                    if (c.Normal == MM25DGame.Instance.Camera.Right(this)
                        || c.Normal == -MM25DGame.Instance.Camera.Right(this))
                    {
                        if (c.Position.X > _body.Position.X ||
                            c.Position.Z > _body.Position.Z)
                        {
                            Kill();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires two shots through the weapon, one toward the camera's left and one toward its
        /// right. They start 9 units either side of the body's center along world X and 0.25 units
        /// up.
        /// </summary>
        protected virtual void Shoot()
        {
            var shootBufferL = new Vector3(-9, 0.25f, 0);
            var shootBufferR = new Vector3(9, 0.25f, 0);
            Vector3 origin = _sprite.Body.Position;
            _weapon.Shoot(origin + shootBufferL, -MM25DGame.Instance.Camera.Right(this));
            _weapon.Shoot(origin + shootBufferR, MM25DGame.Instance.Camera.Right(this));
        }
    }
}
