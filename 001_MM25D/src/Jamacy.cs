/*
 * An enemy that shuttles between the startPos and endPos in its spawn parameters. It is a 10-unit,
 * gravity-free, non-rotating dynamic box whose velocity is reset every frame toward its current
 * target at SPEED × speedPlayer. Update activates it and checks for deactivation before running
 * base logic. It kills the enemy once _life reaches 0; otherwise it deals contact damage and
 * reverses within 2 units of an end. Kill also attempts a random power-up drop at the body's
 * position.
 */
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class Jamacy : Robot
    {
        Box _body;
        EnemyCharacterController _ecc;
        public SpriteObject Body { get { return _sprite; } }

        Vector3 startPos;
        Vector3 endPos;
        float SPEED = 30;

        bool movingTowardsEnd;
        public Jamacy()
        {
            _className = "Jamacy";
            _life = 1;
            damageID = MM25D.damageID.JAMACY;
            damageVal = 2;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // The parameters must be SpawnableParameters_Jamacy. Any other type makes sp null, and
            // the next line throws.
            SpawnableParameters_Jamacy sp = parameters as SpawnableParameters_Jamacy;
            this.startPos = sp.startPos;
            this.endPos = sp.endPos;
            _body = new Box(sp.startPos, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // Mass 10 with gravity off, so the body floats and is driven only by the velocity set
            // in Update.
            _body.BecomeDynamic(10);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag _newTag = new EntityTag();
            _newTag.Owner = this;
            _body.Tag = _newTag;
            // A zero inverse inertia tensor prevents any rotation from contacts.
            this._body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0,
                0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Climb", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body,
            null,
            _body.Position,
            new Vector3(0, 0, 1),
            _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            damageChart.Add(damageID.SHADOWBLADE, 2f);
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);
            Deactivate(null);
            base.Update(gameTime);
            // Returning after Kill skips damage and movement on the dying frame.
            if (_life <= 0)
            {
                Kill();
                return;
            }
            MakeDamage();

            // movingTowardsEnd starts false, and the body spawns at startPos, so the first update
            // is within 2 of startPos and turns it toward endPos at once.
            if (movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2)
            {
                movingTowardsEnd = false;
            }
            else if (!movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2)
            {
                movingTowardsEnd = true;
            }

            // The velocity is the unit vector from startPos to endPos, reversed on the way back. A
            // start of (0,0,0) and an end of (0,40,0) give (0,±1,0) × 30 × speedPlayer.
            Vector3 vel = Vector3.Zero;
            vel = (endPos - startPos);
            if (!movingTowardsEnd)
            {
                vel *= -1;
                vel.Normalize();
            }
            else
            {
                vel.Normalize();
            }
            _body.LinearVelocity = vel * SPEED * Globals.speedPlayer;
        }
        /// <summary>
        /// The drop comes after base.Kill and uses the body's position and the sprite's RotateZ.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
