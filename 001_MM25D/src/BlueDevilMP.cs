/*
 * Runs a boss made of nineteen small physics boxes drawn as separate parts, plus one larger main
 * box that carries the full-body sprite and the boss's tag. Init tints the health bar, lays the
 * parts out on a five-by-five grid and starts the music. Update is a per-frame state machine: it
 * waits for the boss energy bar, moves each part 220 units right in turn, then alternates an IDLE
 * shooting cycle with moves that carry the parts across the arena two at a time. Most transitions
 * hand progress along through the shared _elapsedTime and _elapsedTimer2 clocks. Kill starts a
 * timed three-wave explosion sequence that ends in Remove.
 */
using BEPUphysics.Collidables;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using System;
using MM25D.StageObjects;
using System.Collections.Generic;
using MM25DContentLibBase;
using System.Collections;
using Game = Microsoft.Xna.Framework.Game;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    /// <summary>
    /// The main bounding box holds the EntityTag and receives damage, while nineteen separate part
    /// boxes are drawn and deal touch damage. The part arrays are indexed 0..18 but the layout maps
    /// use keys 1..19, so part i always reads _indexes[i + 1].
    /// </summary>
    public class BlueDevilMP : Robot
    {
        /// <summary>
        /// Set only once the death sequence has run for 3000 ms. It stops bubble spawning and sends
        /// Kill down its cleanup-only path.
        /// </summary>
        private bool destroyed = false; 
        private bool shot = false; 
        /// <summary>
        /// One-shot flags for the death explosion waves at 1000 and 2000 ms. The first wave instead
        /// uses firstWaveExplosionsDeath, which starts true and is cleared after it fires.
        /// </summary>
        private bool secondWaveExplosionsDeath = false;
        private bool thirdWaveExplosionsDeath = false;
        /// <summary>
        /// Shared millisecond clock for whichever state or phase is active. Transitions set it back
        /// to 0, and in MOVELEFT/MOVERIGHT it takes over the value of _elapsedTimer2 when the next
        /// part becomes the current one.
        /// </summary>
        private float _elapsedTime = 0; 
        private DevilState _state = DevilState.DRAININGWATER; 
        private Random _rand;
        /// <summary>
        /// Base distance each part travels along the camera's right vector when crossing the arena.
        /// A per-column shift between -40 and 40 is added on top of it.
        /// </summary>
        private float MOVEDIST = 150;
        private DevilPos _pos = DevilPos.RIGHTZ;
        /// <summary>
        /// Parallel arrays of length 19. _body holds the physics boxes and _bodies wraps each one
        /// in a SpriteObject; most later code reaches the box through _bodies[i].Body.
        /// </summary>
        private SpriteObject[] _bodies; BEPUphysics.Entities.Prefabs.Box[] _body;
        /// <summary>
        /// Duration in ms of each part's 220-unit move during TELEPORTING. MOVESPEEDRETREAT below
        /// is the per-part duration when crossing the arena in MOVELEFT/MOVERIGHT.
        /// </summary>
        private float MOVESPEED = 2375f;
        private float BUBBLESTIMER = 5000;
        private float MOVESPEEDRETREAT = 2000;
        private WahweeBossIntroControl _control;
        private AIControl _aicontrol; 
        private SpawnableParametersBase pars;
        /// <summary>
        /// Remaining invulnerability in ms. TakeDamage sets it to INVULTIME, and Update counts it
        /// down while blinking the sprite.
        /// </summary>
        private float _ElapsedInvul = 0;
        /// <summary>
        /// Player entry registered for this boss so that it owns an overlay energy display, which
        /// serves as the boss health bar. Touch damage and other per-player loops skip it by
        /// checking Robot != this.
        /// </summary>
        private Player p;
        private DevilPhase _phase = DevilPhase.PRESHOOTING;
        private bool _justAppearing = true;
        private float PROJECTILESPEED = 150;
        private int _pieceMoving;
        /// <summary>
        /// _startPos/_endPos belong to the part that is currently moving. _start2/_end2 belong to
        /// the next part, which starts before the current one arrives.
        /// </summary>
        private Vector3 _startPos;
        private Vector3 _endPos;
        private Vector3 _start2;
        private Vector3 _end2;
        private EntityTag tag;
        private bool firstWaveExplosionsDeath = true;
        /// <summary>
        /// IDLE phase timings in ms: 1300 of eye opening before a shot, 500 in SHOOTING, and 4000
        /// between the two shots of a cycle.
        /// </summary>
        private float TIMERBEFORESHOOTING = 1300;
        private float TIMERSHOOTING = 500;
        private float TIMEBETWEENPROJECTILES = 4000;
        /// <summary>
        /// Alternates between the two shots of each IDLE cycle. While true, the next POSTSHOOTING
        /// leads to BETWEENPROJECTILES and another shot. While false, it leads to a move across the
        /// arena.
        /// </summary>
        private bool shootingFirst = true;
        private float INVULTIME = 200;
        /// <summary>
        /// Grid cell (column X, row Y) for parts 1..19. The mirror map uses column 4 − X with the
        /// same row for every key, so part 1 is (4,3) normally and (0,3) mirrored.
        /// </summary>
        private Dictionary<int, Vector2> _indexesNormal;
        private Dictionary<int, Vector2> _indexesMirror;
        /// <summary>
        /// Edge length of each part box and the spacing between neighbouring grid cells, both in
        /// world units.
        /// </summary>
        private int size = 6;
        private int sep = 10;
        /// <summary>
        /// bubbletime paces BigBubble spawns. _elapsedTimer measures the intro delay, starting from
        /// the frame the overlay is built.
        /// </summary>
        private float bubbletime;
        private float _elapsedTimer;
        /// <summary>
        /// Clock of the second part in the MOVELEFT/MOVERIGHT pipeline. It runs at twice the frame
        /// time and becomes _elapsedTime when that part becomes current.
        /// </summary>
        private float _elapsedTimer2;
        private float TIMERFIRSTDELAY = 5000;
        /// <summary>
        /// How long before the current part's move ends the next part starts: with MOVESPEEDRETREAT
        /// at 2000, that is from 1500 ms onward.
        /// </summary>
        private float TIMERSECONDPIECE = 500;

        /// <summary>
        /// Picks a layout from the main sprite's MirrorHz flag at the moment of each read. Values
        /// computed before and after a facing change can therefore come from different maps.
        /// </summary>
        private Dictionary<int, Vector2> _indexes
        {
            get
            {
                if (!Sprite.MirrorHz)
                    return _indexesNormal;
                return _indexesMirror;
            }
        }
        
        /// <summary>
        /// Sets the fixed stats (28 life, touch damage 4 with the BLUEDEVIL id) and fills both
        /// layout maps. Physics, sprites and audio are left to Init.
        /// </summary>
        public BlueDevilMP() 
        {
            _rand = new Random();
            _className = "BlueDevil";  
            _life = 28;
            damageID = MM25D.damageID.BLUEDEVIL;
            damageVal = 4;
            _state = DevilState.DRAININGWATER; 

            _indexesNormal = new Dictionary<int, Vector2>(); 

            _indexesNormal[1] = new Vector2(4, 3); 
            _indexesNormal[2] = new Vector2(4, 2); 
            _indexesNormal[3] = new Vector2(4, 4);
            _indexesNormal[4] = new Vector2(4, 1);
            _indexesNormal[5] = new Vector2(3, 2);
            _indexesNormal[6] = new Vector2(3, 3);
            _indexesNormal[7] = new Vector2(3, 1);
            _indexesNormal[8] = new Vector2(3, 0);
            _indexesNormal[9] = new Vector2(2, 4);
            _indexesNormal[10] = new Vector2(2, 3);
            _indexesNormal[11] = new Vector2(2, 2);
            _indexesNormal[12] = new Vector2(2, 0);
            _indexesNormal[13] = new Vector2(2, 1);
            _indexesNormal[14] = new Vector2(1, 3);
            _indexesNormal[15] = new Vector2(1, 1);
            _indexesNormal[16] = new Vector2(1, 2);
            _indexesNormal[17] = new Vector2(1, 0);
            _indexesNormal[18] = new Vector2(1, 4);
            _indexesNormal[19] = new Vector2(0, 2);

            _indexesMirror = new Dictionary<int, Vector2>();  

            _indexesMirror[1] = new Vector2(0, 3);
            _indexesMirror[2] = new Vector2(0, 2);
            _indexesMirror[3] = new Vector2(0, 4);
            _indexesMirror[4] = new Vector2(0, 1);
            _indexesMirror[5] = new Vector2(1, 2);
            _indexesMirror[6] = new Vector2(1, 3);
            _indexesMirror[7] = new Vector2(1, 1);
            _indexesMirror[8] = new Vector2(1, 0);
            _indexesMirror[9] = new Vector2(2, 4);
            _indexesMirror[10] = new Vector2(2, 3);
            _indexesMirror[11] = new Vector2(2, 2);
            _indexesMirror[12] = new Vector2(2, 0);
            _indexesMirror[13] = new Vector2(2, 1);
            _indexesMirror[14] = new Vector2(3, 3);
            _indexesMirror[15] = new Vector2(3, 1);
            _indexesMirror[16] = new Vector2(3, 2);
            _indexesMirror[17] = new Vector2(3, 0);
            _indexesMirror[18] = new Vector2(3, 4);
            _indexesMirror[19] = new Vector2(4, 2);
        }
        /// <summary>
        /// Must run before the first Update, which reads p, the part arrays and the main sprite
        /// without null checks. It also registers the boss as a game component and as a player in
        /// the game's Players list.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters) 
        {
            p = new Player();  
            p.Robot = this; 
            MM25DGame.Instance.Players.Add(p); 

            pars = parameters; 
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement"); 
            // Recolours the shared energy bar element: pure red becomes (0,115,247) and pure white
            // becomes (0,255,255), which gives this boss's bar its own tint.
            Dictionary<Color, Color> pallet = new Dictionary<Color, Color>(); 
            pallet.Add(new Color(255, 0, 0), new Color(0, 115, 247)); 
            pallet.Add(new Color(255, 255, 255), new Color(0, 255, 255));  

            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, pallet);

            _body = new BEPUphysics.Entities.Prefabs.Box[19]; 
            _bodies = new SpriteObject[19];  

            // The main box is 6×6×6 and holds the EntityTag and the full-body sprite. During IDLE
            // it is the box moved between fixed arena coordinates.
            UniqueName = parameters.UniqueName;  

            tag = new EntityTag(); 
            tag.Owner = this; 

            BEPUphysics.Entities.Prefabs.Box _boundingBox = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 6, 6, 6); 

            _sprite = new SpriteObject(_boundingBox);  
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets["BlueDevilMP"];

            MM25DGame.Instance.PhysicsSystem.Add(_boundingBox); 
            // The main box and every part share the NABSEnemies group, so whatever rules apply to
            // that group cover all twenty boxes.
            _boundingBox.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _boundingBox.Tag = tag;

            // Pairs weapon ids with factors: 0 for STARCRASH, QUICKBOOMERANG and SEARCHSNAKE, 0.25
            // for the tornado and both pharaoh shots, 1.5 for LASERTRIDENT and 2.0 for
            // SHADOWBLADE.
            damageChart.Add(damageID.LASERTRIDENT, 1.5f); 
            damageChart.Add(damageID.STARCRASH, 0); 
            damageChart.Add(damageID.SHADOWBLADE, 2.0f); 
            damageChart.Add(damageID.TORNADOSHOT, .25f); 
            damageChart.Add(damageID.PHARAOHSHOTM, .25f);
            damageChart.Add(damageID.PHARAOHSHOTL, .25f);
            damageChart.Add(damageID.QUICKBOOMERANG, 0);
            damageChart.Add(damageID.SEARCHSNAKE, 0);

            // Places part i at the spawn position plus (10·X, −10·Y, 0) for its cell. In the
            // normal map, part 1 at cell (4,3) gets an offset of (40, −30, 0). The sprite's X
            // offset is −18 + 11·X, which is 26 for that part.
            for (int i = 0; i < 19; i++)
            {
                Vector2 aux = (_indexes[i + 1]);  
                _body[i] = new BEPUphysics.Entities.Prefabs.Box(parameters.Position + new Vector3((sep) * aux.X, -(aux.Y* (sep)), 0), size, size, size); 
                _bodies[i] = new SpriteObject(_body[i]);
                MM25DGame.Instance.PhysicsSystem.Add(_bodies[i].Body);

                _bodies[i].TextureResizeFactor = .3f;
                _bodies[i].CenterOffsetY = 0;
                _bodies[i].CenterOffsetX = -18 + 11 * aux.X;  
                _bodies[i].AnimationSet = Globals.AnimationSets["BlueDevilMP"];
                // The "00" format pads the number, so index 0 plays Part_01 and index 18 plays
                // Part_19. Later code checks for "Part" in the sequence name to tell an assembled
                // part from a moving one.
                _bodies[i].setAnimationSequence("Part_" +(i + 1).ToString("00"), false); 
                _body[i].CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

                // Parts carry no tag. The touch-damage code in Update relies on this to tell the
                // part side of a contact from the player side.
                _body[i].Tag = null;

                // A zero inverse inertia tensor gives the box infinite rotational inertia, so
                // contacts can push a part but never spin it.
                _body[i].LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0); 
            }
            MM25DGame.Instance.Components.Add(this); 

            // Stages bounded on the X axis put the boss in DEPTH orientation. That switches the
            // part offsets in Update from X to Z and changes the explosion spread.
            if (parameters.XAxisBounded) 
            {
                SetAxis(Orientation.DEPTH); 

            }

            // Stops whatever track is playing and starts the boss theme on loop.
            AudioPlayer.Stop();  

            if (Configuration.Data.Audio.Remix) 
            {
                AudioPlayer.Play("Wily1/wilyboss", true);  
            }
            else
            {
                AudioPlayer.Play("Wily1/wilyboss", true);  
            }

            // The intro control is built with a null argument and then pointed at this boss
            // through its Boss property.
            this._control = new WahweeBossIntroControl(null);  
            this._control.Boss = this; 
        }
        /// <summary>
        /// Starts the move of part _pieceMoving: it switches to the Moving animation, records start
        /// and end (start + movement), and restarts the clock. When a following part exists (index
        /// below 18), its start and end are recorded too. Callers set _pieceMoving first;
        /// TELEPORTING passes 220 units to the right.
        /// </summary>
        private void PreparePartForMoving(Vector3 movement) 
        {
            _bodies[_pieceMoving].setAnimationSequence("Moving", false);  
            _startPos = (_bodies[_pieceMoving].Body.Position);  
            _endPos = (_bodies[_pieceMoving].Body.Position) + movement;  
            if (_pieceMoving < 18)
            {
                _start2 = (_bodies[_pieceMoving + 1].Body.Position); 
                _end2 = (_bodies[_pieceMoving + 1].Body.Position) + movement; 
            }
            _elapsedTime = 0f;
        }
        /// <summary>
        /// One frame of the boss, in this order: touch damage, bubbles, intro, part offsets, the
        /// block for the current _state, IDLE positioning and shooting, invulnerability blink,
        /// death check, and bar refresh. Each block tests _state on its own, so a state set early
        /// in the frame already runs its block later in the same frame.
        /// </summary>
        public override void Update(GameTime gameTime) 
        {
            base.Update(gameTime);
            // The bar is set from Life here and again at the end of the frame, so it reflects both
            // earlier damage and this frame's changes.
            if (p._overlayEnergyDisplay != null) 
            {
                p._overlayEnergyDisplay.SetEnergyHealth(Life);  
            }
            bubbletime += gameTime.ElapsedGameTime.Milliseconds;  
            _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds;
            // Touch damage: every contact between any part and a box in the Player group hurts
            // that player's robot, except while DESTROYING.
            for (int i = 0; i < _bodies.Length; i++) 
            {
                if (_state != DevilState.DESTROYING)
                {
                    foreach (CollidablePairHandler col in _bodies[i].Body.CollisionInformation.Pairs)
                    {
                        if (col.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) || col.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)) 
                        {
                            // If EntryA is not the main box, col1 is EntryB and col2 is EntryA;
                            // otherwise col1 is EntryA and col2 is EntryB.
                            Collidable col1 = (col.BroadPhaseOverlap.EntryA != this.Sprite.Body.CollisionInformation) ? (col.BroadPhaseOverlap.EntryB as Collidable) : (col.BroadPhaseOverlap.EntryA as Collidable);  

                            Collidable col2 = (col.BroadPhaseOverlap.EntryA != this.Sprite.Body.CollisionInformation) ? (col.BroadPhaseOverlap.EntryA as Collidable) : (col.BroadPhaseOverlap.EntryB as Collidable);  
                           
                            EntityCollidable eCollidable = col1 as EntityCollidable; 
                            EntityCollidable eCollidable2 = col2 as EntityCollidable; 

                            // Parts have a null Tag, so a tagged col1 means the player is on that
                            // side. Swapping keeps eCollidable as the untagged side where
                            // possible.
                            if (eCollidable.Entity.Tag != null) 
                            {
                                eCollidable = col2 as EntityCollidable;
                                eCollidable2 = col1 as EntityCollidable;
                            }

                            // A robot other than this boss is damaged when its main body tag
                            // matches either side of the pair. The untagged part side never
                            // matches a set tag.
                            for (int k = 0; k < MM25DGame.Instance.Players.Count; k++) 
                            {
                               
                                if (MM25DGame.Instance.Players[k].Robot != this && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(eCollidable2.Entity.Tag)) 
                                    MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                                if (MM25DGame.Instance.Players[k].Robot != this && MM25DGame.Instance.Players[k].Robot.Sprite.Body.Tag.Equals(eCollidable.Entity.Tag)) 
                                    MM25DGame.Instance.Players[k].Robot.TakeDamage(damageID, damageVal);
                            }
                        }
                    }
                }
            }
            // Spawns a BigBubble every 5000 ms at a random x from 8050 to 8170 (Next excludes
            // 8171), y −700. Subtracting the period instead of zeroing keeps the overshoot, so a
            // count of 5016 ms leaves 16 ms toward the next bubble.
            if (bubbletime > BUBBLESTIMER && !destroyed && _state != DevilState.DESTROYING) 
            {
                bubbletime -= BUBBLESTIMER;  
                new BigBubble(new Vector3(_rand.Next(8050, 8171), -700, 0));  
                
            }
            // Intro: the first frame builds the boss overlay, sets it to 28 and restarts the intro
            // timer. After that, the code waits until the overlay reports full health and 5000 ms
            // have passed before starting TELEPORTING with part 0.
            if (_state == DevilState.DRAININGWATER) 
            {
                if (this.p._overlayEnergyDisplay == null) 
                {
                    p.SetupIngameMenus();  
                    p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                    p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className); 
                    p._overlayEnergyDisplay.SetEnergyHealth(28f); 

                    _elapsedTimer = 0; 
                }

                // Returning here skips the rest of Update, including the state blocks, the blink
                // and the death check, for as long as the bar is not full and _justAppearing
                // holds.
                if (!p._overlayEnergyDisplay.FullHealth() && _justAppearing)  
                    return; 

                
                if (_elapsedTimer > TIMERFIRSTDELAY && p._overlayEnergyDisplay.FullHealth() && _justAppearing) 
                {
                    _state = DevilState.TELEPORTING;  
                    _pieceMoving = 0;    
                    PreparePartForMoving(Vector3.Right * 220); 
                }
            }
            // Y and Z offsets are cleared every frame and then set again below, but only for parts
            // showing a Part_NN animation. Parts in Moving, Assemble or Disassemble keep zero Y
            // and Z; X offsets are not cleared here.
            for (int i = 0; i < 19; i++) 
            {
                _bodies[i].CenterOffsetY = 0; 
                _bodies[i].CenterOffsetZ = 0;
            }
            // Side view: each assembled part gets an X offset of 11·(column − 2) for its
            // normal-map column (−22 for column 0 up to 22 for column 4). Its Y offset is −10·row
            // plus a per-row constant of 26, 2, −23, −47 or −71 for rows 0..4 (−45 for part 1).
            // For example, part 16 in row 2 gets −20 − 23 = −43.
            if (GetOrientation() == Orientation.LEFTRIGHT) 
            {
                if (_bodies[18].GetAnimSequence().Contains("Part"))
                {
                    _bodies[18].CenterOffsetY = ((-_indexes[19].Y) * 10) + -23;
                    _bodies[18].CenterOffsetX = -22;
                }
                if (_bodies[15].GetAnimSequence().Contains("Part"))
                {
                    _bodies[15].CenterOffsetY = ((-_indexes[16].Y) * 10) + -23;
                    _bodies[15].CenterOffsetX = -11;
                }
                if (_bodies[14].GetAnimSequence().Contains("Part"))
                {
                    _bodies[14].CenterOffsetY = ((-_indexes[15].Y) * 10) + 2;
                    _bodies[14].CenterOffsetX = -11;
                }
                if (_bodies[16].GetAnimSequence().Contains("Part"))
                {
                    _bodies[16].CenterOffsetY = ((-_indexes[17].Y) * 10) + 26;
                    _bodies[16].CenterOffsetX = -11;
                }
                if (_bodies[13].GetAnimSequence().Contains("Part"))
                {
                    _bodies[13].CenterOffsetY = ((-_indexes[14].Y) * 10) + -47;
                    _bodies[13].CenterOffsetX = -11;
                }
                if (_bodies[17].GetAnimSequence().Contains("Part"))
                {
                    _bodies[17].CenterOffsetY = ((-_indexes[18].Y) * 10) + -71;
                    _bodies[17].CenterOffsetX = -11;
                }
                if (_bodies[11].GetAnimSequence().Contains("Part"))
                {
                    _bodies[11].CenterOffsetY = ((-_indexes[12].Y) * 10) + 26;
                    _bodies[11].CenterOffsetX = 0;
                }
                if (_bodies[12].GetAnimSequence().Contains("Part"))
                {
                    _bodies[12].CenterOffsetY = ((-_indexes[13].Y) * 10) + 2;
                    _bodies[12].CenterOffsetX = 0;
                }
                if (_bodies[10].GetAnimSequence().Contains("Part"))
                {
                    _bodies[10].CenterOffsetY = ((-_indexes[11].Y) * 10) + -23;
                    _bodies[10].CenterOffsetX = 0;
                }
                if (_bodies[9].GetAnimSequence().Contains("Part"))
                {
                    _bodies[9].CenterOffsetY = ((-_indexes[10].Y) * 10) + -47;
                    _bodies[9].CenterOffsetX = 0;
                }
                if (_bodies[8].GetAnimSequence().Contains("Part"))
                {
                    _bodies[8].CenterOffsetY = ((-_indexes[9].Y) * 10) + -71;
                    _bodies[8].CenterOffsetX = 0;
                }
                if (_bodies[7].GetAnimSequence().Contains("Part"))
                {
                    _bodies[7].CenterOffsetY = ((-_indexes[8].Y) * 10) + 26;
                    _bodies[7].CenterOffsetX = 11;
                }
                if (_bodies[6].GetAnimSequence().Contains("Part"))
                {
                    _bodies[6].CenterOffsetY = ((-_indexes[7].Y) * 10) + 2;
                    _bodies[6].CenterOffsetX = 11;
                }
                if (_bodies[5].GetAnimSequence().Contains("Part"))
                {
                    _bodies[5].CenterOffsetY = ((-_indexes[6].Y) * 10) + -47;
                    _bodies[5].CenterOffsetX = 11;
                }
                if (_bodies[4].GetAnimSequence().Contains("Part"))
                {
                    _bodies[4].CenterOffsetY = ((-_indexes[5].Y) * 10) + -23;
                    _bodies[4].CenterOffsetX = 11;
                }
                if (_bodies[3].GetAnimSequence().Contains("Part"))
                {
                    _bodies[3].CenterOffsetY = ((-_indexes[4].Y) * 10) + 2;
                    _bodies[3].CenterOffsetX = 22;
                }
                if (_bodies[1].GetAnimSequence().Contains("Part"))
                {
                    _bodies[1].CenterOffsetY = ((-_indexes[2].Y) * 10) + -23;
                    _bodies[1].CenterOffsetX = 22;
                }
                if (_bodies[0].GetAnimSequence().Contains("Part"))
                {
                    _bodies[0].CenterOffsetY = ((-_indexes[1].Y) * 10) + -45;
                    _bodies[0].CenterOffsetX = 22;
                }
                if (_bodies[2].GetAnimSequence().Contains("Part"))
                {
                    _bodies[2].CenterOffsetY = ((-_indexes[3].Y) * 10) + -71;
                    _bodies[2].CenterOffsetX = 22;
                }
            }
            // Depth view uses the same Y offsets but shifts along Z with the opposite sign,
            // −11·(column − 2): column 0 gets +22 and column 4 gets −22. CenterOffsetX keeps
            // whatever value was last set.
            if (GetOrientation() == Orientation.DEPTH) 
            {
                if (_bodies[18].GetAnimSequence().Contains("Part"))
                {
                    _bodies[18].CenterOffsetY = ((-_indexes[19].Y) * 10) + -23;
                    _bodies[18].CenterOffsetZ = 22;
                }
                if (_bodies[15].GetAnimSequence().Contains("Part"))
                {
                    _bodies[15].CenterOffsetY = ((-_indexes[16].Y) * 10) + -23;
                    _bodies[15].CenterOffsetZ = 11;
                }
                if (_bodies[14].GetAnimSequence().Contains("Part"))
                {
                    _bodies[14].CenterOffsetY = ((-_indexes[15].Y) * 10) + 2;
                    _bodies[14].CenterOffsetZ = 11;
                }
                if (_bodies[16].GetAnimSequence().Contains("Part"))
                {
                    _bodies[16].CenterOffsetY = ((-_indexes[17].Y) * 10) + 26;
                    _bodies[16].CenterOffsetZ = 11;
                }
                if (_bodies[13].GetAnimSequence().Contains("Part"))
                {
                    _bodies[13].CenterOffsetY = ((-_indexes[14].Y) * 10) + -47;
                    _bodies[13].CenterOffsetZ = 11;
                }
                if (_bodies[17].GetAnimSequence().Contains("Part"))
                {
                    _bodies[17].CenterOffsetY = ((-_indexes[18].Y) * 10) + -71;
                    _bodies[17].CenterOffsetZ = 11;
                }
                if (_bodies[11].GetAnimSequence().Contains("Part"))
                {
                    _bodies[11].CenterOffsetY = ((-_indexes[12].Y) * 10) + 26;
                    _bodies[11].CenterOffsetZ = 0;
                }
                if (_bodies[12].GetAnimSequence().Contains("Part"))
                {
                    _bodies[12].CenterOffsetY = ((-_indexes[13].Y) * 10) + 2;
                    _bodies[12].CenterOffsetZ = 0;
                }
                if (_bodies[10].GetAnimSequence().Contains("Part"))
                {
                    _bodies[10].CenterOffsetY = ((-_indexes[11].Y) * 10) + -23;
                    _bodies[10].CenterOffsetZ = 0;
                }
                if (_bodies[9].GetAnimSequence().Contains("Part"))
                {
                    _bodies[9].CenterOffsetY = ((-_indexes[10].Y) * 10) + -47;
                    _bodies[9].CenterOffsetZ = 0;
                }
                if (_bodies[8].GetAnimSequence().Contains("Part"))
                {
                    _bodies[8].CenterOffsetY = ((-_indexes[9].Y) * 10) + -71;
                    _bodies[8].CenterOffsetZ = 0;
                }
                if (_bodies[7].GetAnimSequence().Contains("Part"))
                {
                    _bodies[7].CenterOffsetY = ((-_indexes[8].Y) * 10) + 26;
                    _bodies[7].CenterOffsetZ = -11;
                }
                if (_bodies[6].GetAnimSequence().Contains("Part"))
                {
                    _bodies[6].CenterOffsetY = ((-_indexes[7].Y) * 10) + 2;
                    _bodies[6].CenterOffsetZ = -11;
                }
                if (_bodies[5].GetAnimSequence().Contains("Part"))
                {
                    _bodies[5].CenterOffsetY = ((-_indexes[6].Y) * 10) + -47;
                    _bodies[5].CenterOffsetZ = -11;
                }
                if (_bodies[4].GetAnimSequence().Contains("Part"))
                {
                    _bodies[4].CenterOffsetY = ((-_indexes[5].Y) * 10) + -23;
                    _bodies[4].CenterOffsetZ = -11; 
                }
                if (_bodies[3].GetAnimSequence().Contains("Part"))
                {
                    _bodies[3].CenterOffsetY = ((-_indexes[4].Y) * 10) + 2;
                    _bodies[3].CenterOffsetZ = -22; 
                }
                if (_bodies[1].GetAnimSequence().Contains("Part"))
                {
                    _bodies[1].CenterOffsetY = ((-_indexes[2].Y) * 10) + -23;
                    _bodies[1].CenterOffsetZ = -22; 
                }
                if (_bodies[0].GetAnimSequence().Contains("Part"))
                {
                    _bodies[0].CenterOffsetY = ((-_indexes[1].Y) * 10) + -45;
                    _bodies[0].CenterOffsetZ = -22; 
                }
                if (_bodies[2].GetAnimSequence().Contains("Part"))
                {
                    _bodies[2].CenterOffsetY = ((-_indexes[3].Y) * 10) + -71;
                    _bodies[2].CenterOffsetZ = -22; 
                }
            }
            // Death sequence timed from Kill, which resets _elapsedTime. Waves at 0, 1000 and 2000
            // ms each play a sound, drop two parts and spawn three explosions around the main box;
            // at 3000 ms the boss is removed.
            if (_state == DevilState.DESTROYING)
            {
                if (firstWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a"); 
                    // Random.Next(70, 70) returns 70 because its bounds are equal, so each dropped
                    // part starts falling at 140 units per second. Setting toDraw shows the part
                    // again after Kill hid it.
                    _bodies[6].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[6].toDraw = true;
                    _bodies[13].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[13].toDraw = true;
                    // Explosion offsets depend on orientation and facing. In DEPTH they spread
                    // along Y and Z; otherwise they sit 1 unit along X with a Y and Z spread.
                    if (GetOrientation() == Orientation.DEPTH) 
                    {
                        if (_sprite.MirrorHz) 
                        {    
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 5, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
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
                // Together with the increment at the end of Update, this adds two frame lengths
                // per frame, for example 32 ms for a 16 ms frame.
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds; 
                if (_elapsedTime >= 1000 && !secondWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a");  
                    _bodies[14].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[14].toDraw = true;
                    _bodies[0].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[0].toDraw = true;
                    if (GetOrientation() == Orientation.DEPTH) 
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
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
                if (_elapsedTime >= 2000 && !thirdWaveExplosionsDeath) 
                {
                    _bodies[12].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[12].toDraw = true;
                    _bodies[5].Body.LinearVelocity = Vector3.Down * (70 + (new Random().Next(70, 70))); 
                    _bodies[5].toDraw = true;
                    AudioPlayer.PlaySfx("explosion_a");  
                    if (GetOrientation() == Orientation.DEPTH) 
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(0, -20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, 0, 0), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1, -20, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0); 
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
                // Removal happens once 3000 ms is reached. The fade below still runs in that same
                // frame.
                if (_elapsedTime >= 3000)
                {
                    destroyed = true;
                    Remove();
                }
                // The fade is checked from the highest threshold down: above 1000 ms the sprite is
                // at 0.75, above 1500 at 0.5, and above 2000 at 0.25.
                if (_elapsedTime > 2000) 
                {
                    _sprite.TransValue = .25f;
                }
                else if (_elapsedTime > 1500)
                {
                    _sprite.TransValue = .5f;
                }
                else if (_elapsedTime > 1000)
                {
                    _sprite.TransValue = .75f;
                }
            }
                // Each part moves linearly from _startPos to _endPos over MOVESPEED (2375 ms). At
                // _elapsedTime 1187.5 the lerp factor is 0.5, so the part has covered 110 of its
                // 220 units.
                if (_state == DevilState.TELEPORTING) 
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;  
                    if (_elapsedTime <= MOVESPEED) 
                    {
                        _bodies[_pieceMoving].Body.Position = (Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED));  
                        _bodies[_pieceMoving].CenterOffsetX = 5;
                }
                else
                {
                    // On arrival the part snaps to its end, plays Assemble and then returns to its
                    // own Part_NN frame. The next part is then prepared, until all 19 have moved.
                    _bodies[_pieceMoving].Body.Position = (_endPos); 
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false); 
                    _bodies[_pieceMoving].CenterOffsetX = 5; 
                    _bodies[_pieceMoving].setNextAnimationSequence("Part_" + (_pieceMoving + 1).ToString("00"));  
                    _pieceMoving++;
                        // After index 18 the boss starts its IDLE cycle at LEFTZ, so the first
                        // move after shooting is MOVELEFT.
                        if (_pieceMoving > 18)
                        {
                            _pieceMoving = 0; 
                            _state = DevilState.IDLE; 
                            _phase = DevilPhase.PRESHOOTING; 
                            _pos = DevilPos.LEFTZ; 
                            _elapsedTime = 0;
                        }
                        else
                        {
                            PreparePartForMoving(Vector3.Right * 220);
                        }
                    }
                }
            // Moves the parts in order, two at a time. The current part first disassembles, and
            // its clock runs only while it shows Moving. From 1500 ms until 2000 ms the next part
            // is also moving on its own clock, _elapsedTimer2. When the current part arrives, that
            // clock becomes the new _elapsedTime, so the next part continues without a jump.
            if (_state == DevilState.MOVELEFT) 
            {
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false);
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 0;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds; 
                }
                else
                {
                    // While the current part is still disassembling: if the next part still shows
                    // a Part frame, the current clock is held at 0; otherwise the next part is
                    // switched to Disassemble.
                    if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part")) 
                    {
                        _elapsedTime = 0;  
                    }
                    else
                    {
                        _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false);   
                        _bodies[_pieceMoving + 1].CenterOffsetX = 0; 
                         _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                    }
                }
                if (_elapsedTime >= (MOVESPEEDRETREAT - TIMERSECONDPIECE)&& _elapsedTime < (MOVESPEEDRETREAT)) 
                {
                    _bodies[_pieceMoving].Body.Position = (Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEEDRETREAT));
                    if (_pieceMoving < 18) 
                    {
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                        {
                            _bodies[_pieceMoving + 1].Body.Position = (_start2);
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false);
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 0; 
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                        }
                        // _elapsedTimer2 grows by two frame lengths per frame (32 ms for a 16 ms
                        // frame) while the next part shows Moving, so within this window the next
                        // part covers its path at double pace.
                        _bodies[_pieceMoving + 1].Body.Position = (Vector3.Lerp(_start2, _end2, (_elapsedTimer2) / MOVESPEEDRETREAT)); 
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Moving"))
                        {
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2; 
                        }
                    }
                }
                else if (_elapsedTime <= MOVESPEEDRETREAT) 
                {
                    _bodies[_pieceMoving].Body.Position = (Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEEDRETREAT)); 
                }
                else
                {
                    // Arrival: the part snaps to its end and reassembles mirrored. The pipeline
                    // then shifts by one, and the next part's partial time, start and end become
                    // the current ones.
                    _bodies[_pieceMoving].Body.Position = (_endPos);
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false); 
                    _bodies[_pieceMoving].setNextAnimationSequence("Part_" + (_pieceMoving + 1).ToString("00")); 
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].MirrorHz = true; 

                    _pieceMoving++;
                    if (_pieceMoving < 19) 
                    {
                        _elapsedTime = _elapsedTimer2; 
                        _elapsedTimer2 = 0; 
                        _startPos = _start2; 
                        _endPos = _end2;
                    }
                    // All 19 parts have crossed, so the boss goes back to shooting at RIGHTZ,
                    // which makes the following move MOVERIGHT.
                    if (_pieceMoving > 18) 
                    {
                        _pieceMoving = 0;
                        _state = DevilState.IDLE;
                        _phase = DevilPhase.PRESHOOTING;
                        _pos = DevilPos.RIGHTZ;
                        _elapsedTime = 0;
                    }
                    else
                    {
                        // The main sprite is unmirrored while parts move, so _indexes reads the
                        // normal map for the next target.
                        Sprite.MirrorHz = false; 
                        if (_pieceMoving < 18)
                        {
                            _start2 = (_bodies[_pieceMoving + 1].Body.Position); 
                            // Key _pieceMoving + 2 is the part after the new current one, and its
                            // column picks the shift s (40, 20, 0, −20, −40 for columns 4..0). The
                            // end is start − Right·(MOVEDIST + s), so a column-4 part travels 190
                            // units and a column-0 part 110. Each column step changes the travel
                            // by 20, twice the 10-unit grid spacing.
                            float y = _indexes[_pieceMoving + 2].X; 
                            int s; 
                            if (y == 4) 
                            {
                                s = 40; 
                            }
                            else if (y == 3)
                            {
                                s = 20; 
                            }
                            else if (y == 2)
                            {
                                s = 0; 
                            }
                            else if (y == 1)
                            {
                                s = -20; 
                            }
                            else
                            {
                                s = -40; 
                            }
                            if (_pieceMoving < 18)
                            {
                                _end2 = (_bodies[_pieceMoving + 1].Body.Position) - MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s; 
                            }

                        }
                    }
                }
            }
            // Same pipeline as MOVELEFT, with the shift signs reversed and the parts left
            // unmirrored. It ends at LEFTZ, so the boss alternates between the two moves.
            if (_state == DevilState.MOVERIGHT) 
            {
                _bodies[_pieceMoving].MirrorHz = false;
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false);  
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 0;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))  
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds; 
                }
                else
                {
                    if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))  
                    {
                        _elapsedTime = 0; 
                    }
                    else
                    {
                        _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false); 
                         _bodies[_pieceMoving + 1].CenterOffsetX = 0;
                        _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                    }
                }
                if (_elapsedTime >= (MOVESPEEDRETREAT - TIMERSECONDPIECE) && _elapsedTime < (MOVESPEEDRETREAT)) 
                {
                    _bodies[_pieceMoving].Body.Position = (Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEEDRETREAT)); 
                    if (_pieceMoving < 18)
                    {
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part")) 
                        {
                            _bodies[_pieceMoving + 1].Body.Position = (_start2); 
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false); 
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 0;
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                        }
                        _bodies[_pieceMoving + 1].Body.Position = (Vector3.Lerp(_start2, _end2, (_elapsedTimer2) / MOVESPEEDRETREAT)); 
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Moving")) 
                        {
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2; 
                        }
                    }
                }
                else if (_elapsedTime <= MOVESPEEDRETREAT) 
                {
                    _bodies[_pieceMoving].Body.Position = (Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEEDRETREAT));  
                }
                else
                {
                    _bodies[_pieceMoving].Body.Position = (_endPos);  
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false); 
                    _bodies[_pieceMoving].setNextAnimationSequence("Part_" + (_pieceMoving + 1).ToString("00")); 
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].MirrorHz = false;
                    
                    _pieceMoving++;
                    if (_pieceMoving < 19)  
                    {
                        _elapsedTime = _elapsedTimer2; 
                         _elapsedTimer2 = 0; 
                        _startPos = _start2; 
                        _endPos = _end2;
                    }
                    if (_pieceMoving > 18) 
                    {
                        _pieceMoving = 0;
                        _state = DevilState.IDLE;
                        _phase = DevilPhase.PRESHOOTING;
                        _pos = DevilPos.LEFTZ;
                        _elapsedTime = 0;
                    }
                    else
                    {
                        Sprite.MirrorHz = false; 
                        if (_pieceMoving < 18)
                        {
                            _start2 = (_bodies[_pieceMoving + 1].Body.Position); 
                            // Here the end is start + Right·(MOVEDIST − s), with s running from
                            // −40 for column 4 to 40 for column 0. A column-4 part travels 190
                            // units right and a column-0 part 110.
                            float y = _indexes[_pieceMoving + 2].X; 
                            int s; 
                            if (y == 4) 
                            {
                                s = -40; 
                            }
                            else if (y == 3) 
                            {
                                s = -20; 
                            }
                            else if (y == 2)
                            {
                                s = 0; 
                            }
                            else if (y == 1) 
                            {
                                s = 20; 
                            }
                            else 
                            {
                                s = 40;
                            }
                            if (_pieceMoving < 18)
                            {
                                _end2 = (_bodies[_pieceMoving + 1].Body.Position) + MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s;                  }

                        }
                    }
                }
            }
            // The main box is parked at the origin every frame except while dying. Only IDLE
            // outside BETWEENPROJECTILES moves it back to a fixed spot near x 8000, so during
            // moves and between shots it stays away from the arena.
            if (_state != DevilState.DESTROYING) 
            {
                Sprite.Body.Position = Vector3.Zero; 
            }
            if (_state == DevilState.IDLE)
            {
                /* POSITION CODE */
                if (_phase != DevilPhase.BETWEENPROJECTILES)
                {
                    // Each DevilPos maps to a fixed world coordinate. LEFTZ (8175) and RIGHTZ
                    // (8045) differ only in x.
                    if (_pos == DevilPos.UP) 
                    {
                        Sprite.Body.Position = new Vector3(8040, -635, 1); 
                    }
                    else if (_pos == DevilPos.LEFTRIGHT)
                    {
                        Sprite.MirrorHz = false; 
                        Sprite.Body.Position = new Vector3(1131, -857.5f, -4795); 
                    }
                    else if (_pos == DevilPos.LEFTX)
                    {
                        Sprite.MirrorHz = false; 
                        Sprite.Body.Position = new Vector3(1131, -857.5f, -4935); 
                    }
                    else if (_pos == DevilPos.LEFTZ)
                    {
                        Sprite.Body.Position = new Vector3(8175, -635, 1); 
                    }
                    else if (_pos == DevilPos.RIGHTZ)
                    {
                        Sprite.Body.Position = new Vector3(8045, -635, 1); 
                       
                    }
                }  
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds; 
                switch (_phase)
                {
                    // Copies the facing of part 0 so the full body faces the same way as the
                    // assembled parts. With no animation set and more than 20 ms gone it shoots at
                    // once; otherwise it plays the eye opening and shoots after 1300 ms.
                    case DevilPhase.PRESHOOTING:
                        Sprite.MirrorHz = _bodies[0].MirrorHz;
                        if (Sprite.GetAnimSequence() == null && _elapsedTime > 20) 
                        {
                            _elapsedTime = 0;
                            _phase = DevilPhase.SHOOTING;
                            shot = false;
                        }
                        else
                        {
                            Sprite.setAnimationSequence("Full_OpeningEye", false);  
                            if (_elapsedTime >= TIMERBEFORESHOOTING)
                            {
                                _elapsedTime = 0; 
                                _phase = DevilPhase.SHOOTING; 
                                shot = false; 
                            }
                        }
                        break;
                    case DevilPhase.SHOOTING:
                        Sprite.MirrorHz = _bodies[0].MirrorHz;
                        Sprite.setAnimationSequence("Full_EyeOpened", false);
                        // shot is cleared on every entry to SHOOTING, so each SHOOTING phase fires
                        // one projectile at speed 150, aimed from the main box at the closest
                        // player's robot.
                        if (!shot)
                        {
                         new BlueDevilProjectile(Sprite.Body.Position, 0, (GetOrientation() == Orientation.DEPTH), this, PROJECTILESPEED).Shoot(Sprite.Body.Position, ClosestPlayer().Robot.Sprite.Body.Position); 
                        }
                        shot = true;
                        if (_elapsedTime >= TIMERSHOOTING)
                        {
                            _elapsedTime = 0; 
                            _phase = DevilPhase.POSTSHOOTING;  
                        }
                        break;
                    case DevilPhase.POSTSHOOTING:
                        // Waits for the closing-eye animation to finish (empty sequence name): 20
                        // ms after the first shot, 2500 ms after the second. After the first shot
                        // it pauses 4000 ms in BETWEENPROJECTILES and fires again; after the
                        // second it sets up a move chosen by _pos.
                        if ((Sprite.GetAnimSequence().Equals("") && _elapsedTime > 20 && shootingFirst) || (Sprite.GetAnimSequence().Equals("") && _elapsedTime > 2500 && !shootingFirst))
                        {
                            _elapsedTime = 0; 
                            if (!shootingFirst) 
                            {
                                shootingFirst = true; 
                                if (_pos == DevilPos.LEFTX || _pos == DevilPos.LEFTZ || _pos == DevilPos.UP)  
                                {
                                    _state = DevilState.MOVELEFT;
                                }
                                else
                                {
                                    _state = DevilState.MOVERIGHT;
                                }
                                // Sets up the first two parts of the move, the same way the move
                                // blocks compute later parts: part 0's end comes from the column
                                // of key 1 and part 1's end from key 2.
                                Sprite.Body.Position = Vector3.Zero; 
                                _pieceMoving = 0;  
                                _elapsedTime = 0; 
                                _startPos = _bodies[_pieceMoving].Body.Position;
                                _start2 = _bodies[_pieceMoving + 1].Body.Position;
                                // RIGHTZ and LEFTRIGHT lead to MOVERIGHT. The sprite is unmirrored
                                // first so that _indexes reads the normal map.
                                if (_pos == DevilPos.LEFTRIGHT || _pos == DevilPos.RIGHTZ)
                                {
                                    Sprite.MirrorHz = false; 
                                    float y = _indexes[_pieceMoving + 1].X;
                                    int s;
                                    if (y == 4) 
                                    {
                                        s = -40;
                                    }
                                    else if (y == 3) 
                                    {
                                        s = -20;
                                    }
                                    else if (y == 2)
                                    {
                                        s = 0;
                                    }
                                    else if (y == 1) 
                                    {
                                        s = 20;
                                    }
                                    else 
                                    {
                                        s = 40;
                                    }
                                    _endPos = _bodies[_pieceMoving].Body.Position + MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s; 
                                    y = _indexes[_pieceMoving + 2].X; 
                                    _bodies[0].MirrorHz = false; 
                                    if (y == 4) 
                                    {
                                        s = -40;
                                    }
                                    else if (y == 3) 
                                    {
                                        s = -20;
                                    }
                                    else if (y == 2) 
                                    {
                                        s = 0;
                                    }
                                    else if (y == 1) 
                                    {
                                        s = 20;
                                    }
                                    else 
                                    {
                                        s = 40;
                                    }
                                    _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s; 
                                }
                                else if (_pos == DevilPos.LEFTX || _pos == DevilPos.LEFTZ || _pos == DevilPos.UP)
                                {
                                    float y = _indexes[_pieceMoving + 1].X;
                                    int s;
                                    if (y == 4) 
                                    {
                                        s = 40;
                                    }
                                    else if (y == 3) 
                                    {
                                        s = 20;
                                    }
                                    else if (y == 2) 
                                    {
                                        s = 0;
                                    }
                                    else if (y == 1) 
                                    {
                                        s = -20;
                                    }
                                    else 
                                    {
                                        s = -40;
                                    }
                                    _endPos = _bodies[_pieceMoving].Body.Position - MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s;  
                                    y = _indexes[_pieceMoving + 2].X;  
                                    if (y == 4) 
                                    {
                                        s = 40;
                                    }
                                    else if (y == 3) 
                                    {
                                        s = 20;
                                    }
                                    else if (y == 2) 
                                    {
                                        s = 0;
                                    }
                                    else if (y == 1) 
                                    {
                                        s = -20;
                                    }
                                    else 
                                    {
                                        s = -40;
                                    }
                                    _end2 = _bodies[_pieceMoving + 1].Body.Position - MM25DGame.Instance.Camera.Right(this) * MOVEDIST - MM25DGame.Instance.Camera.Right(this) * s;
                                }
                            }
                            else
                            {
                                shootingFirst = false;   
                                _phase = DevilPhase.BETWEENPROJECTILES; 
                            }
                        }
                        else
                        {
                            // The closing-eye animation is started only within the first 80 ms of
                            // the phase, and only if it is not already playing.
                            if ((!Sprite.GetAnimSequence().Equals("Full_ClosingEye")) && _elapsedTime < 80f)
                            {
                                Sprite.setAnimationSequence("Full_ClosingEye", false, 0, 0f, -1, false);  
                            }
                        }
                        break;
                    // Pause between the two shots. The main box stays at the origin during it,
                    // because the position code above is skipped in this phase.
                    case DevilPhase.BETWEENPROJECTILES:
                        if (_elapsedTime >= TIMEBETWEENPROJECTILES)
                        {
                            _elapsedTime = 0;
                            _phase = DevilPhase.PRESHOOTING;
                        }
                        break;
                }
            }
            // While invulnerable, the main sprite toggles visibility every frame; with 16 ms
            // frames, the 200 ms window gives about 13 toggles. Once the counter goes below 0, the
            // sprite is shown and the counter cleared.
            if (_ElapsedInvul > 0) 
            {
                this.Sprite.toDraw = !this.Sprite.toDraw;  
                _ElapsedInvul -= gameTime.ElapsedGameTime.Milliseconds; 
                if (_ElapsedInvul < 0) 
                {
                    this.Sprite.toDraw = true; 
                    _ElapsedInvul = 0; 
                }
            } 
            // Life at or below 0 starts the death sequence. Kill sets DESTROYING, so the check
            // does not fire again.
            if (_life <= 0 && _state != DevilState.DESTROYING) 
            {
                Kill();  
            }
            // MakeDamage is skipped once the boss is dying.
            if (_state != DevilState.DESTROYING) 
            {
                this.MakeDamage();  
            }
            if (p._overlayEnergyDisplay != null) 
            {
                p._overlayEnergyDisplay.SetEnergyHealth(Life);  
            }
            // This increment runs in every state, in addition to any increments in the state
            // blocks above.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds; 
        }
        /// <summary>
        /// Measures the camera's visible area around the first player's robot. Rays from its
        /// position meet the frustum's top, bottom, right and left planes. Y is the top edge and W
        /// the bottom edge; X and Z are the horizontal limits along world X in DEPTH or world Z
        /// otherwise. Returns Vector4.Zero when any distance is missing.
        /// </summary>
        public Microsoft.Xna.Framework.Vector4 GetEntryCoords() 
        {
            Robot r = MM25DGame.Instance.Players[0].Robot; 
            Microsoft.Xna.Framework.Ray rayup = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Up); 
            Microsoft.Xna.Framework.Ray raydown = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Down); 
            Microsoft.Xna.Framework.Ray rayright = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Right); 
            Microsoft.Xna.Framework.Ray rayleft = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Left); 
            float? dtop = rayup.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);  
            float? dbot = raydown.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
            float? dright = rayright.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);  
            float? dleft = rayleft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left); 
            // Ray.Intersects(Plane) gives null when the plane lies behind the ray or parallel to
            // it, so a side plane that was missed is tried again with the ray reversed.
            if (!dright.HasValue) 
            {
                rayright = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Left); 
                dright = rayright.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            }
            if (!dleft.HasValue) 
            {
                rayleft = new Microsoft.Xna.Framework.Ray(r.Sprite.Body.Position, Microsoft.Xna.Framework.Vector3.Right); 
                dleft = rayleft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);  
            }
            if (!dbot.HasValue || !dright.HasValue || !dleft.HasValue || !dtop.HasValue) 
            {
                return Vector4.Zero; 
            }
            else
            {
                Microsoft.Xna.Framework.Vector4 res;  
                // Top and bottom are found along world Y, so they do not depend on orientation.
                res.Y = r.Sprite.Body.Position.Y + dtop.Value; 
                res.W = r.Sprite.Body.Position.Y - dbot.Value;  
                if (r.GetOrientation() == Orientation.DEPTH) { 

                res.X = r.Sprite.Body.Position.X - dright.Value; 
                res.Z = r.Sprite.Body.Position.X + dleft.Value; 
        }
                else
                {

                res.X = r.Sprite.Body.Position.Z - dright.Value;  
                res.Z = r.Sprite.Body.Position.Z + dleft.Value; 
        }

                return res;  
            }
}
        /// <summary>
        /// Takes one of two paths. Once destroyed is set, it only clears bubbles and removes the
        /// boss's player entry. Otherwise, on the first call, it pauses the stage timer, clears
        /// bubbles, shows Full_Destroy and hides the parts.
        /// </summary>
        public override void Kill() 
        {
            if (destroyed) 
            {
                // Bubbles are gathered first and removed in a second pass, so no removal runs
                // while foreach is walking Components.
                ArrayList toRemove = new ArrayList(); 
                    foreach (GameComponent gc in MM25DGame.Instance.Components) 
                    {
                        if (gc is BigBubble) 
                        {
                            toRemove.Add(gc);   
                        }
                    }
                for (int i = 0; i < toRemove.Count; i++) 
                { 
                    (toRemove[i] as BigBubble).Remove();   
                }
                p.Remove(); 
                return; 
            }  
            if (_state != DevilState.DESTROYING) 
            {
                // Both the screen instance and its timer are checked, since either can be missing.
                if (StageScreen.Instance != null && StageScreen.Instance.TimeC != null) 
                {
                    StageScreen.Instance.TimeC.Pause(true); 
                }
                ArrayList toRemove = new ArrayList();
                foreach (GameComponent gc in MM25DGame.Instance.Components) 
                {
                    if (gc is BigBubble) 
                    {
                        toRemove.Add(gc);
                    }
                }
                for (int i = 0; i < toRemove.Count; i++) 
                {
                    (toRemove[i] as BigBubble).Remove(); 
                }
                _sprite.setAnimationSequence("Full_Destroy", false); 
                // Places the main box for the destroy animation according to orientation and
                // facing.
                if (GetOrientation() == Orientation.DEPTH) 
                {
                    if (_sprite.MirrorHz) 
                    {
                        _sprite.Body.Position = new Vector3(0, 0, 0); 
                    }
                    else
                    {
                        _sprite.Body.Position = new Vector3(0, 0, 0);  
                    }
                }
                else
                {
                    if (_sprite.MirrorHz) 
                    {
                        _sprite.Body.Position = new Vector3(8035, -635, 0);
                    }
                    else
                    {
                        _sprite.Body.Position = new Vector3(8185, -635, 0);  
                    }
                }
                // The hidden parts show Moving, so Update gives them no Part offsets. The death
                // waves make six of them visible again as they fall.
                for (int i = 0; i < 19; i++)
                {
                    _bodies[i].setAnimationSequence("Moving", false); 
                    _bodies[i].toDraw = false;  
                }
            }
            // Every call that gets past the destroyed check sets DESTROYING and restarts the death
            // clock.
            _state = DevilState.DESTROYING; 
            _elapsedTime = 0;
        }
        /// <summary>
        /// Ignores hits until the overlay exists and while invulnerable, returning Life unchanged.
        /// When the base call returns more than 0, invulnerability starts for 200 ms. Any accepted
        /// hit during IDLE SHOOTING cuts straight to POSTSHOOTING.
        /// </summary>
        public override float TakeDamage(damageID did, float damage) 
        {
            if(p._overlayEnergyDisplay == null )  
            {
                return Life; 
            }

       

            if (_ElapsedInvul > 0) 
            {
                return Life; 
            }
            float res = base.TakeDamage(did, damage); 
            if (res > 0) 
            {
                _ElapsedInvul = INVULTIME;  
            }
            if (_state == DevilState.IDLE && _phase == DevilPhase.SHOOTING) 
            {
                _phase = DevilPhase.POSTSHOOTING;  
                _elapsedTime = 0; 
            }
            return res; 
        }
        /// <summary>
        /// The overload that takes a source object ignores it and applies the same rules.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object o) 
        {
            return TakeDamage(did, damage);  
        }
        /// <summary>
        /// Disposes all nineteen part sprites before the base removal. The death sequence calls
        /// this at 3000 ms.
        /// </summary>
        public override void Remove() 
        {
            for (int i = 0; i < _bodies.Length; i++) 
            {
                _bodies[i].Dispose(); 
            }
            base.Remove();
        }
    }
}
