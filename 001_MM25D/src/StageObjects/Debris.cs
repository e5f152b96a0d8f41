/*
 * Falling debris piece. Init builds a 6-unit physics box, attaches a sprite with one of two random
 * looks, holds the box to a plane through its spawn point, sets a fixed downward velocity, then
 * adds the body and the component to the game. Each Update reapplies that velocity scaled by the
 * current game speed and disposes the piece once its speed-scaled age reaches the lifetime.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D.StageObjects
{
    public class Debris : Robot
    {
        private Box _body;

        private float elapsedtime;

        private Vector3 LinearVelocity;

        /// <summary>
        /// Fall speed in units per second: the direction is normalized and multiplied by this, so
        /// with a positive speedPlayer Init stores (0, -120, 0).
        /// </summary>
        float FALLINGSPEED = 120;
        /// <summary>
        /// Lifetime in game-speed-scaled milliseconds: at speedPlayer 1 the piece is disposed after
        /// 3 seconds, and at 0.5 after 6.
        /// </summary>
        float lifetime = 3*1000; 
        public Debris()
            : base()
        {
            _className = "Debris";
            // One hit point, so any damage that brings _life to 0 makes Update call Kill.
            _life = 1;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            Random r = new Random();

            _body = new Box(parameters.Position, 6f, 6, 6);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            EntityTag bodyTag = new EntityTag();
            bodyTag.Owner = this;
            _body.Tag = bodyTag;

            UniqueName = parameters.UniqueName;

            _sprite = new SpriteObject(_body);

            _sprite.CenterOffsetY = 0;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // r.Next(0, 2) returns 0 or 1, so each sprite variant is picked about half the time.
            if (r.Next(0, 2) == 1)
            {
                _sprite.setAnimationSequence(
                    "SpriteB",
                    false,
                    0,
                    0,
                    -1,true);
            }
            else
            {
                _sprite.setAnimationSequence(
                    "SpriteA",
                    false,
                    0,
                    0,
                    -1, true);
            }


            // A joint with no second entity and normal +Z holds the body on the plane through its
            // spawn point, so it keeps its spawn Z while it falls.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            LinearVelocity = new Vector3(0, -0.8f, 0) * Globals.speedPlayer;
            LinearVelocity.Normalize();
            LinearVelocity *= FALLINGSPEED;

            // Axis-bounded debris switches to the depth orientation and has X cleared; otherwise Z
            // is cleared. The vector only has Y set, so both branches fall straight down.
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
                LinearVelocity.X = 0;
                _body.LinearVelocity = LinearVelocity;
            }
            else
            {
                LinearVelocity.Z = 0;
                _body.LinearVelocity = LinearVelocity;
            }


            
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            this.elapsedtime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (this.elapsedtime >= lifetime)
            {
                base.Dispose();
            }
            base.Update(gameTime);

            // Reapplied every frame so a change of speedPlayer changes the fall speed at once.
            _body.LinearVelocity = LinearVelocity * Globals.speedPlayer;

            MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position);

            if (_life <= 0)
            {
                Kill();
            }

        }

        public override void Kill()
        {
            base.Kill();
        }

        private void Explode()
        {
            if (Sprite.Onscreen)
            {
                AudioPlayer.PlaySfx("explosion_asteroid");

                new ExplosionEffect(
                    _body.Position,
                    ExplosionEffect.ExplosionType.ExplosionAsteroid
                    ,
                    this.GetOrientation(),0);
            }

            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._sprite.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
