/*
 * An enemy that patrols back and forth between two points taken from its spawn parameters,
 * carrying a separate invincible shield box on the side it faces. Init builds the body box, the
 * shield box, the damage chart, the sprite and the plane joint. Update turns the enemy at each
 * end, sets its velocity and repositions the shield every frame. The Turn animation halts movement
 * and, from frame 3, moves the shield to the other side. Remove takes the shield out of the
 * physics space before the base removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class ShieldAttacker : Robot
    {
		Box _body;
		/// <summary>
		/// Second box in the InvincibleEnemies group; it carries no tag and is moved only by
		/// setting its position.
		/// </summary>
		Box _shield;
		/// <summary>
		/// Patrol speed in units per second before speedPlayer scaling.
		/// </summary>
		float SPEED = 77f;
		EnemyCharacterController _ecc;
        /// <summary>
        /// Exposes the sprite, not a physics entity.
        /// </summary>
        public SpriteObject Body { get { return _sprite; } }


        Vector3 startPos;
        Vector3 endPos;
        /// <summary>
        /// True while heading to endPos; flipped within 2 units of either end.
        /// </summary>
        bool movingTowardsEnd;

        public ShieldAttacker()
            : base()
        {
            _className = "ShieldAttacker";
            _life = 4;
            this.damageID = damageID.SHIELDATTACKER;
            damageVal = 4f;
        }
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Parameters must be SpawnableParameters_Jamacy; any other type leaves sp null, and
            // the next line throws.
            MM25DContentLibBase.SpawnableParameters_Jamacy sp = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            this.startPos = sp.startPos;
            this.endPos = sp.endPos;
            // Both boxes start at startPos; the shield is thinner than the body.
            _body = new Box(sp.startPos, 5, 15, 5);
            _shield = new Box(sp.startPos, 3, 15, 3);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_shield);

            this.movingTowardsEnd = true;

            // Damage-chart values for four weapon IDs.
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2f);
            damageChart.Add(damageID.QUICKBOOMERANG, 2f);

            this.UniqueName = parameters.UniqueName;
            EntityTag _tag = new EntityTag();
            _tag.Owner = this;
            _body.Tag = _tag;


            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);

            _sprite.CenterOffsetY = -32;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[this._className];
            this._sprite.setAnimationSequence("Fly",false,0,0,-1,true);

            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (sp.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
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
            if (!_activated)
            {
                this.Activate(null);
            }
            this.Deactivate(null);
            base.Update(gameTime);
            // Also kills the enemy when the physics space is gone.
            if (this._life <= 0 || MM25DGame.Instance.PhysicsSystem == null)
            {
                this.Kill();
            }

            this.MakeDamage();
            if (this.movingTowardsEnd)
            {
                // The 2-unit window must be wider than one frame's step; for example, 77 times
                // 1/60 is about 1.28 units at 60 frames per second with speedPlayer 1.
                if (Vector3.Distance(this._sprite.Body.Position, this.endPos) < 2f)  //Is close to end?
                {
                    Sprite.setAnimationSequence("Turn", false, 0, 0, -1, true);
                    Sprite.setNextAnimationSequence("Fly");
                    movingTowardsEnd = false;
                }
            }
            else
            {
                if (Vector3.Distance(this._sprite.Body.Position, this.startPos) < 2f)  //Is close to start?
                {
                    Sprite.setAnimationSequence("Turn", false, 0, 0, -1, true);
                    Sprite.setNextAnimationSequence("Fly");
                    movingTowardsEnd = true;
                }
            }

            // Unit vector toward the current target; if startPos equals endPos, normalizing the
            // zero vector gives NaN components.
            Vector3 dir = Vector3.Zero;
            if (this.movingTowardsEnd)
            {
                dir = this.endPos - this.startPos;
            }
            else
            {
                dir = this.startPos - this.endPos;
            }

            dir.Normalize();
            // MirrorHz becomes true only when the path points exactly along the camera's right
            // vector; it changes only during Fly, so it keeps its value through a turn.
            if (dir != MM25DGame.Instance.Camera.Right(this))
            {
                if (Sprite.GetAnimSequence().Equals("Fly"))
                {
                    Sprite.MirrorHz = false;
                }
            }
            else
            {
                if (Sprite.GetAnimSequence().Equals("Fly"))
                {
                    Sprite.MirrorHz = true;
                }
            }

            // The enemy stands still while the Turn animation plays.
            if (Sprite.GetAnimSequence().Equals("Turn"))
            {
                this._body.LinearVelocity = Vector3.Zero;
            }
            else
            {
                this._body.LinearVelocity = dir * SPEED * Globals.speedPlayer;
            }
            // For example, with the body at X 100 and Right (1,0,0), a mirrored enemy at
            // speedPlayer 1 holds the shield at X 105, then at X 95 from Turn frame 3 onward.
            if (Sprite.MirrorHz)
            {
                this._shield.Position = this._body.Position + (MM25DGame.Instance.Camera.Right(this) * 5 * Globals.speedPlayer);
                if (Sprite.GetAnimSequence().Equals("Turn") && Sprite.currentFrame >= 3)
                {
                    this._shield.Position = this._body.Position - (MM25DGame.Instance.Camera.Right(this) * 5);
                }
            }
            else
            {
                this._shield.Position = this._body.Position - (MM25DGame.Instance.Camera.Right(this) * 5 * Globals.speedPlayer);
                if (Sprite.GetAnimSequence().Equals("Turn") && Sprite.currentFrame >= 3)
                {
                    this._shield.Position = this._body.Position + (MM25DGame.Instance.Camera.Right(this) * 5);
                }
            }
        }

        public override void Kill()
        {
            base.Kill();

            // The random power-up drop comes after the base kill and uses the body's last
            // position.
            PowerUp.BasicRandomDrop(this._body.Position, this.Sprite.RotateZ);
        }
        public override void Remove()
        {
            // The shield is removed only while it is still in the physics space, so a second
            // Remove does not try again.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(this._shield))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(this._shield);
            }
            base.Remove();
        }
    }
}
