/*
 * Runs a two-phase boss fight. A dynamic physics box hops toward the closest player, fires volleys
 * of WMProjectile and plays scripted explosion sequences. After phase one it restarts in phase
 * two, and after phase two it fades out and launches an escape pod. Update drives everything each
 * frame: it pins helper shapes to the box (an invincible column, a core sphere and two eye
 * spheres), advances a WILYMACHINESTATE machine, then applies gravity, arena bounds and movement.
 * The pattern, arrival and pre-death transitions run only while the box sits at a fixed floor
 * height, and several early returns end the frame before base.Update. TakeDamage and Kill share
 * the same state: the core is placed only during the Open animation, while in phase two the eyes
 * take hits and Life becomes the truncated sum of both eye values.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables.MobileCollidables;
using Color = Microsoft.Xna.Framework.Color;

namespace MM25D
{
    public class WilyMachine : Robot 
    {
        /// <summary>
        /// Milliseconds the current global screen shake has run. Update clears Globals.ScreenShake
        /// once this reaches _SHAKETIME, so with 16 ms frames a shake ends after 15 frames (240
        /// ms).
        /// </summary>
        float _elapsedScreenShake;
        readonly float _SHAKETIME = 233.4f;
        /// <summary>
        /// Sideways speed along the current play axis, held in X only. Update zeroes it on the
        /// ground, sets it to plus or minus SPEED when a hop starts, and writes it into the box's X
        /// or Z velocity on each activated frame.
        /// </summary>
        Vector2 MovementDirection = Vector2.Zero;
        /// <summary>
        /// Hop speed toward the closest player; MovementDirection.X becomes -50 or +50 when each
        /// jump starts.
        /// </summary>
        float SPEED = 50;
        /// <summary>
        /// Taken off the vertical velocity on every activated frame, in addition to the gravity
        /// Update adds by hand while airborne; the result is then capped at -120.
        /// </summary>
        float ADDITIONALGRAVITY = 6;
        /// <summary>
        /// Jump strength passed to the character controller for every hop in both phases.
        /// </summary>
        float JUMPPOWERSMALL = 190;
        /// <summary>
        /// Makes Kill set up DYING only once; cleared again when PREDYING hands the boss back to
        /// ARRIVING.
        /// </summary>
        bool _dying;
        AIControl _aicontrol;
        /// <summary>
        /// Hops per pattern: after the third, the pattern switches to its firing half and
        /// _jumpssofar goes back to 0.
        /// </summary>
        int JUMPSTOTAL = 3;
        int _jumpssofar = 0;
        /// <summary>
        /// Milliseconds the phase-one pause after firing lasts before hopping resumes; it is
        /// checked only inside the floor check in Update.
        /// </summary>
        float POSTPROJECTILEPHASEONETIMER = 500;
        /// <summary>
        /// Phase-two counterpart of POSTPROJECTILEPHASEONETIMER, compared with _elapsedTime in
        /// PHASE2POSTPROJECTILE. No assignment appears in this class, so it holds the float default
        /// of 0 and that pause ends on the first floor frame.
        /// </summary>
        public float POSTPROJECTILEPHASEONETIMER2 {get; private set;}
        /// <summary>
        /// Volleys per firing pattern. It is compared with the int _currentAmountofshots, which
        /// counts volleys, not single projectiles.
        /// </summary>
        float AMOUNTOFSHOTS = 3;
        int _currentAmountofshots = 0;
        /// <summary>
        /// Milliseconds between volleys, timed by _elapsedlagbetweenshots, so three volleys take at
        /// least 1500 ms once firing begins.
        /// </summary>
        float LAGBETWEENSHOTS = 500;
        float _elapsedlagbetweenshots = 0;
        /// <summary>
        /// Per-eye health for phase two. Both start at 14, so their sum matches the 28 Life set in
        /// the constructor and restored after phase one.
        /// </summary>
        float _LifeRightEye = 14;
        float _LifeLeftEye = 14;
        /// <summary>
        /// Ground wait in milliseconds before a phase-one hop. Phase two waits half of it (1000
        /// ms), and a landing counts as fresh only while _elapsedTime is below that half.
        /// </summary>
        float IDLETIME = 2000;
        
        /// <summary>
        /// Current phase of the fight; Update, Kill and TakeDamage all branch on it.
        /// </summary>
        WILYMACHINESTATE _state;

        /// <summary>
        /// Main dynamic box. It moves by velocity and carries the damage tag, and the sprite,
        /// column, core and eyes all follow it.
        /// </summary>
        Box _body;
        /// <summary>
        /// Thin column placed at the box centre every frame. Any projectile in the Weapons group
        /// that overlaps it is told hitInvincible instead of dealing damage.
        /// </summary>
        Box _invinbody;
        /// <summary>
        /// Core hit sphere, placed 10 units below the centre only while the Open animation plays
        /// and at the world origin otherwise.
        /// </summary>
        Sphere _core;
        /// <summary>
        /// Eye hit spheres, 20 units to either side of the centre and 6 up. TakeDamage tells them
        /// apart by comparing the hit entity with each one.
        /// </summary>
        Sphere _eyeL;
        Sphere _eyeR;
        /// <summary>
        /// Escape pod body, created once the dying fade reaches zero. It has broad phase turned
        /// off, so nothing collides with it.
        /// </summary>
        Sphere _capsuleB;
        
        /// <summary>
        /// Companion Player created in Init; Update uses it to host the on-screen boss energy
        /// display.
        /// </summary>
        Player p;

        /// <summary>
        /// Escape pod sprite. It stays null until the pod launches, which makes it the guard for
        /// creating the pod only once.
        /// </summary>
        SpriteObject _capsule;
        /// <summary>
        /// Character controller wrapping the box and sprite; this class uses only its Jump method.
        /// </summary>
        EnemyCharacterController _ecc;
        /// <summary>
        /// Halves the velocity at the moment time slows, and StopTimeSlow doubles it back. Update
        /// rewrites the horizontal part from MovementDirection on every activated frame, so only
        /// the vertical part keeps the scaling for long.
        /// </summary>
        public override void StartTimeSlow()
        {
            _body.LinearVelocity *= 0.5f;
        }
        public override void StopTimeSlow()
        {
            _body.LinearVelocity *= 2f;
        }
        /// <summary>
        /// Returns the sprite, not the physics box; Update reaches the box's position through
        /// Body.Body.
        /// </summary>
        public SpriteObject Body
        {
            get { return _sprite; }
        }
        /// <summary>
        /// Set when a pre-jump Impact animation starts (and by Kill on entering PREDYING), and
        /// cleared when the landing Impact plays. If a hop lasts 1000 ms or more, the landing
        /// impact is skipped and the flag stays set, so the next pre-jump animation is skipped as
        /// well.
        /// </summary>
        bool justlanded;

        /// <summary>
        /// Milliseconds since the last phase event; reset on each jump, state change and death
        /// start. It grows every frame at the top of Update and again inside PREDYING and DYING, so
        /// those sequences count at twice the frame time.
        /// </summary>
        float _elapsedTime = 0;
        /// <summary>
        /// Length in milliseconds of the blink window that follows a hit with a non-zero damage
        /// modifier; TakeDamage ignores hits until the window runs out.
        /// </summary>
        int _invTime = 375;
        int _invSoFar = 0;
        /// <summary>
        /// One-shot flags for the three explosion waves. Kill sets the first to true and it fires
        /// at once; the other two fire while false, once _elapsedTime passes 1000 and 2000.
        /// </summary>
        bool firstWaveExplosionsDeath;
        bool secondWaveExplosionsDeath;
        bool thirdWaveExplosionsDeath;
        /// <summary>
        /// The 28 life points equal the two 14-point eyes. _className is also the key for the
        /// animation set and the energy bar frame.
        /// </summary>
        public WilyMachine()
            : base()
        {
            _className = "WilyMachine";
            _life = 28;
            damageID = damageID.WILYMACHINE;
            damageVal = 8;
        }

        public override void Init(SpawnableParametersBase parameters)
        {   
            // With both activation distances at float.MaxValue, any finite player distance passes
            // Activate. The boss is removed once the closest player is more than 750 units away.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            distanceDeActivate = 750;

            // A Player wrapping this robot joins the game's players list, so Update can later set
            // up the boss energy display through p.
            p = new Player();
            p.Robot = this;
            MM25DGame.Instance.Players.Add(p);


            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            // Recolours the energy bar segment by swapping pure red and pure white for two shades
            // of blue.
            Dictionary<Color, Color> newColors = new Dictionary<Color, Color>();
            newColors.Add(new Color(255, 0, 0), new Color(64, 40, 188));
            newColors.Add(new Color(255, 255, 255), new Color(104, 132, 255));

            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, newColors);


            // The main box starts at the spawn position; the helper shapes start at the origin and
            // Update moves them into place.
            _body = new Box(parameters.Position, 30, 60, 30);

            _invinbody = new Box(Vector3.Zero, 5 ,60, 5);
            _core = new Sphere(Vector3.Zero, 5);
            _eyeL = new Sphere(Vector3.Zero, 5);
            _eyeR = new Sphere(Vector3.Zero, 5);
         
            // Each shape gets its own collision group: the main box as an enemy weapon, the column
            // as an invincible enemy, and the core and eyes as NABSEnemies.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _invinbody.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _core.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _eyeL.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _eyeR.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            // Only the main box is dynamic (mass 40). Its physics gravity is off because Update
            // applies gravity by hand, scaled by Globals.speedPlayer; the other shapes stay
            // kinematic and are moved each frame.
            _body.BecomeDynamic(40f);
            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_invinbody);
            MM25DGame.Instance.PhysicsSystem.Add(_core);
            MM25DGame.Instance.PhysicsSystem.Add(_eyeL);
            MM25DGame.Instance.PhysicsSystem.Add(_eyeR);
            
            // Damage multipliers by weapon. Entries at 0 deal nothing and open no invincibility
            // window, the Pharaoh shots scale with size, and weapons missing from the chart count
            // as 1 in TakeDamage.
            damageChart.Add(damageID.STARCRASH, 0);
            damageChart.Add(damageID.QUICKBOOMERANG, 0);
            damageChart.Add(damageID.SEARCHSNAKE, 0);
            damageChart.Add(damageID.TORNADOSHOT, 0);
            damageChart.Add(damageID.SHADOWBLADE, 0);
            damageChart.Add(damageID.PHARAOHSHOTS, 1.25f);
            damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 1.75f);
            damageChart.Add(damageID.LASERTRIDENT, 10);
            
            UniqueName = parameters.UniqueName;

            // One shared tag lets the box, core and eyes resolve back to this boss; the column and
            // the pod carry no tag.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _core.Tag = tag;
            _eyeL.Tag = tag;
            _eyeR.Tag = tag;

            // A zero inverse inertia tensor gives the box infinite rotational inertia, so contacts
            // can push it but never spin it.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0,0,0,0,0,0,0,0,0);

            // The sprite follows the box, drawn 27 units lower and scaled to 0.3, and starts on
            // the looping Idle sequence.
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -27;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);


            _ecc = new EnemyCharacterController(_body, _sprite);

            // Registering as a game component is what makes the framework call Update every frame.
            MM25DGame.Instance.Components.Add(this);
            // The point-on-plane joint holds the box to the plane through its spawn point with
            // normal +Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0.0f, 0.0f, 1.0f), this._body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);

            setInvertMovement(parameters.inverted);

			// SetTimeAfterDestroyed(1) is called here and again when the escape pod launches;
			// Update drives OnDestroyUpdate only after the pod leaves the screen.
			_aicontrol = new AIControl();
			_aicontrol.Boss = this;
            _aicontrol.SetTimeAfterDestroyed(1);

            // Switches the music: the current track stops, the intro plays once and the loop is
            // queued to follow it.
            AudioPlayer.Stop();
            AudioPlayer.Play("Wily4/wilyboss4", false);
            AudioPlayer.addSongToQueue("Wily4/wilyboss4_loop", true);

            Sprite.AlwaysVisible = true;
        }
        /// <summary>
        /// Uses the distance along whichever horizontal axis is in play (X when Z is ignored, Z
        /// otherwise), checked against XdistanceActivate in both cases, together with the vertical
        /// distance.
        /// </summary>
        public override void Activate(object sender)
        {
            if(CurrentIgnoredAxisISZ())
                _activated = (XdistanceToClosestPlayer() < XdistanceActivate) && (YdistanceToClosestPlayer() < YdistanceActivate);
            else
                _activated = (ZdistanceToClosestPlayer() < XdistanceActivate) && (YdistanceToClosestPlayer() < YdistanceActivate);
        }
        /// <summary>
        /// Calls Remove once every player is more than 750 units away.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        public override void Update(GameTime gameTime)
        {


            // Any screen shake, including the one a landing starts, is switched off here after
            // _SHAKETIME.
            if (Globals.ScreenShake)
            {
                _elapsedScreenShake += (float)gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedScreenShake >= _SHAKETIME)
                {
                    _elapsedScreenShake = 0;
                    Globals.ScreenShake = false;
                }
            }

            // Invincibility blink: the sprite flips visibility each frame while time remains and
            // is forced visible when the window expires, so the blink never ends on a hidden
            // frame.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                {
                    Sprite.toDraw = true;
                }
                else
                {
                    Sprite.toDraw = !Sprite.toDraw;
                }
            }

            // Checks every pair touching the invincible column; pairs where neither side is in the
            // Weapons group are skipped.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _invinbody.CollisionInformation.Pairs)
            {
                if (!((pair.BroadPhaseOverlap.EntryA).CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons ||
                        (pair.BroadPhaseOverlap.EntryB).CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons))
                    continue;

                BEPUphysics.Collidables.Collidable objA 
                    = ((pair.BroadPhaseOverlap.EntryA != _invinbody.CollisionInformation) ? 
                         pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA)
                         as BEPUphysics.Collidables.Collidable;

                // s is whichever side of the pair is not the column. If its entity's tag belongs
                // to a Projectile, that projectile is told it hit something invincible.
                BEPUphysics.Collidables.MobileCollidables.EntityCollidable s = ((pair.BroadPhaseOverlap.EntryA != _invinbody.CollisionInformation) ? 
                    pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB)
                    as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
              

                if (s.Entity.Tag != null && s.Entity.Tag is EntityTag && (s.Entity.Tag as EntityTag).Owner != null && (s.Entity.Tag as EntityTag).Owner is MM25D.Projectile)
                {
                    ((s.Entity.Tag as EntityTag).Owner as MM25D.Projectile).hitInvincible();
                }
            }

            
            // Counted before any state logic on every frame, even in the states that add to it
            // again below.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_activated == false)
            {
                Activate(null);
            }
            if (_activated == true)
            {
                Deactivate(null);
            }

            // The helper shapes are moved to the box every frame instead of being jointed to it.
            _invinbody.Position = Body.Body.Position;

            // The core is in place only while the sprite is fully Open; during Opening and all
            // other animations it sits at the origin.
            if (Sprite.GetAnimSequence().Equals("Open"))
            {
                _core.Position = Body.Body.Position + Vector3.Down * 10;
            }
            else
            {
                _core.Position = Vector3.Zero;
            }

            // The eyes become targets only in the damaged animations and never while ARRIVING; an
            // eye at 0 life is moved to the origin.
            if (Sprite.GetAnimSequence().Equals("Damaged") ||
                    Sprite.GetAnimSequence().Equals("DamagedRightEye") ||
                    Sprite.GetAnimSequence().Equals("DamagedLeftEye") || Sprite.GetAnimSequence().Equals("ImpactToo"))
            {
                if (_state != WILYMACHINESTATE.ARRIVING)
                {
                    if (_LifeLeftEye > 0)
                    {
                        _eyeL.Position = Body.Body.Position + new Vector3(-20, 6, 0);
                    }
                    else
                    {
                        _eyeL.Position = Vector3.Zero;
                    }
                    if (_LifeRightEye > 0)
                    {
                        _eyeR.Position = Body.Body.Position + new Vector3(20, 6, 0);
                    }
                    else
                    {
                        _eyeR.Position = Vector3.Zero;
                    }
                }
            }

            // Gravity by hand while airborne: the base AdditionalGravity is subtracted, scaled by
            // speedPlayer squared, and physics gravity is added, scaled by the frame time and
            // speedPlayer cubed. At speedPlayer 1 this is gravity times dt minus
            // AdditionalGravity.
            if (!_onGround)
            {
                _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
                _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (((float)gameTime.ElapsedGameTime.TotalSeconds) * Globals.speedPlayer) * (Globals.speedPlayer);
            }

            // Fixed arena floor: a box at or below this height that is not rising at 100 or more
            // is snapped onto it, stopped and marked grounded. All the phase logic below runs only
            // inside this check.
            if (_body.Position.Y <= -1011.3289f && _body.LinearVelocity.Y < 100)
            {
                _body.Position = new Vector3(_body.Position.X, -1011.3289f, _body.Position.Z);
                _body.LinearVelocity = Vector3.Zero;
                _onGround = true;

                if (_state == WILYMACHINESTATE.PHASE1PATTERN1 || _state == WILYMACHINESTATE.PHASE1PATTERN2 || 
                    _state == WILYMACHINESTATE.PHASE2PATTERN1 || _state == WILYMACHINESTATE.PHASE2PATTERN2)
                {
                    // Landing impact: only a landing within 1000 ms of the jump counts. The
                    // animation depends on which eyes remain, and each landing also plays a sound
                    // and starts a screen shake.
                    if (justlanded == true && _elapsedTime < IDLETIME / 2)
                    {
                        // With both eyes alive, phase one plays Impact and returns to Idle, and
                        // phase two plays ImpactToo and returns to Damaged. Otherwise a living
                        // right eye selects the left-destroyed animations, and every remaining
                        // case gets the right-destroyed ones.
                        if (_LifeLeftEye > 0 && _LifeRightEye > 0)
                        {
                            justlanded = false;
                            if(_state == WILYMACHINESTATE.PHASE1PATTERN1 || _state == WILYMACHINESTATE.PHASE1PATTERN2)
                            {
                                Sprite.setAnimationSequence("Impact", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("Idle");
                            }
                            else
                            {
                                 Sprite.setAnimationSequence("ImpactToo", false, 0, 0, -1, true);
                                 Sprite.setNextAnimationSequence("Damaged");
                            }
                        }
                        else if (_LifeRightEye > 0)
                        {
                            justlanded = false;
                            Sprite.setAnimationSequence("ImpactLeftDestroyed", false, 0, 0, -1, true);
                            Sprite.setNextAnimationSequence("DamagedLeftEye");
                        }
                        else
                        {
                            justlanded = false;
                            Sprite.setAnimationSequence("ImpactRightDestroyed", false, 0, 0, -1, true);
                            Sprite.setNextAnimationSequence("DamagedRightEye");
                        }
                        AudioPlayer.PlaySfx("impact_a");
                        Globals.ScreenShake = true;
                    }
                }
                // Phase one switches to firing after three hops, but not while an Impact animation
                // plays, so the landing finishes first. The shared WMProjectile.STARTWAVEUP flag
                // flips on every switch, and the sprite opens toward Open.
                if (_state == WILYMACHINESTATE.PHASE1PATTERN1)
                {
                    if (_jumpssofar >= JUMPSTOTAL && !Sprite.GetAnimSequence().Contains("Impact"))
                    {
                        _jumpssofar = 0;
                        _state = WILYMACHINESTATE.PHASE1PATTERN2;
                        WMProjectile.STARTWAVEUP = !WMProjectile.STARTWAVEUP;
                        Sprite.setAnimationSequence("Opening", false, 0, 0, -1, true);
                        Sprite.setNextAnimationSequence("Open");
                        _elapsedlagbetweenshots = 0;
                    }
                }
                // Phase two goes straight to firing after three hops, with no opening animation
                // and no wait for Impact.
                if (_state == WILYMACHINESTATE.PHASE2PATTERN1)
                {
                    if (_jumpssofar >= JUMPSTOTAL)
                    {
                        _jumpssofar = 0;
                        _state = WILYMACHINESTATE.PHASE2PATTERN2;
                        _elapsedlagbetweenshots = 0;
                    }
                }
                // The post-firing pauses end once _elapsedTime reaches their threshold, and
                // hopping resumes with a fresh timer.
                if (_state == WILYMACHINESTATE.PHASE1POSTPROJECTILE)
                {
                    if (_elapsedTime >= POSTPROJECTILEPHASEONETIMER)
                    {
                        _elapsedTime = 0;
                        _state = WILYMACHINESTATE.PHASE1PATTERN1;
                    }
                }
                if (_state == WILYMACHINESTATE.PHASE2POSTPROJECTILE)
                {
                    if (_elapsedTime >= POSTPROJECTILEPHASEONETIMER2)
                    {
                        _elapsedTime = 0;
                        _state = WILYMACHINESTATE.PHASE2PATTERN1;
                    }
                }
                // After three volleys, the Open sprite plays Opening, and the next animation is
                // chosen from the eye state. The state moves on only when no animation containing
                // Open is playing; until then the return below ends Update each frame, skipping
                // base.Update, the kill check and movement.
                if (_state == WILYMACHINESTATE.PHASE1PATTERN2)
                {
                    if (_currentAmountofshots >= AMOUNTOFSHOTS)
                    {
                        if (Sprite.GetAnimSequence().Equals("Open"))
                        {
                            Sprite.setAnimationSequence("Opening", false, 0, 0, -1, true);
                        }
                        if (_LifeLeftEye > 0 && _LifeRightEye > 0)
                        {
                            Sprite.setNextAnimationSequence("Idle");
                        }
                        else if (_LifeRightEye > 0)
                        {
                            Sprite.setNextAnimationSequence("DamagedLeftEye");
                        }
                        else
                        {
                            Sprite.setNextAnimationSequence("DamagedRightEye");
                        }


                        // Contains matches both Opening and Open, so this waits for the closing
                        // animation to finish.
                        if (Sprite.GetAnimSequence().Contains("Open"))
                        {
                            return;
                        }
                        // The pause timer and volley count restart together, so the next firing
                        // pattern begins from zero.
                        _state = WILYMACHINESTATE.PHASE1POSTPROJECTILE;
                        _elapsedTime = 0;
                        _currentAmountofshots = 0;
                    }
                    else if (Sprite.GetAnimSequence().Equals("Open"))
                    {
                        _elapsedlagbetweenshots += gameTime.ElapsedGameTime.Milliseconds;
                        if (_elapsedlagbetweenshots >= LAGBETWEENSHOTS)
                        {
                            Vector3 offsetto = new Vector3(0, -5.5f, 0);
                            new WMProjectile(Body.Body.Position + offsetto, false, this, 1).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this));
                            offsetto = new Vector3(0, -5.5f, 0);
                            new WMProjectile(Body.Body.Position + offsetto, false, this, 1).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) * -1);


                            _currentAmountofshots++;
                            _elapsedlagbetweenshots = 0;
                        }
                    }
                }
                // Each volley fires three type-2 projectiles from the side of each surviving eye
                // (15 out, 10 up), aimed sideways with downward tilts of 0, 0.75 and 1.5. The
                // volley counts once whether one eye fired or two.
                if (_state == WILYMACHINESTATE.PHASE2PATTERN2)
                {

                    if (_currentAmountofshots >= AMOUNTOFSHOTS)
                    {
                        _state = WILYMACHINESTATE.PHASE2POSTPROJECTILE;
                        _elapsedTime = 0;
                        _currentAmountofshots = 0;
                    }
                    else
                    {
                        _elapsedlagbetweenshots += gameTime.ElapsedGameTime.Milliseconds;
                        if (_elapsedlagbetweenshots >= LAGBETWEENSHOTS)
                        {
                            if (_LifeRightEye > 0)
                            {
                                Vector3 offsetto = new Vector3(15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this));
                                offsetto = new Vector3(15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 0.75f);
                                offsetto = new Vector3(15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 1.5f);
                            }
                            if (_LifeLeftEye > 0)
                            {
                                Vector3 offsetto = new Vector3(-15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) * -1);
                                offsetto = new Vector3(-15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) * -1 + Vector3.Down * 0.75f);
                                offsetto = new Vector3(-15, 10, 0);
                                new WMProjectile(Body.Body.Position + offsetto, false, this, 2).Shoot(Body.Body.Position + offsetto, MM25DGame.Instance.Camera.Right(this) * -1 + Vector3.Down * 1.5f);
                            }
                            _currentAmountofshots++;
                            _elapsedlagbetweenshots = 0;
                        }
                    }
                }
                // On the first floor frame the boss energy bar is built, centred at the top and
                // set to 28. Later frames wait for it to report full health, then start phase two
                // if the sprite shows Damaged, which PREDYING leaves behind, and phase one
                // otherwise.
                if (_state == WILYMACHINESTATE.ARRIVING)
                {
                    if (p._overlayEnergyDisplay == null)
                    {
                        p.SetupIngameMenus();
                        p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                        p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);
                        p._overlayEnergyDisplay.SetEnergyHealth(28);
                    }
                    else
                    {
                        if (p._overlayEnergyDisplay.FullHealth() == true)
                        {
                            if (Sprite.GetAnimSequence().Equals("Damaged"))
                            {
                                _state = WILYMACHINESTATE.PHASE2PATTERN1;
                            }
                            else
                            {
                                _state = WILYMACHINESTATE.PHASE1PATTERN1;
                            }
                        }
                    }
                }
                // Phase-one death sequence: explosion waves at 0, 1000 and 2000 on _elapsedTime,
                // which counts twice per frame here, so with 16 ms frames they land at about 0,
                // 500 and 1000 ms. The offsets depend on orientation and on whether the sprite is
                // mirrored.
                if (_state == WILYMACHINESTATE.PREDYING)
                {
                    if (firstWaveExplosionsDeath == true)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-13, -50, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(13, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -30, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        firstWaveExplosionsDeath = false;
                    }
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                    if (_elapsedTime >= 1000 && secondWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 10, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(20, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -15, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        secondWaveExplosionsDeath = true;
                    }
                    if (_elapsedTime >= 2000 && thirdWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -25), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        thirdWaveExplosionsDeath = true;
                        // Leaving the sprite on Damaged is what makes ARRIVING choose phase two.
                        Sprite.setAnimationSequence("Damaged", false, 0, 0, -1, true);
                    
                    }

                    // At 3000 the boss is refilled to 28, made opaque and sent back to ARRIVING,
                    // and the return ends this frame at once.
                    if (_elapsedTime >= 3000)
                    {
                        _state = WILYMACHINESTATE.ARRIVING;
                        Life = 28;
                        justlanded = false;
                        p._overlayEnergyDisplay.SetEnergyHealth(28);
                        _dying = false;
                        _sprite.TransValue = 1;
                        return;
                    }

                }
                
            }


            // In phase one, the box is halted once it is grounded and not rising faster than 10.
            if (_onGround == true && _elapsedTime > 0 && Body.Body.LinearVelocity.Y <= 10)
            {
                if (_state == WILYMACHINESTATE.PHASE1PATTERN1)
                {
                    Body.Body.LinearVelocity = new Vector3(0, 0, 0);
                }
            }
            // Final death sequence: it runs whether or not the box is on the floor, repeats the
            // three explosion waves with the same double counting, and then fades the sprite in
            // steps.
            if (_state == WILYMACHINESTATE.DYING)
            {
                 if (firstWaveExplosionsDeath == true)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-13, -50, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(13, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -30, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -30, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        firstWaveExplosionsDeath = false;
                    }
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                    if (_elapsedTime >= 1000 && secondWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-10, 10, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(20, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -15, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 10, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -15, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        secondWaveExplosionsDeath = true;
                    }
                    if (_elapsedTime >= 2000 && thirdWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (GetOrientation() == Orientation.DEPTH)
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz == true)
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(15, -20, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(10, 5, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(-12, -10, 1), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                            else
                            {
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -25), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                                new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -10, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            }
                        }
                        thirdWaveExplosionsDeath = true;
                    }

                // Checked before this frame's fade step, so the pod appears one frame after
                // transparency reaches 0. The sprite is hidden and the pod is created once; on
                // later frames the AI destroyed-update runs only while the pod is off screen.
                if (_sprite.TransValue == 0)
                {
                    _sprite.toDraw = false;
                    if (_capsule == null)
                    {

                        // The pod starts 20 units above and 2 behind the centre, then drifts
                        // upward at 20 units per second with no gravity.
                        _capsuleB = new Sphere(Body.Body.Position + Vector3.Up * 20, 3);
                        _capsuleB.Position = new Vector3(_capsuleB.Position.X, _capsuleB.Position.Y, _capsuleB.Position.Z - 2);
                        MM25DGame.Instance.PhysicsSystem.Add(_capsuleB);
                        _capsuleB.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                        _capsule = new SpriteObject(_capsuleB);
                        _capsule.TextureResizeFactor = 0.3f;
                        _capsule.AnimationSet = Globals.AnimationSets[_className];
                        _capsule.setAnimationSequence("EscapePod", false, 0, 0, -1, true);
                        _capsuleB.IsAffectedByGravity = false;
                        _capsuleB.LinearVelocity = Vector3.Up * 20;
                        _aicontrol.SetTimeAfterDestroyed(1);
                    }
                    else
                    {
                        if (_capsule.OnScreen() == false)
                        {
                            _aicontrol.OnDestroyUpdate(gameTime);
                        }
                    }
                }
                    // Fade steps on _elapsedTime: past 1000 the value is 0.75, past 1500 it is
                    // 0.5, past 2000 it is 0.25 and past 2500 it is 0. At 32 per frame, full
                    // transparency comes after 79 frames.
                    if (_elapsedTime > 2500)
                    {
                        _sprite.TransValue = 0f;
                        
                    }
                    else if (_elapsedTime > 2000)
                    {
                        _sprite.TransValue = 0.25f;
                    }
                    else if (_elapsedTime > 1500)
                    {
                        _sprite.TransValue = 0.5f;
                    }
                    else if (_elapsedTime > 1000)
                    {
                        _sprite.TransValue = 0.75f;
                    }
            }

            // The kill check comes after base.Update, so damage taken this frame can trigger Kill.
            base.Update(gameTime);


            // Kill picks PREDYING or DYING from the current state; both death states are excluded
            // here so Kill is not called again during them.
            if (_life <= 0 && _state != WILYMACHINESTATE.PREDYING && _state != WILYMACHINESTATE.DYING)
            {
                Kill();
            }
           
           
            // Movement, bounds and hops run only while activated.
            if (_activated==true)
			{
                if (_state != WILYMACHINESTATE.DYING && _state != WILYMACHINESTATE.PREDYING)
                {
                    // MakeDamage is skipped during both death sequences.
                    MakeDamage();
                }
                // Grounded frames drop all sideways motion, so the box travels sideways only
                // during a hop.
                if (_onGround)
                {
                    MovementDirection = Vector2.Zero;
                }
					// Arena walls per mode: sideways motion stops when the box is left of the
					// lower bound and moving left, or right of the upper bound and moving right.
					// Single player uses 1612.5 to 1787.5 and multiplayer 3042.5 to 3217.5, each
					// 175 wide. Only X is tested, in either orientation.
					if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
					{
						if (Body.Body.Position.X < 1612.5 && MovementDirection.X < 0)
						{
							MovementDirection = Vector2.Zero;
						}
						if (Body.Body.Position.X > 1787.5 && MovementDirection.X > 0)
						{
							MovementDirection = Vector2.Zero;
                        }
					}
					if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
					{
						if (Body.Body.Position.X < 3042.5 && MovementDirection.X < 0)
						{
							MovementDirection = Vector2.Zero;
						}
						if (Body.Body.Position.X > 3217.5 && MovementDirection.X > 0)
						{
							MovementDirection = Vector2.Zero;
                        }
					}
                // The in-plane speed goes to X when Z is ignored and to Z otherwise, with the
                // other horizontal axis zeroed. The extra 6 of gravity comes off Y on every
                // activated frame.
                if (CurrentIgnoredAxisISZ())
                    _body.LinearVelocity = new Vector3(MovementDirection.X, _body.LinearVelocity.Y - ADDITIONALGRAVITY, 0);
                else
						_body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y - ADDITIONALGRAVITY, MovementDirection.X);

				

				// Caps the falling speed at 120.
				if (_body.LinearVelocity.Y < -120)
				{
					_body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -120, _body.LinearVelocity.Z);
				}
                
                // Phase-one hop after 2000 ms on the ground. The first pass only starts a pre-jump
                // Impact animation and sets justlanded; the hop itself waits until no Impact
                // animation plays, then counts the jump, launches, clears _elapsedTime and heads
                // for the closest player.
                if (_onGround && _elapsedTime >= IDLETIME && _state == WILYMACHINESTATE.PHASE1PATTERN1)
                {

                    if (_state == WILYMACHINESTATE.ARRIVING || _state == WILYMACHINESTATE.PHASE1PATTERN1 ||
                         _state == WILYMACHINESTATE.PHASE1PATTERN2 || _state == WILYMACHINESTATE.PHASE2PATTERN1 ||
                         _state == WILYMACHINESTATE.PHASE2PATTERN2)
                    {
                        if (justlanded == false)
                        {
                            justlanded = true;
                            if (_LifeLeftEye > 0 && _LifeRightEye > 0)
                            {
                                Sprite.setAnimationSequence("Impact", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("Idle");
                            }
                            else if (_LifeRightEye > 0)
                            {
                                Sprite.setAnimationSequence("ImpactLeftDamaged", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("DamagedLeftEye");
                            }
                            else
                            {
                                Sprite.setAnimationSequence("ImpactRightDamaged", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("DamagedRightEye");
                            }
                        }
                    }
                    // Returning here also skips the energy bar update below while the animation
                    // plays.
                    if (Sprite.GetAnimSequence().Contains("Impact"))
                    {
                        return;
                    }
                    _jumpssofar += 1;
                    _ecc.Jump(JUMPPOWERSMALL, true);
                    _elapsedTime = 0;
                    _onGround = false;
                    // Uses X positions only: a player to the left gives -50, and anything else,
                    // equal X included, gives +50.
                    if (ClosestPlayer().Robot.Sprite.Body.Position.X < Body.Body.Position.X)
                    {
                        MovementDirection.X = -SPEED;
                    }
                    else
                    {
                        MovementDirection.X = SPEED;
                    }
                }
                // Phase-two hop: the same sequence after 1000 ms, with ImpactToo returning to
                // Damaged when both eyes survive.
                if (_onGround && _elapsedTime >= IDLETIME / 2 && _state == WILYMACHINESTATE.PHASE2PATTERN1)
                {

                    if (_state == WILYMACHINESTATE.ARRIVING || _state == WILYMACHINESTATE.PHASE1PATTERN1 ||
                         _state == WILYMACHINESTATE.PHASE1PATTERN2 || _state == WILYMACHINESTATE.PHASE2PATTERN1 ||
                         _state == WILYMACHINESTATE.PHASE2PATTERN2)
                    {
                        if (justlanded == false)
                        {
                            justlanded = true;
                            if (_LifeLeftEye > 0 && _LifeRightEye > 0)
                            {
                                Sprite.setAnimationSequence("ImpactToo", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("Damaged");
                            }
                            else if (_LifeRightEye > 0)
                            {
                                Sprite.setAnimationSequence("ImpactLeftDamaged", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("DamagedLeftEye");
                            }
                            else
                            {
                                Sprite.setAnimationSequence("ImpactRightDamaged", false, 0, 0, -1, true);
                                Sprite.setNextAnimationSequence("DamagedRightEye");
                            }
                        }
                    }
                    if (Sprite.GetAnimSequence().Contains("Impact"))
                    {
                        return;
                    }
                    _jumpssofar += 1;
                    _ecc.Jump(JUMPPOWERSMALL, true);
                    _elapsedTime = 0;
                    _onGround = false;
                    if (ClosestPlayer().Robot.Sprite.Body.Position.X < Body.Body.Position.X)
                    {
                        MovementDirection.X = -SPEED;
                    }
                    else
                    {
                        MovementDirection.X = SPEED;
                    }
                }

                // Keeps the boss bar in step with Life on each activated frame once the display
                // exists.
                if (p._overlayEnergyDisplay != null)
                {
                    p._overlayEnergyDisplay.SetEnergyHealth(Life);
                }
            }
        }

        /// <summary>
        /// In a phase-one state, Kill acts only when Life is at or below 0, entering PREDYING with
        /// the first wave armed, and it always returns there. From any other state except PREDYING
        /// it enters DYING once, guarded by _dying; it arms the first wave and clears the other
        /// two, which PREDYING had already used.
        /// </summary>
        public override void Kill() 
        {
            if (_state == WILYMACHINESTATE.PHASE1PATTERN1 || _state == WILYMACHINESTATE.PHASE1PATTERN2 || _state == WILYMACHINESTATE.PHASE1POSTPROJECTILE)
            {
                if (Life <= 0)
                {
                    _state = WILYMACHINESTATE.PREDYING;
                    _elapsedTime = 0;
                    firstWaveExplosionsDeath = true;
                    justlanded = true;
                    _sprite.Body.LinearVelocity = Vector3.Zero;
                    Sprite.setAnimationSequence("FirstWeakSpotDestroyed", false, 0, 0, -1, true);
                }
                return;
            }
            if (_state != WILYMACHINESTATE.PREDYING)
            {
                if (!_dying)
                {
                    _elapsedTime = 0;
                    Sprite.setAnimationSequence("Destroyed", false, 0, 0, -1, true);
                    _dying = true;
                    _state = WILYMACHINESTATE.DYING;
                    firstWaveExplosionsDeath = true;
                    secondWaveExplosionsDeath = false;
                    thirdWaveExplosionsDeath = false;
                    _sprite.Body.LinearVelocity = Vector3.Zero;
                }
                return;
            }
        }
        
        /// <summary>
        /// The column is removed from the physics space only while it is still there; the base
        /// removal runs afterwards.
        /// </summary>
        public override void Remove()
        {

            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_invinbody))
                MM25DGame.Instance.PhysicsSystem.Remove(_invinbody);
          
            base.Remove();
    
        }
        
        /// <summary>
        /// Returns -1 with no effect while ARRIVING or PREDYING, and during the invincibility
        /// window. Any hit with a non-zero modifier opens a 375 ms window before the target is
        /// identified, so the window also covers hits passed on to base.TakeDamage.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object other)
        {
            if (_state == WILYMACHINESTATE.PREDYING || _state == WILYMACHINESTATE.ARRIVING)
            {
                return -1;
            }
            if(_invSoFar > 0)
            {
                return -1;
            }

            float damageMod = damageChart.ContainsKey(did) ? damageChart[did] : 1;

            if(damageMod != 0)
            {
                _invSoFar = _invTime;
            }

            // An eye hit lowers that eye by damage times the modifier, clamps it at 0 with an
            // animation and an explosion, and sets Life to the truncated sum of both eyes: 14 and
            // 12.75 give 26. Weapons with a 0 modifier still reach the sound and the return below
            // without changing anything.
            if ((other as EntityCollidable).Entity.Equals(_eyeL))
            {
                _LifeLeftEye -= damage * damageMod;
                if (_LifeLeftEye <= 0)
                {
                    Sprite.setAnimationSequence("DamagedLeftEye", false, 0, 0, -1, true);
                    _LifeLeftEye = 0;
                    new ExplosionEffect(Sprite.Body.Position + new Vector3(0,0,0), ExplosionEffect.ExplosionType.ExplosionB,
                        GetOrientation(), 0);
                        
                }
                _life = (int)(_LifeLeftEye + _LifeRightEye);
            }
            else if ((other as EntityCollidable).Entity.Equals(_eyeR))
            {
                _LifeRightEye -= damage * damageMod;
                if (_LifeRightEye <= 0)
                {
                    _LifeRightEye = 0;
                    Sprite.setAnimationSequence("DamagedRightEye", false, 0, 0, -1, true);
                    new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB,
                        GetOrientation(), 0);
                }
                _life = (int)(_LifeLeftEye + _LifeRightEye);
            }
            else
            {
                // Any other target, such as the core, goes to the base method with the damage as
                // received, and without the hurt sound.
                return base.TakeDamage(did, damage);
            }

            // Returns the updated Life, so the caller sees the remaining total.
            AudioPlayer.PlaySfx("player_hurt"); 
            return _life;
        }
        
    }
}
