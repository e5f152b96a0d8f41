/*
 * Implements a buster weapon that fires straight-flying spherical projectiles, along with the
 * projectile type. The owning robot calls UpdateByOwner each frame, which records the owner,
 * counts down the refire delay and recomputes a muzzle offset from facing and ProtoMan's stance.
 * Shoot then spawns a PunkBusterProjectile at the given position plus that offset. The static
 * textures are shared by all instances and stay null until Init loads them. Each projectile keeps
 * its first direction, re-applies its speed every frame, and removes itself after 1.5 seconds of
 * scaled time or when it is no longer visible.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using MM25D.Weapons;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D.StageObjects;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Content;

namespace MM25D.Weapons
{
    public class PunkBuster : Weapon
    {
        static Texture2D _icon;
        static Texture2D _overlay1;
        static Texture2D _overlay2;
        /// <summary>
        /// Refire delay in milliseconds. With timeToReload at 0, Shoot resets the countdown to 0,
        /// so CanShoot rests on the base check alone.
        /// </summary>
        float timeToReload = 0;
        float timeNeededToShootAgain = 0;
        float timeCharged = 0;
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>(@"Content/Sprites/Weapons/Icons/Buster");
            _overlay1 = MM25DGame.Instance.Content.Load<Texture2D>(@"Content/Overlays/WeaponBars/PBuster_QuickMenu");
            _overlay2 = MM25DGame.Instance.Content.Load<Texture2D>(@"Content/Overlays/WeaponBars/LGun_QuickMenu");
        }
        public override Texture2D GetIcon()
        {
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            // _parent is set in UpdateByOwner, so the overlay choice follows the owner from the
            // latest update.
            if (_parent is DrLight)
                return _overlay2;
            return _overlay1;
        }
        public float ChargedTime
        {
            get
            {
                return timeCharged;
            }
        }
        public PunkBuster()
        {
            _maxShots = 3;
            this.Ammo = 28;
            _useBusterAnim = false;
            _barColor = Color.LightBlue;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>(@"Content/Overlays/EnergyBarElement");

            // Recolours the energy-bar element by mapping two source colours to new ones.
            Dictionary<Color, Color> swap = new Dictionary<Color, Color>();
            swap.Add(new Color(255, 0, 0), new Color(0, 115, 247));
            swap.Add(new Color(255, 255, 255), new Color(0, 255, 255));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, swap);
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The spawn point adds the _posToAdd from the latest UpdateByOwner, so that update
            // must have run for the offset to match the current facing.
            PunkBusterProjectile bullet = new PunkBusterProjectile(Position + _posToAdd, 1f, true, _parent.Sprite.RotateZ, _parent);
            bullet.Damage = 6;
            bullet.Shoot(Position, Direction);
            timeNeededToShootAgain = timeToReload;
            this._projectiles.Add(bullet);
            AudioPlayer.PlaySfx("punk_projectile");

            return true;
        }
        public override bool CanShoot()
        {
            return base.CanShoot() && (timeNeededToShootAgain <= 0);
        }
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            _posToAdd = Vector3.Zero;
            // The muzzle sits 11 units along the camera's right axis for this robot. Without
            // inverted movement, an unmirrored sprite puts it on the negative side; inverted
            // movement swaps this, so a mirrored sprite does.
            if (parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;
            // ProtoMan's muzzle is raised by stance: 0 on the ground, 3 on a ladder and 3.9
            // otherwise. Other robots get no height change.
            if (parent is ProtoMan)
            {
                if ((parent as ProtoMan).NewBody.isTouchingGround())
                {
                    _posToAdd.Y += 0;
                }
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                {
                    _posToAdd.Y += 3;
                }
                else
                    _posToAdd.Y += 3.9f;
            }
        }

        /// <summary>
        /// No input changes this weapon's state.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }
    }
    public class PunkBusterProjectile : Projectile
    {
        Vector3 endpos = Vector3.Zero;
        float BULLETSPEED = 167;
        bool player;
        Vector3 startpos;
        Vector3 InitialDir;
        public PunkBusterProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 3), damageID.PUNK, ZAxis, owner)
        {

            AlwaysVisible = false;

            // Lifetime in seconds, aged by frame seconds times Globals.speedPlayer, so a factor of
            // 0.5 stretches it to 3 s.
            this._maxLifeTime = 1.5f;
            this.startpos = position;
            this.player = player;

            this.CenterOffsetY = -43;
            this.TextureResizeFactor = 0.25f; ;

            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            AnimationSet = Globals.AnimationSets["Punk"];
            FullRotateZ = owner.Sprite.FullRotateZ;
            setAnimationSequence("Projectile", false, 0, 0, -1, true);

            EntityTag t = new EntityTag();
            t.Owner = this;
            this.Body.Tag = t;

            this.owner = owner;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // Normalizing first makes the speed exactly 167 whatever the length of the given
            // vector.
            Direction.Normalize();
            this._flyDirection = Direction;
            InitialDir = Direction;
            this._body.LinearVelocity = InitialDir * BULLETSPEED;
        }

        public override void Update(GameTime gameTime)
        {

            // Paused physics freezes both aging and movement.
            if (MM25DGame.Instance.UpdatePhysics == false) return;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_active)
            {
                // Velocity is re-applied each frame scaled by Globals.speedEnemy, while aging uses
                // Globals.speedPlayer.
                _body.LinearVelocity = this.InitialDir * BULLETSPEED * Globals.speedEnemy;
            }
            // Going invisible ends the projectile early, and base.Update still runs in the same
            // frame after Remove.
            if (this._lifeTime >= this._maxLifeTime || !this.Visible)
            {
                this.Remove();
            }
            base.Update(gameTime);
        }
    }
}
