/*
 * Implements an enemy that stays invulnerable until a player comes within 50 units. It then jumps,
 * fires a three-way spread of projectiles near the top of the jump, and becomes invulnerable again
 * after landing. Init builds a character controller, a sprite, a Z-plane joint and a breathing
 * bubble. Update drives a loop between IDLE and JUMPING (FALLING is never set), applies its own
 * extra gravity and enforces an 1100 ms cooldown between jumps. Vulnerability is switched in two
 * places at once: the collision group and the damage chart entries for two weapons. A tornado shot
 * lifts the enemy instead of damaging it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using MM25DContentLibBase;
using static MM25D.CollisionDefinitions;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using MM25D;

namespace MM25D
{
    public class MetallSwim : Robot
    {
        private enum MetallSwimState { IDLE, JUMPING, FALLING }
        private MetallSwimState state;

        private BreathingBubble bb;

        /// <summary>
        /// A jump starts only when the closest player is nearer than this.
        /// </summary>
        private float DISTANCETOACTIVATE = 50;
        /// <summary>
        /// Extra gravity applied in every Update; it is copied from AdditionalGravity in Init.
        /// </summary>
        private Vector3 CurrentAdittionalGravity;

        /// <summary>
        /// Assigned to _elapsed when a jump starts; neither value is read anywhere else in this
        /// class.
        /// </summary>
        private float ShootingTime = 300;
        private float _elapsed;

        /// <summary>
        /// Cooldown in ms after landing before the next jump; _elapsedTime counts it down.
        /// </summary>
        private float IdleTime = 1100;
        private float _elapsedTime;
        private CharacterController _body;

        /// <summary>
        /// Facing chosen when a jump starts; combined with InvertMovement() to set the sprite
        /// mirroring.
        /// </summary>
        private bool dir = false;
        /// <summary>
        /// Added directly to the vertical velocity, without speedPlayer scaling.
        /// </summary>
        private float JUMPSPEED = 70;

        /// <summary>
        /// Set when a jump starts and cleared when the volley fires, so each activation fires one
        /// volley.
        /// </summary>
        private bool attack;
        public MetallSwim()
        {
            state = MetallSwimState.IDLE;
            _className = "MetallSwim";
            _life = 1;
            // The gravity set here is replaced in Init.
            AdditionalGravity = new Vector3(0, 6.5f, 0);

            damageID = MM25D.damageID.METALLSWIM;
            damageVal = 4;
        }

        private SpawnableParameters_Default _parameters;
        public override void Init(SpawnableParametersBase parameters)
        {
            AdditionalGravity = new Vector3(0, 75, 0);
            CurrentAdittionalGravity = AdditionalGravity;
            // The as-cast yields null for other parameter types; _parameters is not read again in
            // this class.
            _parameters = parameters as SpawnableParameters_Default;
            _body = new CharacterController(parameters.Position, 8, 10, 5, 1, 40, CollisionGroups.NCEnemies, this);
            UniqueName = parameters.UniqueName;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _body.AffectedByTimeStop = true;

            // Both weapons start at 0 in the damage chart, matching the invincible group set at
            // the end of Init. Update sets them to 1 while jumping.
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0);
            damageChart.Add(MM25D.damageID.STARCRASH, 0);

            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -10;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            // A point-on-plane joint with a Z normal holds the body at its spawn Z, so the body
            // moves only in the XY plane.
            popjZ = new PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);

            // The tag lets collision code map the physics body back to this robot.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Body.Tag = tag;

            MM25DGame.Instance.Components.Add(this);

            // Replaces the NCEnemies group given to the controller, so the enemy starts
            // invulnerable.
            _body.Body.CollisionInformation.CollisionRules.Group = CollisionGroups.InvincibleEnemies;

            // The bubble spawns 5 units above the body.
            bb = new BreathingBubble(_body.Body.Position + new Vector3(0, 5, 0), GetOrientation());
        }

        public override void Deactivate(object sender)
        {
            // Removes the enemy once the closest player is beyond distanceDeActivate. Update calls
            // this first on every frame.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            Deactivate(null);
            base.Update(gameTime);

            // While MoveUp() reports true, the sprite offset becomes 10 and the rest of the frame
            // is skipped, including gravity, jumping and MakeDamage.
            if (MoveUp())
            {
                _sprite.CenterOffsetY = 10;
                return;
            }

            // A new bubble is spawned at the current body position once the previous one is gone
            // or marked for deletion.
            if (bb == null || bb.ToDelete())
            {
                bb = new BreathingBubble(_body.Body.Position + new Vector3(0, 5, 0), GetOrientation());
            }

            if (_life <= 0)
            {
                Kill();
            }

            // Extra downward pull: Y velocity drops by gravity × frame seconds × speedPlayer. At
            // 1/60 s and a speedPlayer of 1, that is 75/60 = 1.25 per frame.
            _body.Body.LinearVelocity -= CurrentAdittionalGravity * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            // The cooldown counts down only while positive, using the millisecond component of the
            // frame time.
            if (_elapsedTime > 0)
            {
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds;
            }

            // A jump needs the player in range, the IDLE state and an expired cooldown. The enemy
            // becomes hittable by switching its group and setting both damage chart entries to 1.
            if (DistanceToClosestPlayer() < DISTANCETOACTIVATE && state == MetallSwimState.IDLE && _elapsedTime <= 0)
            {
                _body.Body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;

                damageChart[MM25D.damageID.LASERTRIDENT] = 1;
                damageChart[MM25D.damageID.STARCRASH] = 1;
                dir = false;
                _elapsed = ShootingTime;
                attack = true;
                _sprite.setAnimationSequence("Show", false, 0, 0, -1, true);
                _sprite.setNextAnimationSequence("Swim");

                // When CurrentIgnoredAxisISZ() is true, dir becomes true if this enemy's X is at
                // or below the player's X. Otherwise dir becomes true if its Z is at or above the
                // player's Z.
                if (CurrentIgnoredAxisISZ())
                {
                    #region If X is ignored axis
                    if (_body.Position.X <= ClosestPlayer().Robot.Sprite.Body.Position.X)
                    {
                        dir = !dir;
                    }
                    #endregion
                }
                else
                {
                    #region If Z is ignored axis
                    if (_body.Position.Z >= ClosestPlayer().Robot.Sprite.Body.Position.Z)
                    {
                        dir = !dir;
                    }
                    #endregion
                }
                // MirrorHz ends up true exactly when dir and InvertMovement() differ.
                if (dir)
                {
                    if (InvertMovement())
                    {
                        _sprite.MirrorHz = false;
                    }
                    else
                    {
                        _sprite.MirrorHz = true;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {
                        _sprite.MirrorHz = true;
                    }
                    else
                    {
                        _sprite.MirrorHz = false;
                    }
                }

                // The jump adds to the current velocity. JUMPING then waits for the apex and for
                // the landing.
                _body.Body.LinearVelocity += new Vector3(0, JUMPSPEED, 0);

                state = MetallSwimState.JUMPING;
            }

            
            // Fires near the apex: vertical speed under 10 in magnitude, with no volley fired yet
            // in this jump.
            if (state == MetallSwimState.JUMPING && Math.Abs(_body.Body.LinearVelocity.Y) < 10 && attack)
            {
                attack = false;
                // Next(0, 10) yields 0 to 9, so the values 7, 8 and 9 give a 3 in 10 chance of a
                // second upward boost.
                if (new System.Random().Next(0, 10) > 6)
                {
                    _body.Body.LinearVelocity += new Vector3(0, JUMPSPEED, 0);
                    attack = true;
                }
                
                // All three projectiles leave 4.5 above the body centre. proj2 and proj3 use the
                // same direction tilted by +1 and -1 in Y, forming a spread.
                Vector3 shootingOffset = new Vector3(0, 4.5f, 0);

                attack = false;

                NeoMetallProjectile proj1 = new NeoMetallProjectile(this._sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);
                NeoMetallProjectile proj2 = new NeoMetallProjectile(this._sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);
                NeoMetallProjectile proj3 = new NeoMetallProjectile(this._sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);

                AudioPlayer.PlaySfx("sniperarmor_shoot");
                float temp = 1;
                // The direction is the camera's Right for this robot. It is negated when MirrorHz
                // and Invert are equal and kept when they differ.
                if (Sprite.MirrorHz)
                {
                    if (Sprite.Invert)
                    {
                        proj1.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this));
                        proj2.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, temp, 0));
                        proj3.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -temp, 0));
                    }
                    else
                    {
                        proj1.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this));
                        proj2.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, temp, 0));
                        proj3.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -temp, 0));
                    }
                }
                else
                {
                    if (Sprite.Invert)
                    {
                        proj1.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this));
                        proj2.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, temp, 0));
                        proj3.Shoot(this._sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -temp, 0));
                    }
                    else
                    {
                        proj1.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this));
                        proj2.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, temp, 0));
                        proj3.Shoot(this._sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -temp, 0));
                    }
                }
            }
            

            // Landing needs ground support and Y velocity under 10. In the frame of the jump
            // impulse the speed is far above 10, so the enemy is not counted as landed while still
            // on the ground.
            if (state == MetallSwimState.JUMPING && _body.SupportFinder.HasSupport && _body.Body.LinearVelocity.Y < 10)
            {
                state = MetallSwimState.IDLE;
                // Starts the 1100 ms cooldown, returns to the idle animation and restores
                // invulnerability.
                _elapsedTime = IdleTime;
                _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

                damageChart[MM25D.damageID.LASERTRIDENT] = 0;
                damageChart[MM25D.damageID.STARCRASH] = 0;

                _body.Body.CollisionInformation.CollisionRules.Group = CollisionGroups.InvincibleEnemies;
            }

            // Contact damage runs in both states on every frame not skipped by MoveUp().
            MakeDamage();
        }

        public override void Kill()
        {
            // The random drop is placed at the body position before base.Kill runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // A tornado shot deals no damage. It stops the body, raises the sprite offset to 42
            // and sets IsGoingUp.
            if (did == MM25D.damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = new Vector3(0, 0, 0);

                IsGoingUp = true;

                return 0;
            }

            return base.TakeDamage(did, damage);
        }

        public override void Remove()
        {
            // The bubble is disposed after base.Remove, so it does not outlive the enemy.
            base.Remove();
            if (bb != null)
            {
                bb.Dispose();
            }
        }
    }
}
