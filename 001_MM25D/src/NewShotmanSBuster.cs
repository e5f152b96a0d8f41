/*
 * Special weapon of NewShotman that fires NewShotmanSProjectile lobs toward a target point. Like
 * the regular buster, it ignores player input, loads its icon once in a static Init, and keeps a
 * reload timer in milliseconds that UpdateByOwner decrements.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using MM25DContentLibBase;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class NewShotmanSBuster : Weapon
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

        public NewShotmanSBuster()
            : base()
        {

            _maxShots = 2;
            Ammo = 28;
            _barColor = Color.LightBlue;



        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Before the first UpdateByOwner there is no owner, so nothing is fired and false is
            // returned.
            if (_parent == null)
                return false;


            NewShotmanSProjectile newBullet = new NewShotmanSProjectile(Position + _posToAdd, _parent);
            newBullet.Shoot(Position, Direction);
            // Set here and counted down in UpdateByOwner; the turret calls Shoot directly.
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(newBullet);

            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        /// <summary>
        /// Besides counting down the cooldown, this assigns the owner that Shoot requires. A 10 ms
        /// reload clears within a single 16 ms frame.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;


        }

    }


}
