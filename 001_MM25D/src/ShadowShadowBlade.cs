/*
 * A blade projectile that is driven only once its current animation sequence has exactly two
 * frames, moving along the direction stored by Shoot at a fixed speed. It is removed when it goes
 * offscreen or, once inactive, when its lifetime reaches 1.5 seconds scaled by the global player
 * speed. Shoot only records the direction and never touches velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class ShadowShadowBlade : Projectile
    {
        private Vector3 startpos;
        private Vector3 InitialDir;
        Vector3 endpos = Vector3.Zero;
        public ShadowShadowBlade(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(
                new BEPUphysics.Entities.Prefabs.Sphere(position, 5), damageID.SHADOWBLADE, ZAxis, owner
                )
        {
            this.Damage = 4;      
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _maxLifeTime = 1.5f;
            _dist = 40;
            startpos = position;
            _player = player;

            TextureResizeFactor = 0.23f;

            AnimationSet = Globals.AnimationSets["ShadowShadow Blade"];
            // The intro plays once and then hands over to "Star". Until the current sequence has
            // two frames, Update leaves the body's velocity alone.
            setAnimationSequence("Intro", false, 0, 0, -1, true );
            setNextAnimationSequence("Star");
            speed = 170f;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            this._flyDirection = Direction;
            this.InitialDir = Direction;
        }
        public override void Update(GameTime gameTime)
        {
            if (this.getAnimationSequence() != null)
            {
                if (this.getAnimationSequence().NumFrames == 2)
                {
                    if (isActive)
                    {
                        // Velocity is rewritten every frame while active, so the speed stays at
                        // 170 times the direction's length. For example, the buster's (1, 0.8, 0)
                        // direction has length about 1.28, giving roughly 218 units per second.
                        this._body.LinearVelocity = this._flyDirection * speed;
                    }
               }
            }
            if (!this.Onscreen)
            {
                Remove();
            }
            if (!isActive)
            {
                // Lifetime only accumulates while inactive and is scaled by Globals.speedPlayer,
                // so at a factor of 1 removal comes 1.5 seconds after deactivation.
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

                if (_lifeTime >= _maxLifeTime)
                {
                    Remove();
                }
            }
            base.Update(gameTime);
        }
    }
}
