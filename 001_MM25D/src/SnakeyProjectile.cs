/*
 * A projectile with a fire explosion animation that moves straight along its initial direction at
 * 50 units per second. It is removed once its scaled lifetime reaches 10.5 seconds or _terminate
 * is set. While the game's physics updates are off, Update returns at once, so neither motion nor
 * lifetime advances.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class SnakeyProjectile : Projectile
    {
        private Vector3 startpos;
        private Vector3 InitialDir;
        Vector3 endpos = Vector3.Zero;
        public SnakeyProjectile(Vector3 position, bool ZAxis)
            : base(
                new BEPUphysics.Entities.Prefabs.Sphere(position, 4), damageID.FIRESNAKEY, ZAxis, null
                )
        {
            EntityTag et = new EntityTag();
            et.Owner = this;
            this.Body.Tag = et;
            _maxLifeTime = 10.5f;
            startpos = position;
            TextureResizeFactor = 0.35f;
            CenterOffsetY = -50;
            AnimationSet = Globals.AnimationSets["FireExplosion01"];
            setAnimationSequence("Default", false, 0, 0, -1, true);
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            this._flyDirection = Direction;
            this.InitialDir = Direction;
            // Shoot sets the velocity to the raw direction only. The first Update that runs
            // replaces it with the direction times 50.
            this._body.LinearVelocity = Direction;
        }
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            // Lifetime is scaled by Globals.speedPlayer, so at a factor of 0.5 the projectile
            // lasts 21 real seconds.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // Velocity is reapplied every frame, so collisions cannot slow or deflect the
            // projectile for longer than one frame.
            this._body.LinearVelocity = InitialDir * 50;
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
