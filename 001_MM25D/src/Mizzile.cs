/*
 * Runs an enemy that is launched upward, moves sideways at a randomised speed and is kept from
 * sinking into stage blocks. Init builds a dynamic box that cannot rotate and sets its launch
 * velocity. It also chooses the facing and the sign of the horizontal speed from the closest
 * player's side at spawn time and from InvertMovement(). Update checks activation and applies
 * AdditionalGravity until activation clears it. It then kills the enemy at zero life, deals
 * contact damage and pushes the body up out of deep floor contacts.
 */
namespace MM25D
{
    using System;
    using BEPUphysics;
    using BEPUphysics.CollisionShapes.ConvexShapes;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    using BEPUphysics.CollisionRuleManagement;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    using MM25D;
    using MM25DContentLibBase;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;

    public class Mizzile : Robot
    {
        /// <summary>
        /// Upward launch speed, set directly as the body's Y velocity in Init.
        /// </summary>
        private float YSPEED=140f;
        /// <summary>
        /// Base horizontal speed; Init adds Random.Next(0, RANDOMADDEDSPEED), which is 0 to 9, so
        /// each spawn moves at 17 to 26.
        /// </summary>
        private float HORIZONTALSPEED = 17f;
        private int RANDOMADDEDSPEED = 10;
        /// <summary>
        /// Only X is used: its signed value becomes the X velocity on the normal plane or the
        /// negated Z velocity on the depth plane.
        /// </summary>
        private Vector2 MovementDirection;
        private Box _body;
        /// <summary>
        /// Exposes the sprite object, not the physics box.
        /// </summary>
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }
        
        public Mizzile(MizzileSpawner spawner)
        {
            _className = "Mizzile";
            AdditionalGravity = new Vector3(0, 6, 0);
            _life = 3f;
        }
        
        public override void Init(SpawnableParametersBase parameters)
        {
            damageChart.Add(damageID.LASERTRIDENT, 3);
            // MaxValue thresholds make Activate succeed on its first call for any finite player
            // distance.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            _body = new Box(parameters.Position, 7, 7, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // BecomeDynamic with mass 40 lets the launch velocity and gravity move the box.
            _body.BecomeDynamic(40f);
            _body.IsAffectedByGravity = true;
            _body.LinearVelocity = new Vector3(0, YSPEED, 0);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            var col = new EntityTag();
            col.Owner = this;
            _body.Tag = col;
            // A zero inverse inertia tensor stops the box from rotating on contact.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -51;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);
            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);
            // This facing is provisional; the player-position test below overwrites MirrorHz.
            if (InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
            if (CurrentIgnoredAxisISZ())
            {
                // MirrorHz is true when the player is at greater or equal X, or Z on the depth
                // plane. For the depth plane the next step flips it, and the Z velocity set below
                // takes the opposite sign to match.
                _sprite.MirrorHz = (_sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? 0 : 1) == 1;
            }
            else
            {
                _sprite.MirrorHz = (_sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? 0 : 1) == 1;
            }
            if (!CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
            // Sign example: not inverted, on the normal plane, with the box at X 50 and the player
            // at X 80, MirrorHz is true, so MovementDirection.X is +17 to +26 toward the player;
            // InvertMovement() reverses the sign.
            Random r = new Random();
            if (InvertMovement())
            {
                MovementDirection = new Vector2(HORIZONTALSPEED + r.Next(0, RANDOMADDEDSPEED), 0) * (_sprite.MirrorHz ? -1 : 1);
            }
            else
            {
                MovementDirection = new Vector2(HORIZONTALSPEED + r.Next(0, RANDOMADDEDSPEED), 0) * (_sprite.MirrorHz ? 1 : -1);
            }
            if (CurrentIgnoredAxisISZ())
            {
                _body.LinearVelocity = new Vector3(MovementDirection.X, _body.LinearVelocity.Y, 0);
            }
            else
            {
                // On the depth plane the horizontal motion is carried on Z with its sign flipped.
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, -MovementDirection.X);
            }
        }
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                // On the depth plane, Z distance is compared against XdistanceActivate.
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!_activated)
            {
                Activate(null);
            }
            base.Update(gameTime);
            // AdditionalGravity is subtracted every frame but is zeroed below once the enemy is
            // active, so the extra pull only applies up to the first active frame.
            _body.LinearVelocity -= AdditionalGravity;
            if (_life <= 0)
            {
                Kill();
            }
            if (!_activated)
            {
                return;
            }
            AdditionalGravity = Vector3.Zero;
            MakeDamage();

            // Floor correction: for contacts with a stage block whose normal is vertical, that lie
            // below the centre and are more than 1 unit deep, the box is lifted to contact Y +
            // depth + 3.5; a contact at Y 10 with depth 1.5 puts the centre at Y 15.
            foreach (var item in _body.CollisionInformation.Pairs)
            {
                foreach (var item2 in item.Contacts)
                {
                    // Normals are compared exactly with Vector3.Up and Vector3.Down, so tilted
                    // contacts are ignored.
                    if (item2.Contact.Normal == Vector3.Up || item2.Contact.Normal == Vector3.Down)
                    {
                        if (item.CollisionRule == CollisionRule.Normal)
                        {
                            if (item.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                                item.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock
                                )
                            {
                                if (item2.Contact.Position.Y < _body.Position.Y && item2.Contact.PenetrationDepth > 1f)
                                {
                                    _body.Position = new Vector3(_body.Position.X,item2.Contact.Position.Y+item2.Contact.PenetrationDepth+3.5f,_body.Position.Z);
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
            // The drop uses _body.Position after base.Kill() has run.
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
        }

        protected override void Dispose(bool disposing)
        {
            // The sprite is disposed only on an explicit dispose, not from a finalizer path.
            if (disposing)
            {
                _sprite.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
