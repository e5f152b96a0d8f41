/*
 * Runs a shielded SniperJoe enemy that cycles through guarding, jumping and firing bursts of one
 * to three shots at the nearest player. Init creates a body without built-in gravity and a
 * separate shield box that shares its EntityTag. Update applies gravity by hand and keeps the
 * shield beside the body. It turns the sprite toward the player and drives a timer-based state
 * machine through _elapsed, _shotsFired, shootsThisTime and jumping. Shoot passes a muzzle
 * position and a direction to the SniperJoeBuster weapon, and Remove takes the shield out of the
 * physics space.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using MM25DContentLibBase;
#endregion

namespace MM25D
{
    public class SniperJoeGreen : Robot
    {
        private Vector3 _size = new Vector3(0.8f, 0.8f, 1f);
        
        /// <summary>
        /// Seconds since the last state change, scaled by speedPlayer; each transition in Update
        /// resets it.
        /// </summary>
        private float _elapsed;
        /// <summary>
        /// Shots fired in the current burst, compared with shootsThisTime.
        /// </summary>
        private float _shotsFired;

        private bool preshot;

        private Box _shield;
        private Box _body;
        EnemyCharacterController _ecc;

        /// <summary>
        /// Burst size, drawn from 1 to 3 each time a burst ends; it is 0 until the first reset.
        /// </summary>
        int shootsThisTime;

        /// <summary>
        /// True from a jump until the shoot pose starts. Init sets it, so the first cycle begins
        /// with the 1.9 s aim delay rather than a jump.
        /// </summary>
        public bool jumping;

        public SniperJoeGreen() 
        {
            _className = "SniperJoeGreen";
            damageID = damageID.SNIPERJOE;
            damageVal = 4f;
            // Extra downward pull that Update subtracts each frame.
            AdditionalGravity = new Vector3(0, 6, 0);
        }

        /// <summary>
        /// Halving here and doubling in StopTimeSlow cancel out when the calls come in pairs: 100
        /// becomes 50, then 100 again.
        /// </summary>
        public override void StartTimeSlow()
        {
            _body.LinearVelocity *= 0.5f;
        }

        public override void StopTimeSlow()
        {
            _body.LinearVelocity *= 2f;
        }
        
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            _life = 10;

            UniqueName = parameters.UniqueName;

            // Box 8 by 15 by 8 with mass 8. Gravity is off because Update applies it with speed
            // scaling.
            _body = new Box(parameters.Position, 8, 15, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.IsAffectedByGravity = false;

            // The shield is thin along Z when XAxisBounded and along X otherwise. No mass is
            // passed, so BEPU makes it a kinematic box.
            if (parameters.XAxisBounded)
                _shield = new Box(parameters.Position, 8, 15, 4);
            else
                _shield = new Box(parameters.Position, 4, 15, 8);

            _shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_shield);

            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 4);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 4);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 4);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 4);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 3);
            

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;

            distanceActivate = 150;
            distanceDeActivate = 500;

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Guard", false, 0, 0, -1, true);


            // Body and shield share one tag, so a collision with either one leads back to this
            // enemy.
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            _shield.Tag = et;

            _weapon = new SniperJoeBuster();

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            // XAxisBounded spawns always invert movement. The mirror is set opposite to the
            // inversion here, and Update re-aims it at the player on every frame.
            setInvertMovement(parameters.inverted || parameters.XAxisBounded);

            if (InvertMovement()) _sprite.MirrorHz = false;
            else _sprite.MirrorHz = true;

            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3() { };

            MM25DGame.Instance.Components.Add(this);
            // Update uses this controller to detect landing after a jump.
            _ecc = new EnemyCharacterController(_body, _sprite);
            jumping = true;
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
            if (_life <= 0 || MM25DGame.Instance.PhysicsSystem == null)
            {
                Kill();
            }

            if (_activated == false) Activate(null);
            if (_activated) Deactivate(null);

            if (!_activated) return;
            base.Update(gameTime);

            // Gravity by hand: a fixed per-frame pull of AdditionalGravity times speedPlayer
            // squared, plus world gravity times the elapsed seconds times speedPlayer cubed.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;

            // The shield follows the body 5 units to one side, chosen by axis and mirror. Further
            // down it is parked far away when the enemy is not guarding.
            Vector3 shieldOffset = _body.Position;
            float axisOffset = 5;

           if (CurrentIgnoredAxisISZ())
                shieldOffset.X = _sprite.MirrorHz ? shieldOffset.X + axisOffset : shieldOffset.X - axisOffset;
            else
                shieldOffset.Z = _sprite.MirrorHz ? shieldOffset.Z -axisOffset : shieldOffset.Z + axisOffset;

            _shield.Position = shieldOffset;

            _weapon.UpdateByOwner(this, gameTime);

            // Faces the closest player. On X, the sprite is mirrored when the player's X is at
            // least the body's X. On Z, it is mirrored when the player's Z is smaller than the
            // body's Z.
            if (CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = _sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
            else
                _sprite.MirrorHz = _sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? true : false;

            MakeDamage();


            // Timers and the state machine pause while the sprite is not visible.
            if (!Sprite.Visible) return;

            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            // After 3 s in a non-jumping state, the enemy jumps upward at 200 times speedPlayer.
            if (_elapsed > 3 && _shotsFired <= shootsThisTime && !jumping)
            {
                _sprite.setAnimationSequence("Jump", false, 0, 0, -1, true);
                _sprite.CenterOffsetY = -27;
                _elapsed = 0;

                jumping = true;

                _body.LinearVelocity += Vector3.Up * 200 * Globals.speedPlayer;
            }

            // While falling, the sprite returns to Guard once the controller reports a landing.
            // jumping stays true until the shoot pose.
            if (jumping && _body.LinearVelocity.Y < 0)
            {
                if (_ecc.LandObject())
                {
                    _sprite.setAnimationSequence("Guard", false, 0, 0, -1, true);
                    _sprite.CenterOffsetY = -37 ;
                }
            }

            // 1.9 s after the jump, the enemy takes the shoot pose. _elapsed restarts, so the
            // first shot comes 0.5 s later.
            if (_elapsed > 1.9 && _shotsFired < shootsThisTime && jumping && !preshot)
            {
                _sprite.setAnimationSequence("Shoot", false, 0, 0, -1, true);
                jumping = false;
                _elapsed = 0;
            }

            if (_elapsed > 1 && preshot)
            {
                preshot = false;
            }

            // One shot every 0.5 s while the Shoot animation plays. With shootsThisTime 2, shots
            // come at 0.5 s and 1.0 s; on the next frame the else branch returns to Guard and
            // draws a new burst size.
            if (_elapsed > 0.5f && _shotsFired < shootsThisTime && _sprite.GetAnimSequence().Equals("Shoot"))
            {
                _shotsFired++;
                Shoot();
                _elapsed = 0;
            }
            else if (_elapsed > 0 && _shotsFired >= shootsThisTime)
            {
                _elapsed = 0;
                _shotsFired = 0;
                _sprite.setAnimationSequence("Guard", false, 0, 0, -1, true);
                // Next(1, 4) returns 1, 2 or 3.
                Random r = new Random();
                shootsThisTime = r.Next(1, 4);
            }

            if (!_sprite.GetAnimSequence().Equals("Guard"))
            {
                // Outside Guard the shield is parked at float.MinValue on every axis. The next
                // Update moves it back beside the body.
                _shield.Position = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            }
        }

        void Shoot()
        {
            // The muzzle is 1.15 below the body and 8 units to one side. The direction is plus or
            // minus CameraRight, with the sign picked by axis and mirror.
            Vector3 Pos = _sprite.Body.Position;
            Pos.Y += -1.15f;

            if (CurrentIgnoredAxisISZ())
                Pos.X = _sprite.MirrorHz ? Pos.X + 8 : Pos.X - 8;
            else
                Pos.Z = _sprite.MirrorHz ? Pos.Z - 8 : Pos.Z + 8;
       
            if (CurrentIgnoredAxisISZ())
            {
                if (_sprite.MirrorHz)
                {
                    _weapon.Shoot(Pos,MM25DGame.Instance.Camera.Right(this));
                }
                else
                {
                    _weapon.Shoot(Pos, -MM25DGame.Instance.Camera.Right(this));
                }
            }
            else
            {
                if (_sprite.MirrorHz)
                {
                    _weapon.Shoot(Pos, -MM25DGame.Instance.Camera.Right(this));
                }
                else
                {
                    _weapon.Shoot(Pos, MM25DGame.Instance.Camera.Right(this));
                }
            }
        }

        public override void Kill()
        {
            // Rolls a random power-up drop at the body's position, then calls base.Kill.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override void Remove()
        {
            // The shield is removed only if it is still in the space, so a repeated Remove does
            // not try to remove it twice.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_shield))
                MM25DGame.Instance.PhysicsSystem.Remove(_shield);
            base.Remove();
        }
    }
}
