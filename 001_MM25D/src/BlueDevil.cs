/*
 * Runs a boss built from 19 physics boxes, each drawn by its own part sprite, plus one full-body
 * sprite, as a per-frame state machine in Update. Init finds the arena's water block, steam blocks
 * and triggers by name, builds the steam jets and lays the parts out on a 5-by-5 grid. Update
 * drains the water and lifts the parts in. It then loops through two shots, a piece-by-piece move
 * to another side, a steam attack and a piece-by-piece reappearance. The states share _elapsedTime
 * and the _pieceMoving move fields, so each hand-off resets them, and Kill plus two Remove calls
 * end the fight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Materials;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework.Content;
using System.Resources;
using BEPUphysics.DataStructures;
using MM25D.StageObjects;
using MM25DContentLibBase;

namespace MM25D
{
    /// <summary>
    /// Acts as a Robot and is also the Robot of its own Player entry, so the shared player list and
    /// the boss energy overlay both reach it. The class name also selects the animation set used by
    /// every sprite it creates.
    /// </summary>
    public class BlueDevil : Robot
    {
        /// <summary>
        /// Set by the first Remove call. The second Remove call then tears everything down, and
        /// once this is set a Kill call only removes the boss's Player entry.
        /// </summary>
        bool destroyed = false;
        /// <summary>
        /// Distance in world units each part travels along the camera's right vector when the boss
        /// moves or appears. The sign applied at each call site picks the direction.
        /// </summary>
        float MOVEDIST = 205f;
        /// <summary>
        /// Side of the arena the boss occupies. It chooses the full sprite's idle spot, the
        /// direction of the next move and which steam set follows it. UP is the spot used after the
        /// entry climb.
        /// </summary>
        DevilPos _pos = DevilPos.UP;

        /// <summary>
        /// Timer units a part takes for a full sideways move. The Lerp amount is _elapsedTime /
        /// MOVESPEED, so at a timer of 1125 a part is halfway.
        /// </summary>
        float MOVESPEED = 2250;
        /// <summary>
        /// Timer units each part takes for its 100-unit rise while TELEPORTING.
        /// </summary>
        float MOVESPEEDUP = 1000;
        /// <summary>
        /// Pause, in timer units, between stopping the steam jets and starting to bring the parts
        /// back in.
        /// </summary>
        float WAITAFTERSTEAMS = 2000;
        /// <summary>
        /// Length of the overlap window at the end of a move. Once the current part's timer reaches
        /// 2250 - 1125 = 1125, the following part starts moving alongside it.
        /// </summary>
        float TIMERSECONDPIECE = 1125;
        /// <summary>
        /// Shared millisecond timer for whichever state or phase is active. Each transition either
        /// sets it to 0 or hands it the second part's timer. Update also adds the frame time at its
        /// very end.
        /// </summary>
        float _elapsedTime = 0f;
        /// <summary>
        /// Timer for the following part during the overlap window. It advances at twice the frame
        /// time and is copied into _elapsedTime when the current part finishes.
        /// </summary>
        float _elapsedTimer2 = 0f;

        /// <summary>
        /// Top-level state. Update tests it in a fixed order, and several branches return early,
        /// which skips every later step for that frame.
        /// </summary>
        private DevilState _state = DevilState.DRAININGWATER;
        /// <summary>
        /// True until the first full IDLE pass. While it is set, IDLE waits for the energy overlay
        /// to report full health before shooting.
        /// </summary>
        bool _justAppearing = true;

        /// <summary>
        /// Limits the SHOOTING phase to a single projectile. It is cleared each time PRESHOOTING
        /// hands over to SHOOTING.
        /// </summary>
        bool shot = false;

        /// <summary>
        /// Sub-phase inside IDLE (the shooting cycle), or inside STEAMS and the appearing states
        /// (which steam set is running, the wait after it, then appearing).
        /// </summary>
        private DevilPhase _phase = DevilPhase.PRESHOOTING;
        
        /// <summary>
        /// One-shot flags for the three explosion waves. The first wave fires on the first
        /// destroying frame, and the other two fire when the timer reaches 1000 and 2000.
        /// </summary>
        bool firstWaveExplosionsDeath = true;
        bool secondWaveExplosionsDeath = false;
        bool thirdWaveExplosionsDeath = false;

        /// <summary>
        /// Used only for the 50/50 choice of which side the boss reappears on after a steam attack.
        /// </summary>
        System.Random _rand;
        /// <summary>
        /// Sprites of the 19 parts, in the same order as _body. Element i shows part i + 1 and its
        /// Part_NN still frame.
        /// </summary>
        SpriteObject[] _bodies;
        /// <summary>
        /// Physics boxes of the 19 parts. Their Tag is null, which the contact-damage loop in
        /// Update uses to tell a part apart from a player body.
        /// </summary>
        BEPUphysics.Entities.Prefabs.Box[] _body;
        MeshObject[] _steamsA; // vertical steamblocks, set 1
        MeshObject[] _steamsB; // vertical steamblocks, set 2
        MeshObject[] _steamsC; // horizontal steamblocks, set 1
        MeshObject[] _steamsD; // horizontal steamblocks, set 2
        MM25D.StageObjects.Steam[] _steamA = new MM25D.StageObjects.Steam[8]; // vertical steams, set 1
        MM25D.StageObjects.Steam[] _steamB = new MM25D.StageObjects.Steam[8]; // vertical steams, set 2
        MM25D.StageObjects.Steam[] _steamC = new MM25D.StageObjects.Steam[6]; // horizontal steams, set 1
        MM25D.StageObjects.Steam[] _steamD = new MM25D.StageObjects.Steam[6]; // horizontal steams, set 2
        /// <summary>
        /// Arena water block found by exact name in Init and drained at the start of the fight.
        /// </summary>
        MeshObject _water;

        /// <summary>
        /// Arena triggers found by name in Init. Init and Update call into them directly, so all
        /// four names must exist in the scene. The steam branches toggle the first two when the
        /// boss changes side.
        /// </summary>
        TriggerObject _trigger1;
        TriggerObject _trigger2;
        TriggerObject _trigger3;
        TriggerObject _triggerStart;
        WahweeBossIntroControl _control;
        AIControl _aicontrol;
        SpawnableParametersBase pars;
        /// <summary>
        /// Index of the next steam block/jet pair to fire during STEAMS. It runs 0-7 for the
        /// vertical sets and 0-5 for the horizontal sets.
        /// </summary>
        int _steamIndex = 0;

        /// <summary>
        /// Edge length of each part box and grid spacing between part centres. A part in column X
        /// and row Y sits at (10X, -10Y) from the origin of its layout.
        /// </summary>
        int size = 6;
        int sep = 10;
        /// <summary>
        /// Remaining invulnerability in milliseconds after a hit. While it is positive, the full
        /// sprite blinks and TakeDamage ignores hits.
        /// </summary>
        float _ElapsedInvul;

        /// <summary>
        /// Player entry created in Init for the boss itself. It owns the boss energy overlay, and
        /// the part-contact loop skips it when hurting players.
        /// </summary>
        Player p;

        /// <summary>
        /// Speed passed to each BlueDevilProjectile.
        /// </summary>
        private float _PROJECTILESPEED = 150;
        /// <summary>
        /// Timer units between firing consecutive steam block/jet pairs.
        /// </summary>
        private float _TIMEBETWEENSTEAMS = 500;
        /// <summary>
        /// Longest time PRESHOOTING waits on the eye-opening animation before switching to
        /// SHOOTING.
        /// </summary>
        private float _TIMERBEFORESHOOTING = 1300;
        /// <summary>
        /// Time SHOOTING stays active after firing, before POSTSHOOTING.
        /// </summary>
        private float _TIMERSHOOTING = 500;
        /// <summary>
        /// Gap between the first and second shot of a cycle, spent in BETWEENPROJECTILES.
        /// </summary>
        private float _TIMEBETWEENPROJECTILES = 4000;
        /// <summary>
        /// Invulnerability length applied after each hit that lands.
        /// </summary>
        private float _INVULTIME = 175;

        /// <summary>
        /// Alternates the shooting cycle. True means the next POSTSHOOTING leads to
        /// BETWEENPROJECTILES and a second shot; false means it leads to leaving for the other
        /// side.
        /// </summary>
        bool _shootingFirst = true;

        /// <summary>
        /// Index (0-18) into _bodies of the part currently moving. The part at _pieceMoving + 1 is
        /// the one that overlaps it near the end of its move.
        /// </summary>
        int _pieceMoving = 0;
        /// <summary>
        /// Start and end of the current part's move, followed by the start and end of the next
        /// part's move, all fed to Vector3.Lerp. When a part finishes, the second pair becomes the
        /// first and a new second pair is computed.
        /// </summary>
        Vector3 _startPos;
        Vector3 _endPos;
        Vector3 _start2;
        Vector3 _end2;

        /// <summary>
        /// Dictionary of back and foward projectile index. The projectiles are drawn in bulk.
        /// </summary>
        Dictionary<int, Vector2> _indexesNormal; 
        /// <summary>
        /// Dictionary of back and foward projectile index when the boss is facing left. The projectiles are drawn in bulk.
        /// </summary>
        Dictionary<int, Vector2> _indexesMirror; 
        /// <summary>
        /// Dictionary of back and foward projectile index. The projectiles are drawn in bulk.
        /// </summary>
        Dictionary<int, Vector2> _indexes
        {
            get
            {
                // The mirrored layout replaces each column X with 4 - X and keeps the row. Part 1
                // is therefore at (4,3) normally and at (0,3) mirrored.
                if (Sprite.MirrorHz)
                    return _indexesMirror;
                else
                    return _indexesNormal;
            }
        }

        /// <summary>
        /// Sets a starting life of 28 and contact damage of 4 with the BLUEDEVIL id. It also fills
        /// both layout tables, keyed by part number 1-19, whose columns and rows each range from 0
        /// to 4.
        /// </summary>
        public BlueDevil()
        {
            _rand = new Random();
            _className = "BlueDevil";
            _life = 28;
            damageID = damageID.BLUEDEVIL;
            damageVal = 4;
            _state = DevilState.DRAININGWATER;
            bool mp = MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER;
            _indexesNormal = new Dictionary<int, Vector2>();
            // Part number maps to (column, row). For example, part 1 is column 4, row 3, and part
            // 19 is column 0, row 2.
            _indexesNormal[1] = new Vector2(4,3);
            _indexesNormal[2] = new Vector2(4,2);
            _indexesNormal[3] = new Vector2(4,4);
            _indexesNormal[4] = new Vector2(4,1);
            _indexesNormal[5] = new Vector2(3,2);
            _indexesNormal[6] = new Vector2(3,3);
            _indexesNormal[7] = new Vector2(3,1);
            _indexesNormal[8] = new Vector2(3,0);
            _indexesNormal[9] = new Vector2(2,4);
            _indexesNormal[10] = new Vector2(2,3);
            _indexesNormal[11] = new Vector2(2,2);
            _indexesNormal[12] = new Vector2(2,0);
            _indexesNormal[13] = new Vector2(2,1);
            _indexesNormal[14] = new Vector2(1,3);
            _indexesNormal[15] = new Vector2(1,1);
            _indexesNormal[16] = new Vector2(1,2);
            _indexesNormal[17] = new Vector2(1,0);
            _indexesNormal[18] = new Vector2(1,4);
            _indexesNormal[19] = new Vector2(0,2);

            _indexesMirror = new Dictionary<int, Vector2>();
            // Same rows as the normal table, with each column replaced by 4 minus it.
            _indexesMirror[1] = new Vector2(0,3);
            _indexesMirror[2] = new Vector2(0,2);
            _indexesMirror[3] = new Vector2(0,4);
            _indexesMirror[4] = new Vector2(0,1);
            _indexesMirror[5] = new Vector2(1,2);
            _indexesMirror[6] = new Vector2(1,3);
            _indexesMirror[7] = new Vector2(1,1);
            _indexesMirror[8] = new Vector2(1,0);
            _indexesMirror[9] = new Vector2(2,4);
            _indexesMirror[10] = new Vector2(2,3);
            _indexesMirror[11] = new Vector2(2,2);
            _indexesMirror[12] = new Vector2(2,0);
            _indexesMirror[13] = new Vector2(2,1);
            _indexesMirror[14] = new Vector2(3,3);
            _indexesMirror[15] = new Vector2(3,1);
            _indexesMirror[16] = new Vector2(3,2);
            _indexesMirror[17] = new Vector2(3,0);
            _indexesMirror[18] = new Vector2(3,4);
            _indexesMirror[19] = new Vector2(4,2);
        }
        /// <summary>
        /// Turns off the two vertical steam sets once the boss starts reappearing. Each jet is
        /// disabled and hidden, and each matching arena block's animations are stopped and rewound
        /// to frame 0, ready to play again in the next STEAMS pass.
        /// </summary>
        public void StopSteamsZ()
        {
            for (int i = 0; i < _steamA.Length; i++)
            {
                _steamA[i].Disable();
                _steamA[i].toDraw = false;
                foreach (MeshObjectAnimation m in _steamsA[i].Animations)
                {
                    m.Stop();
                    m.CurrentFrame = 0;
                }
            }
            for (int i = 0; i < _steamB.Length; i++)
            {
                _steamB[i].Disable();
                _steamB[i].toDraw = false;
                foreach (MeshObjectAnimation m in _steamsB[i].Animations)
                {
                    m.Stop();
                    m.CurrentFrame = 0;
                }
            }
        }

        /// <summary>
        /// Horizontal counterpart of StopSteamsZ, handling sets C and D the same way.
        /// </summary>
        public void StopSteamsX()
        {
            for (int i = 0; i < _steamC.Length; i++)
            {
                _steamC[i].Disable();
                _steamC[i].toDraw = false;
                foreach (MeshObjectAnimation m in _steamsC[i].Animations)
                {
                    m.Stop();
                    m.CurrentFrame = 0;
                }
            }
            for (int i = 0; i < _steamD.Length; i++)
            {
                _steamD[i].toDraw = false;
                foreach (MeshObjectAnimation m in _steamsD[i].Animations)
                {
                    m.Stop();
                    m.CurrentFrame = 0;
                }
                _steamD[i].Disable();
            }
        }
                
        /// <summary>
        /// Builds everything Update relies on: the boss's own Player entry, the arena objects
        /// looked up by name, the 28 steam jets, the full-body sprite and the 19 part boxes and
        /// sprites. Update indexes these fields without null checks, so this must run first.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            // A Player whose Robot is the boss puts the boss into the shared player list. That
            // list carries the boss energy overlay, and the part-contact loop skips this entry.
            p = new Player();
            p.Robot = this;
            MM25DGame.Instance.Players.Add(p);

            pars = parameters;
            _body = new BEPUphysics.Entities.Prefabs.Box[19];
            _bodies = new SpriteObject[19];
            // The block arrays hold 8, 8, 6 and 6 entries, so the slot digit read from each block
            // name must fall within those counts.
            _steamsA = new MeshObject[8];
            _steamsB = new MeshObject[8];
            _steamsC = new MeshObject[6];
            _steamsD = new MeshObject[6];
            // Scans every game component once and routes each mesh or trigger by its unique name.
            // Each continue stops further checks once a match is stored.
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                MeshObject mo = gc as MeshObject;
                if (mo != null)
                {
                    // The water block is matched by exact name, while the steam blocks are matched
                    // by substring.
                    if (mo.UniqueName.Equals("specialblock_devilwater_00001"))
                    {
                        _water = mo;
                        continue;
                    }
                    if (mo.UniqueName.Contains("steamblock_a"))
                    {
                        // The single character at index 30 of the name is parsed as a 1-based
                        // slot, so slot 1 lands in element 0. A name shorter than 31 characters,
                        // or a non-digit at that spot, makes Substring or int.Parse throw.
                        _steamsA[int.Parse(mo.UniqueName.Substring(30, 1)) - 1] = mo;
                        (mo).Animations[0].Stop();
                        // Takes the block's own physics body out of the space if it is there.
                        // Collision for the jets comes from the Steam objects built below.
                        ReadOnlyList<Entity> list = MM25DGame.Instance.PhysicsSystem.Entities;
                        if (list.Contains(mo.Body))
                            MM25DGame.Instance.PhysicsSystem.Remove(mo.Body);
                        continue;
                    }
                    if (mo.UniqueName.Contains("steamblock_b"))
                    {
                        _steamsB[int.Parse(mo.UniqueName.Substring(30, 1)) - 1] = mo;
                        (mo).Animations[0].Stop();
                        ReadOnlyList<Entity> list = MM25DGame.Instance.PhysicsSystem.Entities;
                        if (list.Contains(mo.Body))
                            MM25DGame.Instance.PhysicsSystem.Remove(mo.Body);
                        continue;
                    }
                    if (mo.UniqueName.Contains("steamblock_c"))
                    {
                        // Horizontal blocks stop every animation, not only the first, matching
                        // STEAMS, which later plays and pauses all of them.
                        _steamsC[int.Parse(mo.UniqueName.Substring(30, 1)) - 1] = mo;
                        foreach (MeshObjectAnimation m in (mo).Animations)
                        {
                            m.Stop();
                        }
                        ReadOnlyList<Entity> list = MM25DGame.Instance.PhysicsSystem.Entities;
                        if (list.Contains(mo.Body))
                            MM25DGame.Instance.PhysicsSystem.Remove(mo.Body);

                        continue;
                    }

                    if (mo.UniqueName.Contains("steamblock_d"))
                    {
                        _steamsD[int.Parse(mo.UniqueName.Substring(30, 1)) - 1] = mo;
                        foreach (MeshObjectAnimation m in (mo).Animations)
                        {
                            m.Stop();
                        }
                        ReadOnlyList<Entity> list = MM25DGame.Instance.PhysicsSystem.Entities;
                        if (list.Contains(mo.Body))
                            MM25DGame.Instance.PhysicsSystem.Remove(mo.Body);

                        continue;
                    }
                }
                // Triggers are matched by exact name. If a name appears twice, the component found
                // later overwrites the earlier one.
                TriggerObject to = gc as TriggerObject;
                if (to != null)
                {
                    if (to.UniqueName.Equals("Trigger98"))
                    {
                        _trigger1 = to;
                        continue;
                    }
                    if (to.UniqueName.Equals("Trigger99"))
                    {
                        _trigger2 = to;
                        continue;
                    }

                    if (to.UniqueName.Equals("Trigger24"))
                    {
                        _trigger3 = to;
                        continue;
                    }
                    if (to.UniqueName.Equals("Trigger101"))
                    {
                        _triggerStart = to;
                        continue;
                    }
                }
            }

            // The three triggers start inactive. STEAMS activates one of the first two when the
            // boss changes side, and IDLE turns both off again.
            _trigger1.DoDeactivate(this);
            _trigger2.DoDeactivate(this);
            _trigger3.DoDeactivate(this);

            // Jet counts match the block arrays because STEAMS uses the same _steamIndex for a
            // block and its jet.
            _steamA = new Steam[8];
            _steamB = new Steam[8];
            _steamC = new Steam[6];
            _steamD = new Steam[6];
            for (int i = 0; i < _steamA.Length; i++)
            {
                // Set A runs from x = 1050 to 1120 and set B from 1210 down to 1140, in steps of
                // 10. As _steamIndex rises, pair i of A and B closes in on the centre near x =
                // 1130.
                _steamA[i] = new Steam(new Vector3(1050 + i * 10, -890.5f, -4865f));
                // Every jet shares one contact handler that hurts the touching player. Jets start
                // disabled and hidden until STEAMS enables them one pair at a time.
                _steamA[i].Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact1);
                _steamA[i].Disable();
                _steamA[i].toDraw = false;
                // RotateZ stays false for the vertical sets A and B and is true for the horizontal
                // sets C and D.
                _steamA[i].RotateZ = false;
            }
            for (int i = 0; i < _steamB.Length; i++)
            {
                _steamB[i] = new Steam(new Vector3(1210 - i * 10, -890.5f, -4865f));
                _steamB[i].Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact1);
                _steamB[i].Disable();
                _steamB[i].toDraw = false;
                _steamB[i].RotateZ = false;
            }
            for (int i = 0; i < _steamC.Length; i++)
            {
                // Jets 0-2 sit at z = -4785, -4795 and -4805. Jets 3-5 skip two slots and sit at
                // -4835, -4845 and -4855, leaving a 30-unit gap between -4805 and -4835.
                if (i <= 2)
                {
                    _steamC[i] = new Steam(new Vector3(1130, -890.5f, -4785 - i * 10));
                }
                else
                {
                    _steamC[i] = new Steam(new Vector3(1130, -890.5f, -4785 - (i + 2) * 10));
                }
                _steamC[i].Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact1);
                _steamC[i].toDraw = false;
                _steamC[i].Disable();
                _steamC[i].RotateZ = true;
            }
            // horizontal steams, set 2
            for (int i = 0; i < _steamD.Length; i++)
            {
                // Set D mirrors set C from the other end. It uses z = -4945, -4935 and -4925, then
                // skips two slots to -4895, -4885 and -4875.
                if (i <= 2)
                {
                    _steamD[i] = new Steam(new Vector3(1130f, -890.5f, -4945 + i * 10));
                }
                else
                {
                    _steamD[i] = new Steam(new Vector3(1130f, -890.5f, -4945 + (i + 2) * 10));
                }
                _steamD[i].Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact1);
                _steamD[i].Disable();
                _steamD[i].toDraw = false;
                _steamD[i].RotateZ = true;
            }

            UniqueName = parameters.UniqueName;
            // The tag's Owner links the full-body box back to this boss for any code that reads
            // entity tags.
            EntityTag t = new EntityTag();
            t.Owner = this;
            // The full-body sprite rides on a 6-unit box. Update parks this box at the origin each
            // frame unless IDLE or DESTROYING places it in the arena.
            Box b = new Box(parameters.Position, 6, 6, 6);
            _sprite = new SpriteObject(b);
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            MM25DGame.Instance.PhysicsSystem.Add(b);
            b.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _sprite.Body.Tag = t;
            b.Tag = t;
            _sprite.AlwaysVisible = true;
            _sprite.AffectedByTimeMan = false;
            #region damagechart

            // Per-weapon entries in the inherited damage chart. STARCRASH, QUICKBOOMERANG and
            // SEARCHSNAKE are given 0.
            damageChart.Add(damageID.LASERTRIDENT, 1.5f);
            damageChart.Add(damageID.STARCRASH, 0f);
            damageChart.Add(damageID.SHADOWBLADE, 2f);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.25f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.25f);
            damageChart.Add(damageID.QUICKBOOMERANG, 0f);
            damageChart.Add(damageID.SEARCHSNAKE, 0f);

            #endregion
            // Lays the 19 parts out on the grid starting from the spawn position. For example,
            // part 1 at normal (4,3) gets an offset of (40, -30, 0), and its sprite's
            // CenterOffsetX is -22 + 11 * 4 = 22.
            for (int i = 0; i < 19; i++)
            {
                Vector2 v = _indexes[i + 1];
                _body[i] = new Box(parameters.Position + new Vector3(sep * v.X,-(v.Y * sep),0), size, size, size);
                _bodies[i] = new SpriteObject(_body[i]);
                _bodies[i].TextureResizeFactor = 0.3f;
                _bodies[i].CenterOffsetY = 0;
                // Shifts the sprite by 11 per column around the middle column. Update rebuilds
                // these offsets every frame.
                _bodies[i].CenterOffsetX = -22 + 11 * v.X;
                _bodies[i].AnimationSet = Globals.AnimationSets[_className];
                // Each part starts on its own still frame, Part_01 to Part_19. Update decides both
                // its layout offsets and whether a move may start by checking whether the sequence
                // name still contains Part.
                _bodies[i].setAnimationSequence("Part_" + (i + 1).ToString("00"), false, 0, 0f, -1, true);
                _body[i].CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                MM25DGame.Instance.PhysicsSystem.Add(_body[i]);
                // A null tag marks a part box. The contact loop in Update relies on this to work
                // out which side of a pair is the player.
                _body[i].Tag = null;
                // A zero inverse inertia tensor gives the box infinite rotational inertia in
                // BEPUphysics, so contacts never spin the part.
                _body[i].LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            // Adding the boss to the game's components lets the framework call its Update each
            // frame.
            MM25DGame.Instance.Components.Add(this);
            // Bosses spawned on an X-bounded axis start in the depth orientation.
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            _control = new WahweeBossIntroControl(null);
            _control.Boss = this;

            _aicontrol = new AIControl();
            _aicontrol.Boss = this;


        }


        /// <summary>
        /// creating contact event handler for steams.
        /// damages the players touched by the steam.
        /// </summary>
        void Events_CreatingContact1(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
        {
            // For a static collidable the cast gives null, and the loop below checks for that
            // before reading the entity.
            EntityCollidable entityCollidable = other as EntityCollidable;
            if (sender.CollisionRules.Personal == CollisionRule.NoBroadPhase)//Added specifically for steam which walks through terrain
                return;
            // Each player whose robot body carries the same tag as the touching entity takes 2
            // STEAM damage. The handler runs for each contact a pair creates, so one touch can
            // reach TakeDamage more than once.
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                if (entityCollidable != null && entityCollidable.Entity != null && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(entityCollidable.Entity.Tag))
                {
                    MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.STEAM, 2f);
                }
            }
        }


        /// <summary>
        /// Starts moving the part at _pieceMoving by the given offset. It switches the part to the
        /// Moving sequence and records its start and end, records the same for the following part
        /// when one exists (index below 18), and zeroes the timer. Callers must set _pieceMoving
        /// first.
        /// </summary>
        private void PreparePartForMoving(Vector3 movement)
        {
            _bodies[_pieceMoving].setAnimationSequence("Moving", false, 0, 0f, -1, true);
            _startPos = _bodies[_pieceMoving].Body.Position;
            _endPos = _bodies[_pieceMoving].Body.Position + movement;
            if (_pieceMoving < 18)
            {
                _start2 = _bodies[_pieceMoving + 1].Body.Position;
                _end2 = _bodies[_pieceMoving + 1].Body.Position + movement;
            }
            _elapsedTime = 0;
        }


        /// <summary>
        /// Runs once per frame in a fixed order. It refreshes the overlay, hurts players touching
        /// any part, drains the water, fixes sprite offsets, runs the destruction timeline and each
        /// move state. It then runs the shooting phases, the invulnerability blink, the death check
        /// and MakeDamage. An early return in any state skips all later steps.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);

            #region BOSS_UI
            // SetupIngameMenus creates the overlay at the end of TELEPORTING, and it is null
            // before that, so every health update checks it first.
            if (p._overlayEnergyDisplay != null)
            {

                p._overlayEnergyDisplay.SetEnergyHealth(Life);

            }
            #endregion

            base.Update(gameTime);
            if (_state != DevilState.DESTROYING)
            {


                // Contact damage from the parts. Each collision pair on each part body is examined
                // unless the boss is breaking apart.
                for (int i = 0; i < _bodies.Length; i++)
                {

                    foreach (CollidablePairHandler pair in _bodies[i].Body.CollisionInformation.Pairs)
                    {
                        // Pairs in which neither side is in the Player collision group are
                        // skipped.
                        if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) && !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                            continue;

                        Collidable cA, cB;
                        // cB takes the entry that is not the full-body collidable and cA takes the
                        // other. Pairs that reach this point involve a part and a player, so cB is
                        // EntryA and cA is EntryB.
                        if (!pair.BroadPhaseOverlap.EntryA.Equals(this.Sprite.Body.CollisionInformation))
                            cB = pair.BroadPhaseOverlap.EntryA as Collidable;
                        else
                            cB = pair.BroadPhaseOverlap.EntryB as Collidable;

                        if (!pair.BroadPhaseOverlap.EntryA.Equals(this.Sprite.Body.CollisionInformation))
                            cA = pair.BroadPhaseOverlap.EntryB as Collidable;
                        else
                            cA = pair.BroadPhaseOverlap.EntryA as Collidable;

                        EntityCollidable temp = cB as EntityCollidable;
                        EntityCollidable e = cA as EntityCollidable;

                        // A part box has a null tag, so when cA carries a tag the two are swapped.
                        // Either way, both sides are compared against every player below.
                        if (e.Entity.Tag != null)
                        {
                            temp = cA as EntityCollidable;
                            e = cB as EntityCollidable;
                        }

                        // Players whose Robot is this boss are skipped. Any other player whose
                        // body tag matches either side of the pair takes the boss's contact damage
                        // (BLUEDEVIL, 4).
                        for (int j = 0; j < MM25DGame.Instance.Players.Count; j++)
                        {
                            if (MM25DGame.Instance.Players[j].Robot != this && MM25DGame.Instance.Players[j].Robot.Sprite.Body.Tag.Equals(e.Entity.Tag))
                                MM25DGame.Instance.Players[j].Robot.TakeDamage(damageID, damageVal);

                            if (MM25DGame.Instance.Players[j].Robot != this && MM25DGame.Instance.Players[j].Robot.Sprite.Body.Tag.Equals(temp.Entity.Tag))
                                MM25DGame.Instance.Players[j].Robot.TakeDamage(damageID, damageVal);
                        }
                    }
                }
            }
            #region BOSS_GLUE_AI
            // Opening state. The water block sinks at 5 units per second until its Y drops below
            // -987.5; then the first part starts rising 100 units and the boss music starts.
            if (_state == DevilState.DRAININGWATER)
            {
                _water.Body.LinearVelocity = Vector3.Down * 5;
                if (_water.Body.Position.Y < -987.5f)
                {
                    _state = DevilState.TELEPORTING;
                    _pieceMoving = 0;
                    // _pieceMoving is reset before PreparePartForMoving because that method reads
                    // it.
                    PreparePartForMoving(Vector3.Up * 100);

                    AudioPlayer.Stop();
                    if (Configuration.Data.Audio.Remix)
                    {
                        AudioPlayer.Play("Wily1/wilyboss", true);
                    }
                    else
                    {
                        AudioPlayer.Play("Wily1/wilyboss", true);
                    }
                }
                
            }
            // This check runs every frame in any state, so once the water passes Y = -3000 it is
            // stopped and hidden.
            if (_water.Body.Position.Y < -3000)
            {
                _water.Body.LinearVelocity = Vector3.Zero;
                _water.ShouldBeVisible = false;
            }

            #endregion

            // Sprite offsets are rebuilt from zero every frame. Only parts still on a Part_NN
            // frame get the layout offsets below; other parts stay at 0 unless a later branch sets
            // them this frame.
            for (int i = 0; i < 19; i++)
            {
                _bodies[i].CenterOffsetX = 0;
                _bodies[i].CenterOffsetZ = 0;
                _bodies[i].CenterOffsetY = 0;
            }

            #region HORIZONTAL_VISUALS_CORRECTOR
            // In the horizontal view, X is set by grid column: -22, -11, 0, 11 and 22 for columns
            // 0 to 4 of the normal layout. Y is -10 * row plus a per-row constant, giving 26 for
            // row 0, -8 for row 1, -43 for row 2 and -77 for row 3. Part 1 uses -45 instead of
            // -47.
            if (GetOrientation() == Orientation.HORIZONTAL) 
            {
                if (_bodies[18].GetAnimSequence().Contains("Part"))
                {
                    _bodies[18].CenterOffsetY = -_indexes[19].Y*10 + -23;
                    _bodies[18].CenterOffsetX = -22;
                }
                if (_bodies[15].GetAnimSequence().Contains("Part"))
                {
                    _bodies[15].CenterOffsetY = -_indexes[16].Y*10 + -23;
                    _bodies[15].CenterOffsetX = -11;
                }
                if (_bodies[14].GetAnimSequence().Contains("Part"))
                {
                    _bodies[14].CenterOffsetY = -_indexes[15].Y*10 + 2;
                    _bodies[14].CenterOffsetX = -11;
                }
                if (_bodies[16].GetAnimSequence().Contains("Part"))
                {
                    _bodies[16].CenterOffsetY = -_indexes[17].Y*10 + 26;
                    _bodies[16].CenterOffsetX = -11;
                }
                if (_bodies[13].GetAnimSequence().Contains("Part"))
                {
                    _bodies[13].CenterOffsetY = -_indexes[14].Y*10 + -47;
                    _bodies[13].CenterOffsetX = -11;
                }
                if (_bodies[17].GetAnimSequence().Contains("Part"))
                {
                    _bodies[17].CenterOffsetY = -_indexes[18].Y*10 + -71;
                    _bodies[17].CenterOffsetX = -11;
                }
            
                // Parts 12, 13, 11, 10 and 9 form column 2 in the normal layout and get an X
                // offset of 0.
                if (_bodies[11].GetAnimSequence().Contains("Part"))
                {
                    _bodies[11].CenterOffsetY = -_indexes[12].Y * 10 + 26;
                    _bodies[11].CenterOffsetX = 0;
                }
                if (_bodies[12].GetAnimSequence().Contains("Part"))
                {
                    _bodies[12].CenterOffsetY = -_indexes[13].Y * 10 + 2;
                    _bodies[12].CenterOffsetX = 0;
                }
                if (_bodies[10].GetAnimSequence().Contains("Part"))
                {
                    _bodies[10].CenterOffsetY = -_indexes[11].Y * 10 + -23;
                    _bodies[10].CenterOffsetX = 0;
                }
                if (_bodies[9].GetAnimSequence().Contains("Part"))
                {
                    _bodies[9].CenterOffsetY = -_indexes[10].Y*10 + -47;
                    _bodies[9].CenterOffsetX = 0;
                }
                if (_bodies[8].GetAnimSequence().Contains("Part"))
                {
                    _bodies[8].CenterOffsetY = -_indexes[9].Y*10 + -71;
                    _bodies[8].CenterOffsetX = 0;
                }

                // Parts 8, 7, 6 and 5 form column 3 and get an X offset of 11.
                if (_bodies[7].GetAnimSequence().Contains("Part"))
                {
                    _bodies[7].CenterOffsetY= -_indexes[8].Y * 10 + 26;
                    _bodies[7].CenterOffsetX = 11;
                }
                if (_bodies[6].GetAnimSequence().Contains("Part"))
                {
                    _bodies[6].CenterOffsetY = -_indexes[7].Y * 10 + 2;
                    _bodies[6].CenterOffsetX = 11;
                }
                if (_bodies[5].GetAnimSequence().Contains("Part"))
                {
                    _bodies[5].CenterOffsetY = -_indexes[6].Y*10 + -47;
                    _bodies[5].CenterOffsetX = 11;
                }
                if (_bodies[4].GetAnimSequence().Contains("Part"))
                {
                    _bodies[4].CenterOffsetY = -_indexes[5].Y*10 + -23;
                    _bodies[4].CenterOffsetX = 11;
                }
                // Parts 4, 2, 1 and 3 form column 4 and get an X offset of 22.
                if (_bodies[3].GetAnimSequence().Contains("Part"))
                {
                    _bodies[3].CenterOffsetY = -_indexes[4].Y*10 + 2;
                    _bodies[3].CenterOffsetX = 22;
                }
                if (_bodies[1].GetAnimSequence().Contains("Part"))
                {
                    _bodies[1].CenterOffsetY = -_indexes[2].Y*10 + -23;
                    _bodies[1].CenterOffsetX = 22 ;
                }
                if (_bodies[0].GetAnimSequence().Contains("Part"))
                {
                    _bodies[0].CenterOffsetY = -_indexes[1].Y*10 + -45;
                    _bodies[0].CenterOffsetX = 22;
                }
                if (_bodies[2].GetAnimSequence().Contains("Part"))
                {
                    _bodies[2].CenterOffsetY = -_indexes[3].Y*10 +  -71;
                    _bodies[2].CenterOffsetX = 22;
                }
            }
            #endregion
            #region VERTICAL_VISUALS_CORRECTOR
            // In the depth view, the Y offsets are the same, but the column offset moves to Z with
            // its sign reversed. Column 0 gets 22 and column 4 gets -22.
            if (GetOrientation() == Orientation.DEPTH)
            {
                if (_bodies[18].GetAnimSequence().Contains("Part"))
                {
                    _bodies[18].CenterOffsetY = -_indexes[19].Y * 10 + -23;
                    _bodies[18].CenterOffsetZ = 22;
                }
                if (_bodies[15].GetAnimSequence().Contains("Part"))
                {
                    _bodies[15].CenterOffsetY = -_indexes[16].Y * 10 + -23;
                    _bodies[15].CenterOffsetZ = 11;
                }
                if (_bodies[14].GetAnimSequence().Contains("Part"))
                {
                    _bodies[14].CenterOffsetY = -_indexes[15].Y * 10 + 2;
                    _bodies[14].CenterOffsetZ = 11;
                }
                if (_bodies[16].GetAnimSequence().Contains("Part"))
                {
                    _bodies[16].CenterOffsetY = -_indexes[17].Y * 10 + 26;
                    _bodies[16].CenterOffsetZ = 11;
                }
                if (_bodies[13].GetAnimSequence().Contains("Part"))
                {
                    _bodies[13].CenterOffsetY = -_indexes[14].Y * 10 + -47;
                    _bodies[13].CenterOffsetZ = 11;
                }
                if (_bodies[17].GetAnimSequence().Contains("Part"))
                {
                    _bodies[17].CenterOffsetY = -_indexes[18].Y * 10 + -71;
                    _bodies[17].CenterOffsetZ = 11;
                }


                if (_bodies[11].GetAnimSequence().Contains("Part"))
                {
                    _bodies[11].CenterOffsetY = -_indexes[12].Y * 10 + 26;
                    _bodies[11].CenterOffsetZ = 0;
                }
                if (_bodies[12].GetAnimSequence().Contains("Part"))
                {
                    _bodies[12].CenterOffsetY = -_indexes[13].Y * 10 + 2;
                    _bodies[12].CenterOffsetZ = 0;
                }
                if (_bodies[10].GetAnimSequence().Contains("Part"))
                {
                    _bodies[10].CenterOffsetY = -_indexes[11].Y * 10 + -23;
                    _bodies[10].CenterOffsetZ = 0;
                }
                if (_bodies[9].GetAnimSequence().Contains("Part"))
                {
                    _bodies[9].CenterOffsetY = -_indexes[10].Y * 10 + -47;
                    _bodies[9].CenterOffsetZ = 0;
                }
                if (_bodies[8].GetAnimSequence().Contains("Part"))
                {
                    _bodies[8].CenterOffsetY = -_indexes[9].Y * 10 + -71;
                    _bodies[8].CenterOffsetZ = 0;
                }

                if (_bodies[7].GetAnimSequence().Contains("Part"))
                {
                    _bodies[7].CenterOffsetY = -_indexes[8].Y * 10 + 26;
                    _bodies[7].CenterOffsetZ = -11;
                }
                if (_bodies[6].GetAnimSequence().Contains("Part"))
                {
                    _bodies[6].CenterOffsetY = -_indexes[7].Y * 10 + 2;
                    _bodies[6].CenterOffsetZ = -11;
                }
                if (_bodies[5].GetAnimSequence().Contains("Part"))
                {
                    _bodies[5].CenterOffsetY = -_indexes[6].Y * 10 + -47;
                    _bodies[5].CenterOffsetZ = -11;
                }
                if (_bodies[4].GetAnimSequence().Contains("Part"))
                {
                    _bodies[4].CenterOffsetY = -_indexes[5].Y * 10 + -23;
                    _bodies[4].CenterOffsetZ = -11;
                }
                if (_bodies[3].GetAnimSequence().Contains("Part"))
                {
                    _bodies[3].CenterOffsetY = -_indexes[4].Y * 10 + 2;
                    _bodies[3].CenterOffsetZ = -22;
                }
                if (_bodies[1].GetAnimSequence().Contains("Part"))
                {
                    _bodies[1].CenterOffsetY = -_indexes[2].Y * 10 + -23;
                    _bodies[1].CenterOffsetZ = -22;
                }
                if (_bodies[0].GetAnimSequence().Contains("Part"))
                {
                    _bodies[0].CenterOffsetY = -_indexes[1].Y * 10 + -45;
                    _bodies[0].CenterOffsetZ = -22;
                }
                if (_bodies[2].GetAnimSequence().Contains("Part"))
                {
                    _bodies[2].CenterOffsetY = -_indexes[3].Y * 10 + -71;
                    _bodies[2].CenterOffsetZ = -22;
                }
            }
            #endregion

  
            
            
            #region BOSS_DESTRUCTION_ANIM
            // Break-up timeline driven by the timer, which Kill sets to 0. The first wave fires on
            // entry and the second and third at 1000 and 2000. The full sprite fades in steps from
            // 1000, and Remove is called from 3000 on.
            if (_state == DevilState.DESTROYING)
            {
                // 1st wave of explosions
                if (firstWaveExplosionsDeath)
                {
                    // The first wave releases parts 7 and 14 by giving them a downward velocity
                    // and drawing them again.
                    AudioPlayer.PlaySfx("explosion_a");
                    // Random.Next(70, 70) returns 70, because equal bounds return the lower bound.
                    // Each released part therefore falls at 140 units per second.
                    _bodies[6].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[6].toDraw = true;
                    _bodies[13].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[13].toDraw = true;

                    // Each wave places three ExplosionB effects around the full sprite. The
                    // offsets are chosen by view and by which way the full sprite is mirrored.
                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,0, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-30, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,0, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-30, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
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
                // 2nd wave of explosions
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                // The second wave releases parts 15 and 1 once the timer reaches 1000. Its flag
                // limits it to a single frame.
                if (_elapsedTime >= 1000 && !secondWaveExplosionsDeath)
                {
                    AudioPlayer.PlaySfx("explosion_a");
                    _bodies[14].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[14].toDraw = true;
                    _bodies[0].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[0].toDraw = true;

                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,10, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-15, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,10, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-15, -20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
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
                // 3rd wave of explosions
                if (_elapsedTime >= 2000 && !thirdWaveExplosionsDeath)
                {
                    // The third wave, at 2000, releases parts 13 and 6.
                    _bodies[12].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[12].toDraw = true;
                    _bodies[5].Body.LinearVelocity = Vector3.Down * (70 + (new Random()).Next(70, 70));
                    _bodies[5].toDraw = true;
                    AudioPlayer.PlaySfx("explosion_a");

                    if (GetOrientation() == Orientation.DEPTH)
                    {
                        if (_sprite.MirrorHz)
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-20, 20), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, 10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-10, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                        else
                        {
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-20, -15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,5, -10), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                            new ExplosionEffect(Sprite.Body.Position + new Vector3(1,-10, 15), ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
                        }
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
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
                // 3 seconds until destruction
                if (_elapsedTime >= 3000)
                {
                    // Remove is called on every frame from 3000 on. The first call only sets
                    // destroyed, and the next call removes the parts and the boss.
                    Remove();
                }
                // Boss turns more transparent
                if (_elapsedTime > 2500)
                {
                    // TransValue steps through 0.75, 0.5, 0.25 and 0 once the timer passes 1000,
                    // 1500, 2000 and 2500.
                    _sprite.TransValue = 0;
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
            #endregion

            // Reappearance from the right after a steam attack. The parts are mirrored and slide
            // along the camera's right vector by -MOVEDIST. The branch first waits for player 0's
            // view to leave the steam set's view, then stops those jets, waits WAITAFTERSTEAMS,
            // and moves the 19 parts one after another with overlaps.
            if (_state == DevilState.APPEARINGRIGHT)
            {
                
               
                if (_phase == DevilPhase.STEAMSZ)
                {
                    // STEAMSZ waits while player 0 is in the horizontal view. The return skips the
                    // rest of Update for that frame, including MakeDamage and the death check.
                    if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.HORIZONTAL) 
                    {
                        return;
                    }
                    _phase = DevilPhase.AFTERSTEAMS;
                    StopSteamsZ();
                }
                if (_phase == DevilPhase.STEAMSX)
                {
                    if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.DEPTH) 
                    {
                        return;
                    }
                    _phase = DevilPhase.AFTERSTEAMS;
                    StopSteamsX();
                }

                // AFTERSTEAMS adds the frame time and returns every frame until the timer reaches
                // WAITAFTERSTEAMS (2000). It then switches to APPEARING and resets the timer.
                if (_phase == DevilPhase.AFTERSTEAMS)
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_phase == DevilPhase.AFTERSTEAMS && _elapsedTime >= WAITAFTERSTEAMS)
                {
                    _phase = DevilPhase.APPEARING;
                    _elapsedTime = 0f;
                }
                else if (_phase == DevilPhase.AFTERSTEAMS)
                {
                    return;
                }
                // The current part is shown. If it is still on its still frame, it starts
                // Disassemble, which the sprite follows with Moving.
                _bodies[_pieceMoving].toDraw = true;
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                // The timer runs only while the current part is in Moving. While the part is still
                // disassembling, the timer is held at 0 if the next part is on its still frame;
                // otherwise the next part is sent to Disassemble.
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }else if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part")){
                    _elapsedTime = 0;
                }else{
                    _bodies[_pieceMoving+1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving + 1].CenterOffsetX = 0;
                    _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                }
                // Overlap window from 1125 up to 2250. The current part keeps lerping by
                // _elapsedTime / 2250. The next part is shown, placed at _start2 and started if it
                // is still on its still frame, then lerped by _elapsedTimer2 / 2250. That timer
                // gains twice the frame time once the part is Moving, so 1125 units of window
                // cover its whole move.
                if (_elapsedTime >= MOVESPEED-TIMERSECONDPIECE && _elapsedTime < MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);
                    
                    if (_pieceMoving < 18)
                    {
                        _bodies[_pieceMoving + 1].toDraw = true;
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                        {
                            _bodies[_pieceMoving + 1].Body.Position = _start2;
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                        }
                        _bodies[_pieceMoving+1].Body.Position = Vector3.Lerp(_start2, _end2, _elapsedTimer2 / MOVESPEED);
                        if (_bodies[_pieceMoving+1].GetAnimSequence().Contains("Moving"))
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2;
                    }

                }
                else if (_elapsedTime <= MOVESPEED)
                {
                    // Before the window opens, only the current part moves.
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);

                }
                else
                {
                    // Move finished. The part snaps to its end and plays Assemble followed by its
                    // Part_NN frame, and the next part takes over with the second timer's progress
                    // as its own.
                    _bodies[_pieceMoving].Body.Position = _endPos;
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].setNextAnimationSequence("Part_" + (_pieceMoving + 1).ToString("00"));
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].MirrorHz = true;
                    _pieceMoving++;
                    // The second part's progress carries over only while a part remains. After the
                    // last part, the counters are reset below.
                    if (_pieceMoving < 19)
                    {
                        _elapsedTime = _elapsedTimer2;
                        _elapsedTimer2 = 0;
                        _startPos = _start2;
                        _endPos = _end2;
                    }
                    // After part 19 (index 18), the boss goes IDLE at PRESHOOTING with a fresh
                    // timer.
                    if(_pieceMoving > 18)
                    {
                        _pieceMoving = 0;
                        _state = DevilState.IDLE;
                        _phase = DevilPhase.PRESHOOTING;
                        _elapsedTime = 0;
                    }
                    else
                    {
                        // Prepares the new following part (_pieceMoving + 1). Its start is its
                        // current position and its end is MOVEDIST against the camera's right
                        // vector, and it is made visible. When _pieceMoving is 18, no further part
                        // is prepared.
                        Sprite.MirrorHz = false;
                        if (_pieceMoving < 18)
                        {
                            _start2 = _bodies[_pieceMoving + 1].Body.Position;
                            if (_pieceMoving < 18)
                            {
                                _start2 = _bodies[_pieceMoving + 1].Body.Position;
                                _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * -MOVEDIST;
                                _bodies[_pieceMoving + 1].toDraw = true;
                            }
                        }
                    }
                }
            }
            #region APPEARING_LEFT
            // Left-side counterpart of APPEARINGRIGHT, with the same wait and overlap logic. The
            // parts are unmirrored and move +MOVEDIST along the camera's right vector, and on
            // completion _steamIndex is also reset.
            if (_state == DevilState.APPEARINGLEFT)
            {
                if (_phase == DevilPhase.STEAMSZ)
                {
                    if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.HORIZONTAL) 
                    {
                        return;
                    }
                    _phase = DevilPhase.AFTERSTEAMS;
                    StopSteamsZ();
                }
                if (_phase == DevilPhase.STEAMSX)
                {
                    if (MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.DEPTH) 
                    {
                        return;
                    }
                    _phase = DevilPhase.AFTERSTEAMS;
                    StopSteamsX();
                }

                if (_phase == DevilPhase.AFTERSTEAMS)
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_phase == DevilPhase.AFTERSTEAMS && _elapsedTime >= WAITAFTERSTEAMS)
                {
                    _phase = DevilPhase.APPEARING;
                    _elapsedTime = 0f;
                }
                else if (_phase == DevilPhase.AFTERSTEAMS)
                {
                    return;
                }
                _bodies[_pieceMoving].MirrorHz = false;
                _bodies[_pieceMoving].MirrorHz = false;
                _bodies[_pieceMoving].toDraw = true;
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                else if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                {
                    _elapsedTime = 0;
                }
                else
                {
                    _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                    _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                }
                if (_elapsedTime >= MOVESPEED - TIMERSECONDPIECE && _elapsedTime < MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);

                    if (_pieceMoving < 18)
                    {
                        _bodies[_pieceMoving + 1].toDraw = true;
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                        {
                            _bodies[_pieceMoving + 1].Body.Position = _start2;
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                        }
                        _bodies[_pieceMoving + 1].Body.Position = Vector3.Lerp(_start2, _end2, _elapsedTimer2 / MOVESPEED);
                        if (_bodies[_pieceMoving+1].GetAnimSequence().Contains("Moving"))
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2;
                    }

                }
                else if (_elapsedTime <= MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);

                }
                else
                {
                    _bodies[_pieceMoving].Body.Position = _endPos;
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false, 0, 0f, -1, true);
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
                        _steamIndex = 0;
                        _elapsedTime = 0;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                        if (_pieceMoving < 18)
                        {
                            _start2 = _bodies[_pieceMoving + 1].Body.Position;
                            if (_pieceMoving < 18)
                            {
                                if (_pos == DevilPos.LEFTZ)
                                {
                                    _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (MOVEDIST);
                                }
                                else
                                {
                                    _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (MOVEDIST);
                                }
                                _bodies[_pieceMoving + 1].toDraw = true;
                            }
                        }
                    }
                }
            }
            #endregion
            #region TELEPORTING
            // Entry climb after the water drains. Each part in turn rises 100 units over
            // MOVESPEEDUP of timer, then assembles, and the next part is prepared; unlike the
            // sideways moves, there is no overlap.
            if (_state == DevilState.TELEPORTING)
            {
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsedTime <= MOVESPEEDUP)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEEDUP);

                }
                else
                {
                    _bodies[_pieceMoving].Body.Position = _endPos;
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].setNextAnimationSequence("Part_" + (_pieceMoving + 1).ToString("00"));
                    _pieceMoving++;
                    // After the last part, the boss becomes IDLE. If the boss's Player has no
                    // overlay yet, the energy bar is built here.
                    if (_pieceMoving > 18)
                    {
                        _pieceMoving = 0;
                        _state = DevilState.IDLE;
                        _phase = DevilPhase.PRESHOOTING;
                        _elapsedTime = 0;


                        #region BOSSENERGYBAR
                        if (p._overlayEnergyDisplay == null)
                        {

                            // The bar element texture is recoloured before the overlay is made:
                            // red (255,0,0) becomes (0,115,247) and white becomes cyan.
                            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

                            Dictionary<Color, Color> colors = new Dictionary<Color, Color>();
                            colors.Add(new Color(255, 0, 0), new Color(0, 115, 247));
                            colors.Add(new Color(255, 255, 255), new Color(0, 255, 255));
                            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, colors);

                            // SetupIngameMenus must create _overlayEnergyDisplay, because the next
                            // lines use it directly.
                            p.SetupIngameMenus();


                            p._overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                            p._overlayEnergyDisplay.ChangeBossEnergyBarFrame(_className);

                            // 28 matches the starting life set in the constructor, so the bar
                            // starts full.
                            p._overlayEnergyDisplay.SetEnergyHealth(28);
                        }
                        #endregion
                    }
                    else
                    {
                        // _pieceMoving has already been advanced, so this prepares the next part's
                        // rise.
                        PreparePartForMoving(Vector3.Up * 100);
                    }
                }
            }
            #endregion

            #region BOSS_STEAM
            // Steam attack. Block/jet pairs fire one index at a time every _TIMEBETWEENSTEAMS.
            // After the last pair, a side is picked at random and the hidden parts are placed in
            // that side's entry layout for the appearing state.
            if (_state == DevilState.STEAMS)
            {
                // STEAMSZ uses the vertical sets A and B (8 pairs); the other phase uses the
                // horizontal sets C and D (6 pairs).
                if (_phase == DevilPhase.STEAMSZ)
                {
                    // The current index's block animations play every frame until the delay
                    // passes. Then the jets are enabled and shown, and the blocks are frozen on
                    // frame 1.
                    _steamsA[_steamIndex].Animations[0].Play();
                    _steamsB[_steamIndex].Animations[0].Play();
                    if (_elapsedTime >= _TIMEBETWEENSTEAMS)
                    {
                        _steamA[_steamIndex].Enable();
                        _steamA[_steamIndex].toDraw = true;
                        _steamsA[_steamIndex].Animations[0].CurrentFrame = 1;
                        _steamsA[_steamIndex].Animations[0].Pause();
                        _steamB[_steamIndex].Enable();
                        _steamB[_steamIndex].toDraw = true;

                        _steamsB[_steamIndex].Animations[0].CurrentFrame = 1;
                        _steamsB[_steamIndex].Animations[0].Pause();
                        // The index advances only when a pair fires, and the timer is reset at the
                        // same time, so pairs fire every 500 timer units.
                        _steamIndex++;
                        _elapsedTime = 0;
                        // Once all 8 vertical pairs are out, the boss picks a side. The jets stay
                        // on until the appearing state sees player 0 leave the horizontal view.
                        if (_steamIndex >= 8)
                        {
                            // _rand.Next(0, 2) returns 0 or 1, so each side is picked half the
                            // time. The boss switches to the depth axis and reappears on the right
                            // (RIGHTX) or the left (LEFTX).
                            if (_rand.Next(0, 2)<1)
                            {
                                _trigger1.DoActivate(this);
                                _trigger2.DoDeactivate(this);
                                _triggerStart.DoDeactivate(this);
                                _state = DevilState.APPEARINGRIGHT;
                                _pos = DevilPos.RIGHTX;
                                SetAxis(Orientation.DEPTH);
                                Sprite.MirrorHz = true;
                                // The parts are placed hidden in the depth-axis entry layout.
                                // Because the full sprite was mirrored just above, _indexes is the
                                // mirrored table, so part 1 at (0,3) goes to (1130, -880, -4985)
                                // on the right and to (1130, -880, -4745) on the left.
                                for (int i = 0; i < 19; i++)
                                {
                                    Vector2 v = _indexes[i + 1];
                                    _bodies[i].RotateZ = true;
                                    _body[i].Position = new Vector3(1130, -850f, -4985f) + new Vector3(0, -(v.Y * sep), -(sep * v.X));
                                    _bodies[i].MirrorHz = true;
                                    _bodies[i].toDraw = false;
                                }
                                // _pieceMoving is still 0 from the end of the previous move, so
                                // this prepares part 1.
                                PreparePartForMoving(MM25DGame.Instance.Camera.Right(this) * -MOVEDIST);
                            }
                            else
                            {
                                _trigger1.DoActivate(this);
                                _trigger2.DoDeactivate(this);
                                _triggerStart.DoDeactivate(this);
                                _state = DevilState.APPEARINGLEFT;
                                _pos = DevilPos.LEFTX;
                                SetAxis(Orientation.DEPTH);

                                Sprite.MirrorHz = true;
                                for (int i = 0; i < 19; i++)
                                {
                                    Vector2 v = _indexes[i + 1];
                                    _bodies[i].RotateZ = true;
                                    _body[i].Position = new Vector3(1130, -850f, -4745f) + new Vector3(0, -(v.Y * sep), (sep * v.X));
                                    _bodies[i].MirrorHz = false;
                                    _bodies[i].toDraw = false;
                                }
                                PreparePartForMoving(MM25DGame.Instance.Camera.Right(this) * (MOVEDIST));
                            }

                        }

                    }
                }
                else
                {
                    // The horizontal sets play, and later freeze, every animation of each block,
                    // not just the first.
                    foreach (MeshObjectAnimation m in _steamsC[_steamIndex].Animations)
                    {
                        m.Play();
                    }

                    foreach (MeshObjectAnimation m in _steamsD[_steamIndex].Animations)
                    {
                        m.Play();
                    }


                    if (_elapsedTime >= _TIMEBETWEENSTEAMS)
                    {
                        _steamC[_steamIndex].Enable();
                        _steamC[_steamIndex].toDraw = true;
                        foreach (MeshObjectAnimation m in _steamsC[_steamIndex].Animations)
                        {
                            m.CurrentFrame = 1;
                            m.Pause();
                        }
                        _steamD[_steamIndex].Enable();
                        _steamD[_steamIndex].toDraw = true;
                        foreach (MeshObjectAnimation m in _steamsD[_steamIndex].Animations)
                        {
                            m.CurrentFrame = 1;
                            m.Pause();
                        }
                        _steamIndex++;
                        _elapsedTime = 0;
                        // After all 6 horizontal pairs, the same random choice is made for the
                        // horizontal view.
                        if (_steamIndex >= 6)
                        {
                            // RIGHTZ builds its layout from x = 1250, moving 10 further positive
                            // per column. LEFTZ builds from x = 1010, moving 10 further negative
                            // per column.
                            if (_rand.Next(0, 2)<1)
                            {
                                _trigger2.DoActivate(this);
                                _trigger1.DoDeactivate(this);
                                _state = DevilState.APPEARINGRIGHT;
                                _pos = DevilPos.RIGHTZ;
                                SetAxis(Orientation.HORIZONTAL);
                                Sprite.MirrorHz = true;

                                for (int i = 0; i < 19; i++)
                                {
                                    Vector2 v = _indexes[i + 1];
                                    _bodies[i].RotateZ = false;
                                    _body[i].Position = new Vector3(1250f, -850f, -4865f) + new Vector3(sep * v.X, -(v.Y * sep), 0);
                                    _bodies[i].toDraw = false;
                                }
                                PreparePartForMoving(MM25DGame.Instance.Camera.Right(this) * -MOVEDIST);
                            }
                            else
                            {
                                _trigger2.DoActivate(this);
                                _trigger1.DoDeactivate(this);
                                _state = DevilState.APPEARINGLEFT;
                                _pos = DevilPos.LEFTZ;
                                SetAxis(Orientation.HORIZONTAL);

                                Sprite.MirrorHz = true;

                                for (int i = 0; i < 19; i++)
                                {
                                    Vector2 v = _indexes[i + 1];
                                    _bodies[i].RotateZ = false;
                                    _body[i].Position = new Vector3(1010, -850f, -4865f) + new Vector3(-(sep * v.X), -(v.Y * sep), 0);
                                    _bodies[i].toDraw = false;
                                }
                                PreparePartForMoving(MM25DGame.Instance.Camera.Right(this) * (MOVEDIST));
                            }
                        }

                    }
                }

            }
            #endregion


            // Leaving to the left from LEFTX, LEFTZ or UP. This is the same overlap move as the
            // appearing states, but each part's end adds a column-dependent shift. When all 19
            // parts have moved, the steam attack starts and all parts are hidden.
            if (_state == DevilState.MOVELEFT)
            {
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                else if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                {
                    _elapsedTime = 0;
                }
                else
                {
                    _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                    _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                }
                // Overlap window as in APPEARINGRIGHT, except that this branch does not set the
                // next part's toDraw.
                if (_elapsedTime >= MOVESPEED - TIMERSECONDPIECE && _elapsedTime < MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);
                    if (_pieceMoving < 18)
                    {
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                        {
                            _bodies[_pieceMoving + 1].Body.Position = _start2;
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                        }
                        _bodies[_pieceMoving + 1].Body.Position = Vector3.Lerp(_start2, _end2, _elapsedTimer2 / MOVESPEED);
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Moving")){
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2;
                        }
                    }

                }
                else if (_elapsedTime <= MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);

                }
                else
                {
                    _bodies[_pieceMoving].Body.Position = _endPos;
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false, 0, 0f, -1, true);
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
                    if (_pieceMoving > 18)
                    {
                        _pieceMoving = 0;
                        _state = DevilState.STEAMS;
                        _phase = DevilPhase.STEAMSZ;
                        // From the X-axis positions the horizontal steam sets (STEAMSX) follow;
                        // from the others the vertical sets follow.
                        if (_pos == DevilPos.RIGHTX || _pos == DevilPos.LEFTX) 
                        {
                            _phase = DevilPhase.STEAMSX;
                        }
                        // _steamIndex restarts so the first block pair of the chosen set fires
                        // next.
                        _steamIndex = 0;
                        for (int i = 0; i < 19; i++)
                        {
                            _bodies[i].toDraw = false;
                        }
                        _elapsedTime = 0;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                        if (_pieceMoving < 18)
                        {
                            _start2 = _bodies[_pieceMoving + 1].Body.Position;
                            if (_pieceMoving < 18)
                            {
                                // Sprite.MirrorHz was just set false, so dist is the normal-table
                                // column of the new following part. dif = 20 * (column - 2), so a
                                // part starting at 10 * column ends at -165 - 10 * column along
                                // the right vector: column 4 ends at -205 and column 0 at -165,
                                // reversing the column order.
                                float dist = _indexes[_pieceMoving + 2].X;
                                int dif = 40;
                                if (dist == 4)
                                    dif = 40;
                                else if (dist == 3)
                                    dif = 20;
                                else if (dist == 2)
                                    dif = 0;
                                else if (dist == 1)
                                    dif = -20;
                                else if (dist == 0)
                                    dif = -40;
                                _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (-MOVEDIST) - MM25DGame.Instance.Camera.Right(this) * dif;
                            }
                        }
                    }
                }
            }
            // Leaving to the right from RIGHTX or RIGHTZ. Parts move +MOVEDIST along the camera's
            // right vector with no column shift. Afterwards STEAMS starts, and it uses the
            // horizontal sets only when leaving from RIGHTX.
            if (_state == DevilState.MOVERIGHT)
            {
                _bodies[_pieceMoving].MirrorHz = false;
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Part"))
                {
                    _bodies[_pieceMoving].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving].setNextAnimationSequence("Moving");
                    _bodies[_pieceMoving].CenterOffsetX = 5;
                    _bodies[_pieceMoving].CenterOffsetY = 0;
                }
                if (_bodies[_pieceMoving].GetAnimSequence().Contains("Moving"))
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                }
                else if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                {
                    _elapsedTime = 0;
                }
                else
                {
                    _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                    _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                    _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                }
                if (_elapsedTime >= MOVESPEED - TIMERSECONDPIECE && _elapsedTime < MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);
                    if (_pieceMoving < 18)
                    {
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Part"))
                        {
                            _bodies[_pieceMoving + 1].Body.Position = _start2;
                            _bodies[_pieceMoving + 1].setAnimationSequence("Disassemble", false, 0, 0f, -1, true);
                            _bodies[_pieceMoving + 1].setNextAnimationSequence("Moving");
                            _bodies[_pieceMoving + 1].CenterOffsetX = 5;
                            _bodies[_pieceMoving + 1].CenterOffsetY = 0;
                            _bodies[_pieceMoving + 1].CenterOffsetZ = 0;
                        }
                        _bodies[_pieceMoving + 1].Body.Position = Vector3.Lerp(_start2, _end2, _elapsedTimer2 / MOVESPEED);
                        if (_bodies[_pieceMoving + 1].GetAnimSequence().Contains("Moving"))
                            _elapsedTimer2 += gameTime.ElapsedGameTime.Milliseconds * 2;
                    }

                }
                else if (_elapsedTime <= MOVESPEED)
                {
                    _bodies[_pieceMoving].Body.Position = Vector3.Lerp(_startPos, _endPos, _elapsedTime / MOVESPEED);

                }
                else
                {
                    _bodies[_pieceMoving].Body.Position = _endPos;
                    _bodies[_pieceMoving].setAnimationSequence("Assemble", false, 0, 0f, -1, true);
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
                        _state = DevilState.STEAMS;
                        _phase = DevilPhase.STEAMSZ;
                        if (_pos == DevilPos.RIGHTX) 
                        {
                            _phase = DevilPhase.STEAMSX;
                        }
                        _steamIndex = 0;
                        _elapsedTime = 0;
                    }
                    else
                    {
                        Sprite.MirrorHz = false;
                        if (_pieceMoving < 18)
                        {
                            _start2 = _bodies[_pieceMoving + 1].Body.Position;
                            if (_pieceMoving < 18)
                            {
                                _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (MOVEDIST);
                            }
                        }
                    }
                }
            }
            
            // The full-body box is parked at the origin on every frame unless destroying. IDLE
            // puts it back at a side-specific spot, except during BETWEENPROJECTILES or while the
            // overlay check returns early.
            if (_state != DevilState.DESTROYING)
                Sprite.Body.Position = Vector3.Zero;
            
            #region PHASES
            // Shooting cycle. PRESHOOTING opens the eye and SHOOTING fires one projectile.
            // POSTSHOOTING closes the eye and then either waits for a second shot through
            // BETWEENPROJECTILES or starts the move to the other side.
            if (_state == DevilState.IDLE)
            {
                if (_phase == DevilPhase.PRESHOOTING || _phase == DevilPhase.SHOOTING || _phase == DevilPhase.POSTSHOOTING || _phase == DevilPhase.BETWEENPROJECTILES)
                {
                    // On the first appearance, the cycle waits until the overlay exists and
                    // reports full health. After that, only a missing overlay holds it.
                    if (p._overlayEnergyDisplay == null ||
                        (!p._overlayEnergyDisplay.FullHealth() && _justAppearing))
                        return;

                    _trigger1.DoDeactivate(this);
                    _trigger2.DoDeactivate(this);

                    if (_phase != DevilPhase.BETWEENPROJECTILES)
                    {
                        // The full sprite is placed at a fixed point for each side with a set
                        // MirrorHz. For example, RIGHTX is at z = -4810 mirrored, LEFTX at z =
                        // -4920 unmirrored, and RIGHTZ at x = 1075 mirrored.
                        if (_pos == DevilPos.UP)
                        {
                            Sprite.Body.Position = new Vector3(1180, -857.5f, -4864);
                        }
                        if (_pos == DevilPos.RIGHTX)
                        {
                            Sprite.MirrorHz = true;
                            Sprite.Body.Position = new Vector3(1131, -857.5f, -4810);
                        }
                        if (_pos == DevilPos.LEFTX)
                        {
                            Sprite.MirrorHz = false;
                            Sprite.Body.Position = new Vector3(1131, -857.5f, -4920);
                        }
                        if (_pos == DevilPos.LEFTZ)
                        {
                            Sprite.MirrorHz = false;
                            Sprite.Body.Position = new Vector3(1185, -857.5f, -4864);
                        }
                        if (_pos == DevilPos.RIGHTZ)
                        {
                            Sprite.MirrorHz = true;
                            Sprite.Body.Position = new Vector3(1075, -857.5f, -4864);
                        }
                    }
                    _justAppearing = false;
                    if (_state == DevilState.IDLE)
                    {
                        // The phase timer advances before the switch, so every phase sees the
                        // current frame's time already added.
                        _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                        switch (_phase)
                        {
                            case DevilPhase.PRESHOOTING:
                                {
                                    // A null sequence together with more than 20 ms elapsed skips
                                    // the opening animation. Otherwise Full_OpeningEye plays for
                                    // up to _TIMERBEFORESHOOTING (1300).
                                    if (Sprite.GetAnimSequence() == null && _elapsedTime > 20)
                                    {
                                        _elapsedTime = 0;
                                        _phase = DevilPhase.SHOOTING;
                                        shot = false;
                                    }
                                    else
                                    {
                                        Sprite.setAnimationSequence("Full_OpeningEye", false, 0, 0f, -1, true);
                                        if (_elapsedTime >= _TIMERBEFORESHOOTING)
                                        {
                                            _elapsedTime = 0;
                                            _phase = DevilPhase.SHOOTING;
                                            shot = false;
                                        }
                                    }
                                    break;
                                }
                            case DevilPhase.SHOOTING:
                                {
                                    Sprite.setAnimationSequence("Full_EyeOpened", false, 0, 0f, -1, true);
                                    // shot limits each SHOOTING phase to one projectile. It is
                                    // fired from the full sprite towards the closest player's body
                                    // and is flagged for the depth view when the boss is in it.
                                    if (!shot)
                                        new BlueDevilProjectile(Sprite.Body.Position, 0, GetOrientation() == Orientation.DEPTH, this, _PROJECTILESPEED).Shoot(Sprite.Body.Position, ClosestPlayer().Robot.Sprite.Body.Position);
                                    shot = true;

                                    if (_elapsedTime >= _TIMERSHOOTING)
                                    {
                                        _elapsedTime = 0;
                                        _phase = DevilPhase.POSTSHOOTING;
                                    }
                                    break;
                                }
                            case DevilPhase.POSTSHOOTING:
                                {
                                    // Once the sprite's sequence name is empty, the first shot
                                    // continues after 20 ms and the second after 2500.
                                    if ((Sprite.GetAnimSequence().Equals("") && _elapsedTime > 20 && _shootingFirst) ||
                                        (Sprite.GetAnimSequence().Equals("") && _elapsedTime > (2.5f * 1000) && !_shootingFirst))
                                    {
                                        _elapsedTime = 0;
                                        if (_shootingFirst)
                                        {
                                            _shootingFirst = false;
                                            _phase = DevilPhase.BETWEENPROJECTILES;
                                        }
                                        else
                                        {
                                            // After the second shot, the flag resets and the boss
                                            // leaves: to the left from LEFTX, LEFTZ or UP, and to
                                            // the right otherwise. Parts 1 and 2 get their start
                                            // and end here. The left move subtracts an extra 40
                                            // along the right vector, which is the shift MOVELEFT
                                            // gives column-4 parts.
                                            _shootingFirst = true;
                                            if (_pos == DevilPos.LEFTX || _pos == DevilPos.LEFTZ || _pos == DevilPos.UP)
                                                _state = DevilState.MOVELEFT;
                                            else
                                                _state = DevilState.MOVERIGHT;

                                            _pieceMoving = 0;
                                            _elapsedTime = 0;
                                            _startPos = _bodies[_pieceMoving].Body.Position;
                                            _start2 = _bodies[_pieceMoving + 1].Body.Position;
                                            if (_pos == DevilPos.RIGHTX || _pos == DevilPos.RIGHTZ)
                                            {
                                                _endPos = _bodies[_pieceMoving].Body.Position + MM25DGame.Instance.Camera.Right(this) * (MOVEDIST);
                                                _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (MOVEDIST);
                                            }
                                            else if (_pos == DevilPos.LEFTX || _pos == DevilPos.LEFTZ || _pos == DevilPos.UP)
                                            {
                                                _endPos = _bodies[_pieceMoving].Body.Position + MM25DGame.Instance.Camera.Right(this) * (-MOVEDIST) - MM25DGame.Instance.Camera.Right(this) * 40;
                                                _end2 = _bodies[_pieceMoving + 1].Body.Position + MM25DGame.Instance.Camera.Right(this) * (-MOVEDIST) - MM25DGame.Instance.Camera.Right(this) * 40;
                                            }
                                        }
                                    }
                                    else if (!Sprite.GetAnimSequence().Equals("Full_ClosingEye") && _elapsedTime < 80)
                                    {

                                        // Full_ClosingEye is started whenever the sprite shows a
                                        // different sequence during the first 80 ms of
                                        // POSTSHOOTING.
                                        Sprite.setAnimationSequence("Full_ClosingEye", false, 0, 0f, -1, false);
                                    }
                                    break;
                                }
                            case DevilPhase.BETWEENPROJECTILES:
                                {
                                    // After 4000 timer units, the cycle returns to PRESHOOTING for
                                    // the second shot.
                                    if (_elapsedTime >= _TIMEBETWEENPROJECTILES)
                                    {
                                        _elapsedTime = 0;
                                        _phase = DevilPhase.PRESHOOTING;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            #endregion


            
            // Blink effect: the full sprite's toDraw flips every frame while invulnerable, and
            // when the time runs out the sprite is forced visible.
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
            // Kill runs only once from here, because it sets DESTROYING.
            if (_life <= 0 && _state != DevilState.DESTROYING)
                Kill();
            if (_state != DevilState.DESTROYING)
                MakeDamage();
            if (p._overlayEnergyDisplay != null)
            {
                p._overlayEnergyDisplay.SetEnergyHealth(Life);
            }
            
            // Every frame that reaches this line adds its time to the shared timer again, on top
            // of any increment inside the state branches.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Measures from player 0's body to the camera frustum's side planes. Y is the top edge
        /// height and W the bottom edge height. X and Z are the two horizontal edges, on the X axis
        /// in the depth view and on Z otherwise. Returns Vector4.Zero if any plane cannot be
        /// reached.
        /// </summary>
        public Vector4 GetEntryCoords()
        {
            Robot player = MM25DGame.Instance.Players[0].Robot;
            Ray rayUp = new Ray(player.Sprite.Body.Position, Vector3.Up);
            Ray rayDown = new Ray(player.Sprite.Body.Position, Vector3.Down);
            Ray rayRight = new Ray(player.Sprite.Body.Position, Vector3.Right);
            Ray rayLeft = new Ray(player.Sprite.Body.Position, Vector3.Left);
            // The top distance uses the upward ray and the bottom distance the downward ray.
            float? TopIntersect = rayUp.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);
            float? BottomIntersect = rayDown.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
            float? RightIntersect = rayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            float? LeftIntersect = rayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);

            // Ray.Intersects(Plane) gives null when the ray points away from the plane or runs
            // parallel to it. A missed side is therefore tried again with the opposite direction
            // against the same plane.
            if (!RightIntersect.HasValue)
            {
                rayRight = new Ray(player.Sprite.Body.Position, Vector3.Left);
                RightIntersect = rayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            }
            if (!LeftIntersect.HasValue)
            {
                rayLeft = new Ray(player.Sprite.Body.Position, Vector3.Right);
                LeftIntersect = rayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            }
            if (!BottomIntersect.HasValue || !RightIntersect.HasValue || !LeftIntersect.HasValue || !TopIntersect.HasValue)
            {
                return Vector4.Zero;
            }

            Vector4 temp;
            // Top and bottom are the player's Y plus the upward distance and minus the downward
            // distance.
            temp.Y = player.Sprite.Body.Position.Y + (float)TopIntersect;
            temp.W = player.Sprite.Body.Position.Y - (float)BottomIntersect;
            if (player.GetOrientation() == Orientation.DEPTH)
            {
                // The right distance is subtracted and the left distance added. For a player at x
                // = 100 with a right hit at 30 and a left hit at 40, this gives X = 70 and Z =
                // 140.
                temp.X = player.Sprite.Body.Position.X - (float)RightIntersect;
                temp.Z = player.Sprite.Body.Position.X + (float)LeftIntersect;
            }
            else
            {
                temp.X = player.Sprite.Body.Position.Z - (float)RightIntersect;
                temp.Z = player.Sprite.Body.Position.Z + (float)LeftIntersect;
            }
            return temp;
        }

    

        /// <summary>
        /// Starts the break-up: pauses the stage timer and plays Full_Destroy on the full sprite at
        /// a fixed spot chosen by view and mirroring. Every part is set to Moving and hidden, and
        /// the destruction waves later show some of them again. A call made after Remove has set
        /// destroyed only removes the boss's Player entry.
        /// </summary>
        public override void Kill()
        {
            if (destroyed)
            {
                p.Remove();
                return;
            }
            if (_state != DevilState.DESTROYING)
            {
                // The stage timer is paused only when a stage screen and its timer both exist.
                if (StageScreen.Instance != null && StageScreen.Instance.TimeC != null)
                    StageScreen.Instance.TimeC.Pause(true);
                _sprite.setAnimationSequence("Full_Destroy", false, 0, 0f, -1, true);
                if (GetOrientation() == Orientation.DEPTH)
                {
                    if (_sprite.MirrorHz)
                    {
                        _sprite.Body.Position = new Vector3(1130, -857.5f, -4800);
                    }
                    else
                    {
                        _sprite.Body.Position = new Vector3(1130, -857.5f, -4930);
                    }
                }
                else
                {
                    if (_sprite.MirrorHz)
                    {
                        _sprite.Body.Position = new Vector3(1065, -857.5f, -4865);
                    }
                    else
                    {
                        _sprite.Body.Position = new Vector3(1195, -857.5f, -4865);
                    }
                }
                for (int i = 0; i < 19; i++)
                {
                    _bodies[i].setAnimationSequence("Moving", false, 0, 0f, -1, true);
                    _bodies[i].toDraw = false;
                }
            }
            // The state and timer are set even on a repeat call, which restarts the break-up
            // timeline from 0.
            _state = DevilState.DESTROYING;
            _elapsedTime = 0;
        }

        /// <summary>
        /// Ignores the extra argument and forwards to the two-argument overload.
        /// </summary>
        public override float TakeDamage(damageID did, float damage, object o)
        {
            return TakeDamage(did, damage);
        }
        /// <summary>
        /// While invulnerable, the hit is ignored and the current Life is returned. A positive
        /// result from the base call starts _INVULTIME (175 ms) of invulnerability.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (_ElapsedInvul > 0)
                return Life;
            float value = base.TakeDamage(did, damage);
            if (value > 0)
                _ElapsedInvul = _INVULTIME;
            return value;
        }
        /// <summary>
        /// Removal happens in two steps. The first call only sets destroyed; the second removes
        /// each part sprite and then the boss through the base class.
        /// </summary>
        public override void Remove()
        {
            if (!destroyed)
            {
                destroyed = true;
                return;
            }
            for (int i = 0; i < _bodies.Length; i++)
            {
                _bodies[i].Remove();
            }
            base.Remove();
        }
    }
}
