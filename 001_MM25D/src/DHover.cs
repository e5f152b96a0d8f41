/*
 * Drives a box-shaped moving platform robot that carries standing players along the camera's right
 * axis and fires a pair of shots to either side on a timer. When two players ride it in
 * multiplayer mode, it sinks and then rises back, and it kills itself when it runs sideways into a
 * stage block. Init must run first: it builds the physics body, sprite, plane joint, collision tag
 * and weapon. Update then runs every frame and carries the state machine and timers across frames
 * in state, _elapsed, _shotsFired and idlePos.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.Materials;
using BEPUphysics.NarrowPhaseSystems.Pairs;

#endregion
namespace MM25D
{
    public class DHover: Robot
    {
        public Hover attached;
        /// <summary>
        /// Milliseconds since the last reset, shared by the shooting cycle and the sink/rise
        /// interpolation; every state change resets it.
        /// </summary>
        protected float _elapsed = 0;
        /// <summary>
        /// Shots fired in the current shooting cycle; Update fires only while it is below 1.
        /// </summary>
        protected float _shotsFired = 0;
        protected DHoverState state;
        protected Box _body;
        /// <summary>
        /// Position captured when sinking starts; both the sink and the rise interpolate Y relative
        /// to its Y.
        /// </summary>
        protected Vector3 idlePos;
        private MM25DContentLibBase.SpawnableParametersBase param;

        protected bool walking;

        /// <summary>
        /// Speed along the camera's right axis while walking on ground, multiplied by
        /// Globals.speedPlayer.
        /// </summary>
        public float SPEED = 35;
        /// <summary>
        /// Extra speed handed to a rider, always along positive X or positive Z depending on the
        /// ignored axis.
        /// </summary>
        public float SPEEDTOPLAYER = 35;
        public float SINKINGDEPTH = 4;
        /// <summary>
        /// Duration in milliseconds of the sinking phase and also of the rising phase.
        /// </summary>
        public float SINKINGTIME = 250;
        /// <summary>
        /// Milliseconds after a shot before the cycle resets and another shot is allowed.
        /// </summary>
        public float SHOOTINGSPEED = 2000;

        /// <summary>
        /// Starts IDLE, and Update gives horizontal motion only in WALKING, so something must set
        /// State before the robot moves. AdditionalGravity points up but is subtracted in Update,
        /// so it pulls down.
        /// </summary>
        public  DHover()
            :base()
        {
            this.state = DHoverState.IDLE;
            this._className = "Hover";
            AdditionalGravity = new Vector3(0, 5.0f, 0);
            
        }

        public DHoverState State
        {
            get { return state; }
            set { state = value; }
        }

        #region Override
        /// <summary>
        /// With XAxisBounded the box is 12 wide and 24 long, so its long side lies along Z;
        /// otherwise it is 24 wide and 12 long, along X.
        /// </summary>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            this.param = parameters;
            this._life = 3;
            this.UniqueName = parameters.UniqueName;

            if (parameters.XAxisBounded)
                this._body = new Box(parameters.Position, 12.0f, 14.0f, 24.0f);
            else
                this._body = new Box(parameters.Position, 24.0f, 14.0f, 12.0f);
            MM25DGame.Instance.PhysicsSystem.Add(this._body);
            this._sprite = new SpriteObject(this._body);
            this._sprite.CenterOffsetY = 4.0f;
            this._sprite.TextureResizeFactor = 0.30f;

            this.distanceActivate = 80;

            // Anchors the body to the plane through its spawn position whose normal is +Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            this._sprite.AnimationSet = Globals.AnimationSets[this._className];
            this._sprite.setAnimationSequence("Idle2", false, 0, 0.0f, -1, true);
            MM25DGame.Instance.Components.Add(this);
            // The tag's Owner lets collision handling that only sees the entity reach this robot.
            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlockNoWeapons;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.StageBlockEnemies;
            this._body.Tag = tag;
            _weapon = new HoverBuster();
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            // An all-zero inverse inertia tensor gives infinite rotational inertia, so contacts
            // cannot spin the body; Update reapplies it every frame.
            this._body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
        }
        /// <summary>
        /// Kills on any penetrating contact whose normal exactly equals plus or minus camera right
        /// and whose point lies past the body center in X or Z. Example: body at X=10, contact at
        /// X=16 kills; contact at X=4 with Z not greater does not.
        /// </summary>
        public void CheckIfDestroy(CollidablePairHandler pair)
        {
            foreach (ContactInformation contact  in pair.Contacts)
            {
                Contact con = contact.Contact;
                if (con.PenetrationDepth > 0.0f)
                {
                    if (con.Normal == MM25DGame.Instance.Camera.Right(this) || con.Normal == -MM25DGame.Instance.Camera.Right(this))
                    {
                        if (con.Position.X > _body.Position.X || con.Position.Z > _body.Position.Z)
                        {
                            this.Kill();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called from Update every frame once activated; removes the robot when the nearest player
        /// is farther than distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (this.DistanceToClosestPlayer() > this.distanceDeActivate)
            {
                this.Remove();
            }
        }
        /// <summary>
        /// Casts a ray straight down from the body's edge on the negative X side (when Z is
        /// ignored) or negative Z side, with length HalfHeight + 11. With HalfHeight 7 that is 18
        /// units. Returns false when the body is not in a Space.
        /// </summary>
        public bool OnGroundStage()
        {
            Space space = _body.Space as Space;
            if (space == null)
            {
                return false;
            }

            Ray checkGroundRay;
            if (CurrentIgnoredAxisISZ())
                checkGroundRay = new Ray(_body.Position -
                    new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
            else
                checkGroundRay = new Ray(_body.Position -
                    new Vector3(0,0, _body.HalfLength), Vector3.Down);

            List<RayCastResult> hits = new List<RayCastResult>();
            space.RayCast(checkGroundRay, _body.HalfHeight + 11.0f, hits);

            bool foundSupport = false;
            foreach (RayCastResult hit in hits)
            {
                RayCastResult result = hit;

                // A stage block counts only if the hit lies more than 1 unit from the body
                // center's height or the center is above the block's top.
                if (result.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(result.HitData.Location.Y - _body.Position.Y) > 1.0 || this._body.Position.Y > result.HitObject.BoundingBox.Max.Y)
                        foundSupport = true;
                }

                // Any StaticGroup hit counts as support with no height test.
                if (result.HitObject is StaticGroup)
                {
                    foundSupport = true;
                }

            }
            return foundSupport;
        }
        /// <summary>
        /// Returns -1 without changing _life, so damage through this path never lowers life.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            return -1;
        }
        /// <summary>
        /// True on the first pair where neither side is in the Player group that has a contact
        /// deeper than 0.01 with an exactly vertical normal.
        /// </summary>
        public bool OnGround()
        {
    
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    if (!pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        foreach (ContactInformation contactInformation in pair.Contacts)
                        {
                            Contact contact = contactInformation.Contact;
                            if (contact.PenetrationDepth > 0.01)
                            {
                                if (contact.Normal == Vector3.Up || contact.Normal == Vector3.Down)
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
            // Overrides the 4.0 offset set in Init, every frame.
            this._sprite.CenterOffsetY = 40.0f;
            if (this._life <= 0.0f)
                this.Kill();
            _body.OrientationMatrix = new Matrix3X3();
            // Reapplies zero inverse inertia so the body stays unable to rotate.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            // Activation and the distance-based removal check can both run in the same frame.
            if (!this._activated)
            {
                this.Activate(null);
            }
            if (this._activated)
            {
                this.Deactivate(null);
            }
            this._weapon.UpdateByOwner(this, gameTime);
            // On ground while walking, velocity is replaced outright, so any vertical component is
            // dropped; in every other case only Y survives.
            if (this.state == DHoverState.WALKING && OnGroundStage())
                this._body.LinearVelocity = MM25DGame.Instance.Camera.Right(this)*SPEED*Globals.speedPlayer;
            else
                this._body.LinearVelocity = new Vector3(0, this._body.LinearVelocity.Y, 0);
            // Airborne while walking, Y loses AdditionalGravity scaled by speedPlayer squared,
            // then gains world gravity times frame seconds times speedPlayer cubed. With
            // speedPlayer 1 that is -5 plus gravity*dt per frame.
            if (this.state == DHoverState.WALKING && !OnGroundStage())
            {
                _body.LinearVelocity -= AdditionalGravity*Globals.speedPlayer*Globals.speedPlayer;
                _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity*Globals.speedPlayer *
                                        (float) (gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer)*
                                        Globals.speedPlayer;
            }
            
            base.Update(gameTime);

            if (!this._activated)
                return;
            // ElapsedGameTime.Milliseconds is the integer milliseconds part of the frame time.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (state == DHoverState.WALKING)
            {
                // _elapsed counts whole milliseconds, so any frame of at least 1 ms passes the 0.3
                // test. Trace: a shot fires and _elapsed goes to 0. Once more than SHOOTINGSPEED
                // ms have built up, both counters reset, and the next frame fires again.
                if (_elapsed > 0.3f && _shotsFired < 1)
                {
                    _shotsFired++;
                    Shoot();
                    _sprite.setAnimationSequence("Shoot2", false, 0, 0.0f, -1, true);
                    _sprite.setNextAnimationSequence("Move2");
                    _elapsed = 0;
                }
                else if (_elapsed > SHOOTINGSPEED)
                {
                    _elapsed = 0;
                    _shotsFired = 0;
                }
            }

            // Counts players whose ProtoMan body lists this body among its supports; each player
            // is counted at most once.
            int onplayers = 0;
            foreach (Player p in MM25DGame.Instance.Players)
            {
                foreach (SupportContact supported in (p.Robot as ProtoMan).NewBody.SupportFinder.Supports)
                {
                    if (supported.Entity.Equals(_body))
                    {
                        onplayers++;
                        break;
                    }
                }
            }
            if (onplayers == 1)
            {
                _sprite.setAnimationSequence("Move2", false, 0, 0.0f, -1, true);
            }

            // Two riders in multiplayer while walking start the sink, recording the start position
            // and restarting the timer.
            if (onplayers == 2 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && state == DHoverState.WALKING)
            {
                state = DHoverState.SINKING;
                _sprite.setAnimationSequence("Pressed2", false, 0, 0.0f, -1, true);
                _sprite.setNextAnimationSequence("Move2");
                _elapsed = 0;
                idlePos = _body.Position;
            }
            // Player pairs set the riders' extra speed; in WALKING, pairs with a stage block can
            // kill the robot.
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                bool playerPair = pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                                  pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player);
                if (playerPair)
                {
                    //Find the owner of this pair that isnt us.
                    Collidable otherCollidable = pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB as Collidable : pair.BroadPhaseOverlap.EntryA as Collidable;

                    EntityCollidable otherCol = otherCollidable as EntityCollidable;
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        // Matches a player by comparing its body's Tag with the other entity's
                        // Tag.
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherCol.Entity.Tag) && state == DHoverState.WALKING)
                        {
                            foreach (ContactInformation contactInformation in pair.Contacts)
                            {
                                Contact contact = contactInformation.Contact;
                                if (contact.PenetrationDepth > 0.0f)
                                {
                                    // For a vertical contact, a grounded robot that is moving
                                    // gives the rider SPEEDTOPLAYER. The continue skips the
                                    // zeroing for that contact; otherwise the rider's extra speed
                                    // is cleared.
                                    if (contact.Normal == Vector3.Up || contact.Normal == Vector3.Down)
                                    {
                                        if (this.OnGroundStage())
                                        {
                                            if (this._body.LinearVelocity.Z != 0 || this._body.LinearVelocity.X != 0)
                                            {
                                                if (this.CurrentIgnoredAxisISZ())
                                                    MM25DGame.Instance.Players[i].Robot._aditionalLinearSpeed = new Vector3(SPEEDTOPLAYER, 0, 0)*Globals.speedPlayer;
                                                else
                                                    MM25DGame.Instance.Players[i].Robot._aditionalLinearSpeed = new Vector3(0, 0, SPEEDTOPLAYER)*Globals.speedPlayer;
                                                continue;
                                            }
                                        }
                                        MM25DGame.Instance.Players[i].Robot._aditionalLinearSpeed = new Vector3(0, 0, 0);
                                    
                                        
                                    }
                                }
                            }
                        }

                    }
                }
                // In WALKING, pairs where neither side is a StageBlock are skipped through the
                // continue.
                if (state == DHoverState.WALKING)
                {
                    if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                    {
                        if (!pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                        {
                            continue;
                        }
                    }
                    foreach (ContactInformation contactInformation in pair.Contacts)
                    {
                        Contact contact = contactInformation.Contact;
                        // Like CheckIfDestroy, but needs penetration above 0.10, and the contact
                        // must also be at or below the body center's height.
                        if (contact.PenetrationDepth > 0.10f)
                        {
                            if (contact.Normal == MM25DGame.Instance.Camera.Right(this) || contact.Normal == -MM25DGame.Instance.Camera.Right(this))
                            {
                                if (contact.Position.X > _body.Position.X || contact.Position.Z > _body.Position.Z)
                                {
                                    if (contact.Position.Y <= _body.Position.Y)
                                    {
                                        this.Kill();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Y moves from idlePos.Y down to idlePos.Y - SINKINGDEPTH. Example: at 125 ms of 250
            // it is idlePos.Y - 2. The amount is not clamped, so a frame ending at 266 ms gives
            // 1.064 and dips slightly past the depth.
            if (state == DHoverState.SINKING)
            {
                _body.Position = new Vector3(_body.Position.X, MathHelper.Lerp(idlePos.Y, idlePos.Y - SINKINGDEPTH, _elapsed/SINKINGTIME),
                    _body.Position.Z);
                if (_elapsed >= SINKINGTIME)
                {
                    state = DHoverState.RISING;
                    ExplosionEffect expeffect = new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.HoverDust,
                                                            this.GetOrientation(),0);
                    
                    _elapsed = 0;
                    // Returning here means the rising phase starts on the next frame with _elapsed
                    // at 0.
                    return;
                }
            }
            if (state == DHoverState.RISING)
            {
                // Rises from the sunk depth to 0.2 above idlePos.Y, so each cycle ends a little
                // higher than it began.
                _body.Position = new Vector3(_body.Position.X, MathHelper.Lerp(idlePos.Y - SINKINGDEPTH, idlePos.Y + 0.2f, _elapsed / SINKINGTIME),
                    _body.Position.Z);
                if (_elapsed >= SINKINGTIME)
                {
                    state = DHoverState.WALKING;
                    _sprite.setAnimationSequence("Move2", false, 0, 0.0f, -1, true);
                    _sprite.setNextAnimationSequence(null);
                    // A kinematic body ignores gravity and contact impulses and moves only by the
                    // velocities Update assigns.
                    _body.BecomeKinematic();
                }
            }
        }
        #endregion
        
        #region Virtual

        /// <summary>
        /// Fires two shots from the body position raised by 0.45. The offsets are ±15 along world X
        /// with a net height change of -0.2; the negative-X shot travels toward -camera right and
        /// the positive-X shot toward +camera right.
        /// </summary>
        protected virtual void Shoot()
        {
            Vector3 shootPosition = _sprite.Body.Position;
            shootPosition.Y += 0.45f;
            Vector3 offset1 = new Vector3(-15, -0.65f, 0);
            Vector3 offset2 = new Vector3(15, -0.65f, 0);
            _weapon.Shoot(shootPosition + offset1, -MM25DGame.Instance.Camera.Right(this));
            _weapon.Shoot(shootPosition + offset2, MM25DGame.Instance.Camera.Right(this));
        }


        #endregion
    }
}
