/*
 * Runs a weapon that spends 3 ammo to release three Stone projectiles at once and will not fire
 * again until all of them are destroyed. CanShoot prunes destroyed projectiles from the list
 * before deciding. UpdateByOwner keeps the owning robot current and clears every projectile once
 * ammo reaches zero, and Shoot reads that owner for the stones' orientation. The constructor also
 * recolours the energy bar sprites to match the weapon's bar colour.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;


namespace MM25D
{
    public class PowerStone : Weapon
    {
        private Texture2D _icon;
        private Texture2D _overlay;
        private SoundEffectInstance _soundE;
        private float _elapsedShield;
        private Sphere shield;

        public static void Init()
        {
        }




        /// <summary>
        /// Loads the icon on the first request and returns the cached texture afterwards;
        /// GetOverlay follows the same pattern.
        /// </summary>
        public override Microsoft.Xna.Framework.Graphics.Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/StarCrash");
            }
            return _icon;
        }

        public override Microsoft.Xna.Framework.Graphics.Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/StarCrash_QuickMenu");
            }
            return _overlay;
        }

        /// <summary>
        /// A playing sound is only stopped here, while Remove is where the instance gets disposed.
        /// </summary>
        public override void Reset()
        {
            if (_soundE != null)
            {
                _soundE.Stop();
            }
            base.Reset();
        }



        private float _TIMEFORDRAINING = 1000;
        private float DRAININGAMOUNT = 0.5f;
        public PowerStone(bool player)
            : base()
        {
            this._player = player;
            this._maxShots = 5;
            this._ammoConsumption = 3;
            this._spriteSetID = 7;
            // With 28 ammo and 3 per volley, nine volleys fit (28 down to 1), after which CanShoot
            // refuses because 1 is below 3.
            this.Ammo = 28;
            this._barColor = new Color(153, 78, 0);

            shield = new Sphere(Vector3.Zero, 12);
            shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;

            this._energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            this._energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            //Ein Pallettenswap für das Element
            Dictionary<Color, Color> m_transformMap = new Dictionary<Color, Color>();
            // Palette swap: red pixels become the bar's brown (153, 78, 0) and white pixels become
            // (188, 190, 0), applied to both the bar element and its quick-menu variant.
            m_transformMap.Add(new Color(255, 0, 0), new Color(153, 78, 0));
            m_transformMap.Add(new Color(255, 255, 255), new Color(188, 190, 0));

            _energyElement = SpriteObject.PalleteSwap(this._energyElement, m_transformMap);
            _energyElementQM = SpriteObject.PalleteSwap(this._energyElementQM, m_transformMap);
        }

        /// <summary>
        /// Fires three stones that circle outward from the shooter.
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Direction"></param>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            Stone p;
            Stone p1;
            Stone p2;
            // Indices 0, 1 and 2 set each stone's starting angle. All three share the same
            // position and the owner's RotateZ flag, so _parent must already have been set by
            // UpdateByOwner.
            p = new Stone(Position, 0, this._player, this._parent.Sprite.RotateZ, this._parent);
            p1 = new Stone(Position, 1, this._player, this._parent.Sprite.RotateZ, this._parent);
            p2 = new Stone(Position, 2, this._player, this._parent.Sprite.RotateZ, this._parent);
            Ammo -= this._ammoConsumption;
            this._shotsFired += 3;
            _projectiles.Add(p);
            _projectiles.Add(p1);
            _projectiles.Add(p2);
            return true;
        }

        public override void Remove()
        {
            if (_soundE != null)
            {
                _soundE.Dispose();
            }
            base.Remove();
        }

        public override bool CanShoot()
        {

            if (this.Ammo < _ammoConsumption)
                return false;

            // The list is changed while walking forward, so i is stepped back after each removal
            // to revisit the element that shifted into slot i. _shotsFired drops by one per
            // removed stone, balancing the +3 in Shoot.
            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].IsDestroyed)
                {
                    _projectiles.RemoveAt(i);
                    this._shotsFired--;
                    i--;
                }
            }

            // Any stone still alive blocks the next volley.
            if (this._projectiles.Count > 0)
                return false;
            return true;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            this._parent = parent;
            if (Ammo <= 0)
            {
                DeleteAllProjectiles();
            }

        }

        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
    }
}
