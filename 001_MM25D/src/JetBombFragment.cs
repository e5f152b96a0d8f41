/*
 * Spawns a small sphere used as bomb shrapnel, with damage 3, a 1.5 lifetime and a single frame
 * from the JetBomb animation set. Shoot records the direction; Update reapplies it at speed 100
 * every frame and removes the fragment once it has expired off screen or been terminated.
 */
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D
{
    public class JetBombFragment : Projectile
    {
        bool player;
        Vector3 startpos;
        Vector3 InitialDir;
        Vector3 endpos = Vector3.Zero;
        public JetBombFragment(Vector3 position, string name, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2.0f), damageID.NEWSHOTMAN, ZAxis, owner)
        {
            _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            Damage = 3;
            TextureResizeFactor = 0.3f;
            AnimationSet = Globals.AnimationSets["JetBomb"];
            setAnimationSequence(name, false, 0, 0f, -1, true);
            _body.CollisionInformation.CollisionRules.Group = MM25D.CollisionDefinitions.CollisionGroups.EWeapons;

        }

        public void Shoot(Vector3 Position, Vector3 Direction, float Speed = 100f)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * Speed;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * 100f;
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }
            // Scaled by Globals.speedPlayer: at 0.5 the 1.5 limit takes three real seconds.
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer;

            _body.LinearVelocity = InitialDir * 100f;

            // An expired fragment still on screen stays until it leaves the view.
            if ((_lifeTime >= _maxLifeTime && !Onscreen) || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }
    }
}
