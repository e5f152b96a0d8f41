/*
 * Enemy that, after staying on screen for one second, plays an activation animation and then
 * steadily darkens the scene's ambient light while scattering star particles around itself. Init
 * builds a box body, a sprite and a particle system that is registered as its own game component.
 * Update runs the activation countdown, the dimming timer and the particle spawning. Remove puts
 * back the ambient light captured at activation, while Kill sets it to full brightness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class Hologram : Robot
    {
        /// <summary>
        /// Milliseconds on screen before activation. timeElapsed counts down from this value and is
        /// parked at -10000 once activation starts, so activation happens only once.
        /// </summary>
        private int timeToActivate = 1000, timeElapsed = 1000;
        private BigStarParticleSystem sps;
        private Box _body;
        /// <summary>
        /// turnoffSoFar collects frame milliseconds and is reset to zero after each step rather
        /// than reduced. With 16 ms frames a step therefore comes every second frame, about 32 ms
        /// apart.
        /// </summary>
        private float turnoffSpeed = 20, turnoffSoFar;
        private Vector4 oldAmbientLight;
        private bool turnofflights =false;
        public Hologram()
            : base()
        {
            _className = "Hologram";
            _life = 4f;
            this.damageID = damageID.HOLOGRAM;
            this.damageVal = 2f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            sps = new BigStarParticleSystem(MM25DGame.Instance, MM25DGame.Instance.Content);
            MM25DGame.Instance.Components.Add(sps);
            _body = new Box(parameters.Position, 9.5f, 10f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            UniqueName = parameters.UniqueName;
            _body.Tag = new EntityTag() { Owner = this };
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 4;
            popjZ = new PointOnPlaneJoint(null, null, Vector3.Zero, Vector3.UnitZ, _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(MM25D.Orientation.DEPTH);
            }

            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.AlwaysVisible = true;
            _sprite.setAnimationSequence("Idle");


            MM25DGame.Instance.PhysicsSystem.Add(_body);

            MM25DGame.Instance.Components.Add(this);
        }

        void UpdateStars()
        {
            Random rand = new Random();

            // Each call adds two motionless particles at random spots up to 300 units off in X and
            // Y and up to 3 in Z. The bounds come from the body position truncated to int.
            sps.AddParticle(new Vector3(rand.Next((int)_sprite.Body.Position.X - 300, (int)_sprite.Body.Position.X + 300), rand.Next((int)_sprite.Body.Position.Y - 300, (int)_sprite.Body.Position.Y + 300), rand.Next((int)_sprite.Body.Position.Z - 3, (int)_sprite.Body.Position.Z + 3)), Vector3.Zero);
            sps.AddParticle(new Vector3(rand.Next((int)_sprite.Body.Position.X - 300, (int)_sprite.Body.Position.X + 300), rand.Next((int)_sprite.Body.Position.Y - 300, (int)_sprite.Body.Position.Y + 300), rand.Next((int)_sprite.Body.Position.Z - 3, (int)_sprite.Body.Position.Z + 3)), Vector3.Zero);
        }

        void turnoffLights()
        {
            // Each step takes 0.01 from every component. Only X is tested, and once it reaches
            // zero the whole vector is zeroed. Starting from 1 that takes 100 steps, about 3.2 s
            // at 32 ms per step.
            LightsManager.ambientLight -= new Vector4(0.01f);
            if (LightsManager.ambientLight.X <=0)
            {
                 LightsManager.ambientLight =Vector4.Zero;
            }
        }
         
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            bool isVisible = MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position) != ContainmentType.Disjoint;
            

            if (turnofflights)
            {
                turnoffSoFar += gameTime.ElapsedGameTime.Milliseconds;
                if (turnoffSoFar >= turnoffSpeed)
                {
                    turnoffLights();
                    turnoffSoFar = 0;
                }
            }

            // Any hologram not named "Static Hologram" has its velocity set to 10 units per second
            // along -X every frame.
            if (!UniqueName.Equals("Static Hologram"))
                _body.LinearVelocity = -Vector3.UnitX * 10;
            if (!Sprite.Onscreen)
            {
                if (sps!=null)
                    sps.Visible = false;
                // Leaving the screen before activation restarts the activation countdown, and everything below,
                // including damage and the death check, is skipped while off screen.
                if (timeElapsed > -10000)
                    timeElapsed = timeToActivate;
                return;
            }

           if (sps!=null)
                sps.Visible = true;

            if (timeElapsed > 0)
                timeElapsed -= gameTime.ElapsedGameTime.Milliseconds;
            else if (timeElapsed <= 0 && timeElapsed > -10000)
            {
                timeElapsed = -10000;
                _sprite.setAnimationSequence("Activate");
            }

            // Frame 3 of Activate starts the dimming and saves the current light. Switching
            // straight back to Idle keeps this block from running again.
            if (_sprite.GetAnimSequence().Equals("Activate") && _sprite.currentFrame == 3)
            {
                turnofflights = true;
                oldAmbientLight = LightsManager.ambientLight;
                _sprite.setAnimationSequence("Idle");
            }

            if (_life <= 0)
                Kill();

            if (sps != null && turnofflights)
            {
                sps.Update(gameTime);
                sps.SetCamera(MM25DGame.Instance.Camera.View, MM25DGame.Instance.Camera.Projection);
                UpdateStars();
            }


            MakeDamage();
        }

        public override void Kill()
        {
            LightsManager.ambientLight = Vector4.One;
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override void Remove()
        {

            base.Remove();
            // Only a hologram that began dimming puts the saved light back, and clearing the flag
            // keeps a later call from restoring it a second time.
            if (turnofflights)
            {
                turnofflights = false;
                LightsManager.ambientLight = oldAmbientLight;
            }
            // The particle system is a separate game component, so it is taken out of the
            // component list as well as disposed.
            if (sps != null)
            {
                MM25DGame.Instance.Components.Remove(sps);
                sps.Dispose();
                
            }

        }

    }
}
