/*
 * Moves a small enemy-group star in a straight line along its shot direction at 100 units per
 * second. It is removed after 1.5 seconds of lifetime, scaled by the player speed factor, or when
 * terminated. Update does nothing while game physics is paused, so neither motion nor lifetime
 * advances then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;
using static MM25D.CollisionDefinitions;
using BEPUphysics.BroadPhaseEntries;

namespace MM25D
{
    public class ShadowManProjectile : Projectile
    {
        Vector3 startpos;

        Vector3 InitialDir;

        Vector3 endpos = Vector3.Zero;

        public ShadowManProjectile(Vector3 position, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2.0f), damageID.SHADOWBLADE, ZAxis, owner)
        {
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _maxLifeTime = 1.50f;
            startpos = position;
            TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["Shadow Blade"];
            setAnimationSequence("Star", false, 0, 0.0f, -1, true);
            ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionGroups.EWeapons;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // This initial 10x speed lasts only until the first Update, which sets 100x.
            _body.LinearVelocity = Direction * 10.0f;
            _flyDirection = Direction;
            InitialDir = Direction;
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }
            // Lifetime is scaled by the player speed factor, so the 1.5 s limit stretches when
            // that factor is below 1.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            _body.LinearVelocity = InitialDir * 100.0f;
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                Remove();
            }

            base.Update(gameTime);

        }

    }
}
