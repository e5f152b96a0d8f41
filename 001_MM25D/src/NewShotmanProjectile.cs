/*
 * Fires a small enemy bullet that flies in a straight line at a fixed speed and removes itself
 * after its lifetime. The constructor sets up the sphere body, sprite and weapon collision group;
 * Shoot sets the direction; Update keeps the speed steady and handles removal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class NewShotmanProjectile : Projectile
    {
        public NewShotmanProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner) :
            base(new Sphere(position, 2), damageID.NEWSHOTMAN, ZAxis, owner)
        {
            // Lifetime in seconds, counted against _lifeTime, which Update advances at game speed.
            this._maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            TextureResizeFactor = 0.25f;
            AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("buster", false, 0, 0, -1, true);
            CenterOffsetY = -7.5f;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }
        bool player;
        Vector3 startpos, endpos = Vector3.Zero, InitialDir;

        /// <summary>
        /// The Speed given here holds only until the next Update while the bullet is active,
        /// because Update resets velocity to InitialDir * 100 scaled by Globals.speedPlayer.
        /// </summary>
        public void Shoot(Vector3 Position, Vector3 Direction, float Speed = 100)
        {           
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * Speed;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * 100;
        }
        public override void Update(GameTime gameTime)
        {
            // When physics is paused, neither lifetime nor velocity advances.
            if (!MM25DGame.Instance.UpdatePhysics) return;
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            //Remove if out of life
            if ((_lifeTime >= _maxLifeTime && !Onscreen) || _terminate)
                Remove();

            //Keep the bullet at constant speed while active
            if (isActive)
                _body.LinearVelocity = InitialDir * 100 * Globals.speedPlayer;
            
            base.Update(gameTime);
        }
    }
}
