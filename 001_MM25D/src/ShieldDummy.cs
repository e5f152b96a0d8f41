/*
 * Spawns a flying, gravity-free box enemy that patrols back and forth 18 units either side of its
 * spawn X, playing a Turn animation at each end. Update steers the body from its position and the
 * current animation, deals contact damage through MakeDamage and kills the enemy once its life,
 * starting at 4, is used up.
 */
using System;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;

namespace MM25D
{
    public class ShieldDummy : Robot
    {
        private float[] distance = new float[2];

        Box _body;
        
        bool goleft = true;

        public ShieldDummy()
            : base()
        {
            _className = "ShieldAttacker";
            _life = 4f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // A 5 by 20 by 5 box with mass 10, so BEPU treats it as a dynamic body; gravity is
            // switched off below, and the tag names this robot as the body's owner.
            _body = new Box(parameters.Position, 5f, 20f, 5f, 10f);
            UniqueName = parameters.UniqueName;            
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            _sprite = new SpriteObject(_body);
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.CenterOffsetY = -32;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Fly");
            _body.IsAffectedByGravity = false;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            MM25DGame.Instance.Components.Add(this);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            // Patrol limits are fixed at spawn: a spawn at X 100 gives 82 and 118.
            distance[0] = _body.Position.X - 18;
            distance[1] = _body.Position.X + 18;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Reaching a limit in the current direction plays Turn, queues Fly and reverses
            // goleft. Movement at 77 units per second happens only while Fly plays; any other
            // case, such as Turn playing, zeroes the velocity.
            if (_body.Position.X <= distance[0] && goleft)
            {
                _sprite.setAnimationSequence("Turn");
                _sprite.setNextAnimationSequence("Fly");
                goleft = false;
            }
            else if (_body.Position.X >= distance[1] && !goleft)
            {
                _sprite.setAnimationSequence("Turn");
                _sprite.setNextAnimationSequence("Fly");
                goleft = true;
            }
            else if (_body.Position.X > distance[0] && goleft
                && Sprite.GetAnimSequence().Equals("Fly"))
            {
                Sprite.MirrorHz = false;
                _body.LinearVelocity = new Vector3(-77, 0, 0);
            }
            else if (_body.Position.X < distance[1] && !goleft
                && Sprite.GetAnimSequence().Equals("Fly"))
            {
                Sprite.MirrorHz = true;
                _body.LinearVelocity = new Vector3(77, 0, 0);
            }
            else
            {
                _body.LinearVelocity = Vector3.Zero;
            }
            MakeDamage();

            if (_life <= 0)
            {
                Kill();
            }
        }
        public override void Kill()
        {
            base.Kill();
        }
    }
}
