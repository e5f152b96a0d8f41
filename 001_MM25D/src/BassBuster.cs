/*
 * Implements the default buster. Each shot spawns a half-damage buster projectile at the given
 * position plus _posToAdd. It tags the projectile's body so that collisions lead back to the
 * projectile, and it subscribes a contact handler that ends the projectile when it touches a stage
 * block. UpdateByOwner stores the owner, counts down the 150 ms refire delay checked by CanShoot,
 * and tracks how long the shoot button is held, using the flag that SolveInput sets.
 * ShootFroomADifWeapon repeats the Shoot steps after first zeroing the offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25D;

namespace MM25D
{
    public class BassBuster : Weapon
    {
        /// <summary>
        /// Per-instance textures, loaded on first use by GetIcon and GetOverlay; Init loads
        /// nothing.
        /// </summary>
        private Texture2D _icon;
        float timeNeededToShootAgain;
        float timeToReload = 150;
        private Texture2D _overlay;
        /// <summary>
        /// Counts shots fired through either shoot path; it stops growing at Int64.MaxValue instead
        /// of wrapping around.
        /// </summary>
        long numberofprojectiles;
        /// <summary>
        /// Starts true, so time keeps adding up until the first SolveInput call reports the button
        /// state.
        /// </summary>
        bool shooting = true;
        float _elapsedShooting;
        public BassBuster()
            : base()
        {
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            // Only near-black (5,5,5) pixels are recolored, to mid grey.
            dict.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, dict);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, dict);
            _maxShots = 4;
            Ammo = 28;
            _barColor = Color.LightGray;
            _useBusterAnim = true; // This weapon don't have its own sheet.
            _damageProjectiles = 1;
            DefaultWeapon = true;
        }
        public static void Init()
        {
        }
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/BassBuster");
            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/BBuster_QuickMenu");
            }
            return _overlay;
        }

        public long NumberOfProjectiles
        {
            get { return numberofprojectiles; }
            set { numberofprojectiles = value; }
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            if (numberofprojectiles < Int64.MaxValue)		// Se comprueba que no este en el maximo.
            {
                numberofprojectiles++;
            }
            // Damage is overwritten to 0.5 right after construction, replacing whatever value the
            // constructor set.
            MegaBusterProjectile pro = new MegaBusterProjectile(Position + this._posToAdd, 1, true, _parent.Sprite.RotateZ, _parent);
            pro.Damage = 0.5f;
            pro.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(pro);
            AudioPlayer.PlaySfx("weapon_buster");
            // The handler and the tag work together: the tag's extra field holds this projectile,
            // and that is how Events_ContactCreated finds it from the sender's entity.
            pro.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.extra = pro;
            pro.Body.Tag = tag;
            return true;
        }
        void CalculatePosToAdd(Robot parent)
        {
            _posToAdd = Vector3.Zero;
        }
        /// <summary>
        /// Follows the same steps as Shoot, except that it zeroes the offset first and returns no
        /// result; _parent must already have been set by UpdateByOwner.
        /// </summary>
        public void ShootFroomADifWeapon(Vector3 Position, Vector3 Direction)
        {
            CalculatePosToAdd(_parent);
            if (numberofprojectiles < Int64.MaxValue)		// Se comprueba que no este en el maximo.
            {
                numberofprojectiles++;
            }
            MegaBusterProjectile pro = new MegaBusterProjectile(Position + this._posToAdd, 1, true, _parent.Sprite.RotateZ, _parent);
            pro.Damage = 0.5f;
            pro.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            _projectiles.Add(pro);
            AudioPlayer.PlaySfx("weapon_buster");
            pro.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.extra = pro;
            pro.Body.Tag = tag;
        }

        /// <summary>
        /// Only contacts with the StageBlock collision group end the projectile. The handler relies
        /// on the sender's tag extra being a MegaBusterProjectile, which both shoot paths set.
        /// </summary>
        void Events_ContactCreated(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                ((sender.Entity.Tag as EntityTag).extra as MegaBusterProjectile).Terminate = true;
            }

        }

        public override bool CanShoot()
        {
            // Both the base checks and the expired refire delay must pass.
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {

            // _elapsedShooting grows in milliseconds while shooting is set, and falls back to 0 on
            // any frame where it is not.
            if (shooting)
            {
                _elapsedShooting += gameTime.ElapsedGameTime.Milliseconds;
            }
            else
            {
                _elapsedShooting = 0;
            }


            _parent = parent;
            // The delay drops by the elapsed milliseconds each frame. With 150 ms at about 16 ms
            // per frame, 6 ms remain after nine frames, so CanShoot opens again on the tenth
            // frame.
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            _posToAdd = Vector3.Zero;
            bool mirrored = parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            if (_parent.GetOrientation() == Orientation.LATERAL)
            {
                mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
                mirrored = !mirrored;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                mirrored = parent.Sprite.MirrorHz && !_parent.InvertMovement() || !parent.Sprite.MirrorHz && _parent.InvertMovement();
                if (!_parent.InvertMovement())
                    mirrored = !mirrored;
                if (parent.Sprite.FullRotateZ)
                    mirrored = !mirrored;
            }
            if (parent.InvertMovement())
            {
                if (mirrored)
                    _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11f;
                else
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11f;
            }
            else
            {
                if (!mirrored)
                    _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11f;
                else
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11f;
            }
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    _posToAdd.Y += 0f;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y += 3f;
                else
                    _posToAdd.Y += 3.9f;

            }
            _posToAdd = Vector3.Zero;

        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            // Pressed sets shooting and keeps the attack going; any other button state clears the
            // flag and asks for no state change.
            if (pinput.Shoot == ButtonStatePlus.Pressed)
            {
                shooting = true;
                return EnemyStates.KeepAttacking;
            }
            else
            {
                shooting = false;
                return EnemyStates.Nothing;
            }
        }
    }
}
