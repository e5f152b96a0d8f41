/*
 * A weapon that fires a ring of eight projectiles at once: straight up, straight down, along and
 * against the camera's right vector for the owner, and the four diagonals between them. The
 * animation set and sequence given at construction are passed to every projectile. With _maxShots
 * at 8, the base CanShoot blocks a new ring while eight shots from earlier rings are still active.
 * UpdateByOwner only stores the owner and ticks the reload timer; the spawn offset is never
 * changed here and stays zero.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25D.Weapons;


namespace MM25D.Weapons
{
    public class EightDirBuster : Weapon
    {
        #region Graphic Variables
        static Texture2D _icon, _overlay1, _overlay2;
        #endregion
        float timeToReload = 0;
        float timeNeededToShootAgain = 0;
        float timeCharged = 0;
        string animSet;
        string anim;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
            _overlay1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/PBuster_QuickMenu");
            _overlay2 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/LGun_QuickMenu");
        }

        public override Texture2D GetIcon()
        {
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_parent is DrLight)
            {
                return _overlay2;
            }
            return _overlay1;
        }

        public float ChargedTime
        {
            get { return timeCharged; }
        }
        public EightDirBuster(string animSet, string anim) :
            base()
        {
            // Eight matches the number of projectiles per ring, so a full ring on screen reaches
            // the shot cap.
            this._maxShots = 8;
            Ammo = 28;
            this._useBusterAnim = false;
            _barColor = Color.LightBlue;

            this.anim = anim;
            this.animSet = animSet;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> newPallete = new Dictionary<Color, Color>();
            newPallete.Add(new Color(255, 0, 0), new Color(0, 115, 247)); //Outerline of the bar
            newPallete.Add(new Color(255, 255, 255), new Color(0, 255, 255));  //Change the bar color
            _energyElement = SpriteObject.PalleteSwap(_energyElement, newPallete);
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Each shot starts at the same point. The directions are built from the world up axis
            // and the camera's right vector, and the projectile normalises each one.
            EightBusterProjectile BShot = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent,animSet,anim);
            BShot.Damage = 2;
            BShot.Shoot(Position, new Vector3(0f,1f,0f));

            EightBusterProjectile BShot1 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot1.Damage = 2;
            BShot1.Shoot(Position, new Vector3(0f, 1f, 0f) + MM25DGame.Instance.Camera.Right(_parent));
            
            EightBusterProjectile BShot2 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot2.Damage = 2;
            BShot2.Shoot(Position, MM25DGame.Instance.Camera.Right(_parent));
            
            EightBusterProjectile BShot3 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot3.Damage = 2;
            BShot3.Shoot(Position, new Vector3(0f, -1f, 0f) + MM25DGame.Instance.Camera.Right(_parent));

            EightBusterProjectile BShot4 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot4.Damage = 2;
            BShot4.Shoot(Position, new Vector3(0f, -1f, 0f));

            EightBusterProjectile BShot5 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot5.Damage = 2;
            BShot5.Shoot(Position, new Vector3(0f, -1f, 0f) - MM25DGame.Instance.Camera.Right(_parent));

            EightBusterProjectile BShot6 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot6.Damage = 2;
            BShot6.Shoot(Position, -MM25DGame.Instance.Camera.Right(_parent));

            EightBusterProjectile BShot7 = new EightBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent, animSet, anim);
            BShot7.Damage = 2;
            BShot7.Shoot(Position, new Vector3(0f, 1f, 0f) - MM25DGame.Instance.Camera.Right(_parent));


            // For the Elecn set the speed is raised from the default 16 to 78. It is set after
            // Shoot, so it takes effect when each projectile next reapplies its velocity in
            // Update.
            if (animSet.Equals("Elecn"))
            {
                BShot.Damage = 2;
                BShot1.Damage = 2;
                BShot2.Damage = 2;
                BShot3.Damage = 2;
                BShot4.Damage = 2;
                BShot5.Damage = 2;
                BShot6.Damage = 2;
                BShot7.Damage = 2;

                BShot.BULLETSPEED = 78f;
                BShot1.BULLETSPEED = 78f;
                BShot2.BULLETSPEED = 78f;
                BShot3.BULLETSPEED = 78f;
                BShot4.BULLETSPEED = 78f;
                BShot5.BULLETSPEED = 78f;
                BShot6.BULLETSPEED = 78f;
                BShot7.BULLETSPEED = 78f;
            }

            // timeToReload is 0, so the cooldown never holds firing back; only ammo and the
            // active-shot cap do.
            timeNeededToShootAgain = timeToReload;
            // All eight are tracked so CanShoot can count them and Remove or Reset can delete
            // them.
            this._projectiles.Add(BShot);
            this._projectiles.Add(BShot1);
            this._projectiles.Add(BShot2);
            this._projectiles.Add(BShot3);
            this._projectiles.Add(BShot4);
            this._projectiles.Add(BShot5);
            this._projectiles.Add(BShot6);
            this._projectiles.Add(BShot7);
            return true;
        }

        public override bool CanShoot()
        {
            if (!base.CanShoot())
                return false;

            return timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {


            this._parent = parent;

            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }

            
        }

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

    }
}
