/*
 * Shield-carrying enemy that holds its place on a plane and blocks with a separate invincible box
 * while idle. On a timed cycle it moves that box away, raises its shield and fires one projectile.
 * Init builds the two physics boxes, the sprite and the plane joint. Update then runs each frame:
 * it activates the robot once on screen, keeps the shield box in front of it, sets the sprite's
 * facing, and steps the idle, raise, shoot and lower cycle through _elapsed, shooting and _shot.
 * Only that cycle calls PreShoot and Shoot, and Remove takes the shield box out of the physics
 * space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using MM25DContentLibBase;

using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.DataStructures;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class Tatepakkan : Robot
    {
        /// <summary>
        /// Second box, placed in the InvincibleEnemies collision group and given the same tag as
        /// the body. Update keeps it in front of the body while idle, and PreShoot parks it far
        /// away during an attack.
        /// </summary>
        private Box _shield;
        /// <summary>
        /// True once the current attack has fired. It is also forced true while the sprite is off
        /// screen.
        /// </summary>
        bool _shot;
        private Box _body;
        /// <summary>
        /// True from PreShoot until the LowerShield step in Update clears it.
        /// </summary>
        private bool shooting;
        Vector3 _size = new Vector3(0.8f, 0.8f, 1f);

        /// <summary>
        /// Gives the first idle phase a 650 ms head start. The sprite leaving the screen resets
        /// this to 0.
        /// </summary>
        float _elapsed = 650;

        public Tatepakkan()
        {
            // Deactivate removes the robot once the closest player is farther away than this.
            distanceDeActivate = 400f;
            _className = "Tatepakkan";

            damageID = damageID.TATEPAKKAN;
            damageVal = 2;
        }

        public override void Activate(object sender)
        {
            // Active only while the sprite is on screen. Update calls this each frame until that
            // is true.
            _activated = this._sprite.Onscreen;
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _life = 5;
            UniqueName = parameters.UniqueName;
            // The body is 11 by 10 by 12, and the shield is a taller, thinner 5 by 13 by 5. Both
            // start at the spawn point, and Update moves the shield in front of the body.
            _body = new Box(parameters.Position, 11, 10, 12);
            _shield = new Box(parameters.Position, 5, 13, 5);
            _shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_shield);
            // Per-weapon damage entries: the quick boomerang is listed at 4, the others at 2.
            damageChart.Add(damageID.QUICKBOOMERANG, 4);
            damageChart.Add(damageID.PHARAOHSHOTS, 2);
            damageChart.Add(damageID.PHARAOHSHOTM, 2);
            damageChart.Add(damageID.PHARAOHSHOTL, 2);
            damageChart.Add(damageID.SHADOWBLADE, 2);


            _sprite = new SpriteObject(_body);
            // Update overwrites this offset with -40 on every frame.
            _sprite.CenterOffsetY = -52;
            _sprite.TextureResizeFactor = .3f;
            distanceActivate = 80;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.setAnimationSequence("Idle", false);
            MM25DGame.Instance.Components.Add(this);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            EntityTag t = new EntityTag();
            t.Owner = this;

            // Both boxes share one tag whose Owner is this robot, so a contact with either box
            // leads back to the same enemy.
            _body.Tag = t;
            _shield.Tag = t;

            // A zero inverse inertia tensor keeps collisions from spinning the body.
            _body.LocalInertiaTensorInverse = new Matrix3X3() { };

            // Holds the body on the plane through its spawn position with normal Z, so it cannot
            // drift in Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            this.setInvertMovement(parameters.inverted);
        }

        public override void Update(GameTime gameTime)
        {
            // Kill is triggered here, but the rest of Update still runs this frame.
            if (_life <= 0)
            {
                Kill();
            }

            // Shield target is 10 units from the body centre along the active horizontal axis.
            // When the ignored axis is Z, MirrorHz puts it on the +X side; otherwise MirrorHz puts
            // it on the -Z side. Example: a body at X 100 with MirrorHz true gives shield X 110.
            Vector3 shieldPos = _body.Position;
            float mod = 10;
            if (CurrentIgnoredAxisISZ())
            {
                shieldPos.X = _sprite.MirrorHz == true ? shieldPos.X + mod : shieldPos.X - mod;
            }
            else
            {
                shieldPos.Z = _sprite.MirrorHz == true ? shieldPos.Z - mod : shieldPos.Z + mod;
            }
            _sprite.CenterOffsetY = -40;

            // Activate runs until the sprite is on screen. After that, Deactivate runs every frame
            // and may remove the robot.
            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);

            base.Update(gameTime);


            if (!_activated)
                return;

            // While off screen the cycle is held at zero with _shot true, so no attack starts or
            // fires until the robot is visible again.
            if (!Sprite.Onscreen)
            {
                _elapsed = 0;
                _shot = true;
            }

            // Facing depends only on the axis and the inverted flag, never on where the player is.
            // When the ignored axis is Z, MirrorHz equals InvertMovement; otherwise it is the
            // inverse.
            if (!CurrentIgnoredAxisISZ())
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
                if (!InvertMovement())
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }
            }


            // The shield box follows the body only while Idle plays. During RaiseShield, Shoot and
            // LowerShield it stays where PreShoot parked it.
            if (_sprite.GetAnimSequence().Equals("Idle"))
            {
                _sprite.setAnimationSequence("Idle", false);
                _shield.Position = shieldPos;
            }

            MakeDamage();

            // Scaled by Globals.speedPlayer, so the thresholds below are in scaled milliseconds.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            // After 2000 idle ms, PreShoot raises the shield and resets the clock. At 500 ms Shoot
            // fires once, and at 900 ms the shield is lowered and the idle count restarts. With
            // speedPlayer 1, a full cycle is 2900 ms.
            if (_elapsed > 2000 && !shooting)
            {
                _elapsed = 0;
                PreShoot();
            }

            if (_elapsed > 500 && shooting && !_shot)
            {
                Shoot();
            }

            if (_elapsed > 900 && shooting && _shot)
            {
                _sprite.setAnimationSequence("LowerShield", false);
                _sprite.setNextAnimationSequence("Idle");
                shooting = false;
                _elapsed = 0;
            }
        }

        private void Shoot()
        {
            // The muzzle is 2.2 above the body centre, offset along the active axis by 0.3 or 8.5
            // depending on MirrorHz.
            Vector3 projSpawn = _sprite.Body.Position;
            projSpawn.Y += 2.2f;
            if (CurrentIgnoredAxisISZ())
            {
                projSpawn.X = _sprite.MirrorHz == true ? projSpawn.X + 0.3f : projSpawn.X - 8.5f;
            }
            else
            {
                projSpawn.Z = _sprite.MirrorHz == true ? projSpawn.Z - 8.5f : projSpawn.Z - 0.3f;
            }

            PetitSnakeyProjectile proj = new PetitSnakeyProjectile(projSpawn, 0, GetOrientation() == Orientation.DEPTH, this, 70);
            if (GetOrientation() == Orientation.PLANE)
            {
                // The target point is one camera-right vector from the spawn point: negated in
                // PLANE orientation, positive otherwise.
                proj.Shoot(projSpawn, projSpawn + (_sprite.MirrorHz == true ? -MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this)));
            }
            else
            {
                proj.Shoot(projSpawn, projSpawn + (_sprite.MirrorHz == true ? MM25DGame.Instance.Camera.Right(this) : MM25DGame.Instance.Camera.Right(this)));
            }
            // Marks the attack as fired, so the Shoot branch in Update does not run again before
            // the shield is lowered.
            _shot = true;
            AudioPlayer.PlaySfx("sniperarmor_shoot");
        }

        private void PreShoot()
        {
            _shot = false;
            // Parks the shield at the float minimum on every axis until Update puts it back once
            // Idle plays again.
            _shield.Position = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            _sprite.setAnimationSequence("RaiseShield", false);
            _sprite.setNextAnimationSequence("Shoot");
            shooting = true;
        }


        public override void Kill()
        {
            // The drop is rolled at the body position before base.Kill runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override void Remove()
        {
            // The shield is removed only if it is still in the physics space.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_shield))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_shield);
            }

            base.Remove();
        }
    }
}
