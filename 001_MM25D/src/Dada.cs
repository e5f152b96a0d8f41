/*
 * Runs a hopping enemy that moves sideways at a fixed speed while bouncing. It makes two small
 * jumps, then one large one, and turns to face the closest player while on the ground before each
 * large jump. World gravity is switched off for its body, so Update applies its own pull: it
 * subtracts an extra per-frame amount and adds scaled world gravity. Ground detection combines the
 * character controller with a scan of axis-aligned contacts below the body. Horizontal velocity is
 * written to X or Z depending on the current axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using static MM25D.CollisionDefinitions;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class Dada : Robot
    {
        private float SPEED = 40f;
        /// <summary>
        /// Magnitude of the upward vector in AdditionalGravity. Update subtracts it from the
        /// velocity every frame, so it acts as an extra downward pull per frame, not per second.
        /// </summary>
        private float ADDITIONALGRAVITY = 12;
        private float JUMPPOWER = 300;
        private float JUMPPOWERSMALL = 100;
        private Box _body;
        private EnemyCharacterController _ecc;
        /// <summary>
        /// Small hops done since the last big jump, from 0 to 2; it decides the next jump's power
        /// and when to re-aim at the player.
        /// </summary>
        private int shortjumps = 0;
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }

        public Dada()
            : base()
        {
            _className = "Dada";
            _life = 1f;
            this.damageID = MM25D.damageID.DADA;
            this.damageVal = 3;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // Maximum ranges let any finite distance pass Activate's comparisons, so the enemy
            // activates on its first update.
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;

            _body = new Box(parameters.Position, 10f, 15f, 8f);
            _body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;
            // Mass 40 makes the body dynamic; world gravity stays off here because Update adds its
            // own scaled version.
            _body.BecomeDynamic(40);
            _body.IsAffectedByGravity = false;

            AdditionalGravity = new Vector3(0, ADDITIONALGRAVITY, 0);

            // All listed weapons use multiplier 1.
            damageChart.Add(MM25D.damageID.MEGABUSTER, 1f);
            damageChart.Add(MM25D.damageID.TIMEBUSTER, 1f);
            damageChart.Add(MM25D.damageID.STARCRASH, 1f);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1f);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 1f);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 1f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 1f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 1f);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 1f);

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            this.UniqueName = parameters.UniqueName;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Jump", false, 0, 0, -1, true);

            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the plane through its spawn point with normal +Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);


            // Starting facing is the opposite of the inverted flag. Combined with the velocity
            // sign in Update, both cases start with a +SPEED velocity on the active axis.
            if (InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
        }

        public override void Activate(object sender)
        {
            // On the Z-ignored axis the horizontal distance is measured on X, otherwise on Z; both
            // are compared against XdistanceActivate.
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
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
            if (!_activated)
            {
                Activate(null);
            }
            if (_activated)
            {
                Deactivate(null);
            }
            base.Update(gameTime);

            // At speedPlayer 1, each update lowers the Y velocity by 12 plus world gravity times
            // the frame time. The extra pull scales with speedPlayer squared and the gravity term
            // with speedPlayer cubed.
            _body.LinearVelocity = _body.LinearVelocity - AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity = _body.LinearVelocity + MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Globals.speedPlayer;

            // Reset from the controller every frame; the contact scan below can only raise it to
            // true.
            _onGround = _ecc.OnGround();

            if (_life <= 0)
            {
                Kill();
            }

            // An inactive enemy still falls and can die, but it does not deal damage, move or
            // jump.
            if (!_activated)
            {
                return;
            }

            MakeDamage();

            // Counts as standing on any contact whose normal is exactly straight up or down, under
            // a Normal collision rule, below the body's center, and only while no ceiling hit is
            // reported.
            foreach (var pair in _body.CollisionInformation.Pairs)
            {
                foreach (ContactInformation c in pair.Contacts)
                {
                    if(c.Contact.Normal == Vector3.Up || c.Contact.Normal == Vector3.Down)
                    {
                        if (pair.CollisionRule == CollisionRule.Normal && !_ecc.HitCeiling() && c.Contact.Position.Y < _body.Position.Y)
                        {
                            _onGround = true;
                        }
                    }
                }
            }

            
            Vector2 retVelocity;
            if (InvertMovement())
            {
                // The sign comes from facing and the inverted flag. Not inverted with MirrorHz
                // true gives +40 at speedPlayer 1; inverted reverses that mapping.
                retVelocity = new Vector2(SPEED * Globals.speedPlayer, 0) * (_sprite.MirrorHz ? -1 : 1);
            }
            else
            {
                retVelocity = new Vector2(SPEED * Globals.speedPlayer, 0) * (_sprite.MirrorHz ? 1 : -1);
            }

            // A wall stops horizontal motion but leaves the vertical velocity alone.
            if (_ecc.HitWall(false))
            {
                retVelocity = Vector2.Zero;
            }

            // On a ceiling hit the upward velocity is zeroed; the horizontal part set here is
            // rewritten by the next block.
            if (_ecc.HitCeiling())
            {
                if (CurrentIgnoredAxisISZ())
                {
                    _body.LinearVelocity = new Vector3(retVelocity.X, _body.LinearVelocity.Y > 0 ? 0 : _body.LinearVelocity.Y, 0);
                }
                else
                {
                    _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y > 0 ? 0 : _body.LinearVelocity.Y, retVelocity.X);
                }
            }

            // Horizontal speed goes on X when Z is the ignored axis, otherwise on Z; the other
            // horizontal component is zeroed.
            if (CurrentIgnoredAxisISZ())
            {
                _body.LinearVelocity = new Vector3(retVelocity.X, _body.LinearVelocity.Y, 0);
            }
            else
            {
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, retVelocity.X);
            }

            // Caps the fall speed at 120 units per second downward.
            if (_body.LinearVelocity.Y < -120)
            {
                _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -120, _body.LinearVelocity.Z);
            }
            
            // Re-aims only on the ground before a big jump. MirrorHz becomes true when the player
            // is at or beyond the enemy on X: enemy X 100 and player X 150 gives -50 ≤ 0, so true.
            // On the depth axis Z is compared and the result flipped.
            if (_onGround && shortjumps >= 2)
            {
                if (CurrentIgnoredAxisISZ())
                {
                    _sprite.MirrorHz = _sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X <= 0 ? true : false;
                }
                else
                {
                    _sprite.MirrorHz = _sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z <= 0 ? true : false;
                }
                if (!CurrentIgnoredAxisISZ())
                {
                    _sprite.MirrorHz = !_sprite.MirrorHz;
                }
            }

            if (_onGround == true)
            {
                // The counter advances only when Jump reports a jump, giving the pattern small,
                // small, big; the big jump resets it to 0.
                if (shortjumps < 2)
                {
                    if (_ecc.Jump(JUMPPOWERSMALL * Globals.speedPlayer, true))
                    {
                        shortjumps++;
                    }
                }
                else
                {
                    if (_ecc.Jump(JUMPPOWER * Globals.speedPlayer, true))
                    {
                        shortjumps = 0;
                    }
                }
            }
        }

        public override void Kill()
        {
            base.Kill();
            // The drop is placed at the body's position after base.Kill has run.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
