/*
 * A press that shuttles between two points and slams at intervals. Init builds an unrotatable
 * dynamic box in the invincible enemy group, pinned to its depth plane, with start and end points
 * from the Jamacy parameters. Update cycles IDLE, PRESS and UNPRESS using one millisecond timer
 * and the sprite's current sequence. The body collides only while pressing and moves along the
 * start-end segment only while idle, once TIMERPAUSEIDLE has passed. It is removed when the
 * closest player is beyond distanceDeActivate and drops a random power-up when killed.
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
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class LadderPress : Robot
    {
        float SPEED = 30;
        BEPUphysics.Entities.Prefabs.Box _body;
        public SpriteObject Body { get { return _sprite; } }
        EnemyCharacterController _ecc;
        private enum State { IDLE, PRESS, UNPRESS }
        State _state = State.IDLE;
        float TIMERCLOSEPRESS = 2000;
        /// <summary>
        /// Starting at TIMERCLOSEPRESS sends the first Update straight into PRESS.
        /// </summary>
        float _elapsedTime = 2000;
        float TIMERPAUSEIDLE = 700;
        Vector3 startPos;
        Vector3 endPos;
        /// <summary>
        /// Flipped in Update whenever the body comes within 2 units of the point it is heading for;
        /// since the body spawns at startPos, the first Update sets it true.
        /// </summary>
        bool movingTowardsEnd = false;

        public LadderPress()
            : base()
        {
            this._className = "LadderPress";
            _life = 1;
            damageID = damageID.LADDERPRESS;
            damageVal = 5;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            MM25DContentLibBase.SpawnableParameters_Jamacy param = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            startPos = param.startPos;
            endPos = param.endPos;

            _body = new BEPUphysics.Entities.Prefabs.Box(param.startPos, 10, 8, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body.BecomeDynamic(10);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            // Zero inverse inertia keeps the box from rotating.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            this.Sprite.Size = 10;
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            // Maps these two damage ids to 0 in this robot's damage chart.
            this.damageChart.Add(damageID.STARCRASH, 0);
            this.damageChart.Add(damageID.LASERTRIDENT, 0); 
        }

        /// <summary>
        /// Leaving range removes the press for good rather than pausing it.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if(this.DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            
            if(!_activated)
            {
                Activate(null);
            }
            Deactivate(null);
            base.Update(gameTime);

            if (_life <= 0)
            {
                Kill();
            }

            MakeDamage();

            // At SPEED 30 and speedPlayer 1, a 60 fps frame moves the body 0.5 units, well inside
            // this 2-unit turning window.
            if (movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2)
            {
                movingTowardsEnd = false;
            }
            else if(!movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2)
            {
                movingTowardsEnd = true;
            }
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            switch (_state)
            {
                case State.IDLE:
                    if (_elapsedTime >= TIMERCLOSEPRESS)
                    {
                        _state = State.PRESS;
                        _elapsedTime = 0;
                        _sprite.setAnimationSequence("Press", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("Unpress");
                        // Defer restores normal collision handling, so the press touches things
                        // only while pressing.
                        _body.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;
                    }
                    break;
                case State.PRESS:
                    // Press was queued to chain into Unpress, so once the sequence is no longer
                    // Press the slam is over.
                    if (_sprite.GetAnimSequence().Equals("Press") == false)
                    {
                        _sprite.setAnimationSequence("Unpress", false, 0, 0, -1, true);
                        _sprite.setNextAnimationSequence("Idle");
                        _state = State.UNPRESS;
                        // The timer restarts here and is not reset on returning to IDLE, so the
                        // unpress animation counts toward both the 700 ms move pause and the 2000
                        // ms press timer.
                        _elapsedTime = 0;
                        // NoBroadPhase removes the body from collision detection between presses.
                        _body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                    }
                    break;
                case State.UNPRESS:
                    if (_sprite.GetAnimSequence().Equals("Idle"))
                    {
                        _state = State.IDLE;
                    }
                    break;
            }
            //Move

            Vector3 direction = Vector3.Zero;
            direction = endPos - startPos;
            if(movingTowardsEnd == false)
            {
                direction *= -1;
            }

            direction.Normalize();
            // Moves only in IDLE after the pause; during PRESS, UNPRESS and the first 700 ms
            // counted from the unpress, velocity is forced to zero.
            if (_state == State.IDLE && _elapsedTime >= TIMERPAUSEIDLE)
            {
                _body.LinearVelocity = direction * SPEED * Globals.speedPlayer;
            }
            else
            {
                _body.LinearVelocity = Vector3.Zero;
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
