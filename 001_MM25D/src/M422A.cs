/*
 * A vertical crusher that sinks and rises between two heights. Init builds an unrotatable box in
 * the invincible enemy group, with gravity off and pinned to its depth plane, taking start and end
 * positions from the Jamacy parameters. Update triggers it once the closest player comes within
 * distanceActivate, drives it down at DOWNSPEED and up at UPSPEED, and snaps it to each end
 * height. It pauses WAITINGTIME at the bottom and parks at startPos on reaching the top with no
 * player in range. Contact damage is dealt only while it is moving, and it is removed when the
 * player leaves distanceDeActivate.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Materials;

namespace MM25D
{
    public class M422A : Robot
    {
        /// <summary>
        /// Pause in milliseconds at the bottom before rising; loaded into _elapsedTime, which the
        /// top of Update counts down.
        /// </summary>
        float WAITINGTIME = 500;
        public SpriteObject Body { get { return _sprite; } }
        float _elapsedTime = 0;
        /// <summary>
        /// Set once the player comes within distanceActivate; cleared only when the crusher tops
        /// out with no player in range.
        /// </summary>
        bool moving = false;
        float UPSPEED = 30;
        float DOWNSPEED = 100;
        BEPUphysics.Entities.Prefabs.Box _body;
        EnemyCharacterController _ecc;


        Vector3 startPos;
        Vector3 endPos;
        /// <summary>
        /// True while descending toward endPos; the Sink animation plays while it is set.
        /// </summary>
        bool movingTowardsEnd = false;
        public M422A()
            : base()
        {
            AdditionalGravity = new Vector3(0, 5, 0);
            this._className = "M-422A";
            _life = 3;
            // Used here as the trigger range that starts the crush cycle.
            distanceActivate = 75;
            damageID = damageID.M422A;
            damageVal = 4;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            MM25DContentLibBase.SpawnableParameters_Jamacy param = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            startPos = param.startPos;
            endPos = param.endPos;
            _body = new BEPUphysics.Entities.Prefabs.Box(param.startPos, 10, 14, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // Engine gravity is off, so the velocities Update writes each frame decide its motion.
            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -18;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if(parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            this.setInvertMovement(parameters.inverted);
            // Sprite mirroring follows the inversion flag directly.
            Sprite.MirrorHz = parameters.inverted;
        }
        public override void Deactivate(object sender)
        {
            if (this.DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        public override void Update(GameTime gameTime)
        {

            // While the bottom pause lasts, Update returns before anything else, so the crusher
            // neither deals damage nor deactivates.
            if (_elapsedTime > 0)
            {
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedTime > 0)
                {
                    return;
                }
            }
            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }
            base.Update(gameTime);
            // Overrides the -18 offset from Init on every frame once past the pause.
            _sprite.CenterOffsetY = 0;

            if (DistanceToClosestPlayer() < distanceActivate)
            {
                moving = true;
            }
            if (movingTowardsEnd)
            {
                Sprite.setAnimationSequence("Sink", false, 0, 0, -1, true);
            }
            else
            {
                Sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            }
            if (_life <= 0)
            {
                Kill();
            }
            // Until triggered it stays still, and the MakeDamage call below is skipped.
            if (moving == false)
            {
                return;
            }
            MakeDamage();

            // This frame's time is added back while moving, and the countdown at the top of the
            // next Update takes a frame off again; with even frame times the pause check stays at
            // or below 0.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            // Expects endPos below startPos: the descent ends only once Y drops under endPos.Y,
            // then the body is snapped to that height and held for WAITINGTIME.
            if(movingTowardsEnd && Body.Body.Position.Y < endPos.Y)
            {
                Sprite.Body.Position = new Vector3(Body.Body.Position.X, endPos.Y, Body.Body.Position.Z);
                Body.Body.LinearVelocity = Vector3.Zero;
                movingTowardsEnd = false;
                _elapsedTime = WAITINGTIME;
                return;
            }
            else if(!movingTowardsEnd && Body.Body.Position.Y > startPos.Y)
            {
                Sprite.Body.Position = new Vector3(Body.Body.Position.X, startPos.Y, Body.Body.Position.Z);
                Body.Body.LinearVelocity = Vector3.Zero;
                movingTowardsEnd = true;
                Body.Body.LinearVelocity -= new Vector3(0, 200, 0);
                if (DistanceToClosestPlayer() > distanceActivate)
                {
                    moving = false;
                    Sprite.setAnimationSequence("Sink", false, 0, 0, -1, true);
                    Body.Body.Position = startPos;
                    Body.Body.LinearVelocity = Vector3.Zero;
                    return;
                }
            }
            Vector3 direction = Vector3.Zero;
            direction = endPos - startPos;
            if(movingTowardsEnd == false)
            {
                direction *= -1;
            }
            direction.Normalize();
            // Down at 100 and up at 30 units per second when speedPlayer is 1. On the first
            // triggered frame it sits at startPos heading up, so it rises slightly before the top
            // check turns it downward.
            if(movingTowardsEnd)
            {
                Body.Body.LinearVelocity = Vector3.Down* DOWNSPEED * Globals.speedPlayer;
            }
            else
            {
                Body.Body.LinearVelocity = Vector3.Up * UPSPEED * Globals.speedPlayer;
            }

        }
        /// <summary>
        /// Drops a random power-up at the body's position after the base kill handling.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);

        }
    }
}
