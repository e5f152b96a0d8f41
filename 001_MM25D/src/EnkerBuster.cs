/*
 * Defines three weapons and two projectiles. EnkerBusterBuster fires an EnkerBuster sphere when
 * its owner's sprite enters "StandShoot"; the shot's size comes from the damage counted since the
 * last discharge. ETank restores 28 life to its owner, takes itself out of the weapon list and
 * adds a new tank while the saved count for that player stays above zero. LaserTridentBuster
 * spawns box-shaped LaserTridentProjectile shots that pierce targets. The owner calls
 * UpdateByOwner on its update to refresh timers and the spawn offset, SolveInput to turn input
 * into a state, and CanShoot then Shoot to fire; the projectiles set their own velocity on each
 * Update and remove themselves once their lifetime runs out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Collidables.Events;


namespace MM25D
{
    /// <summary>
    /// A discharge weapon driven by the owner's animation rather than by Shoot: a projectile is
    /// spawned in UpdateByOwner once the owner's sprite sequence is "StandShoot", and the attack
    /// ends 1000 ms later.
    /// </summary>
    public class EnkerBusterBuster : Weapon
    {
        /// <summary>
        /// Offset from the owner's body position where the next discharge spawns. UpdateByOwner
        /// recomputes it after the spawn check, so each discharge uses the value from the previous
        /// update.
        /// </summary>
        Vector3 _PosShot;

        /// <summary>
        /// Selects the sign of the camera's Right vector for the discharge direction: true flies
        /// along -Right, false along +Right.
        /// </summary>
        bool _facingright;

        protected static Dictionary<Type, int> damageChart;

        #region Assets


        public static void Init()
        {
        }
        #endregion

        /// <summary>
        /// Milliseconds since the last discharge; the 1000 ms end-of-attack check is measured from
        /// the reset at discharge.
        /// </summary>
        float _elapsedShootAnim = 0;
        /// <summary>
        /// Set once a discharge has spawned during the current "StandShoot" run, so only one
        /// projectile is created per run; cleared when the attack ends.
        /// </summary>
        bool shot = false;
        /// <summary>
        /// Damage summed through IncreaseShotsTaken since the last discharge; it chooses the
        /// discharge level and is reset to 0 after each discharge.
        /// </summary>
        int amountShotsTaken = 0;
        Texture2D _icon;
        Texture2D _overlay;

        /// <summary>
        /// Loads the icon on the first call and caches it in an instance field, so each instance
        /// loads it once.
        /// </summary>
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/PharaohShotBuster");

            }
            return _icon;
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/PharaohShotBuster_QuickMenu");

            }
            return _overlay;
        }
        /// <summary>
        /// Aim direction built in SolveInput from the directional buttons; it stays zero unless a
        /// horizontal direction is held.
        /// </summary>
        Vector3 _lastDir = Vector3.Zero;
        /// <summary>
        /// Cooldown length in milliseconds, compared against _elapsedT.
        /// </summary>
        float _cooldownT = 500;
        /// <summary>
        /// -1 means no cooldown is running; Shoot sets it to 0 to start counting.
        /// </summary>
        float _elapsedT = -1;
        /// <summary>
        /// Recolours the energy-bar element by mapping pure red and pure white to the given
        /// colours. The bar colour matches the red replacement so the bar and its element look
        /// alike.
        /// </summary>
        public EnkerBusterBuster(bool player)
        {

            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            Dictionary<Color, Color> ppalette = new Dictionary<Color, Color>();
            ppalette.Add(new Color(255, 0, 0), new Color(255, 129, 112)); // R
            ppalette.Add(new Color(255, 255, 255), new Color(255, 204, 197)); // R




            _energyElement = SpriteObject.PalleteSwap(_energyElement, ppalette);
            _ammoConsumption = 1;
            _spriteSetID = 6;
            _player = player;
            _maxShots = 3;

            Ammo = 28;

            _barColor = new Color(255, 129, 112);


        }
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            EnkerBuster ebuster = null;
            // While charging is true, CanShoot returns false and SolveInput returns KeepAttacking;
            // UpdateByOwner clears it 1000 ms after the discharge.
            charging = true;

            if (ebuster != null)
            {



                if (_lastDir != Vector3.Zero)
                    ebuster.Shoot(Vector3.Zero, _lastDir);
                else
                    ebuster.Shoot(Vector3.Zero, Direction);




                _shotsFired++;

                _projectiles.Add(ebuster);

            }
            // Starts the cooldown; UpdateByOwner adds elapsed milliseconds and returns it to -1
            // once it reaches _cooldownT.
            _elapsedT = 0;
            return true;
        }
        /// <summary>
        /// Each call zeroes the Enker body's linear velocity before it answers, so checking whether
        /// it can shoot also stops the owner's movement.
        /// </summary>
        public override bool CanShoot()
        {

            ((_parent as Enker).NewBody.Body as Entity).LinearVelocity = Vector3.Zero;
            if (charging == true)
                return false;

            return true;
        }

        /// <summary>
        /// Adds damage to the counter that sets the next discharge's level: a total of 0 or 1 gives
        /// level 0, 2 or 3 gives level 1, and 4 or more gives level 2. For example, hits of 2 and 1
        /// make 3, which gives the medium shot.
        /// </summary>
        public void IncreaseShotsTaken(int damage)
        {
            amountShotsTaken += damage;
        }

        /// <summary>
        /// Stores the owner, advances the cooldown, spawns at most one discharge per "StandShoot"
        /// run, ends the attack 1000 ms after it, then recomputes facing and spawn offset for the
        /// next discharge. The owner must be an Enker for the casts used here.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            // The timer only advances while it is running, not while it holds the -1 idle
            // sentinel. With 16 ms frames it reaches 500 after 32 updates and is set back to -1.
            if (_elapsedT != -1)
                _elapsedT += (float)gameTime.ElapsedGameTime.Milliseconds;

            if (_elapsedT >= _cooldownT)

                _elapsedT = -1;

            _elapsedShootAnim += gameTime.ElapsedGameTime.Milliseconds;
            // The shot flag keeps the spawn to the first update of each "StandShoot" run, even
            // though the sequence name stays the same for many updates.
            if ((_parent as Enker).Sprite.GetAnimSequence().Equals("StandShoot") && shot == false)
            {

                shot = true;

                EnkerBuster ebuster;
                // Level 0 builds a sphere of radius 2.4, level 1 a sphere of 4.25, and level 2 a
                // sphere of 5.75, each dealing level + 1 damage.
                if (amountShotsTaken <= 1)
                {
                    ebuster = new EnkerBuster(((_parent as Enker).NewBody.Body as Entity).Position + _PosShot, 0, _player, _parent.Sprite.RotateZ, _parent, 0);
                    AudioPlayer.PlaySfx("enker_discharge_small");
                }
                else if (amountShotsTaken <= 3)
                {
                    ebuster = new EnkerBuster(((_parent as Enker).NewBody.Body as Entity).Position + _PosShot, 0, _player, _parent.Sprite.RotateZ, _parent, 1);
                    AudioPlayer.PlaySfx("enker_discharge_small");
                }

                else
                {
                    ebuster = new EnkerBuster(((_parent as Enker).NewBody.Body as Entity).Position + _PosShot, 0, _player, _parent.Sprite.RotateZ, _parent, 2);
                    AudioPlayer.PlaySfx("enker_discharge_big");
                }

                // The spawn position argument is not used by EnkerBuster.Shoot; only the direction
                // is stored, and Update turns it into velocity.
                ebuster.Shoot(ebuster.Body.Position,
                        _facingright ?
                        -MM25DGame.Instance.Camera.Right(_parent) :
                         MM25DGame.Instance.Camera.Right(_parent));

                Ammo -= 1;

                _cooldownT = 500;
                // Clears the damage total so the next discharge starts at level 0 unless more
                // damage arrives.
                amountShotsTaken = 0;

                _elapsedShootAnim = 0;
            }

            // Once 1000 ms have passed since the discharge, all attack flags are released and the
            // owner goes back to Idle, which lets CanShoot return true again.
            if ((_parent as Enker).Sprite.GetAnimSequence().Equals("StandShoot") && _elapsedShootAnim >= 1000)
            {
                (_parent as Enker).Attacking = false;
                pressed = false;
                shot = false;
                charging = false;
                (_parent as Enker).State = EnemyStates.Idle;
            }

            // The first expression is an exclusive-or of MirrorHz and InvertMovement. In FLAT1 it
            // is negated when movement is not inverted; for example, MirrorHz true with
            // InvertMovement false gives true, then false.
            if (_parent.GetOrientation() == Orientation.FLAT1)
            {

                _facingright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                            (!parent.Sprite.MirrorHz && _parent.InvertMovement());

                if (!_parent.InvertMovement())
                    _facingright = !_facingright;


            }
            // In DEPTH the exclusive-or result is negated in both branches, so the outcome is the
            // same whichever way InvertMovement points.
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                _facingright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                            (!parent.Sprite.MirrorHz && _parent.InvertMovement());

                if (_parent.InvertMovement())
                    _facingright = !_facingright;
                else
                    _facingright = !_facingright;


            }

            // Default for orientations other than FLAT1 and DEPTH: MirrorHz when movement is
            // inverted, otherwise its negation.
            bool invert = parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            if (_parent.GetOrientation() == Orientation.FLAT1)
            {
                invert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                            (!parent.Sprite.MirrorHz && _parent.InvertMovement());

                if (!_parent.InvertMovement())
                    invert = !invert;
                else
                    invert = !invert;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                invert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                            (!parent.Sprite.MirrorHz && _parent.InvertMovement());

                if (!_parent.InvertMovement())
                    invert = !invert;


            }
            // Picks the spawn offset as 11 units along the camera's Right vector, with the side
            // set by invert and InvertMovement, and adds height by pose: 2 on the ground, 3 on a
            // ladder and 4 in the air. The ground test comes first, so a grounded owner never gets
            // the ladder height.
            Vector3 addPos;
            if (invert && (parent as ProtoMan).NewBody.isTouchingGround())
            {
                if (parent.InvertMovement())
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 2f;

            }
            else if ((parent as ProtoMan).NewBody.isTouchingGround())
            {
                if (parent.InvertMovement())
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 2f;
            }
            else if (invert && (parent as ProtoMan).State == EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 3f;
            }
            else if ((parent as ProtoMan).State == EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 3f;
            }
            else if (invert)
            {
                if (parent.InvertMovement())
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 4f;
            }
            else
            {
                if (parent.InvertMovement())
                    addPos = -MM25DGame.Instance.Camera.Right(_parent) * 11;
                else
                    addPos = MM25DGame.Instance.Camera.Right(_parent) * 11;

                addPos.Y += 4f;
            }
            _PosShot = addPos;


            // Hold time only accumulates while the button is latched and the owner is not on a
            // TornadoPlatform; otherwise it resets. SolveInput compares it against 500 ms.
            if (pressed && (_parent as ProtoMan).State != EnemyStates.TornadoPlatform)

                timePressed += (float)gameTime.ElapsedGameTime.Milliseconds;

            else

                timePressed = 0;
        }

        /// <summary>
        /// Set by Shoot and cleared by UpdateByOwner when the attack ends; it blocks new input
        /// while the discharge plays out.
        /// </summary>
        bool charging = false;
        /// <summary>
        /// Milliseconds the shoot button has been held while latched.
        /// </summary>
        float timePressed = 0;
        /// <summary>
        /// Latched by a shoot press and cleared on release or when the attack ends.
        /// </summary>
        bool pressed = false;

        /// <summary>
        /// Returns Nothing when no owner is set yet and KeepAttacking while charging; otherwise it
        /// moves the shot offset forward, rebuilds the aim direction and turns the shoot button
        /// into a state.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {

            if (_parent == null)
                return EnemyStates.Nothing; // No cambio de estado


            if (charging == true)
                return EnemyStates.KeepAttacking;



            if (_parent.InvertMovement() ? _parent.Sprite.MirrorHz : !_parent.Sprite.MirrorHz)
                _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 11;
            else
                _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 11;
            // Only a ProtoMan owner gets a vertical adjustment: 0 on the ground, 3 on a ladder and
            // 3.9 in the air.
            if (_parent is ProtoMan)
            {

                if ((_parent as ProtoMan).NewBody.isTouchingGround())
                    _posToAdd.Y += 0f;
                else if ((_parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y += 3f;
                else
                    _posToAdd.Y += 3.9f;
            }
            // The aim direction is rebuilt from scratch on each call, so a direction is not held
            // over once its button is let go.
            _lastDir = Vector3.Zero;



            if (pinput.Shoot == ButtonStatePlus.Pressed)
            {
                // Calling CanShoot here also zeroes the Enker body's velocity. An already latched
                // press stays latched even while CanShoot would refuse.
                if (CanShoot() || pressed)
                {
                    pressed = true;
                }

            }
            if (pinput.Up == ButtonStatePlus.Pressed)
            {
                _lastDir.Y += 1;
            }
            if (pinput.Down == ButtonStatePlus.Pressed)
            {
                _lastDir.Y += -1;
            }
            if (pinput.Left == ButtonStatePlus.Pressed)
            {
                _lastDir += -MM25DGame.Instance.Camera.Right(_parent);
            }
            if (pinput.Right == ButtonStatePlus.Pressed)
            {
                _lastDir += MM25DGame.Instance.Camera.Right(_parent);
            }
            // A purely vertical direction is discarded; for example, Up alone gives (0,1,0), which
            // becomes zero, while Up with Right keeps (0,1,0) plus Right.
            if (_lastDir.X == 0 && _lastDir.Z == 0)
            {
                _lastDir = Vector3.Zero;
            }
            if (pinput.Shoot == ButtonStatePlus.Released)
            {
                // A hold of more than 500 ms returns KeepAttacking and leaves pressed set. A
                // shorter hold clears the latch and returns Nothing, with or without enough ammo.
                if (timePressed > 500)
                {
                    return EnemyStates.KeepAttacking;
                }
                else
                {
                    if (Ammo < _ammoConsumption)
                    {
                        pressed = false;
                        return EnemyStates.Nothing;
                    }
                    else
                        pressed = false;
                }
            }

            return EnemyStates.Nothing; // No Ataca



        }

    }

    /// <summary>
    /// Projectile for the Enker discharge. Its sphere radius, animation, damage and damage ID all
    /// follow from level, and it goes to the player or enemy weapon collision group depending on
    /// player.
    /// </summary>
    public class EnkerBuster : Projectile
    {
        Vector3 startpos;

        Vector3 InitialDir;

        int level;

        /// <summary>
        /// Enker's discharge: level 0, 1 or 2 gives the small, medium or big shot.
        /// </summary>
        public EnkerBuster(Vector3 position, float init, bool player, bool ZAxis, Robot owner, int level)
            : base(new Sphere(position, level == 2 ? 5.75f : (level == 1 ? 4.25f : 2.4f)), damageID.ENKERSHOTS, ZAxis, owner)
        {
            // Damage is level + 1, so levels 0, 1 and 2 deal 1, 2 and 3.
            this.level = level;
            Body.CollisionInformation.CollisionRules.Group = player ? CollisionDefinitions.CollisionGroups.Weapons : CollisionDefinitions.CollisionGroups.EWeapons;
            _maxLifeTime = 1.5f;
            startpos = position;
            _player = player;
            TextureResizeFactor = 0.3f;
            CenterOffsetY = -15;
            AnimationSet = Globals.AnimationSets["Pharaoh Shot"];
            setAnimationSequence(level == 2 ? "Big" : (level == 1 ? "Medium" : "Small"));
            Damage = level + 1;
            _did = level == 2 ? damageID.ENKERSHOTL : (level == 1 ? damageID.ENKERSHOTM : damageID.ENKERSHOTS);
            // Only the big shot carries on after killing a target.
            DoNotDestroyIfKills = level == 2;
            speed = 190;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            Body.Tag = tag;
        }

        /// <summary>
        /// Only records the direction; the spawn position was already fixed by the constructor, and
        /// velocity is applied in Update.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;
        }


        /// <summary>
        /// While active, velocity is reapplied from the stored direction on every update, so
        /// outside forces cannot change its path. While inactive, lifetime builds up scaled by
        /// speedPlayer, and the projectile is removed at 1.5. A terminate request removes it at
        /// once.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            if (isActive)
                _body.LinearVelocity = _flyDirection * speed * Globals.speedEnemy;
            if (!isActive)
            {
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

                if (_lifeTime >= _maxLifeTime)
                    Remove();
            }
            if (_terminate)
                Remove();
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// A single-use refill item held in the weapon list; its icon and overlay are static, so every
    /// ETank shares one loaded texture.
    /// </summary>
    public class ETank : Weapon
    {
        Robot owner;

        static Texture2D _icon;

        static Texture2D _overlay;

        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/ETank");
            }
            return _icon;
        }
        public static void Init()
        {
        }
        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/WeaponBars/Etank_QuickMenu");
            }
            return _overlay;
        }
        /// <summary>
        /// Recolours near-black pixels of the bar textures to grey.
        /// </summary>
        public override void Initialize()
        {
            _energyElement = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> ppalette = new Dictionary<Color, Color>();
            ppalette.Add(new Color(5, 5, 5), new Color(112, 112, 112));

            _energyElement = SpriteObject.PalleteSwap(_energyElement, ppalette);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, ppalette);
        }
        /// <summary>
        /// Keeps the robot it refills and recolours the energy-bar textures by mapping pure red and
        /// pure white to the given colours.
        /// </summary>
        public ETank(Robot r)
        {
            _maxShots = 1;
            Ammo = 28;
            _barColor = Color.LightBlue;
            owner = r;

            _energyElement = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            Dictionary<Color, Color> ppalette = new Dictionary<Color, Color>();
            ppalette.Add(new Color(255, 0, 0), new Color(0, 115, 247)); // R
            ppalette.Add(new Color(255, 255, 255), new Color(0, 255, 255)); // R

            _energyElement = SpriteObject.PalleteSwap(_energyElement, ppalette);
            _energyElementQM = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, ppalette);

        }

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {

        }
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Idle;
        }
        /// <summary>
        /// Refuses at exactly 28 life or at 0 or below. Otherwise it adds 28 life, removes itself
        /// from the owner's weapons, lowers the saved tank count for that player, and adds a new
        /// ETank if any remain. For example, a count of 2 drops to 1 and a new tank is added; a
        /// count of 1 drops to 0 and none is.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {

            if (owner.Life == 28 || owner.Life <= 0) return false;

            Globals.noetanks = false;
            owner.Life += 28;
            // The tank is removed before Weapons[0] is chosen, so the fallback weapon is never
            // this tank.
            owner.Weapons.Remove(this);
            if ((Position != Direction) || Position != Vector3.Zero)
                owner.Weapon = owner.Weapons[0];

            // Player 0's robot uses the first saved count; any other owner uses the second.
            if (owner.Equals(MM25DGame.Instance.Players[0].Robot))
            {
                Configuration.Data.Save.etank1--;
            }
            else
            {
                Configuration.Data.Save.etank2--;
            }

            if (owner.Equals(MM25DGame.Instance.Players[0].Robot))
            {
                if (Configuration.Data.Save.etank1 > 0)
                    (owner as ProtoMan).Weapons.Add(new ETank(owner));
            }
            else
            {
                if (Configuration.Data.Save.etank2 > 0)
                    (owner as ProtoMan).Weapons.Add(new ETank(owner));
            }

            Remove();


            return true;
        }
        public override bool CanShoot()
        {

            // At exactly 28 life the tank cannot be used; any other value defers to the base rule.
            if (owner.Life == 28) return false;

            return base.CanShoot();
        }
    }

    /// <summary>
    /// A trident weapon whose shots spawn at an offset kept up to date by UpdateByOwner. A
    /// BadBoxArtMegaMan owner gets a larger offset, and its shots stop when they touch stage
    /// blocks.
    /// </summary>
    public class LaserTridentBuster : Weapon
    {

        Texture2D _icon;
        Texture2D _overlay;

        /// <summary>
        /// Delay copied into timeNeededToShootAgain on each shot. At 0, no delay is added between
        /// shots.
        /// </summary>
        float timeToReload = 0;
        /// <summary>
        /// Remaining delay in milliseconds, counted down in UpdateByOwner; CanShoot requires it to
        /// be 0 or less.
        /// </summary>
        float timeNeededToShootAgain = 0;

        public static void Init()
        {
        }

        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/LaserTrident");

            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Overlays/WeaponBars/LaserTrident_QuickMenu");

            }
            return _overlay;
        }

        public LaserTridentBuster(bool player)
        {
            _maxShots = 3;
            Ammo = 28;

            _ammoConsumption = 1;

            _barColor = new Color(113, 130, 246);

            _spriteSetID = 5;

            _useBusterAnim = true;

            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");

            Dictionary<Color, Color> ppalette = new Dictionary<Color, Color>();
            ppalette.Add(new Color(255, 0, 0), new Color(113, 130, 246)); // R
            ppalette.Add(new Color(255, 255, 255), new Color(231, 191, 60)); // R

            _energyElement = SpriteObject.PalleteSwap(_energyElement, ppalette);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, ppalette);

        }
        /// <summary>
        /// Spawns at Position plus the offset from the last UpdateByOwner, uses ammo, starts the
        /// reload delay, records the projectile and plays the sound.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            LaserTridentProjectile ltp = new LaserTridentProjectile(Position + _posToAdd, 1, true, _parent.Sprite.RotateZ, _parent);



            ltp.ltbuster = this;
            if (_parent is BadBoxArtMegaMan)
            {
                // For this owner the projectile ends when it touches a stage block; the handler
                // finds the projectile through the body tag set below.
                ltp.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            }


            Ammo -= _ammoConsumption;

            ltp.Shoot(Position, Direction);

            timeNeededToShootAgain = timeToReload;

            _projectiles.Add(ltp);

            AudioPlayer.PlaySfx("laser_trident");

            // Replaces the tag the projectile constructor set. The contact handler reads extra
            // from this tag, so the tag has to be in place before any contact occurs.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.extra = ltp;
            ltp.Body.Tag = tag;

            return true;
        }

        public override bool CanShoot()
        {
            return base.CanShoot() && timeNeededToShootAgain <= 0;
        }


        /// <summary>
        /// Marks the projectile for termination when it touches the StageBlock group; the
        /// projectile's Update then removes it.
        /// </summary>
        private void Events_ContactCreated(EntityCollidable sender, BEPUphysics.Collidables.Collidable other,
            BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                ((sender.Entity.Tag as EntityTag).extra as LaserTridentProjectile).Terminate = true;
            }

        }



        /// <summary>
        /// Counts down the reload delay and rebuilds the spawn offset from zero. The owner must be
        /// a ProtoMan for the casts in the height step.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (timeNeededToShootAgain > 0)
            {

                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }

            _posToAdd = Vector3.Zero;
            #region *** Offset for positioning shot ***
            // The base value is the exclusive-or of MirrorHz and InvertMovement. FLAT1 always
            // negates it; DEPTH negates it when movement is not inverted and again when the sprite
            // is fully rotated.
            bool invert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                          (!parent.Sprite.MirrorHz && _parent.InvertMovement());
            if (_parent.GetOrientation() == Orientation.FLAT1)
            {
                invert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                         (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                invert = !invert;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                invert = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) ||
                         (!parent.Sprite.MirrorHz && _parent.InvertMovement());



                if (!_parent.InvertMovement())
                    invert = !invert;

                if (parent.Sprite.FullRotateZ)
                    invert = !invert;

            }
            // The two InvertMovement branches together put the offset on -Right when invert
            // differs from InvertMovement and on +Right otherwise. This owner uses 15 units and
            // heights of 2, 3 or 4.5 for ground, ladder or air, then returns before the default
            // offset.
            if (_parent is BadBoxArtMegaMan)
            {


                if (!_parent.InvertMovement())
                {

                    if (invert)
                        _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 15;
                    else
                        _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 15;

                }


                if (_parent.InvertMovement())
                {
                    if (!invert)
                        _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 15;
                    else
                        _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 15;
                }


                if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                    _posToAdd.Y += 2f;
                else if ((parent as ProtoMan).State == EnemyStates.Ladder)
                {
                    _posToAdd.Y += 3f;
                }

                else
                {
                    _posToAdd.Y += 4.5f;
                }



                return;
            }
            // Default owners use the same side rule at 12 units, with heights of 0.2 on the ground
            // (not on a ladder), 3 on a ladder and 4.5 in the air.
            if (!_parent.InvertMovement())
            {
                if (invert)
                    _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 12;
                else
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 12;
            }
            if (_parent.InvertMovement())
            {
                if (!invert)
                    _posToAdd += -MM25DGame.Instance.Camera.Right(_parent) * 12;
                else
                    _posToAdd += MM25DGame.Instance.Camera.Right(_parent) * 12;
            }

            if ((parent as ProtoMan).NewBody.isTouchingGround() && (parent as ProtoMan).State != EnemyStates.Ladder)
                _posToAdd.Y += 0.2f;
            else if ((parent as ProtoMan).State == EnemyStates.Ladder)
            {
                _posToAdd.Y += 3f;
            }

            else
            {
                _posToAdd.Y += 4.5f;
            }
            #endregion
        }
        /// <summary>
        /// Input never changes the owner's state for this weapon.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {

            return EnemyStates.Nothing;

        }

    }

    /// <summary>
    /// A piercing box projectile, 9 by 6 by 9, that is not destroyed on hit or on kill, deals 2
    /// damage and lasts 1.5 seconds of scaled lifetime.
    /// </summary>
    public class LaserTridentProjectile : Projectile
    {
        bool player;
        Vector3 startpos;

        Vector3 endpos = Vector3.Zero;

        /// <summary>
        /// Base speed, multiplied by the direction and Globals.speedEnemy when velocity is set.
        /// </summary>
        private float BULLETSPEED = 145;

        private Vector3 BBAMO = new Vector3(16, 0, 16);

        Vector3 InitialDir;

        public LaserTridentBuster ltbuster;

        public LaserTridentProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Box(position, 9, 6, 9), damageID.LASERTRIDENT, ZAxis, owner)
        {



            GetsDestroyed = false;
            DoNotDestroyIfKills = true;

            _damage = 2;
            pierces = true;
            AlwaysVisible = true;

            _maxLifeTime = 1.5f;

            startpos = position;

            this.player = player;


            Damage = 2;
            CenterOffsetY = -18;
            TextureResizeFactor = 0.3f;



            this.AnimationSet = Globals.AnimationSets["Laser Trident"];
            setAnimationSequence("Trident", false, 0, 0, -1, true);

            this.owner = owner;
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;
            Body.Tag = tag;

        }


        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            _flyDirection = Direction;
            InitialDir = Direction;

            // The expression reduces to the negation of the owner's MirrorHz whatever
            // InvertMovement is; for example, owner MirrorHz false gives true in both cases.
            MirrorHz = (!owner.Sprite.MirrorHz || owner.InvertMovement()) && (!owner.Sprite.MirrorHz || !owner.InvertMovement());


            FullRotateZ = owner.Sprite.FullRotateZ;

            // Sets the starting velocity at once, so the shot moves before its first Update.
            _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
        }

        public override void Update(GameTime gameTime)
        {
            // While physics is paused, the lifetime stops too, so a paused shot is not removed
            // early.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            if (_active)
            {
                // For this owner the shot flies straight for the first 0.05 s, then curves down.
                // Each update scales horizontal velocity by 0.9 and by the absolute direction
                // component, and adds twice gravity scaled by frame time. For example, with
                // InitialDir (1,0,0), an X of 145 becomes 130.5 and Z becomes 0.
                if (this.owner is BadBoxArtMegaMan)
                {
                    if (_lifeTime < 0.05f)
                        _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;
                    else

                    {
                        _body.LinearVelocity = new Vector3((Body.LinearVelocity.X * 0.9F) * (float)Math.Abs(InitialDir.X)
                                                                       , _body.LinearVelocity.Y
                                                                       , (Body.LinearVelocity.Z * 0.9F) * (float)Math.Abs(InitialDir.Z));
                        _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * 2 * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
                    }
                }
                else

                    _body.LinearVelocity = InitialDir * BULLETSPEED * Globals.speedEnemy;

            }


            // Removed at the end of its lifetime, when it is no longer visible, or when it has
            // been marked for termination.
            if ((_lifeTime >= _maxLifeTime) || !Visible || _terminate)
                Remove();
            base.Update(gameTime);
        }
    }
}
