/*
 * Spawns a short-lived box with an always-visible sprite that fires one ShadowManBuster shot
 * toward the first player and later removes itself. Init builds the body, tag and sprite and
 * registers the component. Update advances the timer only while the body position is inside the
 * camera frustum.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionRuleManagement;
using MM25DContentLibBase;
namespace MM25D
{
    public class ShadowManEyes : Robot
    {
        bool _shotOnce = false;
        Box _body;
        float _timeElapsed = 0;
        ShadowManBuster _buster;
        /// <summary>
        /// Milliseconds of on-screen time before removal; the single shot fires once the timer
        /// passes 1000.
        /// </summary>
        float _lifetime = 3000;

        public ShadowManEyes()
        {
            _className = "ShadowManEyes";
            _life = 1;
            _buster = new ShadowManBuster();
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 9.5f, 10f, 10f);
            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 4f;
            _sprite.TextureResizeFactor = 0.1f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.AlwaysVisible = true;
            _sprite.setAnimationSequence("Idle");

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Off-screen frames return before the timer moves, so the countdown pauses instead of
            // running out unseen.
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position) == ContainmentType.Disjoint)
                return;
            Vector3 direction = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position - _body.Position;
            direction.Normalize();

            _buster.UpdateByOwner(this, gameTime);

            _timeElapsed += gameTime.ElapsedGameTime.Milliseconds;

            // _shotOnce limits the shot to one per instance, aimed along the normalized vector to
            // the first player.
            if (_timeElapsed > 1000 && !_shotOnce)
            {
                _buster.Shoot(_body.Position, direction);
                _shotOnce = true;
            }

            if (_timeElapsed > _lifetime)
                Remove();
        }

        public override void Kill()
        {
            // Kill also rolls a random power-up drop at the body position.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
