/*
 * Runs an armored enemy that alternates between hopping and firing from the ground. Each Update
 * applies its own scaled gravity and decides from the ground state whether it is landing or
 * airborne. It moves only while in the air and turns toward the closest player. After landing it
 * fires a volley of up to five SAProjectile shots that sweep upward, paced by a millisecond lag
 * timer. An idle countdown in _elapsedTime then triggers the next jump. On Kill it leaves a
 * SniperJoe at its position, with the same direction and axis.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class SniperArmor : Robot
    {
        /// <summary>
        /// SPEED is the horizontal speed, used only in the air. ADDITIONALGRAVITY is taken off the
        /// vertical speed once per frame without time scaling. JUMPPOWERSMALL is passed to the
        /// controller's jump.
        /// </summary>
        private float SPEED = 70.0f;
        private float ADDITIONALGRAVITY = 6f;
        private float JUMPPOWERSMALL = 130.0f;

        /// <summary>
        /// Both values are in milliseconds of scaled time: 300 between volley shots and 2000 of
        /// ground time between jumps.
        /// </summary>
        private float LAGBETWEENSHOTS = 300.0f;
        private float IDLETIME = 2000.0f;
        private int AMOUNTOFSHOTS = 5;

        /// <summary>
        /// Counts the shots fired since landing. Every airborne frame resets it to 0, so each
        /// landing allows a fresh volley of AMOUNTOFSHOTS.
        /// </summary>
        private int _currentAmountofshots = 0;
        /// <summary>
        /// Counts down to the next shot. It is refilled to LAGBETWEENSHOTS in the air and after
        /// each shot, so the first shot comes 300 ms after touching down.
        /// </summary>
        private float LAGELAPSEDBETWEENSHOTS = 0;

        private Box _body;
        private EnemyCharacterController _ecc;

        /// <summary>
        /// Idle countdown on the ground. Because it starts at 0, the landing test fails at first,
        /// and the enemy's first action once grounded is a jump.
        /// </summary>
        private float _elapsedTime = 0.0f;

        /// <summary>
        /// Halving here and doubling in StopTimeSlow restore the original velocity only when the
        /// two calls come in pairs.
        /// </summary>
        public override void StartTimeSlow()
        {
            _body.LinearVelocity *= 0.5f;
        }

        public override void StopTimeSlow()
        {
            _body.LinearVelocity *= 2f;
        }

        public SpriteObject Body
        {
            get { return _sprite; }
        }

        /// <summary>
        /// Decided on each landing from a jump: it is true only if at least one player's ProtoMan
        /// body is supported, and no volley fires while it is false.
        /// </summary>
        private bool shouldshoot = false;


        public SniperArmor()
            : base()
        {
            _className = "SniperArmor";
            this._life = 10.0f;
            this.damageID = damageID.SNIPERARMOR;
            this.damageVal = 8.0f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // With infinite activation distances, Activate succeeds on its first call for any
            // finite distance, so only the 750-unit deactivation range applies.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            distanceDeActivate = 750f;
            _body = new Box(parameters.Position, 20.0f, 30.0f, 30.0f);
            _halfHeight = 15.0f;
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // Mass 40 makes the box dynamic. Engine gravity is switched off because Update adds
            // its own scaled gravity.
            _body.BecomeDynamic(40.0f);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            damageChart.Add(damageID.PHARAOHSHOTS, 2.0f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2.0f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2.0f);
            damageChart.Add(damageID.TORNADOSHOT, .5f);

            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;

            // A zero inverse inertia tensor keeps contacts from rotating the box.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -12;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0);

            _ecc = new EnemyCharacterController(_body, _sprite);


            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            if (InvertMovement())
                _sprite.MirrorHz = false;
            else
                _sprite.MirrorHz = true;
        }

        public override void Activate(object sender)
        {
            // The horizontal distance is measured along X when Z is ignored and along Z otherwise.
            if (CurrentIgnoredAxisISZ())
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            else
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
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
            // An inactive enemy retries activation every frame. An active one is removed once the
            // closest player is farther away than distanceDeActivate.
            if (!_activated)
                Activate(null);
            if (_activated)
                Deactivate(null);
            // World gravity is added here by hand, scaled by delta time and by Globals.speedPlayer
            // cubed. AdditionalGravity is a separate member from the ADDITIONALGRAVITY field.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity += (MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity) * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Globals.speedPlayer;

            // A frame counts as a landing when the controller reports ground, the idle countdown
            // is still positive and the body is rising no faster than 10. Once the countdown
            // reaches zero on the ground, frames fall to the airborne branch, which keeps the
            // wind-up Jump animation showing.
            if (_ecc.OnGround() && _elapsedTime > 0 && Body.Body.LinearVelocity.Y <= 10)
            {
                // The landing sound and the shoot decision run only on the first grounded frame
                // after a jump, because Land replaces Jump straight afterwards.
                if (_sprite.GetAnimSequence().Equals("Jump"))
                {
                    AudioPlayer.PlaySfx("sniperarmor_jump_land");
                    shouldshoot = false;
                    foreach (Player v in MM25DGame.Instance.Players)
                        if ((v.Robot as ProtoMan).NewBody.IsSupported)
                            shouldshoot = true;
                }
                _sprite.setAnimationSequence("Land", false, 0, 0);
                _sprite.setNextAnimationSequence("Idle");
                Body.Body.LinearVelocity = new Vector3(0, 0, 0);
            }

            else
            {
                _sprite.setAnimationSequence("Jump", false, 0, 0);
                _currentAmountofshots = 0;
                LAGELAPSEDBETWEENSHOTS = LAGBETWEENSHOTS;
            }
            base.Update(gameTime);
            // The controller's flag is only a starting value. The contact scan below can set it to
            // true but never clears it.
            _onGround = _ecc.OnGround();
            if (_life <= 0)
                Kill();

            if (!_activated)
                return;

            foreach (var collpair in _body.CollisionInformation.Pairs)
            {
                // Normals are compared exactly with up and down, so only vertical contacts below
                // the centre count as ground, and none count while the controller reports a
                // ceiling hit.
                foreach (var contact in collpair.Contacts)
                    if (contact.Contact.Normal == Vector3.Up || contact.Contact.Normal == Vector3.Down)
                        if (collpair.CollisionRule == BEPUphysics.CollisionRuleManagement.CollisionRule.Normal)
                            if (!_ecc.HitCeiling())
                                if (contact.Contact.Position.Y < _body.Position.Y)
                                    _onGround = true;
                foreach (var contact in collpair.Contacts)
                    if (contact.Contact.Normal == Vector3.Up || contact.Contact.Normal == Vector3.Down)
                        if (collpair.CollisionRule == BEPUphysics.CollisionRuleManagement.CollisionRule.Normal)
                            if ((collpair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock || collpair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock))
                            {
                                // When the body sinks more than 1 unit into a stage block, it is
                                // lifted so its centre sits 15 units, its half height, above the
                                // contact. For example, a contact at Y 100 with depth 2 puts the
                                // centre at 117.
                                if (contact.Contact.Position.Y < _body.Position.Y && contact.Contact.PenetrationDepth > 1f)
                                    _body.Position = new Vector3(_body.Position.X, contact.Contact.Position.Y + contact.Contact.PenetrationDepth + 15.0f, _body.Position.Z);
                                _onGround = true;
                            }
            }
            MakeDamage();

            if (!Sprite.Visible)
                return;

            // The sign of the speed depends on facing, the invert flag and the axis together. Not
            // inverted, Z ignored and mirrored gives +70, and changing either of the other two
            // flags flips the sign.
            Vector2 vel;
            if (InvertMovement())
            {
                if (CurrentIgnoredAxisISZ())
                    vel = new Vector2(SPEED, 0) * (_sprite.MirrorHz ? -1 : 1);
                else
                    vel = new Vector2(SPEED, 0) * (_sprite.MirrorHz ? 1 : -1);
            }
            else
            {
                if (CurrentIgnoredAxisISZ())
                    vel = new Vector2(SPEED, 0) * (_sprite.MirrorHz ? 1 : -1);
                else
                    vel = new Vector2(SPEED, 0) * (_sprite.MirrorHz ? -1 : 1);
            }

            // Horizontal motion is cancelled whenever the enemy is grounded and not rising, so it
            // only travels during jumps.
            if (_ecc.OnGround() && _body.LinearVelocity.Y < 5)
                vel = Vector2.Zero;

            if (CollidingWithWall())
                vel = Vector2.Zero;

            // Velocity goes along X when Z is ignored and along Z otherwise. The vertical speed is
            // capped below at -120.
            if (CurrentIgnoredAxisISZ())
                _body.LinearVelocity = new Vector3(vel.X, _body.LinearVelocity.Y - ADDITIONALGRAVITY, 0);
            else
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y - ADDITIONALGRAVITY, vel.X);

            if (_body.LinearVelocity.Y < -120)
                _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -120, _body.LinearVelocity.Z);

            // The enemy turns toward the closest player only once the countdown is below 1800,
            // which is 200 ms after a refill to 2000. The depth view uses the opposite mapping.
            if (_onGround && _elapsedTime < 1800)
            {
                if (CurrentIgnoredAxisISZ())
                    _sprite.MirrorHz = _sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
                else
                    _sprite.MirrorHz = _sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? false : true;
                if (!CurrentIgnoredAxisISZ())
                    _sprite.MirrorHz = !_sprite.MirrorHz;

            }
            if (_onGround)
            {
                // The lag counts down only on the ground, in scaled milliseconds.
                LAGELAPSEDBETWEENSHOTS -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            }

            if (_onGround && _currentAmountofshots < AMOUNTOFSHOTS && LAGELAPSEDBETWEENSHOTS < 0 && shouldshoot)
            {
                // The projectile spawns 7 units up and 7 units toward the facing side, along X or
                // Z by axis. The branches below overwrite this first value in every case.
                Vector3 spawnOffset = new Vector3(7, 7, 0);

                if (CurrentIgnoredAxisISZ() && Sprite.MirrorHz)
                    spawnOffset = new Vector3(7, 7, 0);
                else if (CurrentIgnoredAxisISZ() && !Sprite.MirrorHz)
                    spawnOffset = new Vector3(-7, 7, 0);

                if (!CurrentIgnoredAxisISZ() && !Sprite.MirrorHz)
                    spawnOffset = new Vector3(0, 7, 7);
                else if (!CurrentIgnoredAxisISZ() && Sprite.MirrorHz)
                    spawnOffset = new Vector3(0, 7, -7);

                SAProjectile proj = new SAProjectile(Body.Body.Position + spawnOffset, CurrentIgnoredAxisISZ() == false, this);
                _currentAmountofshots++;
                // The shot number picks the aim. Shots 1 to 5 point down by 0.8, 0.6, 0.4, 0.2 and
                // 0 per unit forward, so the volley sweeps up to level. Shot 1's target (1,-0.8)
                // becomes about (0.78,-0.62) after Shoot normalizes it.
                if (CurrentIgnoredAxisISZ() == true)
                {
                    int facing = 1;
                    if (!Sprite.MirrorHz)
                        facing = -1;

                    switch (_currentAmountofshots)
                    {
                        case 1:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(facing * 1, -0.8f, 0));
                                break;
                            }
                        case 2:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(facing * 1, -0.6f, 0));
                                break;
                            }
                        case 3:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(facing * 1, -0.4f, 0));
                                break;
                            }
                        case 4:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(facing * 1, -0.2f, 0));
                                break;
                            }
                        case 5:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(facing * 1, -0f, 0));
                                break;
                            }
                        default:
                            break;
                    }

                }
                if (CurrentIgnoredAxisISZ() == false)
                {
                    // The depth view reverses the sign, so a mirrored sprite aims toward -Z,
                    // matching the (0,7,-7) spawn offset.
                    int facing = -1;
                    if (!Sprite.MirrorHz)
                        facing = 1;

                    switch (_currentAmountofshots)
                    {
                        case 1:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(0, -0.8f, facing * 1));
                                break;
                            }
                        case 2:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(0, -0.6f, facing * 1));
                                break;
                            }
                        case 3:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(0, -0.4f, facing * 1));
                                break;
                            }
                        case 4:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(0, -0.2f, facing * 1));
                                break;
                            }
                        case 5:
                            {
                                proj.Shoot(Body.Body.Position, Body.Body.Position + new Vector3(0, -0f, facing * 1));
                                break;
                            }
                        default:
                            break;
                    }

                }
                LAGELAPSEDBETWEENSHOTS = LAGBETWEENSHOTS;
            }
            else
            {
                // The idle countdown runs only on grounded frames that fire no shot, so a volley
                // delays the next jump.
                if (_onGround)
                    _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            }

            // Once the countdown passes zero, the Jump animation plays as a wind-up. The jump
            // itself waits for animation frame 2, and then the countdown is refilled to IDLETIME.
            if (_onGround && _elapsedTime < 0)
                _sprite.setAnimationSequence("Jump", false, 0, 0);
            if (_onGround && _elapsedTime < 0 && _sprite.currentFrame >= 2)
            {
                _ecc.Jump(JUMPPOWERSMALL, true);
                _elapsedTime = IDLETIME;
            }

        }

        public override void Kill()
        {
            base.Kill();
            // The dead enemy is replaced by a SniperJoe with the same inversion and a derived
            // unique name. Its X axis is bounded exactly when this enemy was in the depth view,
            // and SniperJoe.Init turns that back into the same axis.
            SniperJoe joe = new SniperJoe();
            SpawnableParameters_Default def = new SpawnableParameters_Default();
            def.ClassName = "SniperJoe";
            def.inverted = InvertMovement();
            def.Position = Body.Body.Position;
            def.UniqueName = UniqueName + "sniperjoe";
            def.XAxisBounded = !CurrentIgnoredAxisISZ();
            joe.Init(def);
        }
    }
}
