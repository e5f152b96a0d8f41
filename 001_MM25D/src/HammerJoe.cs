/*
 * Drives a ground enemy that faces the nearest player and cycles between a closed-visor guard and
 * a hammer throw. It starts in the InvincibleEnemies collision group. PreShoot opens the visor and
 * moves it to NCEnemies; the animation reset in Update puts it back in InvincibleEnemies. A
 * seconds timer paces the cycle: 1.5 s with the visor closed, then 0.5 s open before Shoot throws
 * a hammer. Activation follows whether the sprite is on screen, and the enemy removes itself when
 * it is beyond distanceDeActivate from every player.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class HammerJoe : Robot
    {
        /// <summary>
        /// Seconds since the last phase change, scaled by Globals.speedPlayer and reset to 0 while
        /// off screen.
        /// </summary>
        float _elapsed;

        Box _body;
        /// <summary>
        /// True during the closed-visor wait; false between PreShoot and Shoot.
        /// </summary>
        bool eyesclosed = true;
        Vector3 _size = new Vector3(0.8f, 0.8f, 1);


        public HammerJoe()
        {
            _className = "HammerJoe";
            this.damageID = damageID.HAMMERJOE;
            this.damageVal = 4;
        }

        /// <summary>
        /// Activation depends only on the sprite being on screen, and it re-evaluates every frame
        /// that the enemy is inactive.
        /// </summary>
        public override void Activate(Object sender)
        {

            _activated = _sprite.Onscreen;

        }

        /// <summary>
        /// Removes the enemy rather than pausing it once the closest player is farther away than
        /// distanceDeActivate.
        /// </summary>
        public override void Deactivate(Object sender)
        {
            if (this.DistanceToClosestPlayer() > distanceDeActivate)
                this.Remove();
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _life = 8;
            UniqueName = parameters.UniqueName;
            // The fifth argument is a mass, so unlike the kinematic flyer this box is dynamic and
            // subject to gravity and collisions.
            _body = new Box(parameters.Position, 13, 20, 12,20);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.damageChart.Add(damageID.MEGABUSTER, 1);
            this.damageChart.Add(damageID.TIMEBUSTER, 1);
            this.damageChart.Add(damageID.STARCRASH, 1);
            this.damageChart.Add(damageID.QUICKBOOMERANG, 1);
            this.damageChart.Add(damageID.SEARCHSNAKE, 1.5f);
            this.damageChart.Add(damageID.TORNADOSHOT, 1);
            this.damageChart.Add(damageID.SHADOWBLADE, 2);
            this.damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            this.damageChart.Add(damageID.PHARAOHSHOTM, 2);
            this.damageChart.Add(damageID.PHARAOHSHOTL, 2.5f);
            this.damageChart.Add(damageID.LASERTRIDENT, 1);


            _sprite = new SpriteObject(_body);
            _sprite.Size = 30;
            _sprite.CenterOffsetY = -92;
           _sprite.TextureResizeFactor = 0.30f;
           distanceActivate = 80;

           _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("ClosedVisorSwing", false, 0, 0f, -1, true);
            MM25DGame.Instance.Components.Add(this);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            // A deActivateDistance of -1 keeps the inherited distanceDeActivate value.
            if (parameters is SpawnableParameters_Enemies && (parameters as SpawnableParameters_Enemies).deActivateDistance != -1)
                distanceDeActivate = (parameters as SpawnableParameters_Enemies).deActivateDistance;
        }


        /// <summary>
        /// Kill, activation and deactivation checks run before base.Update; when the enemy is
        /// inactive, the rest of the frame is skipped after base.Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
                this.Kill();

            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);
            base.Update(gameTime);

            if (!_activated)
                return;

            // Going off screen restarts the cycle from the closed-visor phase with a zeroed timer.
            if (!Sprite.Onscreen)
            {
                _elapsed = 0; eyesclosed = true;
            }



            // Compares the coordinate along the visible axis. The sprite is unmirrored when the
            // closest player has the smaller X (or Z), and mirrored otherwise.
            if (CurrentIgnoredAxisISZ())
            {
                if (_sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0)
                    _sprite.MirrorHz = false;
                else
                    _sprite.MirrorHz = true;
            }
            else
            {
                if (_sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0)
                    _sprite.MirrorHz = false;
                else
                    _sprite.MirrorHz = true;
            }


            // In depth orientation, the facing from the Z comparison is flipped to match that
            // view.
            if (!CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = !_sprite.MirrorHz;

            // When the sprite reports an empty sequence name, as after the non-looping
            // HammerThrow, the closed guard loop and the InvincibleEnemies group are restored.
            if (this._sprite.GetAnimSequence().Equals(""))
            {
                this._sprite.setAnimationSequence("ClosedVisorSwing", false, 0, 0f, -1, true);
                this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            }
            this.MakeDamage();
            // Example: at 60 frames per second and speed 1, each frame adds about 0.0167 s, so
            // PreShoot comes after about 90 frames and Shoot about 30 frames later.
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer;
            // PreShoot zeroes the timer, so the Shoot check below cannot also pass in the same
            // frame.
            if (_elapsed > 1.5f&&eyesclosed)
            {
                _elapsed = 0;
                this.PreShoot();
            }

            if (_elapsed > .5f&&!eyesclosed)
            {
                this.Shoot();
                _elapsed = 0;
            }
        }
        /// <summary>
        /// Spawn point example: with the body at X=100 and no mirroring in horizontal view, the
        /// hammer appears at X=107.6 and 3.4 units above the body.
        /// </summary>
        void Shoot()
        {
            Vector3 bodypos = _sprite.Body.Position;
            bodypos.Y += 3.4f;
            if (CurrentIgnoredAxisISZ())
            {
                bodypos.X = _sprite.MirrorHz ? bodypos.X - 7.6f : bodypos.X + 7.6f;
            }
            else          
                bodypos.Z = _sprite.MirrorHz ? bodypos.Z - 7.6f : bodypos.Z + 7.6f;
            
            // The hammer moves along Right(this) when mirrored and along -Right(this) otherwise.
            new HammerJoeProjectile(bodypos, _sprite.MirrorHz, Sprite.RotateZ, this).Shoot(bodypos,_sprite.MirrorHz? MM25DGame.Instance.Camera.Right(this):-MM25DGame.Instance.Camera.Right(this)
                );
            _sprite.setAnimationSequence("HammerThrow", false, 0, 0f, -1, false);
            eyesclosed = true;
        }

        /// <summary>
        /// Opening the visor also moves the body from InvincibleEnemies to NCEnemies until the
        /// animation reset in Update restores it.
        /// </summary>
        void PreShoot()
        {
            eyesclosed = false;
            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _sprite.setAnimationSequence("OpenVisor", false, 0, 0f, -1, true);
            _sprite.setNextAnimationSequence("OpenVisorSwing");
        }

        /// <summary>
        /// The drop is placed at the box's position before the base Kill runs.
        /// </summary>
        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, this._sprite.RotateZ);
            base.Kill();

            
        }
    }
}
