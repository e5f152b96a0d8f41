/*
 * Fires a screen-wide updraft. Shoot measures the owner's distance to the camera frustum's bottom,
 * left and right planes. It spawns one physics TBlow on the floor spanning the visible width, plus
 * 30 to 99 small visual-only TBlows scattered around the owner. Each TBlow adds itself to the
 * weapon's Blows list, rises every frame and removes itself after its lifetime or when the stage
 * screen is left. The physics blow damages enemies, deletes most enemy projectiles and, with
 * friendly fire on, hurts other players. The active flag is set by each TBlow constructor and
 * cleared by blow expiry or the cooldown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using MM25D;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables;

namespace MM25D
{
    public class TornadoBlow : Weapon
    {
        public float consumptionpersecond = 1f;

        /// <summary>
        /// Live blows created by this weapon; TBlow adds itself here and removes itself on expiry.
        /// Reset clears it.
        /// </summary>
        private List<TBlow> blows = new List<TBlow>();

        public List<TBlow> Blows
        {
            get { return blows; }
            set { blows = value; }
        }

        Texture2D _icon;

        Texture2D _overlay;
        /// <summary>
        /// Cooldown in milliseconds, set to 3000 per shot and counted down in UpdateByOwner.
        /// </summary>
        float timeNeededToShootAgain;
        public bool active;
        public float elapsed;
        SoundEffectInstance _soundE;

        public static void Init()
        {
           
        }
        /// <summary>
        /// Removes each blow from the world and then from the list, always taking the front entry
        /// until the list is empty. Clearing the cooldown lets the weapon fire right after a reset.
        /// </summary>
        public override void Reset()
        {
            if ( _soundE != null)
                _soundE.Stop();
            base.Reset();
            while (blows.Count > 0)
            {
                blows[0].Remove();
                blows.RemoveAt(0);
            }
            timeNeededToShootAgain = 0;

        }

        /// <summary>
        /// Lets each TBlow reach the owning robot for rotation and friendly-fire checks.
        /// </summary>
        public Robot GetParent()
        {
            return _parent;
        }

        /// <summary>
        /// At 7 ammo per shot, 28 ammo allows four shots. One shot at a time is allowed, and the
        /// bar is recolored to greens.
        /// </summary>
        public TornadoBlow(bool player)
        {
            _ammoConsumption = 7;
            _spriteSetID = 10;
            _player = player;
            _maxShots = 1;
            Ammo = 28;
            _barColor = new Color(176, 252, 204);
            _useBusterAnim = false;
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> changeColors = new Dictionary<Color, Color>();

            changeColors.Add(new Color(255, 0, 0), new Color(0, 172, 26));
            changeColors.Add(new Color(255, 255, 255), new Color(176, 252, 204));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, changeColors);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, changeColors);
           


        }

        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");
            }
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/TornadoBlow_QuickMenu");
            return _overlay;
        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            // The three rays start at the owner's body and measure how far the camera's view
            // extends down, right and left.
            Ray wayDown = new Ray(_parent.Sprite.Body.Position, Vector3.Down);
            Ray wayRight = new Ray(_parent.Sprite.Body.Position, Vector3.Right);
            Ray wayLeft = new Ray(_parent.Sprite.Body.Position, Vector3.Left);
            float? distBottom = wayDown.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
            float? distRight = wayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            float? distLeft = wayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            // A ray pointing away from a plane finds no hit, so a null distance is retried with
            // the ray reversed. This covers an owner standing outside that side of the view.
            if (distRight == null)
            {
                wayRight = new Ray(_parent.Sprite.Body.Position, Vector3.Left);
                 distRight = wayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            }
            if (distLeft == null)
            {
                wayLeft = new Ray(_parent.Sprite.Body.Position, Vector3.Right);
                distLeft = wayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            }
            // Any plane still unreachable cancels the shot before cooldown, ammo or spawning are
            // touched.
            if (distBottom == null || distRight == null || distLeft == null)
                return false;
            timeNeededToShootAgain = 3000;
            active = true;
            Vector3 posBlow = _parent.Sprite.Body.Position;
            // Drops the spawn point to the bottom plane of the view, so the main blow sits at
            // floor level.
            posBlow.Y -= (float)distBottom;
            // In depth orientation the blow is centered between the two side planes. Example: X
            // 100, distLeft 40, distRight 80 gives 100 - 40 + 60 = 120, midway between 60 and 180.
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                posBlow.X -= (float)distLeft;
                posBlow.X += ((float)distLeft + (float)distRight) / 2;
            }
            // Both width and depth use the full left-to-right span, so the box covers the view
            // whichever axis is in use.
            new TBlow(posBlow, ((float)distRight + (float)distLeft), ((float)distRight + (float)distLeft), _parent.GetOrientation() == Orientation.DEPTH, this);
            _parent.JumpSpeed += 30;
            GenerateBlows();
            Ammo -= AmmoConsumption ;
            AudioPlayer.PlaySfx("weapon_tornado_blow");
            return true;
        }

        /// <summary>
        /// Returns a value in roughly [-0.5, 0.5) times multiplier. Example: Next gives 7500, so
        /// 0.75 - 0.5 = 0.25, and with multiplier 1000 the result is 250.
        /// </summary>
        public float GetRandomVal(Random r, float multiplier)
        {
            return (((float)(r.Next(0, 10000)) / 10000) - .5f) * multiplier;
        }

        public void GenerateBlows()
        {
           Random r = new Random();
            // Next's upper bound is exclusive, so 30 to 99 decorative blows are made.
            int amountBlows = r.Next(30, 100);
            for (int i = 0; i < amountBlows; i++)
            {
                // The scatter is widest along X (about ±500), then Z (±100), then Y (±50). These
                // blows are built with physics off, so they never collide or deal damage.
                new TBlow(_parent.Sprite.Body.Position + new Vector3(GetRandomVal(r, 1000), GetRandomVal(r, 100), GetRandomVal(r, 200)), 10, 10, _parent.GetOrientation() == Orientation.DEPTH, this, false);
            }
            
            

        }

        public bool IsActive()
        {
            return active;
        }

        public void SetActive(bool act)
        {
            active = act;
        }
        public override void Remove()
        {
            // Sets player speed to exactly 1 when the weapon is removed.
            Globals.speedPlayer = 1;
            if (_soundE != null)
                _soundE.Dispose();
            base.Remove();
        }

        public override bool CanShoot()
        {
           
            // The base check must also pass, and the 3000 ms cooldown must have run out.
            return base.CanShoot() && timeNeededToShootAgain <= 0;

        }

        /// <summary>
        /// Updates the weapon cooldown. Tracks if it can shoot again in the immediate frames
        /// </summary>
        /// <param name="parent"> Weapon owner, for tracking purpouses </param>
        /// <param name="gameTime"> Gametime, ofcourse. </param>

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }
            

            // Clears the flag once the cooldown has expired, independent of whether blows are
            // still alive.
            if (timeNeededToShootAgain <=0  && active)
            {
                active = false;
            }
        }



        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

    }
    /// <summary>
    /// One rising tornado segment. Only instances created with physics on join the physics world
    /// and handle contacts. The rest only animate and rise.
    /// </summary>
    public class TBlow : SpriteObject
    {
        private float _lifetime;
        /// <summary>
        /// Lifetime limit in milliseconds; the counter advances by game time scaled by
        /// Globals.speedEnemy.
        /// </summary>
        private float LIFETIME = 3000;
        private bool physics;
        private bool NoClipOppose;
        private TornadoBlow parent;
        /// <summary>
        /// Last hit time per robot, so one blow damages the same enemy at most once every TIMER
        /// milliseconds.
        /// </summary>
        private Dictionary<Robot, DateTime> enemiesHit;
        /// <summary>
        /// Minimum wall-clock gap in milliseconds between repeat hits on one robot; declared with
        /// new, so it hides the inherited member of that name.
        /// </summary>
        private new float TIMER = 500;

        public TBlow(Vector3 position, float width, float depth, bool xaxis, TornadoBlow p, bool physics = true) : base(new Box(position, width, 10, depth))
        {
            this.physics = physics;
            parent = p;
            // Creating any blow marks the weapon active, including the decorative ones.
            parent.SetActive(true);
            enemiesHit = new Dictionary<Robot, DateTime>();
            // Copies the owner sprite's rotation, so the blow faces the same way as the shooter.
            FullRotateZ = parent.GetParent().Sprite.FullRotateZ;
            TextureResizeFactor = .3f;
            AnimationSet = Globals.AnimationSets["TornadoBlow"];
            setAnimationSequence("Blow", false, 0, 0, -1, true);
            

            // The physics blow joins the Weapons collision group, drifts upward at 5 units/s and
            // gets an EntityTag pointing back to this object. That tag lets other contact handlers
            // identify it as a TornadoBlow.
            if (physics)
            {
                // BEPU PHYSICS
                MM25DGame.Instance.PhysicsSystem.Add(Body);
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
                Body.LinearVelocity = Vector3.Up * 5f;
                Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;

                NoClipOppose = false;

                // Link this object to the entity that collides.
                EntityTag e = new EntityTag();
                e.Owner = this;
                e.Type = (EntityTag.EntityType.TornadoBlow);
                e.extra = "Blow";
                Body.Tag = e;
            }
            if (xaxis)
            {
                RotateZ = (xaxis);
            }

            // Registering with the weapon lets Reset remove the blow early.
            p.Blows.Add(this);
        }

        /// <summary>
        /// Runs on each new contact point, so one touch can fire it several times; the enemiesHit
        /// timestamps limit how often damage repeats.
        /// </summary>
        private void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, ContactData contact)
        {

            // When attacking a robot.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies ||
                other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NCEnemies ||
                other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.CEnemies ||
                other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.QuickSandEnemies )
            {
                // Only enemies whose body tag names a Robot owner take damage; untagged bodies in
                // these groups are ignored.
                if ((other as EntityCollidable).Entity.Tag != null && ((other as EntityCollidable).Entity.Tag as EntityTag).Owner is Robot)
                {
                    Robot r = ((other as EntityCollidable).Entity.Tag as EntityTag).Owner as Robot;
                    
                    // The first contact deals 4 damage at once. Later contacts deal 4 only after
                    // more than 500 ms of real time. Example: hits at 0 ms, 300 ms and 600 ms
                    // damage at 0 and 600 only.
                    if (enemiesHit.ContainsKey(r))
                    {
                        if ((DateTime.Now - enemiesHit[r]).TotalMilliseconds > TIMER)
                        {
                            r.TakeDamage(damageID.TORNADOSHOT, 4);
                            enemiesHit[r] = DateTime.Now;
                        }
                    }
                        else
                    {
                        r.TakeDamage(damageID.TORNADOSHOT, 4);
                        enemiesHit.Add(r, DateTime.Now);
                    }
                }
            }

            // Enemy projectiles touching the blow are deleted, except WilyCapsuleProjectile and
            // BigSnakeyProjectile, which pass through.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EWeapons &&
                (other as EntityCollidable).Entity.Tag != null && ((other as EntityCollidable).Entity.Tag as EntityTag).Owner is Projectile)
            {
                Object o = ((other as EntityCollidable).Entity.Tag as EntityTag).Owner;
                if (!(o is WilyCapsuleProjectile) && !(o is BigSnakeyProjectile))
                    (((other as EntityCollidable).Entity.Tag as EntityTag).Owner as Projectile).Remove();
               
            }
            // Other players are hit only with Globals.FriendlyFire on; the blow's own shooter is
            // skipped. Player hits have no cooldown timestamp.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                if (Globals.FriendlyFire)
                {
                    Robot r = ((other as EntityCollidable).Entity.Tag as EntityTag).Owner as Robot;
                    if (r.Equals(parent.GetParent()))
                        return;
                    r.TakeDamage(damageID.TORNADOSHOT, 4);
                }
               

            }
        }

        public override void Update(GameTime gameTime)
        {
            // Leaving the stage screen deletes the blow immediately, before any lifetime or
            // movement update.
            if(!(MM25DGame.ScreenManager.Peek() is StageScreen))
            {
                parent.Blows.Remove(this);
                Remove();
                return; 

            }
            TextureResizeFactor = .3f;
            // Lifetime follows enemy speed. Example: at speedEnemy 0.5 a frame of 16 ms adds 8, so
            // the 3000 limit takes 6000 ms of game time.
            _lifetime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedEnemy;
            if (physics)
                Body.Position += Vector3.Up * 2;
            else
                Body.Position += Vector3.Up * 2 * Globals.speedEnemy;
            // Expiry clears the weapon's active flag even when other blows are still alive, then
            // drops this one from the world and the list.
            if (_lifetime > LIFETIME)
            {
                parent.SetActive(false);
                Remove();
                parent.Blows.Remove(this);
            }
            base.Update(gameTime);
        }
    }
}
