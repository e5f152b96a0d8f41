/*
 * Drives an enemy shot: a radius-2 sphere in the enemy-weapon collision group that deals 2 damage.
 * Shoot sets a unit direction toward the target and the starting velocity. Update then reapplies
 * that direction, scaled by speedPlayer, every frame while isActive holds. It removes the shot
 * once 1.5 scaled seconds have passed while it is off screen, or as soon as _terminate is set.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D
{
    public class PetitSnakeyProjectile : MM25D.Projectile
    {

        private Vector3 startpos;
        private Vector3 endpos = Vector3.Zero;
        
        public float SPEED = 140f;
        private Vector3 origin;
        private Vector3 dir;



        public PetitSnakeyProjectile(Vector3 position, float init, bool ZAxis, Robot owner, float _SPEED = 0) : base(new Sphere(position, 2f), damageID.PETITSNAKEY, ZAxis, owner)
        {
            this.Damage = 2f;
            this._body.IsAffectedByGravity = true;
            this._maxLifeTime = 1.5f;
            this.startpos = position;
            this.CenterOffsetY = -6f;
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.setAnimationSequence("buster", false, 0, 0f, -1, true);
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            // A speed argument of 0 means "use the default 140".
            if (_SPEED != 0)
            {
                SPEED = _SPEED;
            }



            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            this.Body.Tag = tag;

        }

        public override void Shoot(Vector3 Position, Vector3 target)
        {
            this.origin = Position;
            Vector3 direction = target - Position;

          
       
            

            direction.Normalize();


            dir = direction;

            // This first velocity is not scaled by speedPlayer. Update replaces it on the next
            // frame.
            this._body.LinearVelocity = direction * SPEED;
            

        }

        public override void Update(GameTime gameTime)
        {
            this._lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // Lifetime alone does not remove the shot; it also has to be off screen, unless
            // _terminate forces removal.
            if ((this._lifeTime >= this._maxLifeTime && !this.Onscreen) || this._terminate)
            {
                Remove();
            }
            if (isActive)
            {
                // Velocity is reassigned each frame, so gravity's change from one physics step
                // does not build up across frames while isActive holds. At speedPlayer 1 the shot
                // moves at 140.
                this._body.LinearVelocity = dir * SPEED * Globals.speedPlayer;
            } 


            base.Update(gameTime);
        }
    }
}
