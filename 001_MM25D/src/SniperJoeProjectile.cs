/*
 * Projectile that SniperJoeBuster fires. It keeps the direction passed to Shoot and reapplies it
 * at 75 times Globals.speedPlayer on every active frame. It pauses along with physics, and removes
 * itself once its 1.5 scaled seconds are up and it is off-screen, or at once when flagged to
 * terminate.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;

namespace MM25D
{
    public class SniperJoeProjectile : Projectile
    {
        private bool player;
        private Vector3 startpos;
        private Vector3 endpos = Vector3.Zero;
        private Vector3 InitialDir;

        public SniperJoeProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2.0f), damageID.NEWSHOTMAN,ZAxis,owner)
        {
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            this.Damage = 2;
            CenterOffsetY = -6;
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.setAnimationSequence("buster", false, 0,0 );
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
  
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            AudioPlayer.PlaySfx("sniperarmor_shoot");
            _flyDirection = Direction;
            InitialDir = Direction;
            // The first velocity is not scaled by Globals.speedPlayer; Update scales it from the
            // next active frame. Direction is not normalized, so its length sets the speed.
            _body.LinearVelocity = (Direction) * 75;
        }

        public override void Update(GameTime gameTime)
        {
            // Returning early freezes both movement and lifetime while physics is paused.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            if (isActive)
            {
                _body.LinearVelocity = (InitialDir) * 75 * Globals.speedPlayer;
            }
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // && binds tighter than ||, so _terminate removes the projectile whether or not it is
            // on screen.
            if (_lifeTime >= _maxLifeTime && !Onscreen || _terminate)
                Remove();
            base.Update(gameTime);
        }
    }
}
