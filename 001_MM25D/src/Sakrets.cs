/*
 * An enemy that patrols back and forth between two points on a gravity-free box and stops now and
 * then to fire a SakretProjectile. The current animation sequence drives the behaviour. During
 * Move it walks and counts time; after 1600 scaled ms it queues Shoot. Reaching Shoot fires once
 * and queues Idle, and Idle resets the timer and restarts Move. Kill adds a random power-up drop.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D
{
    public class Sakrets : Robot
    {
        float _elapsedTime;
        /// <summary>
        /// Despite its name, this property returns the sprite object.
        /// </summary>
        public SpriteObject Body { get { return _sprite; } }
        private Box _body;
        private EnemyCharacterController _ecc;
        Vector3 startPos, endPos;
        bool movingTowardsEnd;
        float SPEED = 36;

        /// <summary>
        /// Milliseconds of Move, scaled by speedPlayer, before a shot is queued.
        /// </summary>
        float SHOOTINGINTERVAL = 1600;
        bool shoting;

        public Sakrets()
        {
            _className = "Sakrets";
            _life = 3;
            this.damageID = damageID.SAKRETS;
            damageVal = 2;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            
            // Parameters must be SpawnableParameters_Jamacy; any other type makes the as-casts
            // null, and reading startPos then throws.
            SpawnableParameters_Jamacy jparameters = (parameters as SpawnableParameters_Jamacy);
            startPos = (parameters as SpawnableParameters_Jamacy).startPos;
            endPos = (parameters as SpawnableParameters_Jamacy).endPos;

            _body = new Box(jparameters.startPos, 10, 20, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // A dynamic box with mass 10 and no gravity, so only the velocity set in Update moves
            // it.
            _body.BecomeDynamic(10);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            damageChart.Add(damageID.SEARCHSNAKE, 3);
            damageChart.Add(damageID.SHADOWBLADE, 1.5f);
            damageChart.Add(damageID.TORNADOSHOT, .5f);

            UniqueName = parameters.UniqueName;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor gives infinite rotational inertia, so collisions
            // cannot spin the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -0;

            _sprite.TextureResizeFactor = .3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Move", false, 0, 0, -1, true);

            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // XAxisBounded spawns switch movement to the depth axis.
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);

            setInvertMovement(parameters.inverted);
            Sprite.MirrorHz = parameters.inverted;
        }
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Activation is tried on every frame, and the distance-based removal check runs in the
            // same frame once the robot is active.
            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);

            base.Update(gameTime);
            if (_life <= 0)
            {
                Kill();
            }

            MakeDamage(); //Dmg

            // Example: at a speedPlayer of 1, the robot walks for 1600 ms before a shot is queued.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            // The shoting flag makes sure Shoot is queued only once per cycle: Move is restarted
            // and Shoot is queued as its next sequence.
            if (_elapsedTime >= SHOOTINGINTERVAL && !shoting && _sprite.GetAnimSequence().Equals("Move"))
            {
                shoting = true;

                _sprite.setAnimationSequence("Move", false, 0, 0, -1, true);
                _sprite.setNextAnimationSequence("Shoot");
            }

            // Fires once, when Shoot becomes the current sequence. The projectile goes along the
            // negative camera right vector for this robot; Idle is then queued and movement is
            // skipped for the frame.
            if (shoting && _sprite.GetAnimSequence().Equals("Shoot"))
            {
                shoting = false;
                if (InvertMovement())
                    new SakretProjectile(_sprite.Body.Position, GetOrientation() == Orientation.DEPTH, this).Shoot(_sprite.Body.Position, -MM25DGame.Instance.Camera.Right(this));
                else
                    new SakretProjectile(_sprite.Body.Position, GetOrientation() == Orientation.DEPTH, this).Shoot(_sprite.Body.Position, -MM25DGame.Instance.Camera.Right(this));

                _sprite.setNextAnimationSequence("Idle");
                return;
            }
            else if (!shoting && _sprite.GetAnimSequence().Equals("Idle"))
            {
                // Reaching Idle restarts the shot timer and loops Move, so each cycle is timed
                // from this point.
                _elapsedTime = 0;
                _sprite.setAnimationSequence("Move", false, 0, 0, -1, true);
            }

            // The robot stands still during any sequence other than Move.
            if (!_sprite.GetAnimSequence().Equals("Move"))
            {
                _body.LinearVelocity = Vector3.Zero;
                return;
            }

            // The robot turns around within 2 units of either end. At spawn, movingTowardsEnd is
            // false and the box sits on startPos, so the first moving frame sets it to true and
            // the robot heads toward endPos.
            if (movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2)
                movingTowardsEnd = false;
            else if (!movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2)
                movingTowardsEnd = true;


            Vector3 dir = Vector3.Zero;
            dir = endPos - startPos;

            if (!movingTowardsEnd)
                dir *= -1;

            // startPos and endPos must differ, because normalizing a zero vector does not produce
            // a usable direction.
            dir.Normalize();

            // Example: at a speedPlayer of 1, the robot moves at 36 units per second along the
            // patrol line.
            _body.LinearVelocity = dir * SPEED * Globals.speedPlayer;
        }

        public override void Kill()
        {
            base.Kill();
            // The drop is placed at the box position and passed the sprite's RotateZ value.
            MM25D.PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
