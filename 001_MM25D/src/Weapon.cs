/*
 * Abstract base for every weapon a Robot carries, registered as a game component of the running
 * game. It keeps the list of live projectiles the weapon has fired, the ammo value (capped at 28),
 * the per-shot consumption, and the limit on simultaneous shots. Subclasses implement Shoot and
 * UpdateByOwner. Before firing, the caller is expected to ask CanShoot, which also removes
 * destroyed projectiles from the list. Remove and Reset tear down every projectile this weapon
 * still tracks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MM25D
{
    public abstract class Weapon : GameComponent
    {
        protected int _spriteSetID;
        protected String _nameToDisplay;
        protected Boolean _useBusterAnim;
        public Boolean DefaultWeapon;
        protected Texture2D _energyElement, _energyElementQM;
        protected Robot _parent;
        /// <summary>
        /// Spawn offset added to the shot position by subclasses; derived classes recompute it in
        /// UpdateByOwner.
        /// </summary>
        protected Vector3 _posToAdd = Vector3.Zero;
        protected short _maxShots = 1;
        protected short _damageProjectiles = 1;
        /// <summary>
        /// Projectiles are added by subclasses in Shoot and pruned in CanShoot once they report
        /// IsDestroyed.
        /// </summary>
        protected List<Projectile> _projectiles = new List<Projectile>();
        private float _ammo;
        protected float _ammoConsumption;
        protected int defaultDamage;

        public Vector3 posToAdd
        {
            get { return _posToAdd; }
        }

        protected Color _barColor;

        /// <summary>
        /// Decremented in CanShoot for each destroyed projectile pruned from the list.
        /// </summary>
        protected short _shotsFired = 0; 

        protected Boolean _player;

        public bool UseBusterAnim()
        {
            return _useBusterAnim;
        }

        public void SetBusterAnim(bool buster)
        {
            _useBusterAnim = buster;
        }

        public String NameToDisplay() { return _nameToDisplay; }
        public Texture2D GetEnergyElement() { return _energyElement; }
        public Texture2D GetEnergyElementQM() { return _energyElementQM; }
        public abstract Texture2D GetIcon();
        public virtual Texture2D GetOverlay() { return null; }
        public int SpriteSetID { get { return _spriteSetID; } }

        /// <summary>
        /// Write-only here; subclasses also overwrite _parent on each UpdateByOwner call.
        /// </summary>
        public Robot Parent
        {
            set
            {
               _parent = value;
            }
        }

        public float Ammo
        {
            get
            {
                // With the Supermode cheat on, the weapon always reports a full 28 regardless of
                // the stored value.
                if (Globals.KhatCheats[(int)Globals.CheatCodes.Supermode])
                {
                    return 28;
                }
                return _ammo;
            }
            set 
            {
                // Under Supermode every write stores 28. Otherwise the value is stored and then
                // capped, so setting 35 leaves 28. Values below zero are not clamped.
                if (Globals.KhatCheats[(int)Globals.CheatCodes.Supermode])
                {
                    this._ammo = 28;
                }
                else
                {
                this._ammo = value;
                }
                if (_ammo > 28)
                {
                    _ammo = 28;
                }
            }
        }

        public float AmmoConsumption
        {
            get 
            {
                return _ammoConsumption;
            }
            set
            {
                this._ammoConsumption = value;
            }
        }

        public Color BarColor
        {
            get{ return _barColor;}
            set { _barColor = value; }
        }

        public void setMaxShots(int maxShots)
        {
            _maxShots = (short)maxShots;
        }

        public void setDamageProjectiles(short value)

        {
            _damageProjectiles = value;
        }
        public void removeProjectile(Projectile p)
        {
            _projectiles.Remove(p);
        }
      
        public Boolean Player
        {
            get { return _player; }
        }
        public abstract bool Shoot(Vector3 Position, Vector3 Direction);
        public abstract void UpdateByOwner(Robot parent, GameTime gameTime);
        public Weapon() :
            base(MM25DGame.Instance)
        {
        }

        
        public virtual bool canChange()
        {
            return true;
        }

        public virtual void Reset()
        {
            DeleteAllProjectiles();
        }

        /// <summary>
        /// Denies firing when ammo is below one shot's cost, or when the number of still-active
        /// projectiles has reached _maxShots. For example, with _maxShots 3 and three active shots
        /// it returns false, and it returns true again once one goes inactive or is destroyed.
        /// </summary>
        public virtual bool CanShoot()
        {
            int cont = 0;

            if(_ammo < _ammoConsumption)
                return false ;
            
            // Destroyed projectiles are removed while iterating, so the index is stepped back to
            // avoid skipping the element that shifts into slot i.
            for(int i =0; i< _projectiles.Count; i++)
                {
                    if(_projectiles[i].IsDestroyed)
                    {
                        _projectiles.RemoveAt(i);
                        _shotsFired--;
                        i--;
                    }
                }

            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].isActive)
                    cont++;
            }
            if (cont >= _maxShots)
                return false;

            return true;
        }


        public void DeleteAllProjectiles()
        {
            for (int i = 0; i < _projectiles.Count; i++)
            {
                _projectiles[i].Remove();
            }
            _projectiles.Clear();
            // The Pharaoh weapon also holds a separate sphere that is not in the projectile list,
            // so it is removed here as well.
            if (this is PharaohShotBuster)
            {
                (this as PharaohShotBuster).DeleteSphere();
            }
        }

        public abstract EnemyStates SolveInput(PlayerInput pinput);

        public virtual void Remove()
        {
            DeleteAllProjectiles();

            // Besides clearing shots, this unregisters the weapon from the game's component list.
            MM25DGame.Instance.Components.Remove(this);
        }
    }
}
