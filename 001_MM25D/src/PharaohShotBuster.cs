/*
 * Charges and fires a player weapon whose shot size depends on how long the shoot input is held.
 * SolveInput reads input and sets the pressed flag and vertical aim. UpdateByOwner runs each
 * frame: it advances the cooldown, picks spawn offsets from facing, ground and ladder state, and
 * while pressed counts timePressed and spawns a PharaohSphere that hovers over the owner. Shoot
 * reads timePressed to choose a small, medium or big PharaohShot, or, for a BadBoxArtMegaMan owner
 * at full charge, damages every on-screen damageable Robot instead. _elapsedT and _cooldownT are
 * shared by Shoot, CanShoot and UpdateByOwner to gate firing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;


namespace MM25D
{
    public class PharaohShotBuster : Weapon
    {
        protected static Dictionary<Type, int> damageChart;
        private PharaohSphere _sphere;
        private PharaohShotExplosionsEffect _explosion;
        /// <summary>
        /// Vertical aim set by SolveInput, with a Y of +1, -1 or 0. Shoot adds it to the requested
        /// direction and then clears it.
        /// </summary>
        private Vector3 _lastDir = Vector3.Zero;
        /// <summary>
        /// Cooldown length in milliseconds after the last shot. Shoot sets it per tier: 250 for
        /// small, 500 for medium and big.
        /// </summary>
        private float _cooldownT = 500f; //in ms
        /// <summary>
        /// A value of -1 means no cooldown is running and a shot is allowed. Otherwise it holds the
        /// milliseconds since the last shot, advanced by UpdateByOwner.
        /// </summary>
        private float _elapsedT = -1;
        private Vector3 _PosShot;
        private bool _facingright;
        private Texture2D _icon;
        private Texture2D _overlay;

        /// <summary>
        /// Removes the charge sphere and clears timePressed, so a following Shoot counts as
        /// uncharged unless charging resumes. Leaves the sphere field null either way and does
        /// nothing to a sphere when none exists.
        /// </summary>
        public void DeleteSphere()
        {
            if (_sphere != null) _sphere.Remove();
            _sphere = null;
            timePressed = 0f;
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Loaded on the first request and cached in _icon for later calls. GetOverlay follows the
        /// same pattern.
        /// </summary>
        public override Texture2D GetIcon()
        {
            if (_icon == null)
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/PharaohShot");
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/PharaohShot_QuickMenu");
            return _overlay;
        }

        /// <summary>
        /// The constructor added the explosion effect to the game's components, so it is removed
        /// together with the weapon.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            _explosion.Remove();
        }

        /// <summary>
        /// Creates the explosion effect hidden and registers it as a game component up front, so
        /// the full-charge branch of Shoot only has to show it. The weapon starts with 28 ammo,
        /// uses one unit per normal shot and has a _maxShots of 3.
        /// </summary>
        public PharaohShotBuster(bool player)
            : base()
        {
            this._explosion = new PharaohShotExplosionsEffect();
            MM25DGame.Instance.Components.Add(this._explosion);
            this._explosion.Show = false;

            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            // Recolours the energy bar sprites: pure red and pure white pixels are replaced by the
            // two tints, the first of which is also _barColor.
            Dictionary<Color, Color> colsReplace = new Dictionary<Color, Color>();
            colsReplace.Add(new Color(255, 000, 000), new Color(255, 129, 112));
            colsReplace.Add(new Color(255, 255, 255), new Color(255, 204, 197));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, colsReplace);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, colsReplace);
            _ammoConsumption = 1;
            _spriteSetID = 6;
            _player = player;
            _maxShots = 3;
            Ammo = 28;
            _barColor = new Color(255, 129, 112);
        }


        /// <summary>
        /// Chooses the tier from timePressed: under 500 ms gives a small shot (tier 1), 500 to 999
        /// ms a medium one (tier 2), and 1000 ms or more a big one (tier 3). Each branch first
        /// drops the charge sphere. The spawn point, Position plus the tier's offset from
        /// UpdateByOwner, goes to the shot's constructor, while the shot is launched with
        /// Vector3.Zero as its position.
        /// </summary>
        override public bool Shoot(Vector3 Position, Vector3 Direction)
        {
            PharaohShot shot;

            //small and medium bullets shoot when key is released (but also stop sphere)
            if (timePressed < 500f)
            {
                DeleteSphere();
                shot = new PharaohShot(Position + offsetSmallProj, 0.0f, _player, _parent.Sprite.RotateZ, _parent, 1);
                AudioPlayer.PlaySfx("pharaoh_shot_small_and_medium");
                Ammo -= 1;
                // Small shots cost one ammo and allow firing again after 250 ms.
                _cooldownT = 250f;
            }
            else if (timePressed < 1000f)
            {
                DeleteSphere();
                // Clearing pressed ends the charge, so UpdateByOwner resets timePressed to zero on
                // its next call.
                pressed = false;
                _PosShot += new Vector3(1.3f, -1.7f, 0f);
                shot = new PharaohShot(Position + offsetMediumProj, 0.0f, _player, _parent.Sprite.RotateZ, _parent, 2);
                AudioPlayer.PlaySfx("pharaoh_shot_small_and_medium");
                Ammo -= 1;
                _cooldownT = 500f;
            }
            //big bullets trigger after 1 second
            else
            {
                DeleteSphere();
                _PosShot += new Vector3(4.5f, -1.9f, 0f);
                // A BadBoxArtMegaMan owner fires no projectile at full charge. The explosion
                // effect is shown, re-added first if it is no longer among the game's components,
                // and damage is applied directly.
                if (_parent is BadBoxArtMegaMan)
                {
                    if (!MM25DGame.Instance.Components.Contains(_explosion))
                        MM25DGame.Instance.Components.Add(this._explosion);

                    _explosion.Show = true;
                    // Targets are gathered first and damaged afterwards, so DoDamage is never
                    // called while the component collection is being enumerated. A target must be
                    // a Robot that is IDamageable and has a sprite that is on screen.
                    List<Robot> enemies = new List<Robot>();
                    foreach (GameComponent c in MM25DGame.Instance.Components)
                    {
                        if (c is Robot && c is IDamageable && (c as Robot).Sprite != null && (c as Robot).Sprite.OnScreen())
                        {
                            enemies.Add(c as Robot);

                            // The damage sound plays once per target, except for ProtoMan targets.
                            if (!(c is ProtoMan))
                                AudioPlayer.PlaySfx("damage_enemy");
                        }
                    }
                    // Each gathered target takes 4 damage of type PHARAOHSHOTL.
                    while (enemies.Count > 0)
                    {
                        ((IDamageable)enemies[0]).DoDamage(damageID.PHARAOHSHOTL, 4);
                        enemies.RemoveAt(0);
                    }
                    Ammo -= 2;
                    pressed = false;
                    // _elapsedT stays at -1, so unlike the other tiers no cooldown starts.
                    // Returning false reports that nothing was added to _projectiles or counted in
                    // _shotsFired.
                    _elapsedT = -1;
                    _cooldownT = 2f;
                    return false;
                }
                else
                {
                    shot = new PharaohShot(Position + offsetBigProj, 0.0f, _player, _parent.Sprite.RotateZ, _parent, 3);
                    AudioPlayer.PlaySfx("pharaoh_shot_big");
                }
                // Big shots cost two ammo and use the 500 ms cooldown.
                Ammo -= 2;
                pressed = false;
                _cooldownT = 500f;
            }


            // With _lastDir (0,1,0) from an Up press and Direction (1,0,0), the shot receives
            // (1,1,0). _lastDir is then cleared, so the aim applies to one shot only.
            if (_lastDir != Vector3.Zero)
            {
                shot.Shoot(Vector3.Zero, _lastDir + Direction);
                _lastDir = Vector3.Zero;
            }
            else
                shot.Shoot(Vector3.Zero, Direction);

            _shotsFired++;
            _projectiles.Add(shot);
            // Starts the cooldown clock that UpdateByOwner advances and CanShoot checks.
            _elapsedT = 0;
            return true;
        }

        /// <summary>
        /// A charge held past 1000 ms may fire regardless of the cooldown or the base class check.
        /// Otherwise both the base check and an idle cooldown (_elapsedT of -1) are required.
        /// </summary>
        override public bool CanShoot()
        {
            if (timePressed > 1000f)
                return true;
            else
                return base.CanShoot() && _elapsedT == -1;
        }

        /// <summary>
        /// Runs every frame for the owning robot. The owner must be a ProtoMan, because the
        /// as-casts below are dereferenced without a null check. When the owner's Life is at or
        /// below zero, the sphere is deleted and the charge time cleared at the start of the call.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            _parent = parent;
            if (parent.Life <= 0)
                DeleteSphere();

            // Cooldown example: after a small shot _elapsedT is 0 and _cooldownT is 250. With 16
            // ms frames, _elapsedT reaches 256 on the sixteenth frame and is set back to -1, which
            // lets CanShoot pass again.
            if (_elapsedT != -1)
                _elapsedT += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsedT >= _cooldownT)
                _elapsedT = -1f;

            // _facingright is only recomputed for the LEFT and DEPTH orientations and otherwise
            // keeps its previous value. For LEFT the two steps reduce to !MirrorHz.
            if (_parent.GetOrientation() == Orientation.LEFT)
            {
                _facingright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (!_parent.InvertMovement())
                    _facingright = !_facingright;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                _facingright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (_parent.InvertMovement())
                    _facingright = !_facingright;
                else
                    _facingright = !_facingright;
            }

            // Default facing is MirrorHz when movement is inverted, else !MirrorHz. Traced through
            // the branches below, LEFT gives the same result as this default, while DEPTH reduces
            // to !MirrorHz whatever InvertMovement returns.
            bool faceright = parent.InvertMovement() ? parent.Sprite.MirrorHz : !parent.Sprite.MirrorHz;
            if (_parent.GetOrientation() == Orientation.LEFT)
            {
                faceright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (!_parent.InvertMovement())
                    faceright = !faceright;
                else
                    faceright = !faceright;
            }
            if (_parent.GetOrientation() == Orientation.DEPTH)
            {
                faceright = (parent.Sprite.MirrorHz && !_parent.InvertMovement()) || (!parent.Sprite.MirrorHz && _parent.InvertMovement());
                if (!_parent.InvertMovement())
                    faceright = !faceright;
            }

            // Six cases are checked in order: grounded and facing right, grounded, on a ladder
            // facing right, on a ladder, airborne facing right, and airborne otherwise. Each sets
            // _PosShot to the camera's right vector for the owner scaled by 11, with a sign that
            // depends on InvertMovement and facing. Each also picks the per-tier spawn offsets
            // that Shoot adds to the shot position.
            if (faceright && (_parent as ProtoMan).NewBody.isTouchingGround() && (_parent as ProtoMan).State != EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                {
                    // When CurrentIgnoredAxisISZ is true the offsets lie on X, otherwise on Z.
                    // Facing right on the ground uses -12 and -15.5 on X but +12 and +15.5 on Z,
                    // and the grounded facing-left case flips both signs.
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-12, 0, 0);
                        offsetMediumProj = new Vector3(-15.5f, 0, 0);
                        offsetBigProj = new Vector3(-15.5f, 0, 0);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 0, 12);
                        offsetMediumProj = new Vector3(0, 0, 15.5f);
                        offsetBigProj = new Vector3(0, 0, 15.5f);
                    }
                }

                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-12, 0, 0);
                        offsetMediumProj = new Vector3(-15.5f, 0, 0);
                        offsetBigProj = new Vector3(-15.5f, 0, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 0, 12);
                        offsetMediumProj = new Vector3(0, 0, 15.5f);
                        offsetBigProj = new Vector3(0, 0, 15.5f);
                    }
                }
                // Grounded shots raise _PosShot by 2, ladder shots by 3 and airborne shots by 4.
                _PosShot.Y += 2f;
            }

            else if ((_parent as ProtoMan).NewBody.isTouchingGround() && (_parent as ProtoMan).State != EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(12, 0, 0);
                        offsetMediumProj = new Vector3(15.5f, 0, 0);
                        offsetBigProj = new Vector3(15.5f, 0, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 0, -12);
                        offsetMediumProj = new Vector3(0, 0, -15.5f);
                        offsetBigProj = new Vector3(0, 0, -15.5f);
                    }
                }

                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(12, 0, 0);
                        offsetMediumProj = new Vector3(15.5f, 0, 0);
                        offsetBigProj = new Vector3(15.5f, 0, 0);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 0, -12);
                        offsetMediumProj = new Vector3(0, 0, -15.5f);
                        offsetBigProj = new Vector3(0, 0, -15.5f);
                    }
                }

                _PosShot.Y += 2f;
            }

            else if (faceright && (_parent as ProtoMan).State == EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        // On a ladder the offsets also lift the shot by 3. The medium shot sits
                        // nearer the owner (12) than the small and big ones (15).
                        offsetSmallProj = new Vector3(0, 3, 15);
                        offsetMediumProj = new Vector3(0, 3, 12);
                        offsetBigProj = new Vector3(0, 3, 15);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 3, 15);
                        offsetMediumProj = new Vector3(0, 3, 12);
                        offsetBigProj = new Vector3(0, 3, 15);
                    }
                }

                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-15, 3, 0);
                        offsetMediumProj = new Vector3(-12, 3, 0);
                        offsetBigProj = new Vector3(-15, 3, 0);
                    }
                    else if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-15, 3, 0);
                        offsetMediumProj = new Vector3(-12, 3, 0);
                        offsetBigProj = new Vector3(-15, 3, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 3, 15);
                        offsetMediumProj = new Vector3(0, 3, 12);
                        offsetBigProj = new Vector3(0, 3, 15);
                    }
                }

                _PosShot.Y += 3f;
            }
            else if ((_parent as ProtoMan).State == EnemyStates.Ladder)
            {
                if (parent.InvertMovement())
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(15, 3, 0);
                        offsetMediumProj = new Vector3(12, 3, 0);
                        offsetBigProj = new Vector3(15, 3, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 3, -15);
                        offsetMediumProj = new Vector3(0, 3, -12);
                        offsetBigProj = new Vector3(0, 3, -15);
                    }
                }

                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(15, 3, 0);
                        offsetMediumProj = new Vector3(12, 3, 0);
                        offsetBigProj = new Vector3(15, 3, 0);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 3, -15);
                        offsetMediumProj = new Vector3(0, 3, -12);
                        offsetBigProj = new Vector3(0, 3, -15); ;
                    }
                }

                _PosShot.Y += 3f;
            }
            else if (faceright)
            {
                if (parent.InvertMovement())
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        // Airborne offsets add height as well: 2.25 for small and big, and 1.8 for
                        // medium, with medium at 15.25 out instead of 12.5.
                        offsetSmallProj = new Vector3(-12.5f, 2.25f, 0);
                        offsetMediumProj = new Vector3(-15.25f, 1.8f, 0);
                        offsetBigProj = new Vector3(-12.5f, 2.25f, 0);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 2.25f, 12.5f);
                        offsetMediumProj = new Vector3(0, 1.8f, 15.25f);
                        offsetBigProj = new Vector3(0, 2.25f, 12.5f);
                    }
                }

                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-12.5f, 2.25f, 0);
                        offsetMediumProj = new Vector3(-15.25f, 1.8f, 0);
                        offsetBigProj = new Vector3(-12.5f, 2.25f, 0);
                    }
                    else if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(-12.5f, 2.25f, 0);
                        offsetMediumProj = new Vector3(-12.25f, 1.8f, 0);
                        offsetBigProj = new Vector3(-12.5f, 2.25f, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 2.25f, 12.5f);
                        offsetMediumProj = new Vector3(0, 1.8f, 15.25f);
                        offsetBigProj = new Vector3(0, 2.25f, 12.5f);
                    }
                }

                _PosShot.Y += 4f;
            }

            else
            {
                if (parent.InvertMovement())
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(12.5f, 2.25f, 0);
                        offsetMediumProj = new Vector3(15.25f, 1.8f, 0);
                        offsetBigProj = new Vector3(12.5f, 2.25f, 0);
                    }
                    else
                    {
                        _PosShot = (-MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 2.25f, -12.5f);
                        offsetMediumProj = new Vector3(0, 1.8f, -15.25f);
                        offsetBigProj = new Vector3(0, 2.25f, -12.5f);
                    }
                }
                else
                {
                    if (parent.CurrentIgnoredAxisISZ())
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(12.5f, 2.25f, 0);
                        offsetMediumProj = new Vector3(15.25f, 1.8f, 0);
                        offsetBigProj = new Vector3(12.5f, 2.25f, 0);
                    }
                    else
                    {
                        _PosShot = (MM25DGame.Instance.Camera.Right(_parent) * 11);
                        offsetSmallProj = new Vector3(0, 2.25f, -12.5f);
                        offsetMediumProj = new Vector3(0, 1.8f, -15.25f);
                        offsetBigProj = new Vector3(0, 2.25f, -12.5f);
                    }
                }

                _PosShot.Y += 4f;
            }
            // Charging runs only while pressed is set and the owner is not in the TornadoPlatform
            // state. timePressed grows by the frame's milliseconds, and once it reaches 50 a
            // PharaohSphere is spawned at the owner's position plus _posToAdd.
            if (pressed && (_parent as ProtoMan).State != EnemyStates.TornadoPlatform)
            {
                timePressed += gameTime.ElapsedGameTime.Milliseconds;
                if (_sphere == null && timePressed >= 50)
                    _sphere = new PharaohSphere(_parent.Sprite.Body.Position + _posToAdd, 0f, true, _parent.Sprite.RotateZ, _parent);
            }
            else
            {
                // Any other case drops the sphere and restarts the charge from zero, so clearing
                // pressed or entering TornadoPlatform loses the accumulated time.
                if (_sphere != null)
                {
                    _sphere.Remove();
                    _sphere = null;
                }
                timePressed = 0f;
            }

        }
        /// <summary>
        /// Spawn offsets per tier, rewritten on every UpdateByOwner call and read by Shoot.
        /// </summary>
        private Vector3 offsetSmallProj;
        private Vector3 offsetMediumProj;
        private Vector3 offsetBigProj;
        /// <summary>
        /// Milliseconds the shoot input has been held. Shoot, CanShoot and SolveInput compare it
        /// against 500 and 1000.
        /// </summary>
        float timePressed = 0;
        /// <summary>
        /// Set when the shoot input starts a charge. Shoot clears it after medium and big shots,
        /// and SolveInput clears it on releases of 500 ms or less.
        /// </summary>
        bool pressed = false;
        /// <summary>
        /// Turns one frame of player input into weapon state and the owner's next EnemyState,
        /// returning Nothing when there is no owner. It returns KeepAttacking only when a charge
        /// over 500 ms is released by an owner that is not a BadBoxArtMegaMan. A BadBoxArtMegaMan
        /// owner fires at once instead.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            if (_parent == null)
                return EnemyStates.Nothing;
            if (_parent.InvertMovement())
            {
                bool faceright = _parent.Sprite.MirrorHz;
            }
            else
            {
                bool faceright = _parent.Sprite.MirrorHz;
            }
            // _posToAdd.Y, the sphere's spawn offset, gains 3 on a ladder and 3.9 in the air on
            // each call. Being grounded leaves it unchanged.
            if (_parent is ProtoMan)
            {
                if (((_parent as ProtoMan).NewBody.isTouchingGround()))
                    _posToAdd.Y = _posToAdd.Y + 0;
                else if ((_parent as ProtoMan).State == EnemyStates.Ladder)
                    _posToAdd.Y = _posToAdd.Y + 3f;
                else
                    _posToAdd.Y = _posToAdd.Y + 3.9f;
            }
            // When Up and Down are both pressed they cancel to a Y of 0.
            _lastDir = Vector3.Zero;
            if (pinput.Up == ButtonStatePlus.Pressed)
                _lastDir.Y++;
            if (pinput.Down == ButtonStatePlus.Pressed)
                _lastDir.Y--;
            if (pinput.Shoot == ButtonStatePlus.Pressed)
            {
                // Once a charge has begun, pressed stays set even while CanShoot is false, so a
                // running cooldown does not interrupt holding.
                if (this.CanShoot() || pressed)
                {
                    pressed = true;
                }
            }
            if (pinput.Shoot == ButtonStatePlus.Released)
            {
                if (timePressed > 500f && !(_parent is BadBoxArtMegaMan))
                    return EnemyStates.KeepAttacking;
                else if (timePressed > 500f)
                {
                    this.Shoot(Vector3.Zero, Vector3.Zero);
                    return EnemyStates.Nothing;
                }
                else
                {
                    // A release at 500 ms or less only ends the charge and fires nothing here.
                    // With too little ammo the same result is just returned earlier.
                    if (Ammo < this._ammoConsumption)
                    {
                        pressed = false;
                        return EnemyStates.Nothing;
                    }
                    pressed = false;
                }
            }
            return EnemyStates.Nothing;
        }
    }

    /// <summary>
    /// Charge sphere that hovers above its owner while the weapon is held and lags behind movement.
    /// When the owner moves, the sphere waits at the old spot, then glides to the owner, then
    /// sticks to the owner until the owner stops moving.
    /// </summary>
    public class PharaohSphere : Projectile
    {
        public enum StateSphere
        {
            IDLE,
            WAITING,
            FOLLOWING,
            CHASING,
        }
        private Vector3 startpos;

        /// <summary>
        /// IDLE and FOLLOWING place the sphere on the owner, WAITING holds it at startpos, and
        /// CHASING interpolates from startpos toward the owner.
        /// </summary>
        StateSphere state = StateSphere.IDLE;
        Vector3 oldPos;
        float _elapsed = 0f;
        float _elapsedC = 0f;
        /// <summary>
        /// Timers in milliseconds: 200 ms of waiting, then 1000 ms of chasing.
        /// </summary>
        float DELAYTIMER = 200f;
        float CHASETIMER = 1000f;
        /// <summary>
        /// Placed in the Weapons collision group; it deals 3 damage, does not pierce, and plays
        /// Charge followed by Big. Its lifetime is float.MaxValue, so it ends through _terminate,
        /// deactivation or a Remove call such as DeleteSphere rather than by age.
        /// </summary>
        public PharaohSphere(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 5), damageID.PHARAOHSHOT, ZAxis, owner)
        {
            AlwaysVisible = true;
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            startpos = position;
            _player = player;
            DoNotDestroyIfKills = true;
            pierces = false;
            Damage = 3;
            FullRotateZ = owner.Sprite.FullRotateZ;
            DoNotDestroyIfKills = true;
            TextureResizeFactor = 0.3f;
            CenterOffsetY = -15;
            AnimationSet = Globals.AnimationSets["Pharaoh Shot"];
            setAnimationSequence("Charge", false);
            setNextAnimationSequence("Big");
            _maxLifeTime = float.MaxValue;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
        }

        /// <summary>
        /// Does nothing, because Update positions the sphere instead of launching it.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            return;
        }

        public override void Update(GameTime gameTime)
        {
            // oldPos holds the owner's position from the previous frame, set at the end of Update.
            // On the first call it is seeded with the current position, so no movement is
            // detected.
            if (oldPos == Vector3.Zero)
                oldPos = owner.Sprite.Body.Position;
            Vector3 usedPos = oldPos;
            // A move of 0.1 units or more since the last frame, while IDLE, starts WAITING with
            // startpos fixed where the owner was.
            if (Vector3.Distance(owner.Sprite.Body.Position, oldPos) >= 0.1 && state == StateSphere.IDLE)
            {
                state = StateSphere.WAITING;
                usedPos = oldPos;
                startpos = oldPos;
            }
            // The states are tested in sequence, so a transition made above takes effect in the
            // same frame. For example, when _elapsed reaches 200 the CHASING block runs at once
            // with _elapsedC of 0 and keeps the sphere at startpos.
            if (state == StateSphere.WAITING)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                usedPos = startpos;
                if (_elapsed >= DELAYTIMER)
                {
                    _elapsed = 0;
                    state = StateSphere.CHASING;
                }
            }
            if (state == StateSphere.CHASING)
            {
                // The blend factor is read before time is added, so at _elapsedC of 500 the sphere
                // is halfway between startpos and the owner. Once _elapsedC exceeds 1000 the state
                // switches to FOLLOWING.
                usedPos = Vector3.Lerp(startpos, owner.Sprite.Body.Position, _elapsedC / CHASETIMER);
                _elapsedC += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedC > CHASETIMER)
                {
                    _elapsedC = 0f;
                    state = StateSphere.FOLLOWING;
                }
            }
            if (state == StateSphere.FOLLOWING)
            {
                usedPos = owner.Sprite.Body.Position;
                // Less than 0.1 units of owner movement in a frame returns the sphere to IDLE.
                if (Vector3.Distance(oldPos, owner.Sprite.Body.Position) < 0.1)
                    state = StateSphere.IDLE;
            }
            if (state == StateSphere.IDLE)
                usedPos = owner.Sprite.Body.Position;
            if (isActive)
            {
                ProtoMan pm = owner as ProtoMan;
                if (pm != null)
                {
                    // Only X and Z come from the state machine; height tracks the owner, 19 units
                    // above while jumping and 16 otherwise. For owners that are not a ProtoMan,
                    // the body position is left unchanged.
                    Vector3 finalPosition = usedPos;
                    finalPosition.Y = owner.Sprite.Body.Position.Y;
                    if (pm.State == EnemyStates.Jump)
                        Body.Position = finalPosition + new Vector3(0, 19, 0);
                    else
                        Body.Position = finalPosition + new Vector3(0, 16, 0);
                    RotateZ = owner.Sprite.RotateZ;
                }
            }
            if (_terminate || !isActive)
                this.Remove();

            oldPos = owner.Sprite.Body.Position;
            base.Update(gameTime);
        }
    }
}
