/*
 * Runs a flying enemy that drifts sideways along the camera's right axis while bobbing up and
 * down, protected by a cloud. The first hit from anything but TORNADOSHOT removes the cloud and
 * deals no damage. The flier then hovers for 200 milliseconds after the cloud-destroyed animation
 * and flies off faster in the same direction. A TORNADOSHOT hit skips the cloud and sets the flier
 * rising, and while MoveUp reports true, Update returns before movement, kill and contact damage.
 * The physics box is kinematic, gravity-free and jointed to a plane through its spawn point with a
 * Z normal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class BombFlier : Robot
    {
		BEPUphysics.Entities.Prefabs.Box _body;

        /// <summary>
        /// Exposes the sprite, not the physics box held in _body.
        /// </summary>
        public SpriteObject Body
        {
            get
            {
                return this._sprite;
            }
        }
        /// <summary>
        /// Sideways speed with the cloud; after the cloud is lost SPEEDWITHOUTCLOUD is used
        /// instead.
        /// </summary>
        private float SPEED = 40f;

        private int SPEEDWITHOUTCLOUD = 100;

        /// <summary>
        /// Bob phase in degrees, stepped by 3 each frame.
        /// </summary>
        private int angle;

        private float HEIGHT = .7f;

        /// <summary>
        /// Hover time in milliseconds after the cloud is lost, counted down without speed scaling.
        /// </summary>
        private float TIMERNOCLOUD = 200;

        private bool _hasCloud = true;

        MM25DContentLibBase.SpawnableParametersBase _parameters;


        public BombFlier() : base()
        {
            this._className = "BombFlier";
            this._life = 3;
            this.damageID = MM25D.damageID.BOMBFLIER;
            this.damageVal = 2f; 
        }

        /// <summary>
        /// Removes the flier once the closest player is farther than distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                this.Remove();
            }
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            this._parameters = parameters;
            this._body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 12f, 8f, 1f);
            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            this._body.BecomeKinematic();
            this._body.IsAffectedByGravity = false;

            this.damageChart.Add(damageID.MEGABUSTER, 1f);
            this.damageChart.Add(damageID.TIMEBUSTER, 1f);
            this.damageChart.Add(damageID.STARCRASH, 3f);
            this.damageChart.Add(damageID.QUICKBOOMERANG, 1f);
            this.damageChart.Add(damageID.SEARCHSNAKE, 1f);
            this.damageChart.Add(damageID.TORNADOSHOT, 1f);
            this.damageChart.Add(damageID.SHADOWBLADE, 1f);
            this.damageChart.Add(damageID.PHARAOHSHOTS, 1f);
            this.damageChart.Add(damageID.PHARAOHSHOTM, 1f);
            this.damageChart.Add(damageID.PHARAOHSHOTL, 1f);
            this.damageChart.Add(damageID.LASERTRIDENT, 1f);

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            this.UniqueName = parameters.UniqueName;

            // Set the EntityTag of this object
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;

            this._body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0,
                                                                                           0, 0, 0,
                                                                                           0, 0, 0);

            this._sprite = new SpriteObject(_body);
            this._sprite.CenterOffsetY = -32f;
            this._sprite.TextureResizeFactor = 0.3f;

            if (parameters.mirrored)
            {
                this._sprite.MirrorHz = true;
            }

            this._sprite.AnimationSet = Globals.AnimationSets[_className];
            this._sprite.setAnimationSequence("FlyWithCloud", false, 0, 0f, -1, true);


            // Add to components
            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the plane through its spawn point with normal (0, 0, 1).
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            this.setInvertMovement(parameters.inverted);
        }



        public override float TakeDamage(damageID did, float damage, object o)
        {
            // Ignores the extra argument and applies the two-argument rules.
            return this.TakeDamage(did, damage);
        }

        public bool HasCloud()
        {
            return this._hasCloud;
        }

        public override float TakeDamage(damageID did, float damage)
        {
            if (did == MM25D.damageID.TORNADOSHOT)
            {
                // A TORNADOSHOT bypasses the cloud, takes normal damage, stops the flier and flags
                // it as rising.
                Sprite.CenterOffsetY = 42f;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;

                return base.TakeDamage(did, damage);
            }
            else
            {
                if (this._hasCloud)
                {

                    // The cloud absorbs this hit: the flier switches animation and returns its
                    // current life truncated to an int, without lowering _life.
                    this._hasCloud = false;
                    this._sprite.setAnimationSequence("CloudDestroyed", false, 0, 0f, -1, true);
                    this._sprite.setNextAnimationSequence("FlyWithoutCloud");
                    return (int)this._life;

                }
                else
                {
                    return base.TakeDamage(did, damage);
                }
            }
        }
        public override void Update(GameTime gameTime)
        {



            if (!_activated)
            {
                this.Activate(null);
            }
            if (_activated)
            {
                this.Deactivate(null);
            }

            base.Update(gameTime);


            // While MoveUp returns true, Update skips the kill check, contact damage and movement
            // below.
            if (MoveUp())
            {
                return;
            }

            // No return follows Kill, so contact damage and movement still run this frame.
            if (this._life <= 0)
            {
                this.Kill();
            }

            this.MakeDamage();

            if (_hasCloud)
            {

                // Mirrored spawns fly along the camera's right vector, others against it.
                if (_parameters.mirrored)
                {
                    this._body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * SPEED * Globals.speedPlayer;
                }
                else
                {
                    this._body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * SPEED * Globals.speedPlayer;
                }

                // Adds sin(angle) times 0.7 to Y each frame. With 3-degree steps a full bob takes
                // 120 frames, and the rise over half a cycle sums to about 27 units, so bob height
                // depends on frame count rather than time.
                _body.Position = new Vector3(_body.Position.X, _body.Position.Y + (float)(Math.Sin(MathHelper.ToRadians(angle)) * HEIGHT)*Globals.speedPlayer, _body.Position.Z);
                angle = (angle + 3) % 360;
            }
            else
            {
                // Nothing here runs while CloudDestroyed plays, so the body keeps its last
                // velocity until FlyWithoutCloud starts.
                if (_sprite.GetAnimSequence().Equals("FlyWithoutCloud"))
                {

                    TIMERNOCLOUD = TIMERNOCLOUD - gameTime.ElapsedGameTime.Milliseconds;
                    // Once the 200 ms hover is spent, the timer is pinned at 0 and the flier
                    // leaves at 100 units per second in its original direction.
                    if (TIMERNOCLOUD <= 0)
                    {
                        TIMERNOCLOUD = 0;
                        if (_parameters.mirrored)
                        {
                            this._body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * SPEEDWITHOUTCLOUD * Globals.speedPlayer;
                        }
                        else
                        {
                            this._body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * SPEEDWITHOUTCLOUD *Globals.speedPlayer;             
                        }
                    }
                    else
                    {
                        _body.LinearVelocity = Vector3.Zero;
                    }
                }
            }

        }

        public override void Kill()
        {
            base.Kill();
            // Drops a random power-up at the body's position.
            PowerUp.BasicRandomDrop(_body.Position, this._sprite.RotateZ);
        }
    }

}
