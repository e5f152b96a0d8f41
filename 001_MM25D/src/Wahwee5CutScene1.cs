/*
 * Runs a scripted rescue scene as an AIControl that takes over every player's input until the
 * scene ends. The constructor finds the stage's beams, stand, capsule and alert signs by unique
 * name, then spawns Wahwee and Light and queues three dialogue boxes. Each Update first handles
 * skip input, debris bursts, screen shake and two jump timers, and only then advances a state
 * machine through ARRIVING, SHOOTINGMACHINE, SAVINGLIGHT, WAHWEESCAPING, CHASING, WAHWEESCAPES and
 * LIGHTSAVED. Control reads that same state, together with _elapsed and bottom, to decide what
 * each player presses. Once Light leaves the screen in LIGHTSAVED, the players get control back,
 * this object removes itself and stage music restarts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities;
using BEPUphysics.PositionUpdating;
using BEPUphysics.CollisionRuleManagement;
using MM25DContentLibBase;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.DataStructures;
using BEPUphysics.Materials;

namespace MM25D
{
    /// <summary>
    /// Cut-scene controller; the constructor must run while the named stage meshes are already in
    /// the game's component list, because later code dereferences them without null checks.
    /// </summary>
    public class Wahwee5CutScene1 : AIControl
    {
        /// <summary>
        /// First dialogue box; its line index (TextRendered) and per-line time (Elapsed) pace most
        /// of the SAVINGLIGHT steps.
        /// </summary>
        private CutSceneText text;
        private CutSceneText text2;
        private CutSceneText text3;
        /// <summary>
        /// Looped alarm sound, started once in SAVINGLIGHT and disposed in Remove.
        /// </summary>
        Microsoft.Xna.Framework.Audio.SoundEffectInstance _alert;
        MeshObject beam1;
        MeshObject beam2;
        MeshObject beam3;
        MeshObject beam4;
        /// <summary>
        /// Stand that Wahwee sits on; its body tag's extra value is set to 2 or 3 in ARRIVING and
        /// ends the shooting phase when it reaches zero or below.
        /// </summary>
        MeshObject wahweeStand;
        MeshObject capsule;

        /// <summary>
        /// Alarm sign meshes whose animations are stopped at frame 0 here and played when the alarm
        /// starts.
        /// </summary>
        List<MeshObject> alertSigns = new List<MeshObject>();
        Wahwee w;
        LightNPC l;

        /// <summary>
        /// Milliseconds of screen shake left; Globals.ScreenShake is cleared when this drops to
        /// zero or below.
        /// </summary>
        float _shaking;
        /// <summary>
        /// Countdown to the next debris burst; starting at 1 makes the first burst fire on the
        /// first frame after startDebris is set.
        /// </summary>
        float _elapsedExplosions = 1;

        /// <summary>
        /// Starts at ARRIVING, the enum's first member, since a field is zero-initialised.
        /// </summary>
        State _state;
        /// <summary>
        /// Milliseconds spent in the current step; several states reset it to 0 on entry.
        /// </summary>
        float _elapsed;

        /// <summary>
        /// While positive, Update returns early and the state machine is paused; on expiry Light
        /// jumps.
        /// </summary>
        float timerprecrawljump;
        /// <summary>
        /// While positive, Update returns early; on expiry the scene enters SAVINGLIGHT.
        /// </summary>
        float timerpostcrawljump;

        /// <summary>
        /// Shots fired in SHOOTINGMACHINE; never reset, so the shot limit holds for the whole
        /// scene.
        /// </summary>
        int projectilesShot;
        /// <summary>
        /// Counts Light's four direction flips during the alarm, so each flip happens once.
        /// </summary>
        int crawlturns;

        bool startDebris;

        /// <summary>
        /// Player robot with something resting on its head, found anew each frame; Control keeps
        /// that player from walking right.
        /// </summary>
        ProtoMan bottom;

        public Wahwee5CutScene1()
        {
            // Lower shake intensity for the scene; Remove sets it to 2 again.
            Globals.ShakeIntensity = 1;
            // Each wanted mesh is matched by exact unique name; names that are absent leave their
            // field null.
            foreach (IGameComponent o in MM25DGame.Instance.Components)
            {
                MeshObject n = o as MeshObject;
                if (n != null)
                {
                    if (n.UniqueName.Equals("lightbeam_00000001"))
                    {
                        beam1 = n;
                    }
                    else if (n.UniqueName.Equals("lightbeam_00000002"))
                    {
                        beam2 = n;
                    } 
                    else if (n.UniqueName.Equals("lightbeam_00000003"))
                    {
                        beam3 = n;
                    } 
                    else if (n.UniqueName.Equals("lightbeam_00000004"))
                    {
                        beam4 = n;
                    }
                    else if (n.UniqueName.Equals("destroyable_spaceblock_0001"))
                    {
                        wahweeStand = n;
                    } 
                    else if (n.UniqueName.Equals("capsule_0000001"))
                    {
                        capsule = n;
                    }
                    else if (n.UniqueName.Equals("block_a_0003295"))
                    {
                        alertSigns.Add(n);
                    }
                    else if (n.UniqueName.Equals("block_a_0003297"))
                    {
                        alertSigns.Add(n);
                    }
                    else if (n.UniqueName.Equals("block_a_0003298"))
                    {
                        alertSigns.Add(n);
                    }
                    else if (n.UniqueName.Equals("block_a_0003694"))
                    {
                        alertSigns.Add(n);
                    }
                    else if (n.UniqueName.Equals("block_a_0003695"))
                    {
                        alertSigns.Add(n);
                    }
                    else if (n.UniqueName.Equals("block_a_0003696"))
                    {
                        alertSigns.Add(n);
                    }
                }
            }
            // Alarm signs stay still on their first frame until the alarm sounds in SAVINGLIGHT.
            foreach (MeshObject m in alertSigns)
            {
                foreach (MeshObjectAnimation s in m.Animations)
                {
                    s.Stop();
                    s.CurrentFrame = 0;
                }
            }

            w = new Wahwee();
            SpawnableParameters_Default spawnWH = new SpawnableParameters_Default();
            spawnWH.ClassName = "Wahwee";
            // Wahwee spawns 10 units above the stand; Update keeps him pinned there while his
            // animation is Tinker.
            spawnWH.Position = wahweeStand.Body.Position + Vector3.Up * 10;
            spawnWH.UniqueName = "Wahwee";
            w.Init(spawnWH);
            w.State = WahweeState.TINKER;

            // The same parameter object is reused for Light after Wahwee's Init has consumed it.
            spawnWH.ClassName = "DrLight";
            // Single and multiplayer stages use different coordinates, so each scripted position
            // comes in two versions.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                spawnWH.Position = new Vector3(1220, 150, -10);
            }
            else
            {
                spawnWH.Position = new Vector3(1560, 270, -10);
            }
            spawnWH.UniqueName = "Light";
            l = new LightNPC();
            l.Init(spawnWH);
            l.State = WahweeState.IDLE;

            // Every player is put under this controller, and the energy overlay is hidden until
            // the scene ends.
            foreach (Player p in MM25DGame.Instance.Players)
            {
                // A Bass player's buster count starts at 0 so Control can fire up to four
                // projectiles in SHOOTINGMACHINE.
                if (p.Robot is Bass)
                {
                    (((p.Robot as Bass).Weapons[0] as BassBuster).NumberOfProjectiles) = 0;
                }
                p._overlayEnergyDisplay.ToDraw = false;
                (p.Robot as ProtoMan).Parameters.mirrored = true;
                p.Control = this;
            }

            // All three boxes share the same alpha; each line lasts 6000 ms unless skipped.
            text = new CutSceneText();
            text.Alpha = 205;

            text2 = new CutSceneText();
            text2.Alpha = 205;

            text3 = new CutSceneText();
            text3.Alpha = 205;

            text.Texts.Add(new Text("Dr. Light:\nPhew, it's good to be out of that cell.", 6000f));
            text.Texts.Add(new Text("Dr. Light:\nThank you for saving me!", 6000f));
            // Empty line: no text is shown while the alarm, Light's turns and Wahwee's return to
            // tinkering happen, all keyed to this line's elapsed time.
            text.Texts.Add(new Text("", 6000f));
            text.Texts.Add(new Text("Dr. Light:\nA self-destruct sequence!?...", 6000f));
            text2.Texts.Add(new Text("Dr. Light:\nOh no, Dr. Wily's getting away!", 6000f));
            // The reply in text3 depends on the first player's robot type, and in multiplayer it
            // speaks for the group.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                if (MM25DGame.Instance.Players[0].Robot is MegaMan)
                {
                    text3.Texts.Add(new Text("Mega Man:\nHead for the emergency exit Dr. Light. I'll stop Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is BadBoxArtMegaMan)
                {
                    text3.Texts.Add(new Text("Bad Box Art Mega Man:\nHead for the emergency exit Dr. Light. I'll stop Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is Roll)
                {
                    text3.Texts.Add(new Text(MM25DGame.Instance.Players[0].Robot.ClassName + ":\nHead for the emergency exit Dr. Light. This time I'll handle Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is Bass)
                {
                    text3.Texts.Add(new Text(MM25DGame.Instance.Players[0].Robot.ClassName + ":\nHead for the emergency exit if you want to live. I'll take care of Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is DrLight)
                {
                    text3.Texts.Add(new Text("Robot Dr. Light:\nHead for the emergency exit Dr. Light. I'll handle Wily!", 6000f));
                }
                else
                {
                    text3.Texts.Add(new Text("Proto Man:\nHead for the emergency exit Dr. Light. I'll take care of Dr. Wily.", 6000f));
                }
            }
            else
            {
                if (MM25DGame.Instance.Players[0].Robot is MegaMan)
                {
                    text3.Texts.Add(new Text("Mega Man:\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is BadBoxArtMegaMan)
                {
                    text3.Texts.Add(new Text("Mega Man:\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is Roll)
                {
                    text3.Texts.Add(new Text(MM25DGame.Instance.Players[0].Robot.ClassName + ":\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is Bass)
                {
                    text3.Texts.Add(new Text(MM25DGame.Instance.Players[0].Robot.ClassName + ":\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily!", 6000f));
                }
                else if (MM25DGame.Instance.Players[0].Robot is DrLight)
                {
                    text3.Texts.Add(new Text("Robot Dr. Light:\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily!", 6000f));
                }
                else
                {
                    text3.Texts.Add(new Text("Proto Man:\nHead for the emergency exit Dr. Light. We'll take care of Dr. Wily.", 6000f));
                }
            }
        }

        /// <summary>
        /// Runs once per frame; the scene's steps advance only when neither jump timer is active.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Start or shoot skips ahead in whichever line is showing; a line counts only once its
            // Elapsed is above 0.
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                if (text.TextRendered == 0 && text.Elapsed > 0 & text.Elapsed < 5999)
                {
                    text.Elapsed = 5999;
                }
                else if (text.TextRendered == 1 && text.Elapsed > 0 && text.Elapsed < 5999)
                {
                    text.Elapsed = 5999;
                }
                else if (text.TextRendered == 2 && text.Elapsed > 0 && text.Elapsed < 999)
                {
                    text.Elapsed = 999;
                }
                else if (text.TextRendered == 3 && text.Elapsed > 0 && text.Elapsed < 999)
                {
                    text.Elapsed = 999;
                }
                else if (text2.TextRendered == 0 && text2.Elapsed > 0)
                {
                    text2.Elapsed = 5999;
                }
                else if (text3.TextRendered == 0 && text3.Elapsed > 0)
                {
                    text3.Elapsed = 5999;
                }
            }

            if (startDebris)
            {
                // Debris only counts down after WAHWEESCAPING sets startDebris.
                _elapsedExplosions -= gameTime.ElapsedGameTime.Milliseconds;
            }

            if (_elapsedExplosions <= 0)
            {
                // A burst plays an explosion, shakes for 100 ms and waits 2000 to 2999 ms before
                // the next, since Random.Next excludes its upper bound.
                Random random = new Random();

                AudioPlayer.PlaySfx("explosion_a");

                Globals.ScreenShake = true;
                _shaking = 100;

                _elapsedExplosions = random.Next(2000, 3000);

                Debris d = new Debris();
                // One parameter object is moved between Init calls, so three Debris spawn at three
                // spots in one burst.
                SpawnableParameters_Default spawndeb = new SpawnableParameters_Default();
                spawndeb.ClassName = "Debris";
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    spawndeb.Position = new Vector3(1260, 225, 10);
                }
                else
                {
                    spawndeb.Position = new Vector3(1600, 325, 10);
                }
                spawndeb.UniqueName = "deb";
                spawndeb.XAxisBounded = false;
                spawndeb.inverted = false;
                d.Init(spawndeb);
                d.ChangeSpriteCutscene();
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    spawndeb.Position = new Vector3(1390, 325, 10);
                }
                else
                {
                    spawndeb.Position = new Vector3(1730, 425, 10);
                }
                Debris d2 = new Debris();
                d2.Init(spawndeb);
                d2.ChangeSpriteCutscene();
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    spawndeb.Position = new Vector3(1535, 225, 10);
                }
                else
                {
                    spawndeb.Position = new Vector3(1875, 325, 10);
                }
                Debris d3 = new Debris();
                d3.Init(spawndeb);
                d3.ChangeSpriteCutscene();
            }

            if (_shaking > 0)
            {
                _shaking -= gameTime.ElapsedGameTime.Milliseconds;

                if (_shaking <= 0)
                {
                    Globals.ScreenShake = false;
                }
            }

            // w is null after Wahwee escapes, so the pin is skipped from then on.
            if (w != null)
            {
                if (w.Sprite.GetAnimSequence().Equals("Tinker"))
                {
                    w.Sprite.Body.Position = wahweeStand.Body.Position + Vector3.Up * 10;
                }
            }

            base.Update(gameTime);

            // Pre-jump delay after the machine breaks: 2000 ms later Light is set to depth 0 and
            // pushed up by 100, and until then nothing below runs.
            if (timerprecrawljump > 0)
            {
                timerprecrawljump -= gameTime.ElapsedGameTime.Milliseconds;

                if (timerprecrawljump <= 0)
                {
                    l.Sprite.Body.Position = new Vector3(l.Sprite.Body.Position.X, l.Sprite.Body.Position.Y, 0);
                    l.Sprite.Body.LinearVelocity += Vector3.Up * 100;
                }
                else
                {
                    return;
                }
            }

            // Post-landing delay: 1000 ms after Light lands, the first dialogue box is shown and
            // Light's joint is enabled.
            if (timerpostcrawljump > 0)
            {
                timerpostcrawljump -= gameTime.ElapsedGameTime.Milliseconds;

                if (timerpostcrawljump <= 0)
                {
                    _state = State.SAVINGLIGHT;
                    MM25DGame.Instance.Components.Add(text);
                    l.EnableJoint();
                }
                else
                {
                    return;
                }
            }

            // Accumulated only on frames that got past both timers.
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;

            // Runs once, because it hides beam1 and the check requires beam1 still to be shown;
            // the broken stand frees Light and makes Wahwee hop and beg.
            if (((float)(wahweeStand.Body.Tag as EntityTag).extra <= 0) && _state == State.SHOOTINGMACHINE && beam1.ShouldBeVisible)
            {
                beam1.Visible = false;
                beam1.ShouldBeVisible = false;
                beam2.Visible = false;
                beam2.ShouldBeVisible = false;
                beam3.Visible = false;
                beam3.ShouldBeVisible = false;
                beam4.Visible = false;
                beam4.ShouldBeVisible = false;

                w.Sprite.Body.LinearVelocity += Vector3.Up * 100;
                w.State = WahweeState.BEG;
                timerprecrawljump = 2000f;
                new ExplosionEffect(wahweeStand.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionA, Orientation.HORIZONTAL, 0);
                AudioPlayer.PlaySfx("explosion_a");
                return;
            }
            else if (_state == State.SHOOTINGMACHINE && l.State == WahweeState.IDLE)
            {
                if (l.IsOnGround() && l.Sprite.Body.Position.Y < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER ? 135 : 246))
                {
                    timerpostcrawljump = 1000;
                    return;
                }
            }

            // Cleared each frame so only the current frame's head contacts count.
            bottom = null;

            switch (_state)
            {
                case State.ARRIVING:
                    // The stand's tag value is rewritten every frame in ARRIVING: 2 when the
                    // player nearest Wahwee is Bass, otherwise 3.
                    if (w.ClosestPlayer().Robot is Bass)
                    {
                        ((wahweeStand.Body.Tag as EntityTag).extra) = 2.0f;
                    }
                    else
                    {
                        ((wahweeStand.Body.Tag as EntityTag).extra) = 3.0f;
                    }
                    // A player with head contacts is treated as the one at the bottom of a stack
                    // and will not be pushed right by Control.
                    foreach (Player p in MM25DGame.Instance.Players)
                    {
                        if ((((p.Robot as ProtoMan).NewBody.SupportFinder.headContacts != null) && ((p.Robot as ProtoMan).NewBody.SupportFinder.headContacts.Count > 0)))
                        {
                            bottom = p.Robot as ProtoMan;
                        }
                    }

                    // A player past the mode's X mark (1165 or 1495) gets a weapon reset, and the
                    // shooting phase begins as soon as no player has head contacts.
                    foreach (Player p in MM25DGame.Instance.Players)
                    {
                        if (p.Robot.Sprite.Body.Position.X > (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER ? 1165 : 1495))
                        {
                            if (((p.Robot as ProtoMan).NewBody.SupportFinder.headContacts != null) && ((p.Robot as ProtoMan).NewBody.SupportFinder.headContacts.Count > 0))
                            {
                                bottom = p.Robot as ProtoMan;
                            }
                            p.ResetWeapon();
                            if (bottom == null)
                            {
                                _state = State.SHOOTINGMACHINE;
                                _elapsed = 0;
                            }
                        }
                    }
                    break;
                case State.SHOOTINGMACHINE:
                    // After 1200 ms, 200 is taken off on every frame, so shots come about 200 ms
                    // apart: at 1200 a shot leaves 1000, and the next follows when 1200 is reached
                    // again.
                    if (_elapsed >= 1200.0f)
                    {
                        // Shot count depends on the nearest robot: Roll 1, Dr. Light 2, Bass 4,
                        // any other 3.
                        int shots = 3;
                        Robot rob = w.ClosestPlayer().Robot;
                        if (rob is DrLight)
                        {
                            shots = 2;
                        }
                        if (rob is Roll)
                        {
                            shots = 1;
                        }
                        if (rob is Bass)
                        {
                            shots = 4;
                        }
                        _elapsed -= 200.0f;
                        if (projectilesShot < shots)
                        {
                            projectilesShot++;
                            ((w.ClosestPlayer().Robot as ProtoMan)).shoot(true);
                            // Bass fires an extra shoot(false) call with each counted shot.
                            if (rob is Bass)
                            {
                                ((w.ClosestPlayer().Robot as ProtoMan)).shoot(false);
                            }
                        }
                    }
                    break;
                case State.CHASING:
                    // Light starts running once any player passes the mode's X mark and climbs
                    // past his own mark; the first player to reach the end mark starts
                    // WAHWEESCAPES.
                    foreach (Player p in MM25DGame.Instance.Players)
                    {
                        if ((p.Robot.Sprite.Body.Position.X > 1260 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (p.Robot.Sprite.Body.Position.X > 1600 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                        {
                            l.State = WahweeState.RUN;
                        }
                        if ((l.Sprite.Body.Position.X > 1505 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (l.Sprite.Body.Position.X > 1845 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                        {
                            l.State = WahweeState.UP;
                        }
                        if ((p.Robot.Sprite.Body.Position.X >= 1550 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (p.Robot.Sprite.Body.Position.X >= 1910 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                        {
                            // Only the player that reached the end mark is set to look up here;
                            // WAHWEESCAPES sets all players each frame.
                            _state = State.WAHWEESCAPES;
                            ((p.Robot as ProtoMan).State) = EnemyStates.LookUp;
                            _elapsed = 0;
                        }
                    }
                    break;
                case State.SAVINGLIGHT:
                    // Wahwee begs until the silent third line, then tinkers again; the alarm and
                    // his escape below wait for TINKER.
                    if (text.TextRendered == 2 && w.State == WahweeState.BEG)
                    {
                        w.State = WahweeState.TINKER;
                    }
                    // About 1000 ms into the empty line the alarm begins; _alert being null makes
                    // sure the loop and sign animations start once.
                    if (text.TextRendered == 2 && w.State == WahweeState.TINKER && text.Elapsed >= 1000)
                    {
                        if (_alert == null)
                        {
                            _alert = AudioPlayer.PlayLoopedSfx("alert");
                            foreach (MeshObject o in alertSigns)
                            {
                                foreach (MeshObjectAnimation m in o.Animations)
                                {
                                    m.Play();
                                }
                            }
                        }
                        // Four direction flips at 1100, 1300, 1500 and 1800 ms leave Light facing
                        // the way he started; crawlturns keeps each flip to one frame.
                        if (text.Elapsed >= 1100 && crawlturns == 0)
                        {
                            crawlturns++;
                            l.dir = !l.dir;
                        }
                        if (text.Elapsed >= 1300 && crawlturns == 1)
                        {
                            crawlturns++;
                            l.dir = !l.dir;
                        }
                        if (text.Elapsed >= 1500 && crawlturns == 2)
                        {
                            crawlturns++;
                            l.dir = !l.dir;
                        }
                        if (text.Elapsed >= 1800 && crawlturns == 3)
                        {
                            crawlturns++;
                            l.dir = !l.dir;
                        }
                    }

                    // On the last line Light faces dir = true, and after 1000 ms Wahwee raises his
                    // eyebrow and _elapsed restarts.
                    if (text.TextRendered == 3 && w.State == WahweeState.TINKER)
                    {
                        l.dir = true;
                    }

                    if (text.TextRendered == 3 && w.State == WahweeState.TINKER && text.Elapsed >= 1000)
                    {
                        w.State = WahweeState.EYEBROW;
                        _elapsed = 0;
                    }

                    // One second of EYEBROW later Wahwee turns around and runs off.
                    if (w.State == WahweeState.EYEBROW && _elapsed >= 1000)
                    {
                        w.dir = !w.dir;
                        w.State = WahweeState.RUN;
                        _elapsed = 0;
                        _state = State.WAHWEESCAPING;
                    }
                    break;
                case State.WAHWEESCAPING:
                    // Waiting for no active shake means this fires on the first frame Wahwee is
                    // off screen with _shaking at 0 or below; it removes him and swaps the first
                    // dialogue box for text2.
                    if ((w != null) && !w.Sprite.OnScreen() && _shaking <= 0)
                    {

                        AudioPlayer.PlaySfx("explosion_a");

                        Globals.ScreenShake = true;
                        _shaking = 300;

                        w.Remove();
                        w = null;

                        text.Remove();
                        MM25DGame.Instance.Components.Remove(text);
                        MM25DGame.Instance.Components.Add(text2);

                        l.dir = !l.dir;
                    }
                    else if (text2.TextRendered == -1)
                    {
                        startDebris = true;
                        _state = State.CHASING;

                        l.dir = !l.dir;
                    }
                    break;
                case State.WAHWEESCAPES:
                    l.State = WahweeState.UP;
                    foreach (Player p in MM25DGame.Instance.Players)
                    {
                        (p.Robot as ProtoMan).State = EnemyStates.LookUp;
                    }
                    // Single player goes on at once; multiplayer waits 3000 ms with everyone
                    // looking up.
                    if (_elapsed >= 3000 || MM25DGame.Instance.MultiplayerMode != StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        if (!(capsule.Body.IsDynamic))
                        {
                            // The capsule becomes dynamic with mass 10 once, then gets velocity
                            // 100 to the right each frame.
                            capsule.Body.BecomeDynamic(10.0f);
                        }
                        capsule.Body.LinearVelocity = Vector3.Right * 100;
                        // When the capsule is no longer visible it is hidden, taken out of the
                        // broad phase and moved to the origin, and text3 begins.
                        if (!capsule.Visible)
                        {
                            l.State = WahweeState.IDLE;
                            capsule.ShouldBeVisible = false;
                            capsule.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                            capsule.Body.Position = Vector3.Zero;
                            _state = State.LIGHTSAVED;
                            MM25DGame.Instance.Components.Add(text3);
                            // Players stop looking up and their sprite mirroring is flipped.
                            foreach (Player p in MM25DGame.Instance.Players)
                            {
                                (p.Robot as ProtoMan).State = EnemyStates.Idle;
                                (p.Robot as ProtoMan).Sprite.MirrorHz = !(p.Robot as ProtoMan).Sprite.MirrorHz;
                            }
                        }
                    }
                    break;
                case State.LIGHTSAVED:
                    // Light runs once text3 reports -1 and switches to the ladder past the mode's
                    // X mark (1515 or 1855).
                    if (text3.TextRendered == -1)
                    {
                        l.State = WahweeState.RUN;
                    }
                    if ((l.Sprite.Body.Position.X > 1515 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (l.Sprite.Body.Position.X > 1855 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                    {
                        l.State = WahweeState.LADDER;
                    }
                    // Light leaving the screen ends the scene: players get their input back and
                    // the energy overlay is drawn again.
                    if (!l.Sprite.OnScreen())
                    {
                        l.Remove();
                        foreach (Player p in MM25DGame.Instance.Players)
                        {
                            p.Control = null;
                            p._overlayEnergyDisplay.ToDraw = true;
                        }

                        this.Remove();

                        if (!(Configuration.Data.Audio.Remix))
                        {
                            // Track 0 is played only when the list has more than one entry. The
                            // loop queues indices 1 to Count-2, then the last track is queued with
                            // the flag set to true. For example, with 5 tracks: play 0, queue 1
                            // to 3, then queue 4.
                            if (StageScreen.Instance.stage.BGMusic.Count > 1)
                            {
                                AudioPlayer.Play(StageScreen.Instance.stage.BGMusic[0]);
                            }
                            for (int j = 1; j < StageScreen.Instance.stage.BGMusic.Count - 1; j++)
                            {
                                AudioPlayer.addSongToQueue(StageScreen.Instance.stage.BGMusic[j]);
                            }
                            if (StageScreen.Instance.stage.BGMusic.Count > 1)
                            {
                                AudioPlayer.addSongToQueue(StageScreen.Instance.stage.BGMusic[StageScreen.Instance.stage.BGMusic.Count - 1], true);
                            }
                        }
                        else
                        {
                            if (StageScreen.Instance.stage.BGMusic.Count > 1)
                            {
                                AudioPlayer.Play(StageScreen.Instance.stage.BGMusic[0]);
                            }
                            for (int j = 1; j < StageScreen.Instance.stage.BGMusicRemix.Count - 1; j++)
                            {
                                AudioPlayer.addSongToQueue(StageScreen.Instance.stage.BGMusicRemix[j]);
                            }
                            if (StageScreen.Instance.stage.BGMusic.Count > 1)
                            {
                                AudioPlayer.addSongToQueue(StageScreen.Instance.stage.BGMusicRemix[StageScreen.Instance.stage.BGMusicRemix.Count - 1], true);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ends the scene's effects: shake intensity goes to 2, shake stops, the base removal runs,
        /// and the alarm loop is disposed only if it was started.
        /// </summary>
        public void Remove()
        {
            Globals.ShakeIntensity = 2;
            Globals.ScreenShake = false;
            base.Remove();
            if (_alert != null)
            {
                _alert.Dispose();
            }
        }

        /// <summary>
        /// Builds each player's input anew every frame, so any button not set here counts as not
        /// pressed.
        /// </summary>
        public override PlayerInput Control(GameTime gt, Player p)
        {
            PlayerInput pi = new PlayerInput();

            // In ARRIVING and CHASING every player holds Right except the one found at the bottom
            // of a stack; a player with no robot also holds Right.
            if (_state == State.ARRIVING || _state == State.CHASING)
            {
                if (p.Robot == null || !p.Robot.Equals(bottom))
                {
                    pi.Right = ButtonStatePlus.Pressed;
                }
            }
            if (_state == State.SHOOTINGMACHINE)
            {
                if (_elapsed >= 1200.0f)
                {
                    // Only a Bass that is nearest to Wahwee holds Shoot, after 1200 ms, while its
                    // buster count stays below 4.
                    if (p.Robot is Bass && w.ClosestPlayer().Robot == p.Robot)
                    {
                        if (((p.Robot as Bass).Weapons[0] as BassBuster).NumberOfProjectiles < 4) 
                        {
                            pi.Shoot = ButtonStatePlus.Pressed;
                        }
                    }
                }
            }

            return pi;
        }

        /// <summary>
        /// Update moves through these steps in this order: ARRIVING, SHOOTINGMACHINE, SAVINGLIGHT,
        /// WAHWEESCAPING, CHASING, WAHWEESCAPES, LIGHTSAVED.
        /// </summary>
        private enum State
        {
            ARRIVING,
            SHOOTINGMACHINE,
            SAVINGLIGHT,
            WAHWEESCAPING,
            CHASING,
            WAHWEESCAPES,
            LIGHTSAVED
        }
    }
}
