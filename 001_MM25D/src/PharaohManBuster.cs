/*
 * Weapon that fires PharaohManAirProjectile, with a limit of one shot. Its icon and overlay are
 * loaded per instance on first request, so the static Init has nothing to do. UpdateByOwner stores
 * the owner and picks a small muzzle offset from the sprite's mirroring, and Shoot adds that
 * offset to the spawn point; SolveInput ignores input.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.DataStructures;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class PharaohManBuster : Weapon
    {
        private Texture2D _icon;
        private Texture2D _overlay;
        private float timeToReload = 0, timeNeededToShootAgain = 0;
        public static void Init()
        {
            
        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
        public override Texture2D GetIcon()
        {
            if (_icon == null) _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/Buster");
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null) _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/PharaohShot_QuickMenu");
            return _overlay;
        }
        public PharaohManBuster()
        {
            _maxShots = 1;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            // The energy-bar textures get only a red-to-blue recolour.
            Dictionary<Color, Color> palleteChange = new Dictionary<Color, Color>();
        
            palleteChange.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, palleteChange);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, palleteChange);
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // Fires only once an owner has been stored; the cooldown is set from timeToReload and
            // checked by CanShoot.
            if (this._parent != null)
            {
                PharaohManAirProjectile p;
                if (this._parent != null)
                {
                    p = new PharaohManAirProjectile(Position + this._posToAdd, this._parent.Sprite.RotateZ);
                }
                else
                {
                    p = new PharaohManAirProjectile(Position + this._posToAdd, false);
                    
                }
                p.Shoot(Position, Direction);
                this.timeNeededToShootAgain = timeToReload;
                this._projectiles.Add(p);
            }
                
            return true;
        }
        

        public override bool CanShoot()
        {
            return base.CanShoot() && this.timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            this._posToAdd = Vector3.Zero;
            // Unmirrored: 2.5 units against the camera's right vector and 20 units down. Mirrored:
            // 2.5 units along it with no vertical shift.
            if (!parent.Sprite.MirrorHz )
                this._posToAdd += -MM25DGame.Instance.Camera.Right(this._parent) * 2.5f + new Vector3(0, -20, 0);
            else
                this._posToAdd += MM25DGame.Instance.Camera.Right(this._parent) * 2.5f;

                
        }
    }
}
