/*
 * Arcing enemy shot. It is thrown upward with a fixed sideways speed toward the target's side,
 * falls under physics gravity plus an extra per-frame pull, and removes itself when its lifetime
 * runs out.
 */
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;

namespace MM25D
{
    public class NewShotmanSProjectile : Projectile
    {
        private Vector3 startpos, endpos = Vector3.Zero;
        private float Xdistance, Zdistance;
        private Robot r;
        private Vector3 origin;
        public NewShotmanSProjectile(Vector3 position, Robot r)
            : base(new Sphere(position, 2), damageID.NEWSHOTMAN, r.Sprite.RotateZ, r)
        {
            this.Damage = 2;
            this.r = r;
           
            _body.IsAffectedByGravity = true;

            _maxLifeTime = 15;
            startpos = position;

            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("buster");
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        /// <summary>
        /// Only the sign of the offset to the target is used, so the throw is 300 up and 60
        /// sideways whatever the distance. The sideways axis is X when the owner ignores Z and Z
        /// otherwise; a zero offset goes to the negative side.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            origin = Position;
            Xdistance = target.X-Position.X;
            Zdistance = target.Z - Position.Z;

            if (r.CurrentIgnoredAxisISZ())
            _body.LinearVelocity = new Vector3(0,300,0)+new Vector3((Xdistance>0?60:-60),0,0);
            else
            _body.LinearVelocity = new Vector3(0,300,0)+new Vector3(0,0,(Zdistance>0?60:-60));


        }

        public override void Update(GameTime gameTime)
        {
            
            
            // Lifetime advances by game seconds times Globals.speedPlayer, up to the limit of 15.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_lifeTime >= _maxLifeTime || _terminate)
                Remove();
            // The extra -20 is applied per frame and is not scaled by time, so on its own it
            // cancels the 300 upward speed after 15 frames.
            _body.LinearVelocity += new Vector3(0, -20, 0);
            base.Update(gameTime);
        }
    }
}
