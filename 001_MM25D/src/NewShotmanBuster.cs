/*
 * Regular weapon of NewShotman. Each Shoot spawns a NewShotmanProjectile and starts a reload timer
 * that UpdateByOwner counts down. It ignores player input, and its icon is a static texture loaded
 * once by Init.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using MM25DContentLibBase;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class NewShotmanBuster : Weapon
    {
        private static Texture2D _icon;
        float timeNeededToShootAgain;
        float timeToReload = 10f;


        public static void Init()
        {

            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");

        }


        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;

        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }

        public NewShotmanBuster()
            : base()
        {

            _maxShots = 3;
            Ammo = 28;
            _barColor = Color.LightBlue;



        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {

            // Shoot reads _parent, so UpdateByOwner must have run at least once before it is
            // called.
            NewShotmanProjectile newBullet = new NewShotmanProjectile(Position + _posToAdd,1f,true, _parent.Sprite.RotateZ, _parent);
            newBullet.Shoot(Position, Direction,100);
            // The timer is counted down in milliseconds, so a value of 10 clears within one frame
            // of about 16 ms; CanShoot stays false until then.
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(newBullet);

            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;


        }

    }
}
