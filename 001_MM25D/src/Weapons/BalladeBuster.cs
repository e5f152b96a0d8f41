/*
 * The Ballade weapon: a bomb launcher allowing up to three simultaneous projectiles, with a
 * light-blue recoloured energy bar. Init must run before the static icon and overlays are
 * requested. Each frame, UpdateByOwner refreshes the owner, ticks the reload timer and recomputes
 * the muzzle offset. Shoot then spawns a BalladeBusterProjectile at that offset and launches it
 * along the given direction. LandMine drops a stationary projectile just below a point, which
 * behaves as a timed mine.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25D.Weapons;


namespace MM25D.Weapons
{
    public class BalladeBuster : Weapon
    {
        #region Graphic Variables
        static Texture2D _icon, _overlay1, _overlay2;
        #endregion
      float timeToReload = 0;
      float timeNeededToShootAgain = 0;
      float timeCharged = 0;
        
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
            // DrLight gets a different quick-menu overlay; every other owner uses the buster
            // overlay.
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
        public BalladeBuster() :
            base()
        {
            this._maxShots = 3;
            Ammo = 28;
            this._useBusterAnim = false;
            _barColor = Color.LightBlue;
            
            // Sets how many projectiles this weapon counts as damaging; the per-shot damage itself
            // is set on each projectile.
            setDamageProjectiles(3);
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> newPallete = new Dictionary<Color, Color>();
            // The palette swap recolours the shared energy bar texture: red pixels become the dark
            // blue outline and white pixels become cyan.
            newPallete.Add(new Color(255, 0, 0), new Color(0, 115, 247)); //Outerline of the bar
            newPallete.Add(new Color(255, 255, 255), new Color(0, 255, 255));  //Change the bar color
            _energyElement = SpriteObject.PalleteSwap(_energyElement, newPallete);
            
        
        }

        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            BalladeBusterProjectile BShot = new BalladeBusterProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent);
            BShot.Damage = 5;
            BShot.Shoot(Position, Direction);
            // timeToReload is 0, so this cooldown is 0 and CanShoot is limited only by ammo and
            // the three-active-shot cap.
            timeNeededToShootAgain = timeToReload;
            this._projectiles.Add(BShot);

            AudioPlayer.PlaySfx("ballade_shoot");
            return true;
        }

        public void LandMine(Vector3 position)
        {
            // The mine is never given a flight direction, so its fly direction stays zero. The
            // projectile uses that to treat it as a mine that flashes and explodes instead of
            // flying.
            BalladeBusterProjectile BShot = new BalladeBusterProjectile(position + Vector3.Down * 4, 0, true, (_parent.GetOrientation() == 0) ? false : false, _parent);

            AudioPlayer.PlaySfx("ballade_plant_bomb");
            _projectiles.Add(BShot);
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

            _posToAdd = Vector3.Zero;




            // Picks the side of the muzzle: the offset goes 11 units against the camera's right
            // vector when the sprite faces one way, and along it otherwise. InvertMovement flips
            // which mirror state counts as facing left.
            if (this._parent.InvertMovement() ? this._parent.Sprite.MirrorHz : !this._parent.Sprite.MirrorHz)
            {
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
             
            }
            else
            {
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;
            }

            // ProtoMan gets an extra height on the offset: 2 when grounded, 3 on a ladder and 3.9
            // in the air.
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround())
                {
                    _posToAdd.Y += 2;
                }
                else
                {
                    if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    {
                        _posToAdd.Y += 3;
                    }
                    else
                    {
                       _posToAdd.Y += 3.9f;
                    }
                }
            }
        }

        public void ClearProjectiles()
        {
            // Removes each tracked projectile but leaves the list itself intact; the base CanShoot
            // later prunes entries that report destroyed.
            for (int i = 0, j = this._projectiles.Count; i < j; i++)
            {
                _projectiles[i].Remove();
            }
        }

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

    }
}
