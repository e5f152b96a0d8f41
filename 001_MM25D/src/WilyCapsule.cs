/*
 * Runs a boss fight as a game component that cycles through three attacks. The first Init call
 * only registers the component; one second later Update calls Init again to build the physics
 * body, sprite, energy bar, music and damage chart. ChangeState is the only entry to each phase.
 * It resets the shared _elapsed timer, chooses the next attack while fading in, and records
 * capStartPos, which the spiral, dropping and downward attacks use as their anchor. Update drives
 * the cycle START → FADINGOUT → FADINGIN → attack → FADINGOUT, and TakeDamage and Kill feed
 * invulnerability frames and the DYING sequence back into it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    /// <summary>
    /// Boss robot with 28 life whose attacks are driven by WilyCapsuleProjectile instances that it
    /// creates and moves.
    /// </summary>
    public class WilyCapsule : Robot
    {
        /// <summary>
        /// Length in milliseconds of the blink-invulnerability that TakeDamage starts after a
        /// non-fatal hit.
        /// </summary>
        private float INVULTIME=500;
        private Box _body;
        private Player p;
        /// <summary>
        /// True while the spiral projectiles are expanding to startRadius and holding there; false
        /// once they start flying outward.
        /// </summary>
        private bool settingintopos = true;
        private Random r = new Random();
        /// <summary>
        /// Milliseconds since the last ChangeState. Update, UpdateSpiral and several state branches
        /// read and reset it.
        /// </summary>
        private float _elapsed;
        /// <summary>
        /// Remaining invulnerability in milliseconds. Zero means the capsule can be hit.
        /// </summary>
        private float _ElapsedInvul;
        /// <summary>
        /// Accumulates frame time so the spiral advances in steps of 16.6 ms.
        /// </summary>
        private float _elapsedSpiral;
        private float startRadius = 20;
        /// <summary>
        /// Milliseconds the spiral holds at startRadius before the capsule fades out.
        /// </summary>
        private float TIMEIDLESPIRAL = 2000;
        /// <summary>
        /// Capsule position when an attack begins. Spiral centre, drop reference height and
        /// SHOOTDOWN spawn point are all measured from it.
        /// </summary>
        private Vector3 capStartPos;
        private float angle;
        /// <summary>
        /// The four spiral projectiles are created once and reused. Once sp1 exists, Update moves
        /// them every frame in every state.
        /// </summary>
        private WilyCapsuleProjectile sp1;
        private WilyCapsuleProjectile sp2;
        private WilyCapsuleProjectile sp3;
        private WilyCapsuleProjectile sp4;

        /// <summary>
        /// Current spiral radius. ShootSpiral resets it to 0 and UpdateSpiral grows it.
        /// </summary>
        private float radius=20;

        /// <summary>
        /// Horizontal passes completed by dpMain. Pass 0 drops nothing, and the attack ends when
        /// this reaches laps.
        /// </summary>
        private int currentlaps;
        private bool goingRight;
        private int currentproj;
        /// <summary>
        /// Milliseconds since the last direction reversal. A reversal needs more than 300 of them,
        /// so one off-screen stretch counts as only one pass.
        /// </summary>
        private float _elapsedDrop;
        /// <summary>
        /// How far below capStartPos dpMain descends before it starts moving sideways.
        /// </summary>
        private float Ydistance=15;

        private int laps=3;
        private float distBetweenProjs=30;
        /// <summary>
        /// Drop-start X values indexed by currentlaps - 1, so only laps 1 and 2 use them. Init
        /// overwrites them in multiplayer.
        /// </summary>
        private float[] startPosXGoingRight = {1875 + 12.5f, 1875 - 2.5f };
        private float[] startPosXGoingLeft = {1875-12.5f-130, 1875-2.5f-125};
        /// <summary>
        /// Maximum projectiles dropped per pass.
        /// </summary>
        private int totalProj = 6;

        /// <summary>
        /// Carrier projectile for SHOOTSHOTS. It is reused across attacks and repositioned by
        /// ShootDropping.
        /// </summary>
        private WilyCapsuleProjectile dpMain;
        private int currentprojdown;
        /// <summary>
        /// SHOOTDOWN stops once currentprojdown exceeds this value, which happens after five shots.
        /// </summary>
        private int TOTALPROJECTILES=4;
        /// <summary>
        /// Flags that make each death explosion wave fire once. The first starts true because it
        /// fires on the first DYING frame.
        /// </summary>
        private bool firstWaveExplosionsDeath = true;
        private bool secondWaveExplosionsDeath;
        private bool thirdWaveExplosionsDeath;
        private SpawnableParametersBase _parameters;
        private float _elapsedDown;
        private WilyCapsuleState _state;
        /// <summary>
        /// Attack picked while fading in, entered once the Idle animation has run long enough.
        /// </summary>
        private WilyCapsuleState _next;
        private float TIMERBETWEENPROJ=500;
        /// <summary>
        /// Index (0-2) of the previous attack; -1 before any attack, so it never matches the first
        /// roll.
        /// </summary>
        private int lastchosenattack=-1;
        private int timesinarow;
        /// <summary>
        /// False until one second after the first Update. Init and Update both branch on it.
        /// </summary>
        bool fightStarted;

        /// <summary>
        /// Sets only identity and combat values. Physics, sprite and audio wait for the second
        /// Init.
        /// </summary>
        public WilyCapsule()
        {
            _className = "WilyCapsule";
            _life = 28;
            damageID = damageID.WILYCAPSULE;
            damageVal = 5;
        }

        /// <summary>
        /// Called twice: first while fightStarted is false, then from Update after a one-second
        /// delay with the same stored parameters.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            _parameters = parameters;
            // The first call only registers the component so that Update starts running and
            // counting toward the delayed second Init.
            if (!fightStarted)
            {
                MM25DGame.Instance.Components.Add(this);
            }
            else
            {
                // In multiplayer the drop thresholds move to the wider arena, matching the +410 X
                // offsets used in ChangeState.
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {
                    startPosXGoingRight[0] = 2297.5f;
                    startPosXGoingRight[1] = 2282.5f;
                    startPosXGoingLeft[0] = 2142.5f;
                    startPosXGoingLeft[1] = 2157.5f;
                }
                // The body starts in the InvincibleEnemies group and switches to NABSEnemies only
                // after the START intro fills the energy bar.
                _body = new Box(parameters.Position, 20, 20, 20);
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                _body.IsAffectedByGravity = false;
                MM25DGame.Instance.PhysicsSystem.Add(_body);
                UniqueName = parameters.UniqueName;

                EntityTag tag = new EntityTag();
                tag.Owner = this;
                _body.Tag = tag;

                // A zero inverse inertia tensor stops the body from rotating in collisions.
                _body.LocalInertiaTensorInverse = new Matrix3X3();

                _sprite = new SpriteObject(_body);
                _sprite.CenterOffsetY = -42;
                _sprite.TextureResizeFactor = 0.30f;
                _sprite.AnimationSet = Globals.AnimationSets[_className];
                _sprite.setAnimationSequence("Appear", false);
                _sprite.setNextAnimationSequence("Idle");

                Sprite.Size = 10.0f;
                //Initialize sprite's joint for Z-plane error correction
                popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
                // The joint holds the body on the Z plane through its spawn position, so physics
                // pushes cannot move it in depth.
                MM25DGame.Instance.PhysicsSystem.Add(popjZ);

                if (parameters.XAxisBounded)
                    SetAxis(Orientation.DEPTH);
                // A Player object is made for the boss so it gets its own energy overlay. Update
                // creates that overlay in START and keeps it in sync with Life.
                p = new Player();
                p.Robot = this;
                _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
                // Recolours two colours of the energy bar element texture so the boss bar looks
                // different from the player's.
                Dictionary<Color, Color> swap = new Dictionary<Color, Color>();

                swap.Add(new Color(255, 0, 0), new Color(0, 88, 255));
                swap.Add(new Color(255, 255, 255), new Color(0, 236, 220));
                _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, swap);

                MM25DGame.Instance.Players.Add(p);
                AudioPlayer.Stop();
                // Intro track first, then a looping track queued behind it. The remix setting
                // picks which pair plays.
                if (!Configuration.Data.Audio.Remix)
                {
                    AudioPlayer.Play("Wily5/wilyboss5");
                    AudioPlayer.addSongToQueue("Wily5/wilyboss5_loop", true);
                }
                else
                {
                    AudioPlayer.Play("Wily5/wilyboss5remix");
                    AudioPlayer.addSongToQueue("Wily5/wilyboss5remix_loop", true);
                }

                // These weapons get 0 in the chart, and only the three Pharaoh shot sizes get
                // non-zero entries.
                damageChart.Add(damageID.STARCRASH, 0);
                damageChart.Add(damageID.LASERTRIDENT, 0);
                damageChart.Add(damageID.QUICKBOOMERANG, 0);
                damageChart.Add(damageID.SEARCHSNAKE, 0);
                damageChart.Add(damageID.TORNADOSHOT, 0);
                damageChart.Add(damageID.SHADOWBLADE, 0);
                damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
                damageChart.Add(damageID.PHARAOHSHOTM, 2.0f);
                damageChart.Add(damageID.PHARAOHSHOTL, 2.0f);
            }
        }

        /// <summary>
        /// Enters a state and runs its one-time setup. Resetting _elapsed here is what the
        /// FADINGOUT, FADINGIN and spiral timings count from.
        /// </summary>
        public void ChangeState(WilyCapsuleState state)
        {
            _state = state;
            _elapsed = 0;
            switch (state)
            {
                case WilyCapsuleState.FADINGIN:
                    // Rolls 0-2. On a match with the last attack, timesinarow always becomes 1 and
                    // forces a re-roll until the value differs, so the same attack never plays
                    // twice in a row.
                    int ie = r.Next(0, 3);
                    if(ie==lastchosenattack)
                    {
                        timesinarow++;
                        if(timesinarow==1)
                        {
                            do
                            {
                                ie = r.Next(0, 3);
                            } while (ie == lastchosenattack);
                            timesinarow = 0;
                            lastchosenattack = ie;
                        }
                    }
                    else
                    {
                        timesinarow = 0;
                        lastchosenattack = ie;
                    }
                    // 0 = spiral, 1 = dropping shots, 2 = downward shots. Each case also teleports
                    // the hidden body to that attack's spot, with a multiplayer offset.
                    switch (ie)
                    {
                        case 0:
                            _next = WilyCapsuleState.SHOOTSPIRAL;
                            _body.Position = new Vector3(1810.0f, 1150, 0);
                            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                _body.Position = new Vector3(2220.0f, 1270, 0);
                            break;
                        case 1:
                            _next = WilyCapsuleState.SHOOTSHOTS;
                            _body.Position = new Vector3(1810.0f, 1160, 0);
                            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                _body.Position = new Vector3(2220.0f, 1295, 0);
                            break;
                        case 2:
                            // Two candidate spots for the downward attack, 85 units apart on
                            // either side of the arena centre.
                            Vector3 p1 = new Vector3(1767.5f, 1140, 0);
                            Vector3 p2 = new Vector3(1852.5f, 1140, 0);
                            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                            {
                                p1 = new Vector3(1767.5f+410, 1140+120, 0);
                                p2 = new Vector3(1852.5f+410, 1140+120, 0);
                            }


                            // Single player: the capsule appears at whichever spot is closer to
                            // player one. For example, a player at X 1780 is nearer p1 (1767.5)
                            // than p2 (1852.5).
                            float distp1 = Vector3.Distance(MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position, p1);
                            float distp2 = Vector3.Distance(MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position, p2);
                            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                            {
                                float p1pos = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X;
                                float p2pos = MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position.X;
                                // Multiplayer uses only X against 2220. Both players on one side
                                // pick that side's spot; a split picks one at random.
                                if (p1pos < 2220 && p2pos < 2220)
                                    _body.Position = p1;
                                else if (p1pos >= 2220 && p2pos >= 2220)
                                    _body.Position = p2;
                                else
                                    _body.Position = (r.Next(0, 2) == 0) ? p1 : p2;
                            }
                            else
                                _body.Position = (distp1 < distp2) ? p1 : p2;
                            _next = WilyCapsuleState.SHOOTDOWN;
                            break;
                    }
                    // Every attack entry replays Appear then Idle. The FADINGIN branch in Update
                    // waits for Idle before starting _next.
                    Sprite.setAnimationSequence("Appear", false);
                    Sprite.setNextAnimationSequence("Idle");
                    break;
                case WilyCapsuleState.FADINGOUT:
                    // Update's FADINGOUT branch waits for the sequence name to become empty before
                    // hiding the body.
                    Sprite.setAnimationSequence("Vanish", false, 0, 0, -1, false);
                    break;
                case WilyCapsuleState.START:
                    Sprite.setAnimationSequence("Appear", false);
                    Sprite.setNextAnimationSequence("Idle");
                    break;

                // ShootSpiral sets radius and angle to 0 and settingintopos restarts the
                // grow-and-hold phase, so old spiral projectiles jump back to the capsule.
                case WilyCapsuleState.SHOOTSPIRAL:
                    ShootSpiral();
                    AudioPlayer.PlaySfx("wily_capsule_a");
                    capStartPos = _body.Position;
                    settingintopos = true;
                    _elapsedSpiral = 0;
                    break;
                // capStartPos must be set before ShootDropping. UpdateDropping measures the
                // descent from it.
                case WilyCapsuleState.SHOOTSHOTS:
                    capStartPos = _body.Position;
                    AudioPlayer.PlaySfx("wily_capsule_b");
                    // A random starting direction for the first, non-dropping pass.
                    goingRight = r.Next(0, 2) == 1;
                    ShootDropping();
                    currentlaps = 0;
                    _elapsedDrop = 0;
                    currentproj = 0;
                    break;

                // capStartPos is the spawn point for every shot in this attack.
                case WilyCapsuleState.SHOOTDOWN:
                    _elapsed = 0;
                    capStartPos = _body.Position;
                    AudioPlayer.PlaySfx("wily_capsule_b");
                    currentprojdown = 0;
                    _elapsedDown = 0;
                    break;
            }
        }

        /// <summary>
        /// Creates any of the four spiral projectiles that don't exist yet, then restarts the
        /// pattern from radius 0 and angle 0. UpdateSpiral does all the later placement.
        /// </summary>
        public void ShootSpiral()
        {
            if (sp1 == null)
            {
                sp1 = new WilyCapsuleProjectile(_body.Position, false, this, 1, WilyCapsuleState.SHOOTSPIRAL);
            }
            if (sp2 == null)
            {
                sp2 = new WilyCapsuleProjectile(_body.Position, false, this, 1, WilyCapsuleState.SHOOTSPIRAL);
            }
            if (sp3 == null)
            {
                sp3 = new WilyCapsuleProjectile(_body.Position, false, this, 1, WilyCapsuleState.SHOOTSPIRAL);
            }
            if (sp4 == null)
            {
                sp4 = new WilyCapsuleProjectile(_body.Position, false, this, 1, WilyCapsuleState.SHOOTSPIRAL);
            }
            angle = 0;
            radius = 0;
        }

        /// <summary>
        /// Puts the carrier at the capsule at rest. UpdateDropping then lowers it by Ydistance and
        /// sweeps it sideways.
        /// </summary>
        public void ShootDropping()
        {
            if (dpMain == null)
            {
                dpMain = new WilyCapsuleProjectile(_body.Position + new Vector3(0, 0, 0), false, this, 2, WilyCapsuleState.SHOOTSHOTS);
            }
            else
            {
                dpMain.Body.Position = _body.Position + new Vector3(0, 0, 0);
            }

            dpMain.Body.LinearVelocity = Vector3.Zero;
        }

        /// <summary>
        /// Per-frame driver. It does nothing for the first second, then runs shared upkeep
        /// (healing, energy bar, death check, spiral, blink, contact damage) before the per-state
        /// logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Each frame adds whole milliseconds. This is the counter that triggers the delayed
            // Init at 1000.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsed >= 1000 && !fightStarted)
            {

                fightStarted = true;
                Init(_parameters);
            }
            else if (!fightStarted)
            {
                return;
            }

            // base.Update runs only after the fight has started, so the robot base logic is
            // skipped during the first second.
            base.Update(gameTime);
            // Runs every frame and replaces the -42 offset set in Init.
            _sprite.CenterOffsetY = -5;
            // While Globals.speedPlayer is below 1 and the capsule is alive, it regains 1 life per
            // frame.
            if (Globals.speedPlayer < 1)
                if (Life > 0)
                {
                    Life += 1;
                }
            if (p._overlayEnergyDisplay != null)
            {
                p._overlayEnergyDisplay.SetEnergyHealth(Life);
            }
            // Kill is called once. After it, _state is DYING, so this check stops firing.
            if (_life <= 0 && _state != WilyCapsuleState.DYING)
            {
                Kill();
            }

            // The spiral projectiles keep moving in every state once created, so they drift
            // outward after the spiral attack ends.
            if (sp1 != null)
            {
                UpdateSpiral(gameTime);
            }

            // Toggling toDraw each frame makes the sprite blink during invulnerability. It is
            // forced visible once the timer drops below zero.
            if (_ElapsedInvul > 0)
            {
                Sprite.toDraw = !Sprite.toDraw;
                _ElapsedInvul -= gameTime.ElapsedGameTime.Milliseconds;
                if (_ElapsedInvul < 0)
                {
                    Sprite.toDraw = true;
                    _ElapsedInvul = 0;
                }
            }

            // No contact damage during the death sequence.
            if(_state!=WilyCapsuleState.DYING)
            MakeDamage();
            switch (_state)
            {
                case WilyCapsuleState.START:
                    // Intro: the boss bar is created once the sprite is visible and filled to 28.
                    // When the overlay reports full health, the capsule becomes hittable and
                    // starts its first fade-out.
                    if (_sprite.OnScreen() && p._overlayEnergyDisplay == null)
                    {
                        p.SetupIngameMenus();
                        p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                        p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);
                        p._overlayEnergyDisplay.SetEnergyHealth(28);
                    }
                    else if (p._overlayEnergyDisplay != null && p._overlayEnergyDisplay.FullHealth())
                    {
                        _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                        ChangeState(WilyCapsuleState.FADINGOUT);
                    }
                    break;
                case WilyCapsuleState.FADINGOUT:
                    // An empty sequence name means Vanish has ended. The body is then parked at
                    // the origin so it can't be touched while hidden.
                    if (Sprite.GetAnimSequence().Equals(""))
                    {
                        _body.Position = Vector3.Zero;
                        // About two seconds after entering FADINGOUT, ChangeState picks an attack
                        // and teleports the capsule to its spot.
                        if (_elapsed >= 2000)
                        {
                            ChangeState(WilyCapsuleState.FADINGIN);
                            _elapsed = 0;
                        }
                    }
                    break;
                case WilyCapsuleState.FADINGIN:
                    // The attack starts only after Appear has given way to Idle and a short delay
                    // has passed: 500 ms for the shot attacks, 100 ms for the spiral.
                    if (Sprite.GetAnimSequence().Equals("Idle"))
                    {
                        switch (_next)
                        {
                            case WilyCapsuleState.SHOOTDOWN:
                                if(_elapsed>500)
                                { 
                                    ChangeState(_next);
                                    _elapsed=0;
                                }
                                break;
                            case WilyCapsuleState.SHOOTSHOTS:
                                if(_elapsed>500)
                                {
                                    ChangeState(_next);
                                    _elapsed=0;
                                }
                                break;
                            case WilyCapsuleState.SHOOTSPIRAL:
                                if(_elapsed>100)
                                {
                                    ChangeState(_next);
                                    _elapsed=0;
                                }
                                break;
                        }
                    }
                    break;
                case WilyCapsuleState.SHOOTSHOTS:
                    UpdateDropping(gameTime);
                    break;
                case WilyCapsuleState.SHOOTDOWN:
                    // Fires one shot each TIMERBETWEENPROJ. Subtracting instead of zeroing keeps
                    // leftover time. Shots go out at 500, 1000 … 2500 ms, and the next frame sees
                    // 5 > 4 and fades out.
                    _elapsedDown += gameTime.ElapsedGameTime.Milliseconds;
                    if (currentprojdown > TOTALPROJECTILES)
                    {
                        ChangeState(WilyCapsuleState.FADINGOUT);
                    }
                    else if (_elapsedDown >= TIMERBETWEENPROJ)
                    {
                        currentprojdown++;
                        
                        _elapsedDown -= TIMERBETWEENPROJ;
                        // Each shot is a new projectile at capStartPos, not at the current body
                        // position.
                        WilyCapsuleProjectile w = new WilyCapsuleProjectile(capStartPos, false, this, 0, WilyCapsuleState.SHOOTDOWN);
                        w.ShootDown();
                    }

                    break;
                case WilyCapsuleState.DYING:
                    // Set on every DYING frame, which keeps the Destroyed animation showing.
                    _sprite.setAnimationSequence("Destroyed", false);
                    // Death waves: one explosion on the first frame, then at _elapsed 1000, 2000
                    // and 3000. The last one spawns the cutscene and removes the capsule.
                    if (firstWaveExplosionsDeath==true)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz == true)
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }

                        firstWaveExplosionsDeath = false;
                    }


                    // _elapsed already grew at the top of Update, so in DYING it gains twice the
                    // frame time per frame. The 1000/2000/3000 thresholds therefore come after
                    // about half that many real milliseconds.
                    _elapsed += gameTime.ElapsedGameTime.Milliseconds;

                    if (_elapsed >= 1000 && secondWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz == true)
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }

                        secondWaveExplosionsDeath = true;
                    }

                    if (_elapsed >= 2000 && thirdWaveExplosionsDeath == false)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz == true)
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }

                        thirdWaveExplosionsDeath = true;
                    }

                    if (_elapsed >= 3000)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz == true)
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(_body.Position + new Vector3(0, 5, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        AudioPlayer.Stop();
                        // The Wahwee is spawned where the capsule died, with the capsule's
                        // orientation and axis settings, and pushed upward for the cutscene.
                        Wahwee wahwee = new Wahwee();
                        SpawnableParameters_Default defaultparameter = new SpawnableParameters_Default();
                        defaultparameter.ClassName = "Wahwee";
                        defaultparameter.inverted = InvertMovement();
                        defaultparameter.Position = _body.Position;
                        defaultparameter.UniqueName = "Wahwee";
                        defaultparameter.XAxisBounded = !CurrentIgnoredAxisISZ();
                        wahwee.Init(defaultparameter);
                        wahwee.Sprite.Body.LinearVelocity += Vector3.Up * 100;
                        wahwee.State = WahweeState.COMINGUP;
                        new Wahwee5CutScene2(wahwee);
                        Remove();
                    }

                    // The sprite fades in steps as _elapsed passes 1000, 1500 and 2000: 0.75, 0.5,
                    // then 0.25.
                    if (_elapsed > 2000)
                    {
                        _sprite.TransValue = 0.25f;
                    }
                    else if (_elapsed > 1500)
                    {
                        _sprite.TransValue = 0.5f;
                    }
                    else if (_elapsed > 1000)
                    {
                        _sprite.TransValue = 0.75f;
                    }
                    break;
            }
        }

        /// <summary>
        /// Places the four spiral projectiles 90° apart on a circle around capStartPos. The radius
        /// ramps from 0 to startRadius over 150 ms of _elapsed and holds for TIMEIDLESPIRAL; after
        /// that the spiral spins faster and grows outward.
        /// </summary>
        public void UpdateSpiral(GameTime gameTime)
        {
            // Radius = f(_elapsed)
            _elapsedSpiral += gameTime.ElapsedGameTime.Milliseconds;
            // Ramp time in ms. For example, at _elapsed 75 the Lerp factor is 0.5, giving a radius
            // of 10.
            int timetomin = 150;
            if (settingintopos)
            {
                if (_elapsed <= timetomin)
                {
                    radius = MathHelper.Lerp(0, startRadius, _elapsed / timetomin);
                }
                else
                {
                    radius = startRadius;
                    // The hold ends at 150 + 2000 = 2150 ms of _elapsed. _elapsed is reset here,
                    // and the capsule fades out only if the spiral is still the active attack.
                    if (_elapsed >= timetomin + TIMEIDLESPIRAL)
                    {
                        settingintopos = false;
                        _elapsed = 0;
                        if(_state==WilyCapsuleState.SHOOTSPIRAL)
                        ChangeState(WilyCapsuleState.FADINGOUT);
                    }
                }
            }
            else
            {
                // Outward phase: radius grows by 1 on frames that reach a 16.6 ms step. At most
                // one step is taken per frame, so a slow frame doesn't add more than 1.
                if (_elapsedSpiral >= 16.6f)
                {
                    radius++;
                }
            }
                float anglespeed0 = 1;
                float anglespeed1 = 3.25f;
                // Each step turns the ring by 1° while holding and by 3.25° while expanding, with
                // the angle kept at or below 360.
                if (_elapsedSpiral >= 16.6f)
                {
                if (settingintopos)
                {
                    angle += anglespeed0;
                }
                else
                {
                    angle += anglespeed1;
                }
                _elapsedSpiral -= 16.6f;
                    if (angle > 360)
                    {
                        angle -= 360;
                    }
                }

            // X uses sine and Y uses cosine, so at angle 0 sp1 is directly above the centre and
            // sp2 is to its right.
            float x0 = radius * (float)Math.Sin((angle) * Math.PI / 180);
            float x90 = radius * (float)Math.Sin((angle + 90) * Math.PI / 180);
            float x180 = radius * (float)Math.Sin((angle + 180) * Math.PI / 180);
            float x270 = radius * (float)Math.Sin((angle + 270) * Math.PI / 180);
            float y0 = radius * (float)Math.Cos((angle) * Math.PI / 180);
            float y90 = radius * (float)Math.Cos((angle + 90) * Math.PI / 180);
            float y180 = radius * (float)Math.Cos((angle + 180) * Math.PI / 180);
            float y270 = radius * (float)Math.Cos((angle + 270) * Math.PI / 180);

            sp1.Body.Position = capStartPos + new Vector3(x0, y0, 0);
            sp2.Body.Position = capStartPos + new Vector3(x90, y90, 0);
            sp3.Body.Position = capStartPos + new Vector3(x180, y180, 0);
            sp4.Body.Position = capStartPos + new Vector3(x270, y270, 0);
        }

        /// <summary>
        /// Runs the SHOOTSHOTS attack each frame: dpMain descends, then sweeps left and right,
        /// dropping shots at fixed X spacing on every pass after the first, and ends after laps
        /// passes.
        /// </summary>
        public void UpdateDropping(GameTime gameTime)
        {
            _elapsedDrop += gameTime.ElapsedGameTime.Milliseconds;
            // Horizontal carrier speed.
            float t = 150;
            // Descent phase: dpMain moves down at 240 until it has fallen Ydistance below
            // capStartPos. Returning early keeps the sweep from starting until it is in place.
            if (dpMain.Body.Position.Y > capStartPos.Y - Ydistance)
            {
                dpMain.Body.LinearVelocity = Vector3.Down * 240;
                // Once the carrier is at or below the target height, it is snapped exactly onto it
                // and stopped. The next frame then fails the outer check and the sweep begins.
                if (dpMain.Body.Position.Y <= capStartPos.Y - Ydistance)
                {
                    dpMain.Body.Position = new Vector3(dpMain.Body.Position.X, capStartPos.Y - Ydistance, dpMain.Body.Position.Z);
                    dpMain.Body.LinearVelocity = Vector3.Zero;
                }
                return;
            }
            if (goingRight)
            {
                dpMain.Body.LinearVelocity = Vector3.Right * t;
                // Moving right on lap n, shot k drops once X passes startPosXGoingLeft[n-1] +
                // 30·k. For single-player lap 1 the thresholds are 1732.5, 1762.5, … 1882.5, six
                // in all.
                if (currentproj < totalProj && currentlaps != 0 && dpMain.Body.Position.X > startPosXGoingLeft[currentlaps - 1] + distBetweenProjs * currentproj)
                {
                    currentproj++;

                    WilyCapsuleProjectile w = new WilyCapsuleProjectile(dpMain.Body.Position, false, this, 2, WilyCapsuleState.SHOOTSHOTS);
                    AudioPlayer.PlaySfx("wily_capsule_c");
                    
                    w.Shoot(dpMain.Body.Position, Vector3.Down);
                }
                // The carrier reverses only off screen, and only if more than 300 ms have passed
                // since the last reversal. Each reversal counts a lap and resets the shot counter.
                if (!dpMain.OnScreen())
                {
                    if (_elapsedDrop > 300)
                    {
                        currentlaps++;
                        goingRight = false;
                        _elapsedDrop = 0;
                        currentproj = 0;
                    }
                }
            }
            else
            {
                dpMain.Body.LinearVelocity = Vector3.Left * t;
                // The mirror of the right-moving rule. On single-player lap 1, shots drop as X
                // falls below 1887.5, 1857.5, … 1737.5.
                if (currentproj < totalProj && currentlaps != 0 && dpMain.Body.Position.X < startPosXGoingRight[currentlaps - 1] - distBetweenProjs * currentproj)
                {
                    currentproj++;

                    WilyCapsuleProjectile w = new WilyCapsuleProjectile(dpMain.Body.Position, false, this, 2, WilyCapsuleState.SHOOTSHOTS);
                    AudioPlayer.PlaySfx("wily_capsule_c");

                    w.Shoot(dpMain.Body.Position, Vector3.Down);
                }
                if (!dpMain.OnScreen())
                {
                    if (_elapsedDrop > 300)
                    {
                        currentlaps++;
                        goingRight = true;
                        _elapsedDrop = 0;
                        currentproj = 0;
                        
                    }
                    
                }
            }
            // Reaching 3 laps means two dropping passes after the empty first one, up to 12 shots
            // in all.
            if(currentlaps>=laps)
            {
                currentlaps=0;
                ChangeState(WilyCapsuleState.FADINGOUT);
            }
        }
        /// <summary>
        /// Ignores hits while blinking. A hit that does damage but doesn't take all remaining life
        /// starts INVULTIME of invulnerability; a killing hit does not.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            float previousLife = _life;
            if (_ElapsedInvul > 0)
                return 0;
            float takenDamage = base.TakeDamage(did, damage);
            if (takenDamage > 0.0f && takenDamage < previousLife)
            {
                _ElapsedInvul = INVULTIME;
            }
            return takenDamage;
        }

        /// <summary>
        /// Same rule as the two-argument overload. The extra object is not passed to the base call.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object o)
        {
            float previousLife = _life;
            if (_ElapsedInvul > 0)
                return 0;
            float takenDamage = base.TakeDamage(did, damage);

            if (takenDamage > 0.0f && takenDamage < previousLife)
            {
                _ElapsedInvul = INVULTIME;
            }

            return takenDamage;
        }
        /// <summary>
        /// Pauses the stage timer on every call, but does the one-time death setup only on the
        /// first call. That setup is the switch to DYING, the achievement notices and the record of
        /// which character beat the game.
        /// </summary>
        public override void Kill()
        {
            if (StageScreen.Instance.TimeC != null)
            {
                StageScreen.Instance.TimeC.Pause(true);
            }
            if (_state != WilyCapsuleState.DYING)
            {
                _state = WilyCapsuleState.DYING;
                // Resetting _elapsed here starts the death explosion timeline in Update from zero.
                _elapsed = 0;

                AchievementNotification.ShowNotification(8);

                if (MM25DGame.Instance.Difficulty == StageSelectScreen.Difficulty.HARD)
                {
                    AchievementNotification.ShowNotification(9);
                }

                if (Globals.noetanks)
                {
                    AchievementNotification.ShowNotification(13);
                }

                // Multiplayer clears are recorded in slot 1 of defeatedTheGameWith. Single-player
                // clears go in a slot chosen by player one's robot type.
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {
                    Configuration.Data.Save.defeatedTheGameWith[1] = true;
                    Configuration.Save();
                }
                else
                {
                    int playerValue = -1;
                    if (MM25DGame.Instance.Players[0].Robot is Bass)
                    {
                        playerValue = 0;
                    }
                    else if (MM25DGame.Instance.Players[0].Robot is DrLight)
                    {
                        playerValue = 2;
                    }
                    else if (MM25DGame.Instance.Players[0].Robot is MegaMan)
                    {
                        playerValue = 3;
                    }
                    else if (MM25DGame.Instance.Players[0].Robot is Roll)
                    {
                        playerValue = 5;
                    }
                    else if (MM25DGame.Instance.Players[0].Robot is BadBoxArtMegaMan)
                    {
                        playerValue = 6;
                    }
                    else
                    {
                        // Any robot type not listed above is recorded in slot 4.
                        playerValue = 4;
                    }

                    // After the save, Globals.AllTogether decides whether the all-characters
                    // notification is shown.
                    if (playerValue != -1)
                    {
                        Configuration.Data.Save.defeatedTheGameWith[playerValue] = true;
                        Configuration.Save();
                        if (Globals.AllTogether())
                        {
                            AchievementNotification.ShowNotification(18);
                        }
                    }
                }
            }
        }
    }
}
