/*
 * A falling hazard block. Init builds an unrotatable 16-unit dynamic box pinned to its starting
 * depth plane, faces the sprite relative to the closest player, and adds itself to the game
 * components so Update runs each frame. Update applies its own downward acceleration in place of
 * engine gravity and deals contact damage. It removes the block once it has dropped 50 units below
 * its spawn height, once 2000 ms have passed and it is off screen, or once the sprite's sequence
 * name is empty. JunkBlockSpawner creates these blocks and keeps no reference to them.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Materials;

namespace MM25D
{
    public class JunkBlock : Robot
    {
        BEPUphysics.Entities.Prefabs.Box _body;
        public SpriteObject Body { get { return _sprite; } }
        EnemyCharacterController _ecc;
        /// <summary>
        /// Milliseconds counted only while activated and still in range; compared with lifetime in
        /// Update.
        /// </summary>
        float _elapsed = 0;
        float startY;
        float lifetime = 2000;
        /// <summary>
        /// startY, lifetime and endY bound the block's life: it is removed once it falls endY units
        /// below startY, or after lifetime ms once off screen.
        /// </summary>
        float endY = 50;

        public JunkBlock() :base()
        {
            this._className = "JunkBlock";
            // Taken off the Y velocity every frame in Update, scaled by the square of
            // Globals.speedPlayer, on top of the engine gravity added there.
            AdditionalGravity = new Vector3(0, 5, 0);
            _life = 2;
            damageID = damageID.JUNKBLOCK;
            damageVal = 10;
        }
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;
            startY = parameters.Position.Y;
            _body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 16, 16, 16);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            // Mass 20 makes the box dynamic; engine gravity is switched off because Update adds
            // gravity to the velocity itself.
            _body.BecomeDynamic(20);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            // A zero inverse inertia tensor means no torque can rotate the box, so it falls
            // without tumbling.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -35;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            Random r = new Random();
            _sprite.setAnimationSequence("Falling", false, 0, 0, -1, true);

            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the plane through its spawn position with normal +Z, so it cannot
            // drift off its starting depth.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            // The MirrorHz chosen here from the inversion flag is overwritten in every branch of
            // the player-relative facing below; only the inversion state itself persists.
            this.setInvertMovement(parameters.inverted);
            if (InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
            _ecc = new EnemyCharacterController(_body, _sprite);

            // Compares X with the closest player when Z is the ignored axis, otherwise Z; a
            // positive difference (block beyond the player) clears MirrorHz.
            if (CurrentIgnoredAxisISZ())
            {
                if (_sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0)
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
            }
            else if (_sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0)
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
            // On the depth axis the result is flipped, so the same relative position mirrors the
            // other way.
            if (!CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
        }
        /// <summary>
        /// Requires the player to be within both limits on the playfield axis (X, or Z on the depth
        /// axis) and on Y; with Init's float.MaxValue limits this holds for any finite distance, so
        /// the block starts on its first Update.
        /// </summary>
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate
               && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate
              && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if(!_activated)
            {
                Activate(null);
            }
            if(!_activated)
            {
                return;
            }

            // Example: spawned at Y 200, the block is removed as soon as its Y drops below 150.
            if(_body.Position.Y < startY - endY)
            {
                Remove();
                return;
            }
            // Kill does not return, so the rest of this frame still runs after it.
            if (_life <= 0)
            {
                Kill();
            }

            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Lifetime alone never removes a visible block; one still on screen stays until it
            // falls out of range.
            if (_elapsed >= lifetime && !Sprite.OnScreen())
            {
                Remove();
                return;
            }
            base.Update(gameTime);

            // Frame-based pull: with speedPlayer 1 the Y velocity drops by 5 every frame, whatever
            // the frame length. The next line adds engine gravity times elapsed seconds times
            // speedPlayer cubed, standing in for the disabled automatic gravity.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            MakeDamage();

            if (Sprite.GetAnimSequence().Equals(""))
            {
                Remove();
            }
        }
    }
}
