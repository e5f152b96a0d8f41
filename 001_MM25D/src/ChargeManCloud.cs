/*
 * Builds one cloud object and removes it later. Init makes a 6×6×6 box with narrow-phase updates
 * off and tags it with this object as owner. It then attaches a sprite playing a randomly chosen
 * cloud sequence, sets a fixed-speed velocity, and registers the object with the game components
 * and the physics system. Update counts frame time and removes the cloud once it is both old
 * enough and outside the camera view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class ChargeManCloud : Robot
    {        
         
        Box _body;
        float elapsedtime;
        private float MOVINGSPEED = 120f;
        /// <summary>
        /// Milliseconds the cloud must exist before it may be removed; removal also requires it to
        /// be outside the camera frustum.
        /// </summary>
        private float lifetime = 3000;

        public ChargeManCloud()
            : base()
        {
            _className = "ChargeManClouds";
            _life = 1f;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 6f, 6f, 6f);
            _body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            this.UniqueName = parameters.UniqueName;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 0f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            // Next(1, 4) yields 1, 2 or 3, selecting Cloud1, Cloud2 or Cloud3;
            // ChargeManCloudSpawner reads this sequence name back to choose the cloud's height.
            int rnd = new Random().Next(1, 4);
            this._sprite.setAnimationSequence("Cloud" + rnd.ToString(), false, 0, 0f, -1, true);
            Vector3 movingVector = new Vector3(new Random().Next(1, 100) * -1, 0f, 0f) * Globals.speedPlayer;
            // Normalizing discards the random magnitude, so only the sign of Globals.speedPlayer
            // sets the direction: for a positive speed, (-37·speed, 0, 0) becomes (-1, 0, 0), and
            // scaling gives (-120, 0, 0).
            movingVector.Normalize();
            movingVector *= MOVINGSPEED;
            // In depth-bounded mode the object is switched to the depth axis before its velocity
            // is assigned; otherwise Z is cleared to keep the motion in the X-Y plane.
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
                movingVector.X = 0;
                _body.LinearVelocity = movingVector;
            }
            else
            {
                movingVector.Z = 0;
                _body.LinearVelocity = movingVector;
            }
            MM25DGame.Instance.Components.Add(this);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _sprite.Size = 50f;
        }

        public override void Update(GameTime gameTime)
        {
            elapsedtime += gameTime.ElapsedGameTime.Milliseconds;

            base.Update(gameTime);

            ContainmentType contains = MM25DGame.Instance.Camera.BoundingFrustum.Contains(this._sprite.Body.Position);
            
            // Both tests must pass: a cloud still on screen after 3000 ms stays until it leaves
            // the frustum, and one that starts off screen still lives its first 3000 ms.
            if (elapsedtime >= lifetime && contains == ContainmentType.Disjoint)
            {
                this.Remove();
            }
   
        }     

    }
}
