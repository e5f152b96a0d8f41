/*
 * Runs a scripted boss that flies through a stage in a fixed sequence of phases and then fights
 * the players in an arena until its life runs out. Each Update first places three sensor boxes
 * around the main physics box and deals contact damage to players touching them. It then advances
 * timers and runs one case of a state machine: _state picks this frame's behavior and _phase
 * records progress through the script. Many transitions teleport the body to hard-coded
 * coordinates and switch its movement axis. The boss registers a Player of its own to carry its
 * energy bar, and it accepts damage only during the final fight. The nested MechaDragonProjectile
 * is the shot it fires; each shot flies straight until its lifetime passes while off screen, or
 * until its owner dies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25D.Weapons;
using MM25DContentLibBase;
using System.Timers;
using MM25D.StageObjects;

namespace MM25D
{
    /// <summary>
    /// Boss enemy driven by two enums. Because _phase persists across states, the same state (IDLE,
    /// SHOOTING, CHASING) behaves differently in each phase. The tuning values below are plain
    /// fields so the constructor and later phases can overwrite them.
    /// </summary>
    public class MechaDragon : Robot
    {

        /// <summary>
        /// Chase speed in units per second along the camera's right vector. The constructor lowers
        /// it to 29 in multiplayer, and FINALFIGHTGOINGUP reuses it as the single-player climb
        /// speed.
        /// </summary>
        float SPEED = 36f; //36 OG 
        /// <summary>
        /// Speed of the final-fight approach in FINALFIGHTCOMINGLEFT and FINALFIGHTCOMINGRIGHT, in
        /// both game modes.
        /// </summary>
        float SPEEDFINAL = 50f;
        /// <summary>
        /// Faster chase used in FOURTHCHASING, and in SECONDCHASING when the sprite is mirrored and
        /// movement is inverted.
        /// </summary>
        float SPEEDRAM = 72f;
        /// <summary>
        /// Ramming speed in FINALFIGHTRAMMING, 2.4 times SPEEDFINAL.
        /// </summary>
        float SPEEDRAMFINAL = 120f;


        /// <summary>
        /// Passed to every MechaDragonProjectile; because it is nonzero it replaces the
        /// projectile's own default of 140.
        /// </summary>
        float PROJECTILESPEED = 100f;
        /// <summary>
        /// True until the intro wait of the final fight ends. While it is set, TakeDamage rejects
        /// hits outside the NABSEnemies path, and the approach states wait out a long delay instead
        /// of shooting at once.
        /// </summary>
        bool _justAppearing = true;
        /// <summary>
        /// Counts multiplayer volleys fired while CHASING; no more are started once it reaches 3.
        /// </summary>
        private int coopprojectiles = 0;


        /// <summary>
        /// Converts elapsed milliseconds into sway phase for _elapsedTimeFight. At .005 a full sine
        /// cycle takes about 2π/.005 ≈ 1257 ms; LASTCHASE lowers it to .002, which stretches the
        /// cycle to about 3142 ms.
        /// </summary>
        float SWAYSPEED = .005f;

        /// <summary>
        /// Each wave flag makes its group of three death explosions play once. The first flag
        /// starts true because its wave plays on the first DESTROYED frame; the other two start
        /// false and are set after their wave plays.
        /// </summary>
        bool firstWaveExplosionsDeath = true;
        bool secondWaveExplosionsDeath = false;
        bool thirdWaveExplosionsDeath = false;


        /// <summary>
        /// Set just before Remove at the end of the death sequence; Kill checks it to remove the
        /// boss's Player entry instead of restarting the death.
        /// </summary>
        bool destroyed = false;

        /// <summary>
        /// Stays true through the whole first two-volley cycle of the final fight. While true, both
        /// volleys of that cycle use the longer post-volley waits: 1700 ms in single player, 2400
        /// ms in multiplayer.
        /// </summary>
        bool firstTimeShootingFinal = true;


        /// <summary>
        /// Milliseconds spent in SHOOTING before a volley in ordinary phases. The final fight
        /// instead uses TIMERSHOOTINGFINAL in single player, or a fixed 360 ms in multiplayer.
        /// </summary>
        float TIMERSHOOTING = 1300f;
        /// <summary>
        /// Milliseconds after a volley before SHOOTING hands over to the next state, outside the
        /// final fight.
        /// </summary>
        float TIMERAFTERSHOOTING = 1200f;
        float TIMERSHOOTINGFINAL = 900f;
        /// <summary>
        /// Post-volley wait in the single-player final fight once the first cycle is over.
        /// </summary>
        float TIMERAFTERSHOOTINGFINAL = 1200f;


        /// <summary>
        /// Y below which APPEARINGTOP stops descending in FIFTHCHASING and switches to IDLE. The
        /// body enters at 1215, so it drops about 70 units, roughly 1.2 s at 60 units per second.
        /// </summary>
        float YPOSFIRSTTIMEITCOMESUP = 1145f;
        /// <summary>
        /// The same threshold for SIXTHCHASING. The body is placed at 1330 then, so it drops about
        /// 60 units.
        /// </summary>
        float YPOSSECONDTIMEITCOMESUP = 1270f;

        /// <summary>
        /// Interval in milliseconds between multiplayer CHASING volleys; the multiplayer
        /// constructor override makes it 5000 in that mode.
        /// </summary>
        float TIMEBETWEENPROJECTILES = 4000f;
        /// <summary>
        /// Starts with a 725 ms head start, so the first multiplayer chase volley comes 5000 - 725
        /// = 4275 ms into chasing. FINALFIGHTSHOOTING reuses this counter for its 500 ms pause, so
        /// any value left over from chasing carries into the first final-fight pause.
        /// </summary>
        float _elapsedTimeBetweenProjectiles = 725f;
        /// <summary>
        /// Marks which volley of a pair comes next in the fifth, sixth and final phases: true
        /// before the first volley, false before the second.
        /// </summary>
        bool shootingFirst = true; //used in finalchase  

        /// <summary>
        /// Delay in milliseconds, counted by _elapsedBeforeAppearingTop, from the start of the
        /// ladder countdown to the teleport that opens FIFTHCHASING.
        /// </summary>
        float OFFSETDRAGONLADDER = 3000f;

        /// <summary>
        /// General timer in milliseconds. It is advanced every Update and zeroed on most state
        /// changes, and each state compares it with its own waits.
        /// </summary>
        float _elapsedTime;
        /// <summary>
        /// Centre line of the vertical sway. It is updated whenever the body is placed at a new
        /// height, so the sway does not pull the body back to the old height.
        /// </summary>
        float _originalPosY;
        /// <summary>
        /// Sway phase in radians, fed to Math.Sin. It grows by elapsed milliseconds times SWAYSPEED
        /// and is zeroed when a new approach starts.
        /// </summary>
        float _elapsedTimeFight;

        /// <summary>
        /// Main physics box that carries the sprite and receives the velocities. The three sensors
        /// are repositioned relative to it every frame.
        /// </summary>
        BEPUphysics.Entities.Prefabs.Box _body;


        /// <summary>
        /// Script progress, starting at FIRSTCHASING. Transitions set it explicitly, and the
        /// single-player checks in Update can jump it when the first player's orientation changes.
        /// </summary>
        phases _phase = phases.FIRSTCHASING;
        /// <summary>
        /// Current behavior; it starts in TELEPORTING so the boss first rises into view.
        /// </summary>
        DragonState _state = DragonState.TELEPORTING;


        WahweeBossIntroControl _control;
        AIControl _aicontrol;
        /// <summary>
        /// Whether the current SHOOTING visit has already fired its volley; it is cleared whenever
        /// a new volley becomes due.
        /// </summary>
        bool _shot = false;
        /// <summary>
        /// Position of the closest player, captured when NONVISIBLE ends and used to drop the boss
        /// in above that player.
        /// </summary>
        Vector3 playerPos;

        /// <summary>
        /// Sway amplitude in units. It is 5 by default and 50 in multiplayer, becomes 8 once
        /// FIRSTCHASING ends, goes back to 5 after a single-player chase volley, and triples when
        /// the final fight begins.
        /// </summary>
        float MULTIPLIERSIN = 5;
        /// <summary>
        /// Milliseconds of invulnerability and sprite blinking after each accepted hit.
        /// </summary>
        float INVULTIME = 1000;

        /// <summary>
        /// Used only in the multiplayer final fight. It starts true, so the first cycle climbs;
        /// each later cycle flips it, making the ramming runs alternate between climbing and
        /// descending.
        /// </summary>
        bool goingup = true;
        /// <summary>
        /// Extra factor on the sway phase in multiplayer chasing and shooting; at .5 the sway runs
        /// at half the single-player rate.
        /// </summary>
        float MPSWAYSPEED = .5f;


        //sensors for boss damage
        BEPUphysics.Entities.Prefabs.Box _body2;
        /// <summary>
        /// Lower sensors placed 30 and 50 units under the main box and shifted sideways, so contact
        /// damage also reaches below it.
        /// </summary>
        BEPUphysics.Entities.Prefabs.Box _body3;
        BEPUphysics.Entities.Prefabs.Box _body4;


        /// <summary>
        /// Spawn parameters kept from Init; the TELEPORTING rise is measured from their position.
        /// </summary>
        MM25DContentLibBase.SpawnableParametersBase pars;

        /// <summary>
        /// Milliseconds spent in SHOOTING, zeroed after each volley and at each hand-over.
        /// </summary>
        float _elapsedShooting;
        /// <summary>
        /// Counts the ladder delay while countingLadderDragon is set; nothing in this class resets
        /// it.
        /// </summary>
        float _elapsedBeforeAppearingTop;

        /// <summary>
        /// Set when the first player returns to the depth axis in the middle phases; while it is
        /// true, Update counts toward OFFSETDRAGONLADDER.
        /// </summary>
        bool countingLadderDragon = false;

        /// <summary>
        /// Exposes the sprite; the code below reaches the physics entity through Body.Body.
        /// </summary>
        public SpriteObject Body
        {
            get { return _sprite; }
        }

        /// <summary>
        /// Player entry created for the boss in Init. Its energy overlay shows the boss bar, and
        /// Kill removes it after the death sequence.
        /// </summary>
        Player p = null;

        /// <summary>
        /// Sets the fixed stats and applies the multiplayer tuning before Init runs. The game mode
        /// is read once here, so a later mode change does not retune the boss.
        /// </summary>
        public MechaDragon()
        {
            _className = "MechaDragon";
            // Full life is 28, the same value the final-fight energy bar is filled to.
            _life = 28f;
            damageID = damageID.MECHADRAGON;
            damageVal = 8f;

            // Multiplayer makes the chase slower, the sway ten times wider and the chase volleys
            // further apart.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                SPEED = 29f; //36 OG 

                MULTIPLIERSIN = 50;

                TIMEBETWEENPROJECTILES = 5000f;
            }
        }
        /// <summary>
        /// Builds the boss: a Player entry for its energy bar, four gravity-free boxes sharing one
        /// tag and one collision handler, the sprite and the plane joint, then starts the boss
        /// music. It must run once before the first Update, which uses all of these.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            // Adding a Player to the game's list gives the boss an overlay for its energy bar;
            // Update, Kill and TakeDamage all reach that overlay through p.
            p = new Player();
            p.Robot = this;
            MM25DGame.Instance.Players.Add(p);
            pars = parameters;

            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            // The palette swap maps pure red to (0,188,0) and pure white to (188,255,24) in the
            // loaded bar texture.
            Dictionary<Color, Color> _dictColors = new Dictionary<Color, Color>();
            _dictColors.Add(new Color(255, 0, 0), new Color(0, 188, 0));
            _dictColors.Add(new Color(255, 255, 255), new Color(188, 255, 24));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, _dictColors);

            // Main body is 25 wide, 42 tall and 25 deep. The sensors start at the same point and
            // are moved into place on the first Update.
            _body = new Box(pars.Position, 25f, 42f, 25f);

            _body2 = new Box(pars.Position, 20, 30f, 20f);
            _body3 = new Box(pars.Position, 10, 20f, 10f);
            _body4 = new Box(pars.Position, 10, 20f, 10f);

            // All four boxes start in InvincibleEnemies. The final fight moves only _body2 to
            // NABSEnemies, and TakeDamage checks for that group before accepting hits.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body3.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body4.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;


            // Per-weapon entries for the inherited damageChart, ranging from 0 for STARCRASH to 2
            // for QUICKBOOMERANG; weapons not listed get whatever the base class applies.
            damageChart.Add(damageID.LASERTRIDENT, .5f);
            damageChart.Add(damageID.STARCRASH, 0f);
            damageChart.Add(damageID.QUICKBOOMERANG, 2f);
            damageChart.Add(damageID.PHARAOHSHOTM, .25f);
            damageChart.Add(damageID.PHARAOHSHOTL, .25f);

            damageChart.Add(damageID.TORNADOSHOT, .75f);

            // Gravity is off, so only the velocities and positions set in Update move the boxes.
            _body.IsAffectedByGravity = false;
            _body2.IsAffectedByGravity = false;
            _body3.IsAffectedByGravity = false;
            _body4.IsAffectedByGravity = false;

            // All four boxes share this handler, so whichever box touches stage geometry first
            // triggers it.
            _body.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);

            _body2.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);
            _body3.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);
            _body4.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Events_InitialCollisionDetected);

            // Adding the sensors to the physics space is what produces the collision pairs that
            // Update walks for contact damage.
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_body2);
            MM25DGame.Instance.PhysicsSystem.Add(_body3);
            MM25DGame.Instance.PhysicsSystem.Add(_body4);


            UniqueName = parameters.UniqueName;

            // One tag shared by all four boxes, so anything that resolves a hit through Tag.Owner
            // reaches this boss whichever box it touched.
            EntityTag tag = new EntityTag();
            tag.Owner = this;

            _body.Tag = tag;
            _body2.Tag = tag;
            _body3.Tag = tag;
            _body4.Tag = tag;

            //Rotation stuff
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            // Zero inverse inertia tensors, here and on _body above, give the boxes infinite
            // rotational inertia, so contacts never turn them.
            _body2.LocalInertiaTensorInverse = new Matrix3X3();
            _body3.LocalInertiaTensorInverse = new Matrix3X3();
            _body4.LocalInertiaTensorInverse = new Matrix3X3();

            // The sprite follows _body; CenterOffsetY and TextureResizeFactor place and scale the
            // drawing relative to the box.
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 20;
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            // Starts on the Teleport animation, which TELEPORTING moves past once the rise ends.
            _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
            _sprite.Size = 40;

            // Adds the boss to the game's component collection so the game loop drives its Update.
            MM25DGame.Instance.Components.Add(this);

            // Keeps _body's anchor on the plane through its spawn position with normal +Z, so its
            // Z stays at the spawn value while the joint holds.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // Stages that bound the boss to the X axis start it on the depth orientation.
            // Camera.Right and InvertMovement then decide which way it chases.
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);

            Sprite.MirrorHz = parameters.inverted;

            // Stops whatever is playing and loops the boss track.
            AudioPlayer.Stop();

            if (Configuration.Data.Audio.Remix)
            {
                AudioPlayer.Play("Wily1/wilyboss", true);
            }
            else
            {
                AudioPlayer.Play("Wily1/wilyboss", true);
            }

            _control = new WahweeBossIntroControl(null);
            _control.Boss = this;

            _aicontrol = new AIControl();
            _aicontrol.Boss = this;

            // Initial sway centre; TELEPORTING replaces it with the height where the rise stops.
            _originalPosY = parameters.Position.Y;
        }

        /// <summary>
        /// Runs when one of the boss's boxes first touches another collidable, and knocks loose
        /// destructible scenery. The touched entity is made dynamic with a mass that depends on its
        /// group: 200 for stage blocks, 300 for ladders, 100 otherwise. Entities whose mesh name
        /// contains "static" are skipped. The casts rely on the touched collidable being an entity
        /// whose tag is an EntityTag owned by a MeshObject.
        /// </summary>
        void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            // Stage blocks tagged for the other axis are left alone. Blocks named with "_z_" are
            // ignored while the boss moves on the depth axis, and "_x_" blocks while it moves
            // horizontally.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
            {
                if (GetOrientation() == Orientation.DEPTH)
                {
                    if ((((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("_z_"))
                    {
                        return;
                    }
                }
                else if (GetOrientation() == Orientation.HORIZONTAL)
                {
                    if ((((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("_x_"))
                    {
                        return;
                    }
                }

                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    (other as EntityCollidable).Entity.BecomeDynamic(200);
                }
            }
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder)
            {
                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    (other as EntityCollidable).Entity.BecomeDynamic(300);
                }
            }

            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageHazard)
            {
                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    (other as EntityCollidable).Entity.BecomeDynamic(100);
                }
            }

            // Doors also get SetDynamic on the Door held in the tag's extra field before their
            // entity turns dynamic.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
            {
                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    ((((other as EntityCollidable).Entity.Tag as EntityTag).extra as Door)).SetDynamic();
                    (other as EntityCollidable).Entity.BecomeDynamic(100);
                }
            }

            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Buttons)
            {
                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    (other as EntityCollidable).Entity.BecomeDynamic(100);
                }
            }

            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.DButtons)
            {
                if (!(((other as EntityCollidable).Entity.Tag as EntityTag).Owner as MeshObject).UniqueName.Contains("static"))
                {
                    (other as EntityCollidable).Entity.BecomeDynamic(100);
                }
            }

            // Spikes are found by tag type instead of collision group, and they turn dynamic
            // without the "static" name check.
            if ((other as EntityCollidable).Entity.Tag != null && ((other as EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.Spike)
            {
                (other as EntityCollidable).Entity.BecomeDynamic(100);
            }
        }
        /// <summary>
        /// Per-frame driver, and the order matters. First come the invulnerability blink and the
        /// death check. Next the sensors are snapped to _body for contact damage, and the timers
        /// advance. Then the single-player orientation checks may rewrite phase and state, and
        /// finally one state case runs.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);

            if (_activated)
            {
                Deactivate(null);
            }

            base.Update(gameTime);

            // Blinks the sprite by flipping its visibility every frame while invulnerable. With
            // INVULTIME 1000 and 16 ms frames, the timer goes negative after about 63 frames, and
            // visibility is then restored.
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



            // Starts the death sequence once life is gone; the state check keeps Kill from
            // restarting it every frame.
            if (_life <= 0 && _state != DragonState.DESTROYED)
            {
                Kill();
            }

            if (_state != DragonState.DESTROYED)
            {
                MakeDamage();
            }


            // Sensors are re-anchored to _body every frame: _body2 20 units above, _body3 30 below
            // and _body4 50 below. The sideways shifts further down are added after this, so they
            // never build up from frame to frame.
            _body2.Position = _body.Position + Vector3.Up * 20;
            _body3.Position = _body.Position - Vector3.Up * 30;
            _body4.Position = _body.Position - Vector3.Up * 50;

            // Contact damage, checked for each sensor. Any other player's robot whose body tag
            // matches the entity touching the sensor takes damageVal (8) under damageID. This runs
            // every frame the pair exists, so limiting repeated hits is left to the player's
            // TakeDamage.
            if (_state != DragonState.DESTROYED)
            {
                foreach (var pair in _body2.CollisionInformation.Pairs)
                {

                    // Pairs with no Player-group entry are skipped, so stage contacts do no damage
                    // here.
                    if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) && !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        continue;
                    }
                    // eb resolves to the sensor's own entry and other to the entry on the far side
                    // of the pair, whichever slot each occupies.
                    BroadPhaseEntry eb = pair.BroadPhaseOverlap.EntryA != _body2.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA;
                    Collidable ec = eb as Collidable;

                    BroadPhaseEntry other = pair.BroadPhaseOverlap.EntryA != _body2.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB;
                    Collidable collidable =
                        other as Collidable;
                    EntityCollidable entityCollidable = ec as EntityCollidable;
                    EntityCollidable myEntityCollidablePair = (other as Collidable) as EntityCollidable;

                    if (entityCollidable.Entity.Tag != null)
                    {
                        myEntityCollidablePair = (other as Collidable) as EntityCollidable;
                    }

                    // Matching by tag finds the player that owns the touching entity; comparing
                    // against this skips the boss's own Player entry.
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot != this && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(myEntityCollidablePair.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID, damageVal);
                        }
                    }
                }
                // Same contact-damage pass for the upper of the two lower sensors.
                foreach (var pair in _body3.CollisionInformation.Pairs)
                {

                    if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) && !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        continue;
                    }
                    BroadPhaseEntry eb = pair.BroadPhaseOverlap.EntryA != _body3.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA;
                    Collidable ec = eb as Collidable;

                    BroadPhaseEntry other = pair.BroadPhaseOverlap.EntryA != _body3.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB;
                    Collidable collidable =
                        other as Collidable;
                    EntityCollidable entityCollidable = ec as EntityCollidable;
                    EntityCollidable myEntityCollidablePair = (other as Collidable) as EntityCollidable;
                    if (entityCollidable.Entity.Tag != null)
                    {
                        myEntityCollidablePair = (other as Collidable) as EntityCollidable;
                    }
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {

                        if (MM25DGame.Instance.Players[i].Robot != this && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(myEntityCollidablePair.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID, damageVal);
                        }
                    }
                }
                // Same contact-damage pass for the lowest sensor.
                foreach (var pair in _body4.CollisionInformation.Pairs)
                {

                    if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) && !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        continue;
                    }
                    BroadPhaseEntry eb = pair.BroadPhaseOverlap.EntryA != _body4.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA;
                    Collidable ec = eb as Collidable;

                    BroadPhaseEntry other = pair.BroadPhaseOverlap.EntryA != _body4.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB;
                    Collidable collidable =
                        other as Collidable;
                    EntityCollidable entityCollidable = ec as EntityCollidable;
                    EntityCollidable myEntityCollidablePair = (other as Collidable) as EntityCollidable;
                    if (entityCollidable.Entity.Tag != null)
                    {
                        myEntityCollidablePair = (other as Collidable) as EntityCollidable;
                    }
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {

                        if (MM25DGame.Instance.Players[i].Robot != this && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(myEntityCollidablePair.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID, damageVal);
                        }
                    }
                }

            }


            // Advances the sway phase: at SWAYSPEED .005, a 16 ms frame adds .08 radians.
            _elapsedTimeFight += gameTime.ElapsedGameTime.Milliseconds * SWAYSPEED;

            // Keeps the boss energy bar in step with life once the overlay exists; the overlay is
            // created during the final-fight approach.
            if (p._overlayEnergyDisplay != null)
                p._overlayEnergyDisplay.SetEnergyHealth(Life);

            // This increment runs in every state; DESTROYED adds the frame time a second time.
            _elapsedTime += (gameTime.ElapsedGameTime.Milliseconds);

            // Ladder countdown. After OFFSETDRAGONLADDER ms the body is placed at a fixed point on
            // the depth axis with inverted movement. It then drops in through APPEARINGTOP, which
            // opens FIFTHCHASING.
            if (countingLadderDragon)
            {
                _elapsedBeforeAppearingTop += (gameTime.ElapsedGameTime.Milliseconds);
            }

            if (countingLadderDragon && _elapsedBeforeAppearingTop >= OFFSETDRAGONLADDER)
            {
                Body.Body.Position = new Vector3(1945f, 1215f, 2255f);
                Sprite.MirrorHz = false;
                SetAxis(Orientation.DEPTH);
                setInvertMovement(true);
                _state = DragonState.APPEARINGTOP;
                _phase = phases.FIFTHCHASING;
                _elapsedTime = 0;
                countingLadderDragon = false;
            }

            // Shifts the sensors sideways along the camera's right vector R to match facing. Most
            // combinations put _body2 at -20R and the lower two at +10R and +15R. Mirrored
            // inverted movement on the depth axis, and unmirrored movement on the horizontal axis,
            // use the opposite signs.
            if (GetOrientation() == Orientation.DEPTH)
            {

                if (Sprite.MirrorHz == false)
                {

                    if (InvertMovement())
                    {

                        _body2.Position += MM25DGame.Instance.Camera.Right(this) * -20;
                        _body3.Position += MM25DGame.Instance.Camera.Right(this) * 10;
                        _body4.Position += MM25DGame.Instance.Camera.Right(this) * 15;

                    }
                    else
                    {

                        _body2.Position += MM25DGame.Instance.Camera.Right(this) * -20;
                        _body3.Position += MM25DGame.Instance.Camera.Right(this) * 10;
                        _body4.Position += MM25DGame.Instance.Camera.Right(this) * 15;

                    }

                }
                else
                {
                    if (InvertMovement())
                    {
                        _body2.Position += MM25DGame.Instance.Camera.Right(this) * 20;
                        _body3.Position -= MM25DGame.Instance.Camera.Right(this) * 10;
                        _body4.Position -= MM25DGame.Instance.Camera.Right(this) * 15;
                    }
                    else
                    {
                        _body2.Position += MM25DGame.Instance.Camera.Right(this) * -20;
                        _body3.Position += MM25DGame.Instance.Camera.Right(this) * 10;
                        _body4.Position += MM25DGame.Instance.Camera.Right(this) * 15;
                    }
                }
            }
            else
            {


                if (Sprite.MirrorHz == true)
                {

                    _body2.Position += MM25DGame.Instance.Camera.Right(this) * -20;
                    _body3.Position += MM25DGame.Instance.Camera.Right(this) * 10;
                    _body4.Position += MM25DGame.Instance.Camera.Right(this) * 15;

                }
                else
                {

                    _body2.Position += MM25DGame.Instance.Camera.Right(this) * 20;
                    _body3.Position += MM25DGame.Instance.Camera.Right(this) * -10;
                    _body4.Position += MM25DGame.Instance.Camera.Right(this) * -15;

                }
            }


            // Single player only: if the first player turns onto the horizontal axis during the
            // opening phases, the boss skips ahead to SECONDCHASING. It starts chasing at once,
            // with its volley flag cleared.
            if (_phase == phases.FIRSTCHASING || _phase == phases.SECONDCHASING || _phase == phases.FIRSTWAIT || _phase == phases.FIRSTSHOOTING)
            {
                if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.HORIZONTAL && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    _phase = phases.SECONDCHASING;
                    _state = DragonState.CHASING;
                    _shot = false;
                }
            }
            // If the first player is back on the depth axis during the middle phases, the boss
            // switches to FOURTHCHASING and starts the ladder countdown. Both checks run before
            // the switch, so the new state acts in this same frame.
            if (_phase == phases.THIRDCHASING || _phase == phases.THIRDWAIT || _phase == phases.SECONDSHOOTING || _phase == phases.FOURTHWAIT || _phase == phases.FOURTHCHASING)
            {
                if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.DEPTH && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    _phase = phases.FOURTHCHASING;
                    _state = DragonState.CHASING;
                    countingLadderDragon = true;
                }
            }

            // Only one case runs per frame. Each case sets the velocity or position it needs,
            // because gravity is off and nothing else drives _body.
            switch (_state)
            {
                // Death sequence: the body sinks at 15 units per second while three waves of
                // explosions play. _elapsedTime was already advanced above, so here it grows twice
                // per frame. The 1000, 2000 and 3000 marks therefore fall after about 0.5, 1 and
                // 1.5 s of game time.
                case DragonState.DESTROYED:
                    Body.Body.LinearVelocity = Vector3.Down * 15f;
                    _sprite.setAnimationSequence("Destroyed", false, 0, 0, -1, true);

                    if (firstWaveExplosionsDeath)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        // The explosion diagonal follows facing: mirrored puts the top burst at
                        // +20 Z and the bottom one at -20 Z, and unmirrored does the reverse. The
                        // middle burst always sits at the body centre.
                        if (_sprite.MirrorHz)
                        {

                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);

                        }
                        else
                        {

                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);

                        }
                        firstWaveExplosionsDeath = false;
                    }
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;


                    if (_elapsedTime >= 1000 && !secondWaveExplosionsDeath)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);

                        }
                        else
                        {
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        secondWaveExplosionsDeath = true;
                    }
                    if (_elapsedTime >= 2000 && !thirdWaveExplosionsDeath)
                    {
                        AudioPlayer.PlaySfx("explosion_a");
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);

                        }
                        else
                        {
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Body.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        thirdWaveExplosionsDeath = true;
                    }

                    // At the 3000 mark destroyed is set before Remove, so a later Kill removes the
                    // boss's Player entry instead.
                    if (_elapsedTime >= 3000)
                    {
                        destroyed = true;
                        Remove();
                    }

                    // Fades the sprite in steps: .75 past 1000, .50 past 1500 and .25 past 2000.
                    if (_elapsedTime > 2000)
                    {
                        _sprite.TransValue = .25f;
                    }
                    else if (_elapsedTime > 1500)
                    {
                        _sprite.TransValue = .50f;
                    }
                    else if (_elapsedTime > 1000)
                    {
                        _sprite.TransValue = .75f;
                    }
                    break;
                // SHOOTING waits for the phase's fire delay, fires one volley, and after a
                // post-volley delay picks the next state.
                case DragonState.SHOOTING:


                    // In multiplayer outside the final fight, the boss keeps advancing at SPEED
                    // while it shoots. It also sways on the slower MPSWAYSPEED phase with the wide
                    // multiplayer amplitude.
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && _phase != phases.FINALFIGHT)
                    {
                        Body.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * SPEED;
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * MPSWAYSPEED) * MULTIPLIERSIN, _body.Position.Z);
                    }
                    // Final-fight sway uses fixed amplitudes: 21 units in single player, and 40
                    // units at .8 of the phase rate in multiplayer.
                    if (_phase == phases.FINALFIGHT)
                    {
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * 21, _body.Position.Z);
                        }
                        else
                        {
                            _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * .8) * 40, _body.Position.Z);
                        }
                    }
                    else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * MULTIPLIERSIN, _body.Position.Z);
                    }

                    _elapsedShooting += gameTime.ElapsedGameTime.Milliseconds;

                    // Fire delay by phase: 500 ms in SECONDCHASING. The fifth and sixth phases
                    // also fire at 500 ms through the second clause, before the first clause's
                    // 1300 ms. Other non-final phases use TIMERSHOOTING, 1300 ms. The final fight
                    // uses 900 ms in single player and 360 ms in multiplayer. Every clause needs
                    // !_shot, so a visit fires only once.
                    if ((_elapsedShooting >= TIMERSHOOTING && !_shot && _phase != phases.FINALFIGHT && _phase != phases.SECONDCHASING) ||
                        (_elapsedShooting >= 500f && !_shot && (_phase == phases.FIFTHCHASING || _phase == phases.SIXTHCHASING)) ||
                        (_elapsedShooting >= TIMERSHOOTINGFINAL && !_shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                        || (_elapsedShooting >= 360f && !_shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        || (_elapsedShooting >= 500f && !_shot && _phase != phases.FINALFIGHT && _phase == phases.SECONDCHASING))
                    {
                        Sprite.setAnimationSequence("Fire_TailDown", false, 0, 0, -1, true);
                        Sprite.setNextAnimationSequence("Idle_TailDown");
                        // The spawn point is 26.5 units ahead of the body along the facing axis
                        // and 7 units up. It uses Z on the depth axis and X on the horizontal
                        // axis, with the sign set by mirroring.
                        Vector3 bulletOffset;
                        if (Sprite.MirrorHz)
                        {
                            if (GetOrientation() == Orientation.DEPTH)
                            {
                                bulletOffset = new Vector3(0, 7, 26.5f);
                            }
                            else
                            {
                                bulletOffset = new Vector3(-26.5f, 7, 0);
                            }
                        }
                        else
                        {
                            if (GetOrientation() == Orientation.DEPTH)
                            {
                                bulletOffset = new Vector3(0, 7, -26.5f);
                            }
                            else
                            {
                                bulletOffset = new Vector3(26.5f, 7, 0);
                            }
                        }
                        AudioPlayer.PlaySfx("snakey_roar");

                        MechaDragonProjectile mp2 = null;
                        MechaDragonProjectile mp3 = null;

                        // The fifth and sixth phases fire a single projectile; all other phases
                        // fire three. All three start at the same point and differ only in the
                        // direction each is shot.
                        if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING)
                        {
                            mp2 = (new MechaDragonProjectile(Body.Body.Position + bulletOffset, 0, GetOrientation() != Orientation.HORIZONTAL, this, PROJECTILESPEED));
                            mp3 = (new MechaDragonProjectile(Body.Body.Position + bulletOffset, 0, GetOrientation() != Orientation.HORIZONTAL, this, PROJECTILESPEED));
                            mp2.MirrorHz = Sprite.MirrorHz;
                            mp3.MirrorHz = Sprite.MirrorHz;
                        }

                        MechaDragonProjectile mp = (new MechaDragonProjectile(Body.Body.Position + bulletOffset, 0, GetOrientation() != Orientation.HORIZONTAL, this, PROJECTILESPEED));

                        mp.MirrorHz = Sprite.MirrorHz;

                        // Each direction is Camera.Right plus a vertical part. Shoot normalises
                        // target minus start, so only the direction matters. Outside the final
                        // fight the vertical parts are +1, -.5 and 0 (up, down, level); in the
                        // final fight they are 0, +.5 and -.5.
                        if (GetOrientation() == Orientation.HORIZONTAL)
                        {
                            Vector3 _UpProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * (-1);
                            Vector3 _MiddleProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * .5f;
                            Vector3 _DownProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 0;

                            if (_phase == phases.FINALFIGHT)
                            {
                                _UpProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 0;
                                _MiddleProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * (-.5f);
                                _DownProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * .5f;
                            }
                            // On the horizontal axis, mirroring subtracts the whole vector, which
                            // reverses both the sideways and the vertical parts of each shot.
                            if (mp.MirrorHz)
                            {
                                if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING)
                                {
                                    mp2.Shoot(Body.Body.Position, Body.Body.Position - _UpProj);
                                    mp3.Shoot(Body.Body.Position, Body.Body.Position - _MiddleProj);
                                }
                                mp.Shoot(Body.Body.Position, Body.Body.Position - _DownProj);
                            }
                            else
                            {
                                if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING)
                                {
                                    mp2.Shoot(Body.Body.Position, Body.Body.Position + _UpProj);
                                    mp3.Shoot(Body.Body.Position, Body.Body.Position + _MiddleProj);
                                }
                                mp.Shoot(Body.Body.Position, Body.Body.Position + _DownProj);
                            }
                        }
                        else
                        {
                            Vector3 _UpProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * (-1);
                            Vector3 _MiddleProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * .5f;
                            Vector3 _DownProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 0;

                            if (_phase == phases.FINALFIGHT)
                            {
                                _UpProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * 0;
                                _MiddleProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * (-.5f);
                                _DownProj = MM25DGame.Instance.Camera.Right(this) + Vector3.Down * .5f;
                            }

                            // On the depth axis the mirrored branch flips Y and adds, while the
                            // other branch subtracts. Both give the same vertical part, so facing
                            // changes only the sideways part.
                            if (mp.MirrorHz)
                            {
                                _UpProj *= new Vector3(1, -1, 1);
                                _MiddleProj *= new Vector3(1, -1, 1);
                                _DownProj *= new Vector3(1, -1, 1);
                                if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING)
                                {
                                    mp2.Shoot(Body.Body.Position, Body.Body.Position + _UpProj);
                                    mp3.Shoot(Body.Body.Position, Body.Body.Position + _MiddleProj);
                                }
                                mp.Shoot(Body.Body.Position, Body.Body.Position + _DownProj);
                            }
                            else
                            {
                                if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING)
                                {
                                    mp2.Shoot(Body.Body.Position, Body.Body.Position - _UpProj);
                                    mp3.Shoot(Body.Body.Position, Body.Body.Position - _MiddleProj);
                                }
                                mp.Shoot(Body.Body.Position, Body.Body.Position - _DownProj);
                            }
                        }

                        // Zeroing the clock and setting _shot starts the post-volley wait that the
                        // next check measures.
                        _elapsedShooting = 0;
                        _shot = true;
                    }
                    // Post-volley delays: TIMERAFTERSHOOTING (1200 ms) outside the final fight,
                    // including the fifth and sixth phases. The single-player final fight waits
                    // 1700 ms in its first cycle, then 1200 ms. The multiplayer final fight waits
                    // 2400 ms in its first cycle; after that, 2900 ms after a cycle's first volley
                    // and 2000 ms after its second.
                    if ((_elapsedShooting >= TIMERAFTERSHOOTING && _shot && _phase != phases.FINALFIGHT) ||
                        (_elapsedShooting >= 500f && !_shot && (_phase == phases.FIFTHCHASING || _phase == phases.SIXTHCHASING)) ||
                        (_elapsedShooting >= TIMERAFTERSHOOTINGFINAL && _shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER && firstTimeShootingFinal == false) ||
                        (_elapsedShooting >= 1700f && _shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER && firstTimeShootingFinal == true) ||
                        (_elapsedShooting >= 2400f && _shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && firstTimeShootingFinal == true) ||
                        (_elapsedShooting >= 2900f && _shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && shootingFirst == true && firstTimeShootingFinal == false) ||
                        (_elapsedShooting >= 2000f && _shot && _phase == phases.FINALFIGHT && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && shootingFirst == false && firstTimeShootingFinal == false))
                    {
                        // Chasing phases go back to CHASING. Single player also resets the sway
                        // amplitude to 5, while multiplayer returns first and keeps its own. Both
                        // paths leave Update here.
                        if (_phase != phases.FIFTHCHASING && _phase != phases.SIXTHCHASING && _phase != phases.FINALFIGHT)
                        {
                            _state = DragonState.CHASING;
                            _shot = false;
                            if (MM25DGame.Instance.MultiplayerMode != StageSelectScreen.Mode.SINGLEPLAYER && _phase != phases.FINALFIGHT)
                            {
                                return;
                            }
                            MULTIPLIERSIN = 5;
                            return;
                        }



                        // The final fight fires in pairs. After the first volley the boss stays in
                        // SHOOTING for a second one. After the second it clears the first-cycle
                        // flag and climbs to ram; in multiplayer, goingup makes it alternate
                        // climbing and descending, starting with a climb.
                        if (_phase == phases.FINALFIGHT)
                        {
                            if (shootingFirst == true)
                            {
                                shootingFirst = false;
                                _elapsedShooting = 0;
                                _elapsedTime = 0;
                                _shot = false;
                                _state = DragonState.SHOOTING;


                            }
                            else
                            {
                                firstTimeShootingFinal = false;
                                shootingFirst = true;
                                _elapsedShooting = 0;
                                _elapsedTime = 0;
                                _shot = false;
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && goingup == false)
                                {
                                    goingup = true;
                                    _state = DragonState.FINALFIGHTGOINGDOWN;
                                }
                                else
                                {
                                    _state = DragonState.FINALFIGHTGOINGUP;
                                    goingup = false;
                                }

                            }
                        }
                        else
                        {
                            // Fifth and sixth phases: after the first volley, IDLE waits 250 ms
                            // and sends the boss back for the second. After the second volley it
                            // leaves through MOVINGBOTTOM.
                            if (shootingFirst == true)
                            {
                                _state = DragonState.IDLE;
                                shootingFirst = false;
                                _elapsedShooting = 0;
                                _elapsedTime = 0;
                                _shot = false;
                            }
                            else
                            {
                                _state = DragonState.MOVINGBOTTOM;
                                shootingFirst = true;
                                _shot = false;
                                _elapsedTime = 0;
                                _elapsedShooting = 0;
                            }
                        }

                    }
                    break;
                // TELEPORTING rises at 200 units per second until it is 30 units (single player)
                // or 100 units (multiplayer) above the spawn height. At 16 ms frames that is about
                // 3.2 units a frame, so it stops slightly past the mark. _originalPosY is then set
                // to the exact mark, and the IDLE sway pulls the body onto it.
                case DragonState.TELEPORTING:
                    {
                        Body.Body.LinearVelocity = Vector3.Up * 200;

                        if ((Body.Body.Position.Y > pars.Position.Y + 30 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (Body.Body.Position.Y > pars.Position.Y + 100 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                        {
                            Body.Body.LinearVelocity = Vector3.Zero;
                            // The Teleport animation is pushed past its first frame, with
                            // Idle_TailDown queued after it. Once that animation is current, the
                            // boss goes IDLE at its new sway height.
                            if (_sprite.GetAnimSequence().Equals("Teleport") && _sprite.currentFrame == 0)
                            {
                                _sprite.currentFrame = 1;
                                _sprite.setNextAnimationSequence("Idle_TailDown");
                            }
                            else if (_sprite.GetAnimSequence().Equals("Idle_TailDown"))
                            {
                                _state = DragonState.IDLE;
                                _elapsedTime = 0;
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                                {
                                    _originalPosY = (pars.Position.Y + 30);
                                }
                                else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                {
                                    _originalPosY = (pars.Position.Y + 100);
                                }
                            }
                        }
                    }
                    break;
                // IDLE hovers on the sway while stopped. Once the phase's wait in _elapsedTime has
                // passed, it picks the next state based on the phase.
                case DragonState.IDLE:
                    _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * MULTIPLIERSIN, _body.Position.Z);
                    Body.Body.LinearVelocity = Vector3.Zero;

                    // _elapsedTime only ever grows from zero, so FIRSTCHASING leaves IDLE on its
                    // first frame; multiplayer also restarts the sway phase from 0.
                    if (_elapsedTime >= 0 && _phase == phases.FIRSTCHASING)
                    {
                        _state = DragonState.CHASING;
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                            _elapsedTimeFight = 0;
                    }

                    Body.Body.LinearVelocity = Vector3.Zero;

                    // After FIRSTCHASING stops, a 300 ms pause leads to a volley that already
                    // belongs to SECONDCHASING.
                    if (_elapsedTime >= 300 && _phase == phases.FIRSTWAIT)
                    {
                        _state = DragonState.SHOOTING;
                        _phase = phases.SECONDCHASING;
                    }

                    // SECONDWAIT moves the boss to a fixed point on the horizontal axis, and it
                    // flies in from the right for THIRDCHASING.
                    if (_elapsedTime >= 300 && _phase == phases.SECONDWAIT)
                    {
                        Body.Body.Position = new Vector3(2160f, 1015f, 2270f);
                        _originalPosY = 1015f;
                        SetAxis(Orientation.HORIZONTAL);
                        setInvertMovement(false);
                        _state = DragonState.APPEARINGRIGHT;
                        _phase = phases.THIRDCHASING;
                    }

                    // THIRDWAIT leads to a volley, after which CHASING runs in FOURTHCHASING.
                    if (_elapsedTime >= 300 && _phase == phases.THIRDWAIT)
                    {
                        _state = DragonState.SHOOTING;
                        _phase = phases.FOURTHCHASING;
                    }

                    // In the fifth and sixth phases, shootingFirst picks the wait: the first
                    // volley of a pair comes after 1000 ms of IDLE, the second after 250 ms.
                    if (_elapsedTime >= 1000)
                    {

                        if (_phase == phases.FIFTHCHASING || _phase == phases.SIXTHCHASING)
                        {
                            if (shootingFirst == true)
                            {
                                shootingFirst = true;
                                _shot = false;
                                _state = DragonState.SHOOTING;
                            }
                        }
                    }

                    if (_elapsedTime >= 250)
                    {
                        if (_phase == phases.FIFTHCHASING || _phase == phases.SIXTHCHASING)
                        {
                            if (shootingFirst == false)
                            {
                                _state = DragonState.SHOOTING;
                            }
                        }
                    }

                    // LASTCHASE waits at least 1000 ms, and for the camera to lock, before the
                    // final fight starts. Then the sway amplitude triples, the sway phase restarts
                    // and the body is placed at the mode's entry point. Facing flips before
                    // FINALFIGHTCOMINGRIGHT takes over.
                    if (_elapsedTime >= 1000 && MM25DGame.Instance.Camera.Mode == MM25DContentLibBase.CameraMode.LOCKED && _phase == phases.LASTCHASE)
                    {
                        _phase = phases.FINALFIGHT;
                        _elapsedTime = 0;
                        _elapsedTimeFight = 0;
                        _state = DragonState.FINALFIGHTCOMINGRIGHT;
                        MULTIPLIERSIN *= 3;
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            Body.Body.Position = new Vector3(1945f, 1430, 2370);
                            _originalPosY = 1430;
                        }
                        else
                        {
                            Body.Body.Position = new Vector3(5950, 1080, 0);
                            _originalPosY = 1067;
                        }
                        Sprite.MirrorHz = !Sprite.MirrorHz;
                    }

                    break;

                // CHASING sways and flies along the camera's right vector. Phase, mirroring and
                // InvertMovement pick the direction and speed, and position checks end the chase.
                case DragonState.CHASING:
                    // Multiplayer chasing also fires up to three volleys, one per
                    // TIMEBETWEENPROJECTILES. Subtracting the interval instead of zeroing keeps
                    // any overshoot for the next volley.
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        _elapsedTimeBetweenProjectiles += gameTime.ElapsedGameTime.Milliseconds;
                        if (_elapsedTimeBetweenProjectiles >= TIMEBETWEENPROJECTILES && coopprojectiles < 3)
                        {
                            _elapsedTimeBetweenProjectiles -= TIMEBETWEENPROJECTILES;
                            _state = DragonState.SHOOTING;
                            coopprojectiles++;
                        }
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * MPSWAYSPEED) * MULTIPLIERSIN, _body.Position.Z);
                    }
                    else 
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight ) * MULTIPLIERSIN, _body.Position.Z);
                    }



                    // FOURTHCHASING rams back along -Right at SPEEDRAM (72) until the sprite is on
                    // screen.
                    if (_phase == phases.FOURTHCHASING)
                    {
                        Body.Body.LinearVelocity = ((-MM25DGame.Instance.Camera.Right(this)) * SPEEDRAM);
                    }
                    else if (_sprite.MirrorHz == true)
                    {

                        if (InvertMovement())
                        {

                            if (_phase == phases.SECONDCHASING)
                            {
                                Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * SPEEDRAM);

                            }
                            else
                            {
                                Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * SPEED);
                            }

                        }
                        else
                        {

                            Body.Body.LinearVelocity = ((-MM25DGame.Instance.Camera.Right(this)) * SPEED);

                        }

                    }
                    else
                    {
                        if (InvertMovement())
                        {
                            Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * SPEED);
                        }
                        else
                        {

                            Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * (SPEED));

                        }

                    }
                    // FIRSTCHASING ends when the depth coordinate reaches 2130. The boss stops,
                    // waits in FIRSTWAIT, and tightens its sway amplitude to 8.
                    if (Body.Body.Position.Z >= 2130 && _phase == phases.FIRSTCHASING)
                    {
                        Body.Body.LinearVelocity = Vector3.Zero;
                        _phase = phases.FIRSTWAIT;
                        _state = DragonState.IDLE;
                        MULTIPLIERSIN = 8;
                        _elapsedTime = 0;
                    }

                    // Multiplayer FIRSTCHASING ends at X 5680 and goes straight to the rise that
                    // leads into LASTCHASE, skipping the fifth and sixth appearances.
                    if (Body.Body.Position.X >= 5680 && _phase == phases.FIRSTCHASING && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        Body.Body.LinearVelocity = Vector3.Zero;
                        _phase = phases.SIXTHCHASING;
                        _state = DragonState.MOVINGBOTTOM;
                        _elapsedTime = 0;
                    }

                    // SECONDCHASING ends when the sprite leaves the screen; FOURTHCHASING, flying
                    // back in, ends when the sprite enters it.
                    if (!Sprite.OnScreen() && _phase == phases.SECONDCHASING)
                    {
                        _state = DragonState.IDLE;
                        _phase = phases.SECONDWAIT;
                        _elapsedTime = 0;

                    }

                    if (Sprite.OnScreen() && _phase == phases.FOURTHCHASING)
                    {
                        _state = DragonState.IDLE;
                        _phase = phases.FOURTHWAIT;
                        _elapsedTime = 0;
                    }
                    break;

                // NONVISIBLE stays hidden and still until _elapsedTime reaches 5000 ms. The boss
                // then drops in 50 units above the closest player, copying that player's axis and
                // inversion so the chase directions match.
                case DragonState.NONVISIBLE:
                    _sprite.toDraw = false;
                    Body.Body.LinearVelocity = Vector3.Zero;
                    if (_elapsedTime >= 5000)
                    {
                        _sprite.toDraw = true;
                        _state = DragonState.APPEARINGTOP;
                        _elapsedTime = 0;
                        playerPos = ClosestPlayer().Robot.Sprite.Body.Position;
                        Body.Body.Position = playerPos + new Vector3(0, 50, 0);
                        SetAxis(ClosestPlayer().Robot.GetOrientation());
                        setInvertMovement(ClosestPlayer().Robot.InvertMovement());
                    }
                    break;

                // APPEARINGTOP descends at 60 units per second until the body is below the phase's
                // Y threshold, then hovers at that height in IDLE.
                case DragonState.APPEARINGTOP:
                    Body.Body.LinearVelocity = Vector3.Down * 60f;
                    Sprite.setAnimationSequence("Idle_TailDown", false, 0, 0, -1, true);

                    if (_phase == phases.FIFTHCHASING && Body.Body.Position.Y < YPOSFIRSTTIMEITCOMESUP)
                    {
                        _elapsedTime = 0;
                        _state = DragonState.IDLE;
                        _originalPosY = Body.Body.Position.Y;
                    }
                    else if (_phase == phases.SIXTHCHASING && Body.Body.Position.Y < YPOSSECONDTIMEITCOMESUP)
                    {
                        _elapsedTime = 0;
                        _state = DragonState.IDLE;
                        _originalPosY = Body.Body.Position.Y;

                    }
                    break;

                // MOVINGBOTTOM rises at 300 units per second (100 in multiplayer) until the sprite
                // is off screen. From FIFTHCHASING the boss then re-enters from above for
                // SIXTHCHASING; from SIXTHCHASING it parks for LASTCHASE.
                case DragonState.MOVINGBOTTOM:
                    Sprite.setAnimationSequence("Idle_TailUp", false, 0, 0, -1, true);
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        Body.Body.LinearVelocity = Vector3.Up * 100f;
                    }
                    else
                    {
                        Body.Body.LinearVelocity = Vector3.Up * 300f;
                    }

                    if (_phase == phases.FIFTHCHASING && Sprite.OnScreen() == false)
                    {
                        _phase = phases.SIXTHCHASING;
                        _state = DragonState.APPEARINGTOP;
                        Body.Body.Position = new Vector3(1945f, 1330, 2185);
                        _originalPosY = 1330;
                        Sprite.MirrorHz = true;

                    }
                    else if (_phase == phases.SIXTHCHASING && Sprite.OnScreen() == false)
                    {
                        // LASTCHASE parks the body at the origin and slows the sway while IDLE
                        // waits for the camera lock.
                        _phase = phases.LASTCHASE;
                        _state = DragonState.IDLE;
                        SWAYSPEED = 0.002f;
                        _elapsedTime = 0;
                        _elapsedTimeFight = 0;
                        Body.Body.Position = new Vector3(0, 0, 0);

                    }
                    break;

                // APPEARINGRIGHT moves in -X at SPEED from X 2160 until below 2080, about 80 units
                // or 2.2 s at 36, then pauses in THIRDWAIT.
                case DragonState.APPEARINGRIGHT:
                    _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * MULTIPLIERSIN, _body.Position.Z);
                    if (_phase == phases.THIRDCHASING)
                    {
                        Body.Body.LinearVelocity = Vector3.Right * -SPEED;
                        if (Body.Body.Position.X < 2080)
                        {
                            _elapsedTime = 0;
                            _phase = phases.THIRDWAIT;
                            _state = DragonState.IDLE;
                        }
                    }
                    break;

                // FINALFIGHTCOMINGLEFT flies along +Right at SPEEDFINAL until past Z 2130 (single
                // player) or X 5690 (multiplayer). If the energy bar does not exist yet, it is
                // built and the clock zeroed. On the first approach the boss waits 5000 ms (90000
                // in multiplayer) while the bar reports full, then enables damage and shooting.
                // Later approaches shoot at once.
                case DragonState.FINALFIGHTCOMINGLEFT:

                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * 21, _body.Position.Z);
                    }
                    else
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * .8) * 40, _body.Position.Z);
                    }
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        Body.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * SPEEDFINAL;
                    }
                    else
                    {
                        Body.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * (SPEEDFINAL);
                    }

                    if ((Body.Body.Position.Z > 2130 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (Body.Body.Position.X > 5690 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                    {
                        Body.Body.LinearVelocity = Vector3.Zero;
                        if (p._overlayEnergyDisplay == null)
                        {
                            p.SetupIngameMenus();
                            p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                            p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);
                            p._overlayEnergyDisplay.SetEnergyHealth(28f);

                            _elapsedTime = 0;
                        }
                        else if (p._overlayEnergyDisplay.FullHealth() && _justAppearing == true)
                        {
                            if ((_elapsedTime >= 5000 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (_elapsedTime >= 90000 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                            {
                                _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                                _state = DragonState.FINALFIGHTSHOOTING;
                                _justAppearing = false;
                            }
                        }
                        else if (_justAppearing == false)
                        {
                            _state = DragonState.FINALFIGHTSHOOTING;
                        }
                    }
                    break;

                // FINALFIGHTCOMINGRIGHT is the approach used when the final fight starts. It flies
                // along -Right until below Z 2310 (single player) or X 5860 (multiplayer); from Z
                // 2370 that is 60 units, or 1.2 s at 50. On the first approach, once the bar is
                // full or a hit has landed, it waits until 4250 ms (7100 in multiplayer) after the
                // fight began. Later approaches shoot at once.
                case DragonState.FINALFIGHTCOMINGRIGHT:

                    if (p._overlayEnergyDisplay != null && p._overlayEnergyDisplay.FullHealth())
                        _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * 21, _body.Position.Z);
                    }
                    else
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * .8) * 40, _body.Position.Z);
                    }

                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        Body.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -SPEEDFINAL;
                    }
                    else
                    {
                        Body.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -SPEEDFINAL;
                    }

                    if ((Body.Body.Position.Z < 2310 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (Body.Body.Position.X < 5860 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                    {
                        Body.Body.LinearVelocity = Vector3.Zero;
                        if (p._overlayEnergyDisplay == null)
                        {
                            p.SetupIngameMenus();
                            p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                            p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);
                            p._overlayEnergyDisplay.SetEnergyHealth(28f);
                        }
                        else
                        {

                            if (p._overlayEnergyDisplay.FullHealth() || damaged == true)
                            {
                                if (_justAppearing == true)
                                {
                                    if ((_elapsedTime >= 4250 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) || (_elapsedTime >= 7100 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER))
                                    {
                                        _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                                        _state = DragonState.FINALFIGHTSHOOTING;
                                        _justAppearing = false;
                                    }
                                }
                            }

                            if (_justAppearing == false)
                            {
                                _state = DragonState.FINALFIGHTSHOOTING;
                                _body2.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                            }
                        }
                    }
                    break;

                // FINALFIGHTSHOOTING hovers until the shared projectile counter reaches 500 ms,
                // then enters SHOOTING; the counter is zeroed rather than reduced.
                case DragonState.FINALFIGHTSHOOTING:
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight) * 21, _body.Position.Z);
                    }
                    else
                    {
                        _body.Position = new Vector3(_body.Position.X, _originalPosY + (float)Math.Sin(_elapsedTimeFight * .8) * 40, _body.Position.Z);
                    }
                    _elapsedTimeBetweenProjectiles += gameTime.ElapsedGameTime.Milliseconds;
                    if (_elapsedTimeBetweenProjectiles >= 500)
                    {
                        _elapsedTimeBetweenProjectiles = 0;
                        _state = DragonState.SHOOTING;
                    }
                    break;

                // FINALFIGHTGOINGUP climbs at SPEED up to Y 1460 in single player, or at 50 up to
                // 1115 in multiplayer. It then clamps to the limit so the ram runs at a fixed
                // height.
                case DragonState.FINALFIGHTGOINGUP:
                    float limit = 1460f;
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        limit = 1115f;
                        Body.Body.LinearVelocity = Vector3.Up * 50;
                    }
                    else
                    {
                        Body.Body.LinearVelocity = Vector3.Up * SPEED;
                    }
                    if (Body.Body.Position.Y > limit)
                    {
                        Body.Body.Position = new Vector3(Body.Body.Position.X, limit, Body.Body.Position.Z);
                        _state = DragonState.FINALFIGHTRAMMING;
                    }
                    break;
                // FINALFIGHTGOINGDOWN is reached only in multiplayer: it descends at 50 to Y 1010,
                // clamps there, and rams.
                case DragonState.FINALFIGHTGOINGDOWN:
                    float limit2 = 1010f;
                    Body.Body.LinearVelocity = Vector3.Down * 50;
                    if (Body.Body.Position.Y < limit2)
                    {
                        Body.Body.Position = new Vector3(Body.Body.Position.X, limit2, Body.Body.Position.Z);
                        _state = DragonState.FINALFIGHTRAMMING;
                    }
                    break;
                // FINALFIGHTRAMMING crosses the arena at SPEEDRAMFINAL without swaying, in the
                // direction given by mirroring and InvertMovement. Once the sprite is off screen,
                // the body moves to the entry point on the far side and the approach state for
                // that side is chosen. Facing then flips and the sway phase restarts.
                case DragonState.FINALFIGHTRAMMING:
                    if (_sprite.MirrorHz == true)
                    {

                        if (InvertMovement())
                        {

                            if (_phase == phases.SECONDCHASING)
                            {
                                Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * SPEEDRAMFINAL);

                            }
                            else
                            {
                                Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * (SPEEDRAMFINAL));
                            }

                        }
                        else
                        {

                            Body.Body.LinearVelocity = ((-MM25DGame.Instance.Camera.Right(this)) * SPEEDRAMFINAL);
                            

                        }

                    }
                    else
                    {
                        if (InvertMovement())
                        {
                            Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * -SPEEDRAMFINAL);
                        }
                        else
                        {

                            Body.Body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this) * (SPEEDRAMFINAL));

                        }

                    }

                    // Single player re-enters at Z 2070 (coming left, stopping past 2130) or Z
                    // 2370 (coming right, stopping below 2310), 60 units either way. Multiplayer
                    // uses X 5950 or 5600, 90 units from its stop lines.
                    if (Sprite.OnScreen() == false)
                    {
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            if (Sprite.MirrorHz == false)
                            {
                                _elapsedTimeFight = 0;
                                _state = DragonState.FINALFIGHTCOMINGLEFT;
                                Body.Body.Position = new Vector3(1945f, 1430, 2070);
                            }
                            else
                            {
                                _elapsedTimeFight = 0;
                                _state = DragonState.FINALFIGHTCOMINGRIGHT;
                                Body.Body.Position = new Vector3(1945f, 1430, 2370);
                            }
                        }
                        else
                        {
                            if (Sprite.MirrorHz == false)
                            {
                                _elapsedTimeFight = 0;
                                _state = DragonState.FINALFIGHTCOMINGRIGHT;
                                Body.Body.Position = new Vector3(5950, 1080, 0);
                            }
                            else
                            {
                                _elapsedTimeFight = 0;
                                _state = DragonState.FINALFIGHTCOMINGLEFT;
                                Body.Body.Position = new Vector3(5600, 1080, 0);
                            }
                        }


                        // Single player also resets the sway centre to 1430, because GOINGUP left
                        // the body at 1460; multiplayer keeps the centre set when the final fight
                        // began.
                        Sprite.MirrorHz = !Sprite.MirrorHz;
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            _originalPosY = 1430;
                        }
                    }
                    break;

            }

        }

        /// <summary>
        /// Measures the camera frustum around the first player. The result holds the top edge
        /// height in Y, the bottom edge height in W and the two side limits in X and Z. It returns
        /// Vector4.Zero if any of the four rays misses its plane.
        /// </summary>
        public Vector4 GetEntryCoords()
        {
            // Always measured from the first player in the list, not from the closest one.
            Robot player = MM25DGame.Instance.Players[0].Robot;
            Ray rayUp = new Ray(player.Sprite.Body.Position, Vector3.Up);
            Ray rayDown = new Ray(player.Sprite.Body.Position, Vector3.Down);
            Ray rayRight = new Ray(player.Sprite.Body.Position, Vector3.Right);
            Ray rayLeft = new Ray(player.Sprite.Body.Position, Vector3.Left);
            // The Top distance uses the up ray and the Bottom distance the down ray.
            float? dist = rayUp.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);
            float? dist1 = rayDown.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
            float? dist2 = rayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            float? dist3 = rayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);

            // XNA's Ray.Intersects returns null when the plane is behind the ray or parallel to
            // it, so a miss on a side plane is retried in the opposite direction.
            if (dist2 == null)
            {
                rayRight = new Ray(player.Sprite.Body.Position, Vector3.Left);
                dist2 = rayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            }
            if (dist3 == null)
            {
                rayLeft = new Ray(player.Sprite.Body.Position, Vector3.Right);
                dist3 = rayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            }
            if (!dist1.HasValue || !dist2.HasValue || !dist3.HasValue || !dist.HasValue)
            {
                return Vector4.Zero;
            }
            Vector4 p;
            p.Y = player.Sprite.Body.Position.Y + dist.Value;
            p.W = player.Sprite.Body.Position.Y - dist1.Value;
            // On the depth axis the side limits are offsets from the player's X, otherwise from
            // its Z. X gets the position minus the right-ray distance, and Z the position plus the
            // left-ray distance.
            if (player.GetOrientation() == Orientation.DEPTH)
            {
                p.X = player.Sprite.Body.Position.X - dist2.Value;
                p.Z = player.Sprite.Body.Position.X + dist3.Value;
            }
            else
            {
                p.X = player.Sprite.Body.Position.Z - dist2.Value;
                p.Z = player.Sprite.Body.Position.Z + dist3.Value;
            }
            return p;
        }

        /// <summary>
        /// Starts the death sequence: pauses the stage timer if one exists, switches to DESTROYED,
        /// and restarts _elapsedTime so the explosion waves count from zero. Once the sequence has
        /// finished and set destroyed, a call only removes the boss's Player entry.
        /// </summary>
        public override void Kill()
        {
            if (destroyed)
            {
                p.Remove();
                return;
            }
            if (StageScreen.Instance != null && StageScreen.Instance.TimeC != null) 
            {
                StageScreen.Instance.TimeC.Pause(true);
            }
            _state = DragonState.DESTROYED;
            _elapsedTime = 0;
        }

        /// <summary>
        /// Overload that ignores the extra object and applies the same rules.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object o)
        {
            return TakeDamage(did, damage);
        }

        /// <summary>
        /// Set by the first accepted hit; FINALFIGHTCOMINGRIGHT treats it like a full bar when
        /// deciding whether to start shooting.
        /// </summary>
        bool damaged = false;
        /// <summary>
        /// Remaining invulnerability in milliseconds; while it is positive, hits are blocked and
        /// Update blinks the sprite.
        /// </summary>
        float _ElapsedInvul;
        /// <summary>
        /// Accepts damage only in the final fight: either _body2 is in NABSEnemies with a full
        /// energy bar, or the intro wait has ended. During invulnerability a hit returns the
        /// current life unchanged. Outside the final fight, and during its intro, it returns -1
        /// without touching life. Zero or negative damage is never applied and starts no
        /// invulnerability.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (_body2.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NABSEnemies && p._overlayEnergyDisplay != null && p._overlayEnergyDisplay.FullHealth())
            {
                if (_ElapsedInvul > 0)
                {
                    return Life;
                }

                if (damage > 0)
                {
                    // Recording the hit lets FINALFIGHTCOMINGRIGHT go on even when the bar is no
                    // longer full.
                    damaged = true;
                    base.TakeDamage(did, damage);
                    _ElapsedInvul = INVULTIME;
                }
                return Life;
            }
            else if (_phase != phases.FINALFIGHT)
            {
                return -1;
            }

            if (_phase == phases.FINALFIGHT && _justAppearing == true)
            {
                return -1;
            }

            if (_ElapsedInvul > 0)
            {
                return Life;
            }

            if (damage > 0)
            {
                base.TakeDamage(did, damage);
                _ElapsedInvul = INVULTIME;
            }
            return Life;
        }

        /// <summary>
        /// Removes the three sensors after the base removal, checking first so none is removed
        /// twice.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body2))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body2);
            }

            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body3))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body3);
            }

            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body4))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body4);
            }

        }



        /// <summary>
        /// Boss shot: a small sphere that flies straight at a fixed speed and passes through what
        /// it hits. It is removed when the boss's life reaches zero, or when its lifetime has
        /// passed while it is off screen.
        /// </summary>
        public class MechaDragonProjectile : Projectile
        {
            /// <summary>
            /// Default speed, replaced by any nonzero speed passed to the constructor; the boss
            /// passes 100.
            /// </summary>
            public float SPEED = 140f;

            Vector3 endpos = Vector3.Zero;
            Vector3 startpos;
            Vector3 origin;    // original position of the shot
            Vector3 dir;       // normalized direction of flight

            public MechaDragonProjectile(Vector3 position, float init, bool ZAxis, Robot owner, float _SPEED)
                : base(new Sphere(position, 4), damageID.PETITSNAKEY, ZAxis, owner)
            {

                // Each shot deals 3 damage, pierces, and has a lifetime of 1.5 s before off-screen
                // removal can apply.
                Damage = 3;
                // Gravity is on, but Update rewrites the velocity every active frame, so gravity
                // only acts within a single step before being overwritten.
                _body.IsAffectedByGravity = true;
                pierces = true;
                _maxLifeTime = 1.5f;
                startpos = position;
                CenterOffsetY = -1;
                CenterOffsetX = -2;
                CenterOffsetZ = -2;
                TextureResizeFactor = .3f;

                // Draws with the boss's own animation set, using its Fire_Projectile sequence.
                this.AnimationSet = Globals.AnimationSets["MechaDragon"];
                setAnimationSequence("Fire_Projectile", false, 0, 0.0f, -1, true);
                // The EWeapons group marks the shot as an enemy weapon for collision filtering.
                Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

                if (_SPEED != 0)
                {
                    SPEED = _SPEED;
                }
                EntityTag tag = new EntityTag();
                tag.Owner = this;
                tag.Type = EntityTag.EntityType.WeaponProjectile;
                Body.Tag = tag;
            }

            /// <summary>
            /// Stores the unit direction from Position toward target for Update and starts moving
            /// at SPEED; Position and target must differ for that direction to be defined.
            /// </summary>
            public override void Shoot(Vector3 Position, Vector3 target)
            {
                origin = Position;

                Vector3 direction = target - Position;
                direction.Normalize();
                dir = direction;

                _body.LinearVelocity = direction * SPEED;
            }

            public override void Update(GameTime gameTime)
            {
                // Shots disappear as soon as their owner is gone or out of life, so the boss's
                // death clears its projectiles.
                if (owner == null || owner.Life <= 0)
                {
                    Remove();
                    return;
                }

                // Lifetime advances in seconds scaled by Globals.speedPlayer. Because && binds
                // before ||, removal needs both an expired lifetime and being off screen, unless
                // _terminate is set.
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
                if (_lifeTime >= _maxLifeTime && !Onscreen || _terminate)
                {
                    Remove();
                }

                if (isActive)
                {

                    // Re-applying the stored direction every active frame holds the speed at SPEED
                    // times Globals.speedPlayer.
                    _body.LinearVelocity = dir * SPEED * Globals.speedPlayer;
                }
                
                base.Update(gameTime);

            }

        }



    }

}
