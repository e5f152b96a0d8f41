/*
 * Runs a shielded shooter built from two physics boxes. One is a dynamic body, the other a
 * separate shield that Update places 5 units in front each frame and parks far away whenever Guard
 * is not showing. A single scaled-seconds timer drives the loop: about 1.9 s of guarding, then
 * three SniperJoeBuster shots half a second apart, then Guard again. The body stays in the
 * invincible group for its first 500 ms. Kill drops a random power-up, and Remove also takes the
 * shield out of the physics space.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Graphics;
using System;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class SniperJoe : Robot
    {
        /// <summary>
        /// Scaled seconds shared by the wait before a volley and the spacing between shots. It
        /// resets at each phase change.
        /// </summary>
        private float _elapsed;
        private float _shotsFired;

        private Box _shield;

        private Box _body;

        /// <summary>
        /// Set when a volley starts and cleared once _elapsed passes 1 s. Shots reset _elapsed
        /// every half second, so the flag stays set through the volley and clears 1 s into the next
        /// Guard phase.
        /// </summary>
        private bool preshot;

        private Vector3 _size = new Vector3(0.8f, 0.8f, 1);

        private float _elapsedStart;

        public SniperJoe()
            : base()
        {
            _className = "SniperJoe";
            this.damageID = damageID.SNIPERJOE;
            this.damageVal = 4.0f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            this._life = 10.0f;
            var parameter = parameters as SpawnableParameters_Enemies;
            UniqueName = parameters.UniqueName;

            _body = new Box(parameters.Position, 12.0f, 12.0f, 12.0f, 20.0f);
            // Built without a mass, so unlike the body the shield is not dynamic and moves only
            // when its position is set.
            _shield = new Box(parameters.Position, 6.0f, 12.0f, 6.0f);
            _shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_shield);

            damageChart.Add(damageID.QUICKBOOMERANG, 4.0f);
            damageChart.Add(damageID.PHARAOHSHOTS, 4.0f);
            damageChart.Add(damageID.PHARAOHSHOTM, 4.0f);
            damageChart.Add(damageID.PHARAOHSHOTL, 4.0f);
            damageChart.Add(damageID.SHADOWBLADE, 3.0f);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -43;
            _sprite.TextureResizeFactor = 0.3f;

            distanceActivate = 150.0f;
            distanceDeActivate = 500.0f;
            // In enemy parameters, a deActivateDistance other than -1 overrides both the default
            // and this name-based value.
            if (UniqueName.Equals("SniperJoe2"))
                distanceDeActivate = 200;
            _sprite.Size = 5.0f;
            if (parameter != null)
                if (parameter.deActivateDistance != -1)
                    distanceDeActivate = parameter.deActivateDistance;

            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Guard", false, 0, 0);

            MM25DGame.Instance.Components.Add(this);
            // Both boxes start in the invincible group. After 500 ms Update moves only the body to
            // NCEnemies.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _shield.Tag = tag;
            _weapon = new SniperJoeBuster();

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            // Movement is inverted whenever the enemy is in the depth view, even without the
            // inverted flag.
            setInvertMovement(parameters.inverted || parameters.XAxisBounded);
            if (InvertMovement())
                _sprite.MirrorHz = false;
            else
                _sprite.MirrorHz = true;
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }

        public override float TakeDamage(damageID did, float damage)
        {
            return base.TakeDamage(did, damage);
        }

        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
                Kill();
            if (!_activated)
                Activate(null);
            if (_activated)
                Deactivate(null);
            if (_elapsedStart > 500)
            {
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            }    
            else
            {
                _elapsedStart += gameTime.ElapsedGameTime.Milliseconds;
            }
            // The shield sits 5 units to the facing side: +X when mirrored with Z ignored, and -Z
            // when mirrored in the depth view. Shoot uses the same sides with 8 units.
            Vector3 shieldpos = _body.Position;
            float shieldmultiplier = 5;
            if (CurrentIgnoredAxisISZ())
                shieldpos.X = _sprite.MirrorHz ? shieldpos.X + shieldmultiplier : shieldpos.X - shieldmultiplier;
            else
                shieldpos.Z = _sprite.MirrorHz ? shieldpos.Z - shieldmultiplier : shieldpos.Z + shieldmultiplier;
            _shield.Position = shieldpos;

            // Updating the buster first stores its parent, which the buster's Shoot reads.
            _weapon.UpdateByOwner(this, gameTime);
            base.Update(gameTime);
            if (CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = _sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
            else
                _sprite.MirrorHz = _sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? true : false;

            if (!_activated)
                return;

            MakeDamage();

            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // For example, after 1.9 s in Guard the Shoot animation starts and _elapsed resets.
            // Shots then fire at 0.5, 1.0 and 1.5 s, and the third one returns to Guard and clears
            // the count.
            if (_elapsed > 1.9f && _shotsFired < 3 && !preshot)
            {
                _sprite.setAnimationSequence("Shoot", false, 0, 0);
                preshot = true;
                _elapsed = 0;
            }
            if (_elapsed > 1.0f && preshot)
            {
                preshot = false;
            }

            if (_elapsed > .5f && _shotsFired < 3 && _sprite.GetAnimSequence().Equals("Shoot"))
            {
                _shotsFired++;
                Shoot();
                _elapsed = 0;
                if (_shotsFired >= 3)
                {
                    _sprite.setAnimationSequence("Guard", false, 0, 0);
                    _shotsFired = 0;
                }
            }

            // The shield was placed above. Outside Guard it is moved to float.MinValue
            // coordinates, away from any contact.
            if (!_sprite.GetAnimSequence().Equals("Guard"))
                _shield.Position = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        }

        private void Shoot()
        {
            Vector3 posToSpawn = this._sprite.Body.Position;
            posToSpawn.Y += .45f;

            if (CurrentIgnoredAxisISZ())
                posToSpawn.X = _sprite.MirrorHz ? posToSpawn.X + 8 : posToSpawn.X - 8;
            else
                posToSpawn.Z = _sprite.MirrorHz ? posToSpawn.Z - 8 : posToSpawn.Z + 8;

            if (!Sprite.Visible)
                return;

            // The direction is the camera's right vector or its negation, chosen so the shot
            // leaves on the same side as its spawn offset.
            if (CurrentIgnoredAxisISZ())
                if (_sprite.MirrorHz) _weapon.Shoot(posToSpawn, MM25DGame.Instance.Camera.Right(this));
                else _weapon.Shoot(posToSpawn, -MM25DGame.Instance.Camera.Right(this));
            else
                if (_sprite.MirrorHz) _weapon.Shoot(posToSpawn, -MM25DGame.Instance.Camera.Right(this));
                else _weapon.Shoot(posToSpawn, MM25DGame.Instance.Camera.Right(this));
        }

        public override void Kill()
        {

            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);

            base.Kill();
        }

        public override void Remove()
        {
            // The shield is a separate entity, so it is removed here, when still in the physics
            // space, before the base removal.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_shield))
                MM25DGame.Instance.PhysicsSystem.Remove(_shield);
            base.Remove();
        }
    }
}
