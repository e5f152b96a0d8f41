/*
 * Loads one stage's parameter asset, main model and extra single models through a ContentManager
 * of its own, then builds the playable world from them as game components and physics bodies.
 * StartAtSection is the main entry after Load: it tears down the per-attempt objects, builds the
 * static world once through Setups, then builds the dynamic objects for the start section and the
 * one after it, spawns the players with their weapons and starts the music. LoadSection and
 * RemoveSection add or remove one section's objects by matching configured names against component
 * UniqueName values, and the phases array records which sections are currently built. Objects that
 * triggers may target are linked through SetActivatable, which walks the trigger list, so
 * CreateTriggers has to run before any object is created. Unload reverses all of this, adds the
 * play time to the save data and disposes the ContentManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionTests;


namespace MM25D
{
    /// <summary>
    /// Owns the state of the stage currently played: loaded assets, the trigger list, per-section
    /// load flags and the set of meshes that already have physics blocks. Most game objects it
    /// creates live in MM25DGame.Instance.Components, so removal methods find them by type or
    /// UniqueName instead of keeping their own references.
    /// </summary>
    public class Stage
    {
        /// <summary>
        /// Pairs an asset name with its loaded Model; GetSingleModel searches a list of these by
        /// name substring, and CreateDynamicMeshObjects uses the result as the template for a mesh.
        /// </summary>
        public struct ModelInfo
        {
            public string Name;
            public Model Model;
        }

        /// <summary>
        /// Bone-name markers read by SetMeshSection: an ancestor bone containing "Physics" decides
        /// physics relevance, and one containing "Section_" followed by a number assigns the mesh
        /// to that StageSection.
        /// </summary>
        private const string grpPhysicsRelevant = "Physics";
        private const string grpNonPhysicsRelevant = "NonPhysics";
        private const string grpOther = "Other";
        private const string grpSection = "Section_";

        /// <summary>
        /// Starts at -1 because ActivateNextSection increments it before use, so the first call
        /// works around section 0.
        /// </summary>
        private int _currentSectionID = -1;

        /// <summary>
        /// Filled by CreateTriggers during Setups; SetActivatable walks this list, so it must exist
        /// before any object is registered as a trigger target.
        /// </summary>
        private List<TriggerObject> triggers;

        private StageScreen _ss;
        /// <summary>
        /// Exposes the StageScreen passed to the constructor; SetupPlayers and CreateBossRoom read
        /// the stage name from it.
        /// </summary>
        public StageScreen StageS
        {
            get { return _ss; }
        }
        private ContentManager contentM;

        /// <summary>
        /// Becomes true only after Load finished without an exception; StartAtSection does nothing
        /// while it is false, and Unload clears it.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// True once Setups has built the static world; StartAtSection runs Setups only while this
        /// is false, so the static blocks are built once per Load, and Unload clears it again.
        /// </summary>
        private bool _aresSetUp;

        private StageParameters _stageParams;

        private string _stageAsset = "";

        /// <summary>
        /// The stage's main model; its meshes are turned into static and special blocks by name and
        /// searched again when destroyable blocks are reset. Unload sets it to null.
        /// </summary>
        public Model _model;

        /// <summary>
        /// Extra models named in StageParameters.SingleModels, kept with their names so dynamic
        /// mesh objects can pick a template by name.
        /// </summary>
        private List<ModelInfo> _singleModels = new List<ModelInfo>();
        /// <summary>
        /// Meshes that already have a block or were deliberately handled; CreateRemainingBlocks
        /// gives a plain block only to meshes missing from this list. Setups clears it before
        /// rebuilding.
        /// </summary>
        private List<ModelMesh> _addedMeshes = new List<ModelMesh>();
        private List<DynamicMeshObjectInitializer_Teleporter> _teleporters = new List<DynamicMeshObjectInitializer_Teleporter>();
        private List<CameraScopeParameters> _cameraParams = new List<CameraScopeParameters>();
        /// <summary>
        /// Environment.TickCount value in milliseconds taken at the end of a successful load;
        /// Unload subtracts it from the tick count at unload time to add the play time to the save
        /// data.
        /// </summary>
        private long startTime;
        public long GetStartTime()
        {
            return startTime;
        }

        /// <summary>
        /// StageSection entries keyed by ID, created on demand by SetMeshSection and switched on by
        /// ActivateNextSection.
        /// </summary>
        private List<StageSection> _stageSections = new List<StageSection>();

        // All of the static bodies - so we don't have to keep traversing the mega heavy collections
        List<Collidable> staticBodies = new List<Collidable>();

        /// <summary>
        /// Created only when the stage model asset name contains "Wily3"; RemoveDynamics takes it
        /// out of the component list again.
        /// </summary>
        MegaManKillers mkillers;

        /// <summary>
        /// One flag per stage section, true while that section's dynamic objects are built;
        /// LoadSection checks it so a second call for the same section creates no duplicates.
        /// </summary>
        bool[] phases;

        /// <summary>
        /// Track names for the stage; StartAtSection plays the first one and queues the others,
        /// using this list or BGMusicRemix depending on the remix setting.
        /// </summary>
        private List<string> _bgMusic = new List<string>();
        public List<string> BGMusic
        {
            get { return _bgMusic; }
        }

        private List<string> _bgMusicRemix = new List<string>();
        public List<string> BGMusicRemix
        {
            get { return _bgMusicRemix; }
        }

        public StageParameters StageParameters
        {
            get { return _stageParams; }
        }


        /// <summary>
        /// Gives the stage its own ContentManager on the game's services, so Unload can dispose
        /// every asset this stage loaded in one call.
        /// </summary>
        public Stage(StageScreen gs)
        {
            _ss = gs;
            contentM = new ContentManager(MM25DGame.Instance.Services);
        }

        /// <summary>
        /// Restarts the stage from section 0, which tears down and rebuilds every per-attempt
        /// object through StartAtSection.
        /// </summary>
        public void ReLoad()
        {
            StartAtSection(0);
        }

        /// <summary>
        /// Keeps the name of the last parameter asset Load was asked for.
        /// </summary>
        private string _params;
        /// <summary>
        /// Loads the parameters, main model and single models, then sizes the section flags and
        /// starts the play timer. Any exception while loading rolls back the partly loaded state
        /// and Load then throws a plain Exception, so callers see a failure without the inner
        /// cause. When the stage is already loaded the loading block is skipped and only the flag
        /// and energy steps run again.
        /// </summary>
        public void Load(string ParamsXml)
        {
            if (!_isLoaded && !_stageAsset.Equals(ParamsXml))
            {
                try
                {
                    _params = ParamsXml;
                    // The parameter asset has to load first, because the model asset name and the
                    // single model list both come from it.
                    _stageParams = contentM.Load<StageParameters>(ParamsXml);
                    _model = contentM.Load<Model>(_stageParams.ModelAsset);
                    LoadSingleModels();
                    _isLoaded = true;
                    // One flag per section, all false, so every section counts as not built until
                    // LoadSection marks it.
                    phases = new bool[_stageParams.StageSections.Count];
                    startTime = Environment.TickCount;

                    // Only distances of 500 or more are applied; a smaller or zero value in the
                    // parameters leaves the camera's current far plane unchanged.
                    if (_stageParams.CameraFarPlaneDistance >= 500)
                        MM25DGame.Instance.Camera.FarPlaneDistance = _stageParams.CameraFarPlaneDistance;

                    
                }
                catch
                {
                    // Clears everything a partial load may have set, so a later Load call starts
                    // from a clean state instead of using a half-loaded model.
                    _isLoaded = false;
                    _stageParams = null;
                    _model = null;
                    _singleModels.Clear();
                }
            }
            // Reached both after a failed load and when nothing was loaded; a stage that was
            // already loaded keeps _isLoaded true and passes.
            if (!_isLoaded)
            {
                throw new Exception();
            }

            Globals.loaded = true;

            // The stage check is a case-insensitive substring test on ModelAsset. Outside the Wily
            // 2 to 5 stages every TempEnergy slot is refilled to 28, while inside them the
            // carried-over values stay; SetupPlayers later copies TempEnergy into weapon ammo.
            if (!StageParameters.ModelAsset.ToLower().Contains("wily2") && !StageParameters.ModelAsset.ToLower().Contains("wily3") && !StageParameters.ModelAsset.ToLower().Contains("wily4") && !StageParameters.ModelAsset.ToLower().Contains("wily5"))
            {
                for (int i = 0; i < MM25DGame.Instance.Players[0].TempEnergy.Length; i++)
                {
                    MM25DGame.Instance.Players[0].TempEnergy[i] = 28;
                }
                // Player two's energy is refilled only in MULTIPLAYER mode, matching the one or
                // two robots that SetupPlayers spawns.
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {
                    for (int i = 0; i < MM25DGame.Instance.Players[1].TempEnergy.Length; i++)
                    {
                        MM25DGame.Instance.Players[1].TempEnergy[i] = 28;
                    }
                }
            }
        }

        /// <summary>
        /// Mark the phase as unloaded
        /// </summary>
        /// <param name="i">
        /// If i = -2, mark all as unloaded. This is a little confusing because of the default value of i. Please don't mess with default value.
        /// </param>
        private void MarkAsUnloaded(int i = -2)
        {
            // The value -2 clears every flag, which RemoveDynamics and Unload use to mark all
            // sections as not built.
            if (i == -2)
            {
                for (int j = 0; j < phases.Length; j++)
                {
                    phases[j] = false;
                }

                return;
            }
            // Any other index outside the array, such as -1 or phases.Length, is ignored without
            // error.
            if (i < 0 || i >= phases.Length)
                return;
            phases[i] = false;
        }
        /// <summary>
        /// Out-of-range sections are ignored, so LoadSection may be called for a section past the
        /// end without failing here.
        /// </summary>
        private void MarkAsLoaded(int section)
        {
            if (section < 0 || section >= phases.Length)
                return;
            phases[section] = true;
        }

        /// <summary>
        /// Tears the stage down in order: per-attempt objects first, then the section flags, the
        /// static blocks and finally the players. After the ContentManager is disposed it cannot
        /// load again, so a further Load on this Stage needs a new manager, which the ContentM
        /// setter can supply.
        /// </summary>
        public void Unload()
        {
            long start = GetStartTime();
            long endTime = Environment.TickCount;
            // Adds the milliseconds since Load; for example a load at tick 10000 and an unload at
            // tick 70000 add 60000 to the saved elapsed time.
            Configuration.Data.Save.elapsedTime += (endTime - start);
            _model = null;
            Globals.loaded = false;



            RemoveDynamics();
            MarkAsUnloaded();
            RemoveStatics();
            RemovePlayers();
            _isLoaded = false;
            _aresSetUp = false;
            Globals.AnimationSets.Clear();
            // Every player component is removed and the list is emptied, so players have to be
            // created again before another stage starts.
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                MM25DGame.Instance.Players[i].Remove();
            }


            contentM.Dispose();            
            MM25DGame.Instance.Players.Clear();
        }

        /// <summary>
        /// Set by TookDamage and read through Damaged; nothing in this class clears it, so it stays
        /// true for the rest of this Stage once it is set.
        /// </summary>
        bool tookdamage = false;
        public void TookDamage()
        {
            tookdamage = true;
        }
        public bool Damaged
        {
            get { return tookdamage; }
        }

        /// <summary>
        /// Exposes the teleporter list so other code can read it or replace it as a whole.
        /// </summary>
        public List<DynamicMeshObjectInitializer_Teleporter> Teleporters
        {
            get { return _teleporters; }
            set { _teleporters = value; }
        }

        public ContentManager ContentM
        {
            get { return contentM; }
            set { contentM = value; }
        }

        bool tookDamageBoss = false;
        public bool TookDamageBoss
        {
            get { return tookDamageBoss; }
            set { tookDamageBoss = value; }
        }

        /// <summary>
        /// Builds the parts of the world that last for the whole load. Triggers come first because
        /// every later create step calls SetActivatable, which needs the trigger list. Special
        /// blocks run before the remaining blocks so that _addedMeshes already holds the meshes
        /// that received a special block.
        /// </summary>
        private void Setups()
        {
            _addedMeshes.Clear();

            CreateTriggers();

            CreateCameraSwitches();

            CreateSpecialBlocks();

            CreateRemainingBlocks();

            // In CHALLENGE mode stage-level power-ups are left to SetupDynamics instead, because
            // RemoveDynamics removes every PowerUp in that mode and they have to be rebuilt on
            // each start.
            if (MM25DGame.Instance.MultiplayerMode != StageSelectScreen.Mode.CHALLENGE)
                CreateSPowerUps();

            _aresSetUp = true;
        }

        /// <summary>
        /// Builds the objects that are recreated on every start or restart: boss room, section
        /// switches, reset block states, the start section and the one after it, forced
        /// deactivations and the camera.
        /// </summary>
        private void SetupDynamics(int sectionToStart)
        {
            // A boss room is only created in STAGE and SCENARIO game types; other types get none.
            if (MM25DGame.Instance.Gametype == GameType.STAGE || MM25DGame.Instance.Gametype == GameType.SCENARIO)
                CreateBossRoom();
            CreateSectionSwitchers();

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE)
                CreateSPowerUps();

            // The resets run before sections load, so falling platforms, destroyable blocks and
            // teleporters start fresh on each attempt.
            ResetFallingPlatforms();
            ResetDestroyableBlocks();
            ResetTeleporters();
            ResetDestroyableSpaceBlocks();

            // Builds the start section and the next one; for example sectionToStart 3 loads
            // sections 3 and 4. A section past the end creates nothing, because LoadSection checks
            // the count.
            for (int i = sectionToStart; i < sectionToStart + 2; i++)
                LoadSection(i);
            
            // For each name in DeactivatedMeshes, every component is scanned and each MeshObject
            // with exactly that UniqueName is deactivated, so the cost grows with names times
            // components.
            if (_stageParams.DeactivatedMeshes != null)
            {
                foreach (string meshName in _stageParams.DeactivatedMeshes)
                {
                    foreach (object o in MM25DGame.Instance.Components)
                    {
                        MeshObject m = o as MeshObject;
                        if (m != null && meshName.Equals(m.UniqueName))
                        {
                            m.DoDeactivate(null);
                        }
                    }
                }
            }

            // This test is case-sensitive, unlike the lowercased Wily checks elsewhere in the
            // class.
            if (_stageParams.ModelAsset.Contains("Wily3"))
            {
                mkillers = new MegaManKillers();
            }

            // The camera is reset, then given the start section's scope, then snapped to its setup
            // without transition, and finally switched to automatic mode. sectionToStart has to be
            // a valid index into StageSections here.
            MM25DGame.Instance.Camera.Reset();
            MM25DGame.Instance.Camera.SetParams(_stageParams.StageSections[sectionToStart].CameraScope);
            MM25DGame.Instance.Camera.SetParamsInstantly(_stageParams.StageSections[sectionToStart].CameraSetup);
            MM25DGame.Instance.Camera.Mode = CameraMode.AUTOMATIC;
        }

        /// <summary>
        /// Removes what Setups built; only Unload calls this, because restarts keep the static
        /// world.
        /// </summary>
        private void RemoveStatics()
        {
            RemoveMeshObjects();
            RemoveCameraSwitches();
            RemoveSPowerUps();
            RemoveTriggers();
            RemovePendulums();
            RemoveTriggers();
            RemoveTeleporters();
            RemoveFallingPlatforms();
        }

        /// <summary>
        /// Removes everything created per attempt. Triggers are only reset, not destroyed, because
        /// they belong to the static setup and SetActivatable links made during Setups must
        /// survive. All section flags are cleared at the end so LoadSection rebuilds sections
        /// afterwards.
        /// </summary>
        private void RemoveDynamics()
        {
            ResetTriggers();
            RemoveSectionSwitchs();
            RemoveDynamicMeshObjects();
            RemoveExplosionEffects();
            RemoveRobots();
            RemoveSpawners();
            RemoveProjectiles();
            RemoveButtons();
            RemoveDoors();
            RemoveCutSceneTexts();
            // Only in CHALLENGE mode are all power-ups removed, static ones included; in other
            // modes static power-ups stay and only the non-static ones go through RemovePowerUps.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE)
                RemovePowerUpsChallenge();
            RemoveDisappearingBlockGroups();
            RemoveSteams();
            RemoveWaterPlatforms();
            RemoveBubbles();
            RemoveAsteroids();
            RemoveBombs();
            RemoveRafts();
            RemovePowerUps();
            RemoveBossRoom();
            RemovePlayerRotations();
            RemoveExplotions();
            // mkillers keeps its reference after removal; a later Wily3 start replaces it with a
            // new instance.
            if (mkillers != null)
            {
                MM25DGame.Instance.Components.Remove(mkillers);
            }
            MarkAsUnloaded();
        }

        /// <summary>
        /// Removes one section's objects by configured name. Only indexes from 1 to Count - 1
        /// remove objects; the flag is cleared for any valid index, section 0 included.
        /// </summary>
        public void RemoveSection(int sectionNumber)
        {
            if (_stageParams.StageSections.Count > sectionNumber && sectionNumber > 0)
            {
                RemoveDinamicMeshObjects(sectionNumber);
                RemoveDoors(sectionNumber);
                RemoveBombrows(sectionNumber);
                RemoveRafts(sectionNumber);
                RemoveDissapearingBlocks(sectionNumber);
                RemoveSteamGroups(sectionNumber);
                RemoveWaterPlatformGroups(sectionNumber);
                RemoveBubbles(sectionNumber);
                RemoveAsteroids(sectionNumber);
                RemoveButtons(sectionNumber);
                RemoveSpawners(sectionNumber);
                RemovePowerUps(sectionNumber);
                RemovePlayerRotations(sectionNumber);
            }
            MarkAsUnloaded(sectionNumber);
        }
        /// <summary>
        /// Builds one section's dynamic objects. A section already flagged is skipped, so repeated
        /// calls create no duplicates; an index at or past the section count creates nothing.
        /// </summary>
        public void LoadSection(int sectionNumber)
        {
            if (_stageParams.StageSections.Count > sectionNumber)
            {
                // it's already loaded, no need to load it again
                if (phases[sectionNumber])
                    return;
                CreateDynamicMeshObjects(sectionNumber);
                CreateDoors(sectionNumber);
                CreateBombrows(sectionNumber);
                CreateRafts(sectionNumber);
                CreateDisappearingBlocks(sectionNumber);
                CreateSteamGroups(sectionNumber);
                CreateWaterPlatforms(sectionNumber);
                CreateBubbleGroups(sectionNumber);
                CreateAsteroidGroups(sectionNumber);
                CreateButtons(sectionNumber);
                CreateSpawner(sectionNumber);
                CreatePowerUps(sectionNumber);
                CreatePlayerRotations(sectionNumber);
            }
            MarkAsLoaded(sectionNumber);
        }

        /// <summary>
        /// Starts or restarts the stage at a given section. It does nothing until Load has
        /// succeeded, always removes the previous attempt's objects first and builds the static
        /// world only once per Load.
        /// </summary>
        public void StartAtSection(int sectionNumber)
        {
            if (!_isLoaded)
                return;
            RemoveDynamics();
            // In VERSUS games the music is not stopped, so it can keep playing across restarts;
            // the music step below only starts new music there when none is playing.
            if (MM25DGame.Instance.Gametype != GameType.VERSUS)
                AudioPlayer.Stop();
            if (!_aresSetUp)
            {
                Setups();
            }

            // Every MeshObject is asked to RePosition before the dynamic objects are rebuilt, so
            // blocks moved during the last attempt are placed again first.
            foreach (object o in MM25DGame.Instance.Components)
            {
                MeshObject m = o as MeshObject;
                if (m != null)
                {
                    m.RePosition();
                }
            }

            SetupDynamics(sectionNumber);

            SetupPlayers(sectionNumber, MM25DGame.Instance.Players);

            // Triggers are reset once more after the players are spawned, because spawning can
            // happen inside active trigger volumes.
            foreach (GameComponent i in MM25DGame.Instance.Components)
            {
                if (i is TriggerObject)
                    ((TriggerObject)i).Reset();
            }

            // The first section of the Wily 5 stage shows the ready text but skips starting the
            // music.
            if (_stageParams.ModelAsset.ToLower().Contains("wily5") && sectionNumber == 0)
            {
                new ReadyText();
                return;
            }

            if (MM25DGame.Instance.Gametype != GameType.VERSUS || !AudioPlayer.IsMusicPlaying())
            {
                if (!Configuration.Data.Audio.Remix)
                {
                    // Music starts only when the list has at least two entries: for tracks A, B, C
                    // it plays A, queues B with false and queues C with true, and a single-entry
                    // list plays nothing.
                    if (BGMusic.Count > 1)
                    {
                        AudioPlayer.Play(BGMusic[0], false);
                    }
                    for (int i = 1; i < BGMusic.Count - 1; i++)
                    {
                        AudioPlayer.addSongToQueue(BGMusic[i], false);
                    }
                    if (BGMusic.Count > 1)
                    {
                        AudioPlayer.addSongToQueue(BGMusic[BGMusic.Count - 1], true);
                    }
                }
                else
                {
                    // Same play and queue pattern as above, but over the remix track list.
                    if (BGMusicRemix.Count > 1)
                    {
                        AudioPlayer.Play(BGMusicRemix[0], false);
                    }
                    for (int i = 1; i < BGMusicRemix.Count - 1; i++)
                    {
                        AudioPlayer.addSongToQueue(BGMusicRemix[i], false);
                    }
                    if (BGMusicRemix.Count > 1)
                    {
                        AudioPlayer.addSongToQueue(BGMusicRemix[BGMusicRemix.Count - 1], true);
                    }
                }
            }


            new ReadyText();
        }

        /// <summary>
        /// Spawns one robot per active player at the section's start position, gives it its
        /// character weapons, unlocked weapons and E-tank, then copies saved energy into the ammo
        /// of every weapon.
        /// </summary>
        private void SetupPlayers(int sectionNumber, List<Player> players)
        {

            int random = 0;
            int random2 = 0;

            // With a PlayerStarts list, player one takes a random index and player two takes a
            // different one when there is more than one start; for example with three starts, a
            // first draw of 1 forces draws until 0 or 2 comes up, while with one start both get
            // index 0.
            if (_stageParams.StageSections[sectionNumber].PlayerStarts != null)
            {
                random = new Random().Next(0, _stageParams.StageSections[sectionNumber].PlayerStarts.Count);
                int temprand;
                do
                {
                    temprand = new Random().Next(0, _stageParams.StageSections[sectionNumber].PlayerStarts.Count);
                } while (temprand == random && _stageParams.StageSections[sectionNumber].PlayerStarts.Count > 1);
                random2 = temprand;
            }

            int j = 0;
            // One robot in single-player modes, two in MULTIPLAYER; players[j] must exist for each
            // of them.
            while (j < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
            {
                Player player = players[j];
                
                SpawnableParameters_Player sp = new SpawnableParameters_Player();
                // Positions come from PlayerStarts when that list exists. Otherwise player two
                // uses PlayerStart2 unless it holds the all-float.MaxValue marker, in which case
                // it stands 10 units along Vector3.Right from PlayerStart; for example PlayerStart
                // (5,0,0) gives (15,0,0).
                if (_stageParams.StageSections[sectionNumber].PlayerStarts != null)
                {
                    if (j == 0)
                        sp.Position = _stageParams.StageSections[sectionNumber].PlayerStarts[random];
                    else
                        sp.Position = _stageParams.StageSections[sectionNumber].PlayerStarts[random2];
                }
                else if (j == 1 && _stageParams.StageSections[sectionNumber].PlayerStart2 == new Vector3(float.MaxValue, float.MaxValue, float.MaxValue))
                {
                    sp.Position = _stageParams.StageSections[sectionNumber].PlayerStart + j * Vector3.Right * 10f;
                }
                else if (j == 1)
                {
                    sp.Position = _stageParams.StageSections[sectionNumber].PlayerStart2;
                }
                else
                    sp.Position = _stageParams.StageSections[sectionNumber].PlayerStart;

                // The previous robot is removed before the new one replaces it in player.Robot.
                if (player.Robot != null)
                {
                    player.Robot.Remove();
                }
                player._overlayEnergyDisplay.ToDraw = true;
                // The robot class is found by reflection from "MM25D." plus RobotName;
                // Type.GetType returns null for an unknown name, and CreateInstance then throws.
                Robot k = (Robot)Activator.CreateInstance(Type.GetType("MM25D." + player.RobotName));
                k.UniqueName = player.RobotName;
                player.Robot = k;
                // The section's Reverse setting decides whether the robot spawns mirrored.
                sp.mirrored = _stageParams.StageSections[sectionNumber].Reverse;
                k.Init(sp); 
                

                // Calls Remove on each weapon the freshly initialised robot already holds, before
                // the character weapons below are appended.
                for (int i = 0; i < player.Robot.Weapons.Count; i++)
                {
                    player.Robot.Weapons[i].Remove();
                }

                // Each character branch appends its own buster first, so that weapon sits at index
                // 0, which becomes the starting weapon and gets the bar color.
                if (player.RobotName == "MegaMan")
                {
                    player.Robot.Weapons.Add(new MegaBuster());
                    player.Robot.Weapons[0].BarColor = new Color(0, 115, 247);
                }
                if (player.RobotName == "BadBoxArtMegaMan")
                {
                    player.Robot.Weapons.Add(new MegaBuster());
                    player.Robot.Weapons[0].BarColor = new Color(0, 115, 247);
                }
                if (player.RobotName == "ProtoMan")
                {
                    // ProtoMan gets the MegaBuster only when both KhatCheats[5] and
                    // Globals.MegaBuster are true, otherwise the generic buster.
                    if(Globals.KhatCheats[5] && Globals.MegaBuster)
                        player.Robot.Weapons.Add(new MegaBuster());
                    else
                        player.Robot.Weapons.Add(new GenericBuster());

                    player.Robot.Weapons[0].BarColor = new Color(216, 40, 0);
                }
                if (player.RobotName == "ShadowMan")
                {
                    player.Robot.Weapons.Add(new ShadowBladeBuster(true));
                }
                // DrLight, Roll and Bass also get one weapon per name in the saved weapons list,
                // each created by reflection from "MM25D." plus that name.
                if (player.RobotName == "DrLight")
                {
                    player.Robot.Weapons.Add(new GenericBuster());
                    player.Robot.Weapons[0].BarColor = Color.White;
                    player.Robot.Weapons[0].setDamageProjectiles(2);
                    List<String> robotsUnlocked = Configuration.Data.Save.weapons;
                    foreach (String enemyString in robotsUnlocked)
                    {
                        player.Robot.Weapons.Add((Weapon)Activator.CreateInstance(Type.GetType("MM25D." + enemyString)));
                    }
                }
                if (player.RobotName == "Roll")
                {
                    player.Robot.Weapons.Add(new GenericBuster());
                    player.Robot.Weapons[0].BarColor = Color.LightPink;
                    // Roll's buster has its projectile damage set to 3 and its shot limit set to
                    // 1.
                    player.Robot.Weapons[0].setDamageProjectiles(3);
                    player.Robot.Weapons[0].setMaxShots(1);
                    List<String> robotsUnlocked = Configuration.Data.Save.weapons;
                    foreach (String enemyString in robotsUnlocked)
                    {
                        player.Robot.Weapons.Add((Weapon)Activator.CreateInstance(Type.GetType("MM25D." + enemyString)));
                    }
                }
                if (player.RobotName == "Bass")
                {
                    player.Robot.Weapons.Add(new BassBuster());
                    player.Robot.Weapons[0].BarColor = new Color(248,152,56);
                    List<String> robotsUnlocked = Configuration.Data.Save.weapons;
                    foreach (String enemyString in robotsUnlocked)
                    {
                        player.Robot.Weapons.Add((Weapon)Activator.CreateInstance(Type.GetType("MM25D." + enemyString)));
                    }
                }
                #region give Robot weapons
                {
                    // Every character, including those without their own branch above, gets the
                    // boss weapons and Rush items that GiveWeapons grants.
                    GiveWeapons(player.Robot);
                }
                #endregion
                #region give Etank
                {
                    // Player one reads and writes etank1, player two etank2. When time attack sets
                    // an E-tank count, the E-tank is always added and the saved count is
                    // overwritten with that setting, cast to short.
                    if (j == 0)
                    {
                        if (Configuration.Data.Save.etank1 > 0 || (Globals._TimeAttackSettings.ETankCount > 0))
                        {
                            player.Robot.Weapons.Add(new ETank(player.Robot));
                        }
                        if ((Globals._TimeAttackSettings.ETankCount > 0))
                        {
                            Configuration.Data.Save.etank1 = (short)Globals._TimeAttackSettings.ETankCount;
                        }
                    }
                    else
                    {
                        if (Configuration.Data.Save.etank2 > 0 || (Globals._TimeAttackSettings.ETankCount > 0))
                        {
                            player.Robot.Weapons.Add(new ETank(player.Robot));
                        }
                        if ((Globals._TimeAttackSettings.ETankCount > 0))
                        {
                            Configuration.Data.Save.etank2 = (short)Globals._TimeAttackSettings.ETankCount;
                        }
                    }
                }
                #endregion

                // Index 0, the character buster added first, becomes the selected weapon, so every
                // robot needs at least one weapon by this point.
                player.Robot.Weapon = player.Robot.Weapons[0];
                player.SetWeaponColor();
                MM25DGame.Instance.Camera.RegisterRobot(player.Robot);
                player._overlayEnergyDisplay.SetEnergyImmediately();
                j++;
            }
            //(from game start) This assures that energy is persistent from stage-to-stage.
            for (int i = 0; i < MM25DGame.Instance.Players[0].Robot._weapons.Count; i++)
            {
                // Ammo is copied slot by slot from TempEnergy, so TempEnergy must have at least as
                // many entries as the robot has weapons; for example a robot with 12 weapons reads
                // TempEnergy[0] to TempEnergy[11].
                MM25DGame.Instance.Players[0].Robot._weapons[i].Ammo = MM25DGame.Instance.Players[0].TempEnergy[i];
            }
            //player 2
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                for (int i = 0; i < MM25DGame.Instance.Players[1].Robot._weapons.Count; i++)
                {
                    MM25DGame.Instance.Players[1].Robot._weapons[i].Ammo = MM25DGame.Instance.Players[1].TempEnergy[i];
                }
            }

            // Cutscene stages are matched by exact stage name, and their cutscene objects are
            // created after the players exist.
            if (StageS.GetStageName().Equals("BeforeFortressCutscene"))
            {
                new BeforeFortressCutScene();
            }
            if (StageS.GetStageName().Equals("BossDefeatedCutscene"))
            {
                new BossDefeatedCutScene(StageScreen.Instance._beatenboss);
            }
        }

        /// <summary>
        /// Appends boss weapons to a robot according to defeated stages, settings and game mode,
        /// then the two Rush items in certain stages and modes. Index 4 of defeatedStages grants no
        /// weapon in either branch.
        /// </summary>
        private void GiveWeapons(Robot r)
        {
            #region give Robot weapons
            {
                // In time attack each weapon is given when its stage was beaten or its matching
                // time-attack flag is on, and the BadBoxArtMegaMan substitutions below do not
                // apply.
                if (Globals._TimeAttackSettings.IsTimeAttack != 0)
                {
                    if (Configuration.Data.Save.defeatedStages[0] || (Globals._TimeAttackSettings.ShadowBladeEnabled))
                    {
                        r.Weapons.Add(new ShadowBladeBuster(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[1] || (Globals._TimeAttackSettings.SearchSnakeEnabled))
                    {
                        r.Weapons.Add(new SearchSnakeBuster(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[2] || (Globals._TimeAttackSettings.TimeSlowEnabled))
                    {
                        r.Weapons.Add(new TimeSlow(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[3] || (Globals._TimeAttackSettings.PharaoShotEnabled))
                    {
                        r.Weapons.Add(new PharaohShotBuster(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[5] || (Globals._TimeAttackSettings.StarCrashEnabled))
                    {
                        r.Weapons.Add(new StarCrashBuster(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[6] || (Globals._TimeAttackSettings.QuickBoomerangEnabled))
                    {
                        r.Weapons.Add(new QuickBoomerangBuster(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[7] || (Globals._TimeAttackSettings.TornadoBlowEnabled))
                    {
                        r.Weapons.Add(new TornadoBlow(true));
                    }
                    if (Configuration.Data.Save.defeatedStages[8] || (Globals._TimeAttackSettings.LaserTridentEnabled))
                    {
                        r.Weapons.Add(new LaserTridentBuster(true));
                    }
                }
                else
                {
                    // Outside time attack, each index from 0 to 8 grants its weapon when that
                    // stage was beaten, or when any of the global conditions holds: KhatCheats[2],
                    // VERSUS with StartingWeapons 1, CHALLENGE mode, or a stage name containing
                    // "spark". The global conditions grant every weapon.
                    for (int i = 0; i <= 8; i++)
                    {
                        if (Configuration.Data.Save.defeatedStages[i] || Globals.KhatCheats[2] || (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.StartingWeapons == 1) || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE || StageScreen.Instance.StageName().ToLower().Contains("spark")))
                        {
                            if (i == 0)
                            {
                                r.Weapons.Add(new ShadowBladeBuster(true));
                            }
                            if (i == 1)
                            {
                                r.Weapons.Add(new SearchSnakeBuster(true));
                            }
                            if (i == 2)
                            {
                                r.Weapons.Add(new TimeSlow(true));
                            }
                            if (i == 3)
                            {
                                r.Weapons.Add(new PharaohShotBuster(true));
                            }
                            if (i == 5)
                            {
                                // BadBoxArtMegaMan gets its own replacement weapons for indexes 5,
                                // 6 and 7; every other robot gets the standard ones.
                                if (r is BadBoxArtMegaMan)
                                    r.Weapons.Add(new PowerStone(true));
                                else
                                    r.Weapons.Add(new StarCrashBuster(true));
                            }
                            if (i == 6)
                            {
                                if (r is BadBoxArtMegaMan)
                                    r.Weapons.Add(new BelmontBoomerang(true));
                                else
                                    r.Weapons.Add(new QuickBoomerangBuster(true));
                            }
                            if (i == 7)
                            {
                                if (r is BadBoxArtMegaMan)
                                    r.Weapons.Add(new BBAMTornadoBuster(true));
                                else
                                    r.Weapons.Add(new TornadoBlow(true));
                            }
                            if (i == 8)
                            {
                                r.Weapons.Add(new LaserTridentBuster(true));
                            }
                        }
                    }

                }
            }
            #endregion
            //Roll has rush weapons so Mega should too
            if (StageParameters.ModelAsset.ToLower().Contains("wily") || (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.StartingWeapons == 1) || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE || StageParameters.ModelAsset.ToLower().Contains("spark")))
            {
                // Rush Coil and Rush Jet are added when the model asset name contains "wily" or
                // "spark", in VERSUS with StartingWeapons 1, or in CHALLENGE mode.
                r.Weapons.Add(new RushCoilBuster());
                r.Weapons.Add(new RushJetBuster());
            }
        }

        /// <summary>
        /// Only players that still have a robot are touched: the robot is removed and the player
        /// reset.
        /// </summary>
        private void RemovePlayers()
        {
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                Player player = MM25DGame.Instance.Players[i];
                if (player.Robot != null)
                {
                    player.Robot.Remove();
                    player.Reset();
                }
            }
        }


        /// <summary>
        /// Advances _currentSectionID by one and enables physics for the previous, current and next
        /// sections, capped by the section count. The flag is false only for the first index of the
        /// window, and is set to true even when a negative index is skipped; for example the first
        /// call goes from -1 to 0, skips -1, then enables sections 0 and 1 with true.
        /// </summary>
        public void ActivateNextSection(int sectionToStart)
        {
            
            bool activateleft = false;
            _currentSectionID++;
            for (int i = _currentSectionID - 1; i < _currentSectionID + 2 && i < _stageSections.Count; i++)
            {
                if (i >= 0)
                _stageSections.Find(ss => ss.ID == i).EnablePhysics(activateleft);
                activateleft = true;
            }
        }

        /// <summary>
        /// Only models that ShouldBeIncluded accepts are loaded, so GetSingleModel can miss a name
        /// that was filtered out.
        /// </summary>
        private void LoadSingleModels()
        {
            foreach (string model in _stageParams.SingleModels)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(model))
                {
                    ModelInfo modelInf = new ModelInfo();
                    modelInf.Name = model;
                    modelInf.Model = contentM.Load<Model>(model);
                    _singleModels.Add(modelInf);
                }
            }
        }

        /// <summary>
        /// Returns the first model whose name contains the given text, case-insensitively; for
        /// example "crate" matches "Models/BigCrate". When nothing matches, Find returns a default
        /// ModelInfo with a null Name and Model.
        /// </summary>
        public ModelInfo GetSingleModel(string name)
        {
            return _singleModels.Find(mi => mi.Name.ToLower().Contains(name.ToLower()));
        }

        /// <summary>
        /// Removes each component whose UniqueName equals a dynamic mesh name configured for the
        /// section. After Remove the index steps back one, so the component that shifted into the
        /// freed slot is still checked.
        /// </summary>
        private void RemoveDinamicMeshObjects(int section)
        {
            foreach (DynamicMeshParameters dmp in _stageParams.StageSections[section].DynamicMeshes)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    DynamicMeshObject dmo = MM25DGame.Instance.Components[c] as DynamicMeshObject;
                    if (dmo != null && dmo.UniqueName.Equals(dmp.Name))
                    {
                        dmo.DoDeactivate(null);
                        dmo.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Builds each included dynamic mesh from the first mesh of its template model. The mesh
        /// Tag must hold a BoundingBox, whose size gives a kinematic box placed at the configured
        /// position.
        /// </summary>
        private void CreateDynamicMeshObjects(int sectionToStart)
        {
            foreach (DynamicMeshParameters dmos in _stageParams.StageSections[sectionToStart].DynamicMeshes)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(dmos.Name))
                {
                    ModelMesh msh = GetSingleModel(dmos.ModelName).Model.Meshes[0];
                    BoundingBox bbox = (BoundingBox)msh.Tag;
                    Vector3 dimens = bbox.Max - bbox.Min;
                    Box box = new Box(dmos.Position, dimens.X, dimens.Y, dimens.Z);
                    box.BecomeKinematic();
                    DynamicMeshObject dmo = new DynamicMeshObject(msh,box,this);
                    dmo.SetRotation(dmos.Rotation);
                    dmo.Name = dmos.Name;
                    // The object is registered under both UniqueName and Name, so triggers may
                    // target it by either.
                    SetActivatable(dmo, dmo.UniqueName);
                    SetActivatable(dmo, dmo.Name);
                    #region create Dynamic Mesh Controller
                    // Controller and initializer classes are created by reflection from "MM25D."
                    // plus the configured class names; the controller is attached and initialised
                    // before the initializer runs.
                    DynamicMeshObjectControllerBase c = (DynamicMeshObjectControllerBase)Activator.CreateInstance(Type.GetType("MM25D." + dmos.Controller.Params.ClassName));
                    dmo.Controller = c;
                    c.Init(dmos.Controller.Params, dmo);
                    #endregion
                    #region Initialize Dynamic Mesh object
                    DynamicMeshObjectInitializerBase i = (DynamicMeshObjectInitializerBase)Activator.CreateInstance(Type.GetType("MM25D." + dmos.InitializerName));
                    i.Initialize(dmo);
                    dmo.Initializer = i;
                    #endregion

                    // The body joins the physics simulation only after controller and initializer
                    // are set up.
                    MM25DGame.Instance.PhysicsSystem.Add(dmo.Body);

                    // Objects configured to start deactivated are switched off through their
                    // controller after full setup, so they still exist and can be activated later.
                    if (dmos.StartsDeActivated)
                    {
                        c.Deactivate();
                    }
                }
            }
        }


        /// <summary>
        /// Removes doors of the section by exact UniqueName match, stepping the index back after
        /// each removal.
        /// </summary>
        private void RemoveDoors(int section)
        {
            foreach (DoorParameters dp in _stageParams.StageSections[section].Doors)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.Door d = MM25DGame.Instance.Components[c] as MM25D.StageObjects.Door;
                    if (d != null && d.UniqueName.Equals(dp.Name))
                    {
                        d.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Reset on every falling platform initializer in the component list.
        /// </summary>
        public void ResetFallingPlatforms ()
        {
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is DynamicMeshObjectInitializer_FallingPlatform)
                    ((DynamicMeshObjectInitializer_FallingPlatform)gc).Reset();
            }
        }

        /// <summary>
        /// Rebuilds destroyable blocks from the model so broken ones come back. Matching blocks are
        /// gathered first and removed afterwards, because removing from Components while
        /// enumerating it would break the loop.
        /// </summary>
        public void ResetDestroyableBlocks()
        {
            System.Collections.ArrayList meshObjects = new System.Collections.ArrayList();
            foreach (IGameComponent gc in MM25DGame.Instance.Components)
            {
                MeshObject meshObject = gc as MeshObject;
                if (meshObject != null && (meshObject.Body.Tag as EntityTag).Type == EntityTag.EntityType.DestroyableBlock)
                {
                    meshObjects.Add(meshObject);
                }
            }
            foreach (MeshObject meshObject in meshObjects)
            {
                meshObject.Remove();
            }
            // New blocks come from meshes whose lowercased name contains "destroyable_block";
            // CreateMeshBlock registers each new block with the triggers.
            foreach (ModelMesh msh in _model.Meshes)
            {
                if (msh.Name.ToLower().Contains("destroyable_block") && MM25DGame.Instance.ShouldBeIncluded(msh.Name))
                {
                    MeshObject og = CreateMeshBlock(msh);
                    DynamicMeshObjectInitializer_DestroyableBlock i = new DynamicMeshObjectInitializer_DestroyableBlock();
                    i.Initialize(og);
                }
            }
        }
        /// <summary>
        /// Clears the Used flag of every teleporter so each one can fire again.
        /// </summary>
        public void ResetTeleporters()
        {
            foreach (IGameComponent gc in MM25DGame.Instance.Components)
            {
                DynamicMeshObjectInitializer_Teleporter i = gc as DynamicMeshObjectInitializer_Teleporter;
                if (i != null)
                {
                    i.Used = false;
                }
            }
        }
        /// <summary>
        /// Rebuilds destroyable space blocks the same way, except those whose UniqueName contains
        /// "wahwee" (case-sensitive): they stay in place, and the ones also containing
        /// "destroyable" get SetWahweeWiresAndDoor instead.
        /// </summary>
        public void ResetDestroyableSpaceBlocks()
        {
            System.Collections.ArrayList meshObjects = new System.Collections.ArrayList();
            foreach (IGameComponent gc in MM25DGame.Instance.Components)
            {
                MeshObject meshObject = gc as MeshObject;
                if (meshObject != null && (meshObject.Body.Tag as EntityTag).Type == EntityTag.EntityType.DestroyableSpaceBlock && !meshObject.UniqueName.Contains("wahwee"))
                {
                    meshObjects.Add(meshObject);
                }
            }
            foreach (MeshObject meshObject in meshObjects)
            {
                meshObject.Remove();
            }
            foreach (IGameComponent ic in MM25DGame.Instance.Components)
            {
                MeshObject m = ic as MeshObject;
                if (m != null && m.UniqueName.Contains("wahwee") && m.UniqueName.Contains("destroyable"))
                {
                    m.SetWahweeWiresAndDoor();
                }
            }
            foreach (ModelMesh msh in _model.Meshes)
            {
                // Meshes with "wahwee" in their lowercased name are skipped, since their blocks
                // were kept above.
                if (msh.Name.ToLower().Contains("destroyable_spaceblock") && !msh.Name.ToLower().Contains("wahwee") && MM25DGame.Instance.ShouldBeIncluded(msh.Name))
                {
                    MeshObject og = CreateMeshBlock(msh);
                    DynamicMeshObjectInitializer_DestroyableSpaceBlock i = new DynamicMeshObjectInitializer_DestroyableSpaceBlock();
                    i.Initialize(og);
                }
            }
        }

        /// <summary>
        /// Door parameters whose name contains "hammer" (case-sensitive) create a Hammer, which is
        /// not registered with SetActivatable; all others create a Door that is.
        /// </summary>
        private void CreateDoors(int sectionToStart)
        {
            foreach (DoorParameters dp in _stageParams.StageSections[sectionToStart].Doors)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(dp.Name))
                {
                    if (dp.Name.Contains("hammer"))
                    {
                        MM25D.StageObjects.Hammer o = new MM25D.StageObjects.Hammer(this);
                        o.Parameters = dp;
                        o.Init();
                        MM25DGame.Instance.Components.Add(o);
                    }
                    else
                    {
                        MM25D.StageObjects.Door d = new MM25D.StageObjects.Door(this);
                        d.Parameters = dp;
                        d.Init();
                        MM25DGame.Instance.Components.Add(d);
                        SetActivatable(d, d.UniqueName);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Sections without a PlayerRotations list have nothing to remove.
        /// </summary>
        private void RemovePlayerRotations(int section)
        {
            if (_stageParams.StageSections[section].PlayerRotations == null)
                return;
            foreach (PlayerRotationParameters prp in _stageParams.StageSections[section].PlayerRotations)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.PlayersRotate pr = MM25DGame.Instance.Components[c] as MM25D.StageObjects.PlayersRotate;
                    if (pr != null && pr.UniqueName.Equals(prp.Name))
                    {
                        pr.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Creates one rotation object per included entry and registers it with the triggers.
        /// </summary>
        private void CreatePlayerRotations(int sectionToStart)
        {

            if (_stageParams.StageSections[sectionToStart].PlayerRotations == null)
                return;
            foreach (PlayerRotationParameters prp in _stageParams.StageSections[sectionToStart].PlayerRotations)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(prp.Name))
                {
                    MM25D.StageObjects.PlayersRotate pr = new MM25D.StageObjects.PlayersRotate(prp);
                    SetActivatable(pr, pr.UniqueName);
                }
            }
        }

        /// <summary>
        /// Removes bomb rows whose UniqueName equals a configured row name; a null list means
        /// nothing to remove.
        /// </summary>
        private void RemoveBombrows(int section)
        {
            if (_stageParams.StageSections[section].BombRows == null)
                return;
            foreach (BombRowParameters p in _stageParams.StageSections[section].BombRows)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.BombRow br = MM25DGame.Instance.Components[c] as MM25D.StageObjects.BombRow;
                    if (br != null && br.UniqueName.Equals(p.Name))
                    {
                        br.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Each bomb row receives its parameters before Init and is added to Components and
        /// registered with the triggers.
        /// </summary>
        private void CreateBombrows(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].BombRows == null)
                return;
            foreach (BombRowParameters p in _stageParams.StageSections[sectionToStart].BombRows)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.BombRow br = new MM25D.StageObjects.BombRow(this);
                    br.Parameters = p;
                    br.Init();
                    MM25DGame.Instance.Components.Add(br);
                    SetActivatable(br, br.UniqueName);
                }
            }
        }

        /// <summary>
        /// Removes disappearing block groups of the section by exact UniqueName match.
        /// </summary>
        private void RemoveDissapearingBlocks(int section)
        {
            if (_stageParams.StageSections[section].DisappearingBlocks == null)
                return;
            foreach (DisappearingBlockGroupParameters p in _stageParams.StageSections[section].DisappearingBlocks)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.DisappearingBlockGroup bg = MM25DGame.Instance.Components[c] as MM25D.StageObjects.DisappearingBlockGroup;
                    if (bg != null && bg.UniqueName.Equals(p.Name))
                    {
                        bg.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Disappearing block groups are added to Components but not passed to SetActivatable here.
        /// </summary>
        private void CreateDisappearingBlocks(int sectionToStart)
        {
            foreach (DisappearingBlockGroupParameters p in _stageParams.StageSections[sectionToStart].DisappearingBlocks)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.DisappearingBlockGroup bg = new MM25D.StageObjects.DisappearingBlockGroup(this);
                    bg.Parameters = p;
                    bg.Init();
                    MM25DGame.Instance.Components.Add(bg);
                }
            }
        }

        /// <summary>
        /// Steam groups are created from the section list when it is present; they are not
        /// registered with the triggers.
        /// </summary>
        private void CreateSteamGroups(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].Steams == null)
                return;
            foreach (SteamGroupParameters p in _stageParams.StageSections[sectionToStart].Steams)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.SteamGroup bg = new MM25D.StageObjects.SteamGroup(this);
                    bg.Parameters = p;
                    bg.Init();
                    MM25DGame.Instance.Components.Add(bg);
                }
            }
        }

        /// <summary>
        /// Water platform groups are created from the section list when it is present; they are not
        /// registered with the triggers.
        /// </summary>
        private void CreateWaterPlatforms(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].WaterPlatforms == null)
                return;
            foreach (WaterPlatformParameters p in _stageParams.StageSections[sectionToStart].WaterPlatforms)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.WaterPlatformGroup bg = new MM25D.StageObjects.WaterPlatformGroup(this);
                    bg.Parameters = p;
                    bg.Init();
                    MM25DGame.Instance.Components.Add(bg);
                }
            }
        }

        /// <summary>
        /// Bubble groups are created from the section list when it is present; they are not
        /// registered with the triggers.
        /// </summary>
        private void CreateBubbleGroups(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].Bubbles == null)
                return;
            foreach (BubblesParameters p in _stageParams.StageSections[sectionToStart].Bubbles)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.BubbleGroup bg = new MM25D.StageObjects.BubbleGroup(this);
                    bg.Parameters = p;
                    bg.Init();
                    MM25DGame.Instance.Components.Add(bg);
                }
            }
        }

        /// <summary>
        /// Asteroid groups are created and, unlike the steam, water and bubble groups, registered
        /// with the triggers.
        /// </summary>
        private void CreateAsteroidGroups(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].Asteroids == null)
                return;
            foreach (AsteroidParameters p in _stageParams.StageSections[sectionToStart].Asteroids)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    MM25D.StageObjects.AsteroidGroup bg = new MM25D.StageObjects.AsteroidGroup(this);
                    bg.Parameters = p;
                    bg.Init();
                    MM25DGame.Instance.Components.Add(bg);
                    SetActivatable(bg, bg.UniqueName);
                }
            }
        }

        /// <summary>
        /// Removes steam groups of the section by exact UniqueName match.
        /// </summary>
        private void RemoveSteamGroups(int section)
        {
            if (_stageParams.StageSections[section].Steams == null)
                return;
            foreach (SteamGroupParameters p in _stageParams.StageSections[section].Steams)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.SteamGroup bg = MM25DGame.Instance.Components[c] as MM25D.StageObjects.SteamGroup;
                    if (bg != null && bg.UniqueName.Equals(p.Name))
                    {
                        bg.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes water platform groups of the section by exact UniqueName match.
        /// </summary>
        private void RemoveWaterPlatformGroups(int section)
        {
            if (_stageParams.StageSections[section].WaterPlatforms == null)
                return;
            foreach (WaterPlatformParameters p in _stageParams.StageSections[section].WaterPlatforms)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.WaterPlatformGroup bg = MM25DGame.Instance.Components[c] as MM25D.StageObjects.WaterPlatformGroup;
                    if (bg != null && bg.UniqueName.Equals(p.Name))
                    {
                        bg.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the section's bubble groups by name, then calls the general RemoveBubbles, which
        /// clears every bubble and bubble group whatever section it belongs to.
        /// </summary>
        private void RemoveBubbles(int section)
        {
            if (_stageParams.StageSections[section].Bubbles == null)
                return;
            foreach (BubblesParameters p in _stageParams.StageSections[section].Bubbles)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.BubbleGroup bg = MM25DGame.Instance.Components[c] as MM25D.StageObjects.BubbleGroup;
                    if (bg != null && bg.UniqueName.Equals(p.Name))
                    {
                        bg.Remove();
                        c--;
                    }
                }
            }
            RemoveBubbles();
        }

        /// <summary>
        /// Gathers small bubbles, big bubbles and bubble groups in one pass, then removes them
        /// afterwards so the component collection is not changed while it is enumerated.
        /// </summary>
        private void RemoveBubbles()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.SmallBubble> sms = new List<MM25D.StageObjects.SmallBubble>();
            List<MM25D.StageObjects.BigBubble> bs = new List<MM25D.StageObjects.BigBubble>();
            List<MM25D.StageObjects.BubbleGroup> bgs = new List<MM25D.StageObjects.BubbleGroup>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.SmallBubble)
                {
                    sms.Add((MM25D.StageObjects.SmallBubble)gc);
                }
                if (gc is MM25D.StageObjects.BigBubble)
                {
                    bs.Add((MM25D.StageObjects.BigBubble)gc);
                }
                if (gc is MM25D.StageObjects.BubbleGroup)
                {
                    bgs.Add(gc as MM25D.StageObjects.BubbleGroup);
                }
            }
            foreach (MM25D.StageObjects.SmallBubble b in sms)
            {
                b.Remove();
            }
            foreach (MM25D.StageObjects.BigBubble b in bs)
            {
                b.Remove();
            }
            foreach (MM25D.StageObjects.BubbleGroup b in bgs)
            {
                b.Remove();
            }
        }

        /// <summary>
        /// Removes asteroid groups of the section by exact UniqueName match.
        /// </summary>
        private void RemoveAsteroids(int section)
        {
            if (_stageParams.StageSections[section].Asteroids == null)
                return;
            foreach (AsteroidParameters p in _stageParams.StageSections[section].Asteroids)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    MM25D.StageObjects.AsteroidGroup bg = MM25DGame.Instance.Components[c] as MM25D.StageObjects.AsteroidGroup;
                    if (bg != null && bg.UniqueName.Equals(p.Name))
                    {
                        bg.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every single asteroid and every asteroid group, gathered first and removed
        /// afterwards.
        /// </summary>
        private void RemoveAsteroids()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.Asteroid> ts = new List<MM25D.StageObjects.Asteroid>();
            List<MM25D.StageObjects.AsteroidGroup> tgs = new List<MM25D.StageObjects.AsteroidGroup>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.Asteroid)
                {
                    ts.Add((MM25D.StageObjects.Asteroid)gc);
                }
                if (gc is MM25D.StageObjects.AsteroidGroup)
                {
                    tgs.Add(gc as MM25D.StageObjects.AsteroidGroup);
                }
            }
            foreach (MM25D.StageObjects.Asteroid t in ts)
            {
                t.Remove();
            }
            foreach (MM25D.StageObjects.AsteroidGroup t in tgs)
            {
                t.Remove();
            }
        }

        /// <summary>
        /// Kills every Robot component through KillNoPowerUp, except a ProtoMan that reports itself
        /// as player-controlled.
        /// </summary>
        public void RemoveEnemies()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<Robot> rs = new List<Robot>();
            foreach (GameComponent gc in comps)
            {
                if (gc is Robot)
                {
                    if (gc is ProtoMan && (gc as ProtoMan).IsaPlayerControlledRobot())
                        continue;
                    rs.Add(gc as Robot);
                }
            }
            foreach (Robot r in rs)
            {
                r.KillNoPowerUp();
            }
        }

        /// <summary>
        /// Removes every steam object and steam group, gathered first and removed afterwards.
        /// </summary>
        private void RemoveSteams()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.Steam> ss = new List<MM25D.StageObjects.Steam>();
            List<MM25D.StageObjects.SteamGroup> sgs = new List<MM25D.StageObjects.SteamGroup>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.Steam)
                {
                    ss.Add((MM25D.StageObjects.Steam)gc);
                }
                if (gc is MM25D.StageObjects.SteamGroup)
                {
                    sgs.Add(gc as MM25D.StageObjects.SteamGroup);
                }
            }
            foreach (MM25D.StageObjects.Steam s in ss)
            {
                s.Remove();
            }
            foreach (MM25D.StageObjects.SteamGroup s in sgs)
            {
                s.Remove();
            }
        }
        
        /// <summary>
        /// Removes every water platform and water platform group, gathered first and removed
        /// afterwards.
        /// </summary>
        private void RemoveWaterPlatforms()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.WaterPlatform> sgs = new List<MM25D.StageObjects.WaterPlatform>();
            List<MM25D.StageObjects.WaterPlatformGroup> sggs = new List<MM25D.StageObjects.WaterPlatformGroup>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.WaterPlatform)
                {
                    sgs.Add((MM25D.StageObjects.WaterPlatform)gc);
                }
                if (gc is MM25D.StageObjects.WaterPlatformGroup)
                {
                    sggs.Add(gc as MM25D.StageObjects.WaterPlatformGroup);
                }
            }
            foreach (MM25D.StageObjects.WaterPlatform s in sgs)
            {
                s.Remove();
            }
            foreach (MM25D.StageObjects.WaterPlatformGroup s in sggs)
            {
                s.Remove();
            }
        }

        /// <summary>
        /// Removes rafts of the section whose UniqueName equals a configured raft name.
        /// </summary>
        private void RemoveRafts(int section)
        {
            if (_stageParams.StageSections[section].Rafts == null)
                return;
            foreach (RaftParameters rp in _stageParams.StageSections[section].Rafts)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    Raft r = MM25DGame.Instance.Components[c] as Raft;
                    if (r != null && r.UniqueName.Equals(rp.Name))
                    {
                        r.Remove();
                        c--;
                    }
                }
            }
        }

        /// <summary>
        /// At most one raft exists at a time: creation stops if any Raft component is already
        /// present, and only the first included raft parameter of the section is used.
        /// </summary>
        private void CreateRafts(int sectionToStart)
        {
            if (_stageParams.StageSections[sectionToStart].Rafts == null)
                return;
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is Raft)
                {
                    return;
                }
            }
            foreach (RaftParameters p in _stageParams.StageSections[sectionToStart].Rafts)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(p.Name))
                {
                    Raft r = new Raft();
                    r.Parameters = p;
                    r.Init(p);
                    SetActivatable(r, r.UniqueName);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes double buttons and single buttons of the section by exact UniqueName, each list
        /// checked for null on its own.
        /// </summary>
        private void RemoveButtons(int section)
        {
            if (_stageParams.StageSections[section].DoubleButtons != null)
            {
                foreach (DoubleButtonParameters dp in _stageParams.StageSections[section].DoubleButtons)
                {
                    for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                    {
                        MM25D.StageObjects.DoubleButton b = MM25DGame.Instance.Components[c] as MM25D.StageObjects.DoubleButton;
                        if (b != null && b.UniqueName.Equals(dp.Name))
                        {
                            b.Remove();
                            c--;
                        }
                    }
                }
            }
            if (_stageParams.StageSections[section].Buttons != null)
            {
                foreach (ButtonParameters bp in _stageParams.StageSections[section].Buttons)
                {
                    for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                    {
                        MM25D.StageObjects.Button b = MM25DGame.Instance.Components[c] as MM25D.StageObjects.Button;
                        if (b != null && b.UniqueName.Equals(bp.Name))
                        {
                            b.Remove();
                            c--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates double buttons and then plain buttons for the section, adding each to Components
        /// and registering it with the triggers.
        /// </summary>
        private void CreateButtons(int sectionToStart)
        {
            foreach (DoubleButtonParameters dp in _stageParams.StageSections[sectionToStart].DoubleButtons)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(dp.Name))
                {
                    MM25D.StageObjects.DoubleButton b = new MM25D.StageObjects.DoubleButton(this);
                    b.Parameters = dp;
                    b.Init();
                    MM25DGame.Instance.Components.Add(b);
                    SetActivatable(b, b.UniqueName);
                }
            }
            foreach (ButtonParameters dp in _stageParams.StageSections[sectionToStart].Buttons)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(dp.Name))
                {
                    MM25D.StageObjects.Button b = new MM25D.StageObjects.Button(this, false);
                    b.Parameters = dp;
                    b.Init();
                    MM25DGame.Instance.Components.Add(b);
                    SetActivatable(b, b.UniqueName);
                }
            }
        }

        /// <summary>
        /// Spawners are matched by the UniqueName in their parameter block.
        /// </summary>
        private void RemoveSpawners(int section)
        {
            foreach (SpawnerParameters prm in _stageParams.StageSections[section].Spawner)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    Spawner spawner = MM25DGame.Instance.Components[c] as Spawner;
                    if (spawner != null && spawner.UniqueName.Equals(prm.Params.UniqueName))
                    {
                        spawner.Remove();
                        c--;
                    }
                }
            }
        }

        private void CreateSpawner(int sectionToStart)
        {
            foreach (SpawnerParameters prm in _stageParams.StageSections[sectionToStart].Spawner)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(prm.Params.UniqueName))
                {
                    // The spawner class name comes from the parameters and is resolved through
                    // Type.GetType, so it must name a loadable type.
                    Spawner spawner = (Spawner)Activator.CreateInstance(Type.GetType(prm.Params.GetClassName()));
                    spawner.Init(prm.Params);
                    SetActivatable(spawner, spawner.UniqueName);
                }
            }
        }

        /// <summary>
        /// Power-ups of a section are matched by exact equality between the sprite body position
        /// and the configured position, so one that has moved at all is not removed here.
        /// </summary>
        private void RemovePowerUps(int section)
        {
            if (_stageParams.StageSections[section].PowerUps == null)
                return;
            foreach (PowerUpParameters pup in _stageParams.StageSections[section].PowerUps)
            {
                for (int c = 0; c < MM25DGame.Instance.Components.Count; c++)
                {
                    PowerUp p = MM25DGame.Instance.Components[c] as PowerUp;
                    if (p != null && p.Sprite.Body.Position == pup.Position)
                    {
                        p.Remove();
                        c--;
                    }
                }
            }
        }

        
        /// <summary>
        /// In VERSUS games a single PowerUpSpawner uses the first four stage-level power-up
        /// positions, so that list needs at least four entries; other game types create the
        /// section's own power-ups.
        /// </summary>
        private void CreatePowerUps(int sectionToStart)
        {
            if (MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                PowerUpSpawner spawner = new PowerUpSpawner();
                SpawnableParameters_PowerUpSpawner spawpara = new SpawnableParameters_PowerUpSpawner();
                spawpara.spawnPoint1 = _stageParams.PowerUps[0].Position;
                spawpara.spawnPoint2 = _stageParams.PowerUps[1].Position;
                spawpara.spawnPoint3 = _stageParams.PowerUps[2].Position;
                spawpara.spawnPoint4 = _stageParams.PowerUps[3].Position;
                spawner.Init(spawpara);
            }
            else
            {
                foreach (PowerUpParameters pup in _stageParams.StageSections[sectionToStart].PowerUps)
                {
                    if (MM25DGame.Instance.ShouldBeIncluded(pup.name))
                    {
                        PowerUp p = new PowerUp(pup.Position);
                        // The configured integer becomes a PowerUpType through Enum.ToObject.
                        p.PowerUpType = (PowerUpType)Enum.ToObject(typeof(PowerUpType), pup.Type);
                        p.Sprite.RotateZ = pup.XAxis;
                        // On the X axis the mirrored flag turns into a full Z rotation, otherwise
                        // into a horizontal mirror.
                        if (pup.XAxis)
                        {
                            p.Sprite.FullRotateZ = pup.mirrored;
                        }
                        else
                        {
                            p.Sprite.MirrorHz = pup.mirrored;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every PowerUp, static and non-static alike; only CHALLENGE mode uses this.
        /// </summary>
        private void RemovePowerUpsChallenge()
        {
            List<PowerUp> pss = new List<PowerUp>();
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is PowerUp)
                {
                    pss.Add((PowerUp)gc);
                }
            }
            foreach (PowerUp p in pss)
            {
                p.Remove();
            }
        }

        /// <summary>
        /// Creates the stage-level power-ups marked static. For types 12 and above the saved
        /// Secrets entry at Type - 12 is checked; for example type 14 reads Secrets[2], and when
        /// that is already true the PowerUp is constructed but its type, static flag and sprite
        /// settings are not set.
        /// </summary>
        private void CreateSPowerUps()
        {
            foreach (PowerUpParameters pup in _stageParams.PowerUps)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(pup.name))
                {
                    PowerUp p = new PowerUp(pup.Position);
                    if (pup.Type < 12 || !Configuration.Data.Save.Secrets[pup.Type - 12])
                    {
                        p.PowerUpType = (PowerUpType)Enum.ToObject(typeof(PowerUpType), pup.Type);
                        p.isStatic = true;
                        p.Sprite.RotateZ = pup.XAxis;
                        if (pup.XAxis)
                        {
                            // On the X axis a horizontal mirror is applied only when the entry is
                            // not mirrored, the inverse of the other branch.
                            if(!pup.mirrored)
                                p.Sprite.MirrorHz = true;
                        }
                        else
                        {
                            p.Sprite.MirrorHz = pup.mirrored;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stages whose name contains "Wily1" get the Wahwee boss intro; other stages get the
        /// standard boss intro unless the boss room name contains "None".
        /// </summary>
        private void CreateBossRoom()
        {
            if(StageS.GetStageName().Contains("Wily1"))
                new WahweeBossIntroControl(_stageParams.BossRoom);
            else if (!_stageParams.BossRoom.Name.Contains("None"))
            {
                new BossIntroControl(_stageParams.BossRoom);
            }
        }

        /// <summary>
        /// Removes every boss intro control, gathered first and removed afterwards.
        /// </summary>
        private void RemoveBossRoom()
        {
            List<BossIntroControl> bs = new List<BossIntroControl>();
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is BossIntroControl)
                {
                    bs.Add((BossIntroControl)gc);
                }
            }
            foreach (BossIntroControl b in bs)
            {
                b.Remove();
            }
        }

        /// <summary>
        /// Creates a CameraSwitch for each included camera scope and registers it with the
        /// triggers.
        /// </summary>
        private void CreateCameraSwitches()
        {
            foreach (CameraScopeParameters csp in _stageParams.CameraSwitches)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(csp.Name))
                {
                    CameraSwitch cs = new CameraSwitch(csp);
                    SetActivatable(cs, cs.UniqueName);
                }
            }
        }

        /// <summary>
        /// Links an object to every trigger target whose TargetName equals the name exactly
        /// (case-sensitive). One name can be linked from several triggers. An object that is not an
        /// IActivatable is passed as null through the as cast.
        /// </summary>
        public void SetActivatable(object o, string name)
        {
            foreach (TriggerObject t in triggers)
            {
                foreach (Trigger tg in t.ToActivate())
                {
                    if (tg.TargetName.Equals(name))
                    {
                        t.SetActivatable(tg, o as IActivatable);
                    }
                }
            }
        }

        private void CreateTriggers()
        {
            // A new list on every call, so triggers from an earlier Setups run are no longer
            // searched by SetActivatable.
            triggers = new List<TriggerObject>();
            for (int i = 0; i < _stageParams.TriggerObjects.Count; i++)
            {
                TriggerObjectParameters tp = _stageParams.TriggerObjects[i];
                if (MM25DGame.Instance.ShouldBeIncluded(tp.Name))
                {
                    TriggerObject t = new TriggerObject(tp);
                    triggers.Add(t);
                }
            }
                
        }

        /// <summary>
        /// Creates a SectionSwitch for each included switcher and registers it with the triggers.
        /// </summary>
        private void CreateSectionSwitchers()
        {
            foreach (SectionSwitcherParameters ssp in _stageParams.SectionSwitchers)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(ssp.Name))
                {
                    SectionSwitch ss = new SectionSwitch(ssp);
                    SetActivatable(ss, ss.UniqueName);
                }
            }
        }

        /// <summary>
        /// Creates physics blocks for meshes whose lowercased name marks them as special. Each mesh
        /// goes through every block of ifs on its own, so one name can match more than one of them.
        /// </summary>
        private void CreateSpecialBlocks()
        {
            foreach (ModelMesh msh in _model.Meshes)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(msh.Name))
                {
                    // Destroyable block, for classic stuff.
                    if (msh.Name.ToLower().Contains("destroyable_block"))
                    {
                        MeshObject og = CreateMeshBlock(msh);
                        DynamicMeshObjectInitializer_DestroyableBlock i = new DynamicMeshObjectInitializer_DestroyableBlock();
                        i.Initialize(og);
                        SetActivatable(og, og.UniqueName);
                    }

                    if (msh.Name.ToLower().Contains("undestroyable_block"))
                    {
                        MeshObject og = CreateMeshBlock(msh);
                        DynamicMeshObjectInitializer_UnDestroyableBlock i = new DynamicMeshObjectInitializer_UnDestroyableBlock();
                        i.Initialize(og);
                        SetActivatable(og, og.UniqueName);
                    }

                    if (msh.Name.ToLower().Contains("destroyable_spaceblock"))
                    {
                        MeshObject og = CreateMeshBlock(msh);
                        DynamicMeshObjectInitializer_DestroyableSpaceBlock i = new DynamicMeshObjectInitializer_DestroyableSpaceBlock();
                        i.Initialize(og);
                        SetActivatable(og, og.UniqueName);
                    }

                    // Inside this chain the first matching key wins, so order matters; for example
                    // "devilwater_" is checked before "water_" and therefore gets a plain block
                    // instead of a water initializer.
                    if (msh.Name.ToLower().Contains("specialblock"))
                    {
                        if (msh.Name.ToLower().Contains("lavablock_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Lava i = new DynamicMeshObjectInitializer_Lava();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("visible_teleporter"))
                        {
                            // The shared list of disabled teleporters is cleared each time a
                            // visible teleporter mesh is found, before its block is set up.
                            DynamicMeshObjectInitializer_Teleporter._disabledteleporters.Clear();
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Teleporter i = new DynamicMeshObjectInitializer_Teleporter();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("destination_teleporter"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            // NoBroadPhase keeps the body out of BEPU collision detection, so the
                            // block exists as a named target without colliding with anything.
                            og.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("_glass_"))//glass = same as destination teleporter but without activation
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            og.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                        }
                        else if (msh.Name.ToLower().Contains("mine_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Spike i = new DynamicMeshObjectInitializer_Spike();
                            i.Initialize(og);
                            // A mine whose name also contains "override" has its Override flag set
                            // after initialisation.
                            if (msh.Name.ToLower().Contains("override"))
                            {
                                i.Override = true;
                            }
                            i = null;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("hour") || msh.Name.ToLower().Contains("minute") || msh.Name.ToLower().Contains("second"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                        }
                        else if (msh.Name.ToLower().Contains("elevatorwall_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.ElevatorStop;
                            // ElevatorStop group plus NoSolver means BEPU still detects contacts
                            // with the wall but applies no collision response.
                            og.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("conveyor_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_ConveyorBelt i = new DynamicMeshObjectInitializer_ConveyorBelt();
                            i.Initialize(og);

                            // Any "_r" in the lowercased name sets the side to true; the wind
                            // branch below checks "_right" instead.
                            if (msh.Name.ToLower().Contains("_r"))
                            {
                                i.SetSide(true);
                            }
                            else
                            {
                                i.SetSide(false);
                            }
                            // The speed is the single character just before the last underscore,
                            // parsed as a digit; for example "SpecialBlock_Conveyor3_R" gives 3.
                            // Int32.Parse throws if that character is not a digit.
                            int ispeed = Int32.Parse(msh.Name.Substring(msh.Name.LastIndexOf('_') - 1, 1));
                            i.SetSpeed(ispeed);
                            i = null;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("pit_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Pit i = new DynamicMeshObjectInitializer_Pit();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("spaceship_landingpad"))
                        {
                            // The landing pad is tagged SpaceShipLanding, which replaces the
                            // StageBlock tag that CreateMeshBlock set.
                            MeshObject og = CreateMeshBlock(msh);
                            EntityTag e = new EntityTag();
                            e.Owner = og;
                            e.Type = EntityTag.EntityType.SpaceShipLanding;
                            og.Body.Tag = e;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("devilwater"))
                        {
                            MeshObject m = CreateMeshBlock(msh);
                        }
                        else if (msh.Name.ToLower().Contains("water_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Water i = new DynamicMeshObjectInitializer_Water();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("wind_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Wind i = new DynamicMeshObjectInitializer_Wind();
                            i.Initialize(og);
                            if (msh.Name.ToLower().Contains("_right"))
                            {
                                i.SetSide(true);
                            }
                            else
                            {
                                i.SetSide(false);
                            }
                            // Same single-digit speed rule as conveyors: the character before the
                            // last underscore.
                            int ispeed = Int32.Parse(msh.Name.Substring(msh.Name.LastIndexOf('_') - 1, 1));
                            i.SetSpeed(ispeed);
                            i = null;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("time_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Time i = new DynamicMeshObjectInitializer_Time();
                            i.Initialize(og);
                            // The time block's speed uses the same single-digit rule as conveyors
                            // and wind.
                            int ispeed = Int32.Parse(msh.Name.Substring(msh.Name.LastIndexOf('_') - 1, 1));
                            i.SetSpeed(ispeed);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("gravity_"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Gravity i = new DynamicMeshObjectInitializer_Gravity();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("fallingplatform"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_FallingPlatform i = new DynamicMeshObjectInitializer_FallingPlatform();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("pendulum"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_Pendulum i = new DynamicMeshObjectInitializer_Pendulum();
                            // The pendulum value is the digit before the last underscore; it is
                            // parsed before Initialize but applied afterwards.
                            int values = Int32.Parse(msh.Name.Substring(msh.Name.LastIndexOf('_') - 1, 1));
                            i.Initialize(og);
                            i.SetValues(values);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("watersurface"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            EntityTag ent = new EntityTag();
                            // Unlike most tags here, the owner is the ModelMesh itself instead of
                            // the MeshObject.
                            ent.Owner = msh;
                            ent.Type = EntityTag.EntityType.WaterSurface;
                            og.Body.Tag = ent;
                            // NoNarrowPhaseUpdate in BEPU keeps the overlap pairs but skips
                            // contact generation, so with the Triggers group the water surface
                            // works as a detection volume.
                            og.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
                            og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Triggers;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("wiggle"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            EntityTag ent = new EntityTag();
                            ent.Owner = msh;
                            ent.Type = EntityTag.EntityType.StageBlock;
                            og.Body.Tag = ent;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("waterplane"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            EntityTag ent = new EntityTag();
                            ent.Owner = msh;
                            ent.Type = EntityTag.EntityType.StageBlock;
                            // The water plane gets a StageBlock tag but NoBroadPhase, so it takes
                            // part in no collisions.
                            og.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                            og.Body.Tag = ent;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if(msh.Name.ToLower().Contains("quicksand_enemies"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            // Enemy quicksand is put in its own collision group and tagged
                            // StageBlockEnemies.
                            og.Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.QuickSandEnemies;
                            EntityTag ent = new EntityTag();
                            ent.Owner = msh;
                            ent.Type = EntityTag.EntityType.StageBlockEnemies;
                            og.Body.Tag = ent;
                            SetActivatable(og, og.UniqueName);
                        }
                        else if(msh.Name.ToLower().Contains("quicksand_p1"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            og.Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.QuickSandP1;
                            // The constructor argument is true for the P1 variant and false for
                            // the P2 variant, which also sit in separate collision groups.
                            DynamicMeshObjectInitializer_QuickSand i = new DynamicMeshObjectInitializer_QuickSand(true);
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("quicksand_p2"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.QuickSandP2;
                            DynamicMeshObjectInitializer_QuickSand i = new DynamicMeshObjectInitializer_QuickSand(false);
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("quickjunk_p1"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.QuickSandP1;
                            DynamicMeshObjectInitializer_QuickJunk i = new DynamicMeshObjectInitializer_QuickJunk(true);
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                       
                        else if (msh.Name.ToLower().Contains("risingplatform"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            // Rising and sinking platforms use the same initializer type.
                            DynamicMeshObjectInitializer_FallingRisingPlatform i = new DynamicMeshObjectInitializer_FallingRisingPlatform();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("sinkingplatform"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                            DynamicMeshObjectInitializer_FallingRisingPlatform i = new DynamicMeshObjectInitializer_FallingRisingPlatform();
                            i.Initialize(og);
                            SetActivatable(og, og.UniqueName);
                        }
                        else if (msh.Name.ToLower().Contains("steamblock"))
                        {
                            MeshObject og = CreateMeshBlock(msh);
                        }

                        // Every specialblock mesh is recorded, including names that matched no key
                        // and got no block, so CreateRemainingBlocks never gives them a plain
                        // block.
                        if (msh != null)
                            _addedMeshes.Add(msh);
                    }
                    // Invisible blocks for pushable blocks.
                    if (msh.Name.ToLower().Contains("invisible_"))
                    {
                        // Invisible meshes become hidden blocks in the PushableBlockStop group,
                        // tagged as stops for pushable blocks.
                        MeshObject og = CreateMeshBlock(msh);
                        og.ShouldBeVisible = false;
                        EntityTag e = new EntityTag();
                        e.Owner = og;
                        e.Type = EntityTag.EntityType.PushableBlockStop;
                        og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.PushableBlockStop;
                        og.Body.Tag = e;
                        SetActivatable(og, og.UniqueName);

                        if (msh != null)
                            _addedMeshes.Add(msh);
                    }
                    if (msh.Name.ToLower().Contains("ladder"))
                    {
                        // Ladders get their own tag and collision group so climbing code can tell
                        // them apart from solid blocks.
                        MeshObject og = CreateMeshBlock(msh);
                        EntityTag e = new EntityTag();
                        e.Owner = og;
                        e.Type = EntityTag.EntityType.Ladder;
                        og.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Ladder;
                        og.Body.Tag = e;
                        if (og != null)
                            _addedMeshes.Add(msh);
                        SetActivatable(og, og.UniqueName);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every remaining included mesh a plain block, skipping "invisible_" and "ladder"
        /// names and any mesh whose name, compared case-insensitively, is already in _addedMeshes.
        /// </summary>
        private void CreateRemainingBlocks()
        {
            foreach (ModelMesh msh in _model.Meshes)
            {
                if (MM25DGame.Instance.ShouldBeIncluded(msh.Name) && !msh.Name.ToLower().Contains("invisible_") && !msh.Name.ToLower().Contains("ladder"))
                {
                    // The match is by lowercased name, so two meshes whose names differ only in
                    // case count as one, and the second gets no block.
                    ModelMesh mesh = _addedMeshes.Find(m => m.Name.ToLower() == msh.Name.ToLower());
                    if (mesh == null)
                    {
                        CreateMeshBlock(msh);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every teleporter initializer component.
        /// </summary>
        private void RemoveTeleporters()
        {
            List<DynamicMeshObjectInitializer_Teleporter> meshObjects = new List<DynamicMeshObjectInitializer_Teleporter>();
            foreach (IGameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is DynamicMeshObjectInitializer_Teleporter)
                {
                    meshObjects.Add((DynamicMeshObjectInitializer_Teleporter)gc);
                }
            }
            foreach (DynamicMeshObjectInitializer_Teleporter meshObject in meshObjects)
            {
                meshObject.Remove();
            }
        }

        /// <summary>
        /// Removes every falling platform initializer component.
        /// </summary>
        private void RemoveFallingPlatforms()
        {
            List<DynamicMeshObjectInitializer_FallingPlatform> meshObjects = new List<DynamicMeshObjectInitializer_FallingPlatform>();
            foreach (IGameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is DynamicMeshObjectInitializer_FallingPlatform)
                {
                    meshObjects.Add((DynamicMeshObjectInitializer_FallingPlatform)gc);
                }
            }
            foreach (DynamicMeshObjectInitializer_FallingPlatform meshObject in meshObjects)
            {
                meshObject.Remove();
            }
        }

        /// <summary>
        /// Builds a kinematic box that matches a mesh's bounding box, which must be stored in the
        /// mesh Tag. For example Min (0,0,0) and Max (4,2,2) give center (2,1,1) and size 4 by 2 by
        /// 2. Callers may replace the StageBlock tag and group set here.
        /// </summary>
        private MeshObject CreateMeshBlock(ModelMesh mesh)
        {
            BoundingBox bbox = (BoundingBox)mesh.Tag;
            Vector3 center = bbox.Max - ((bbox.Max - bbox.Min) / 2f);
            Vector3 dimens = bbox.Max - bbox.Min;
            Box box = new Box(center, dimens.X, dimens.Y, dimens.Z);
            ConvexCollidable<BoxShape> bcol = new ConvexCollidable<BoxShape>(new BoxShape(dimens.X, dimens.Y, dimens.Z));
            bcol.WorldTransform = new BEPUphysics.MathExtensions.RigidTransform(center);
            // Kinematic bodies in BEPU have infinite mass, so collisions never push the block.
            box.BecomeKinematic();
            MeshObject meshObject = new MeshObject(mesh, box, this);
            SetActivatable(meshObject, meshObject.UniqueName);
            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.StageBlock;
            meshObject.Body.Tag = tag;
            bcol.Tag = tag;
            box.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            // Every mesh passed in is recorded, so CreateRemainingBlocks will not create a second
            // block for it.
            _addedMeshes.Add(mesh);
            MM25DGame.Instance.PhysicsSystem.Add(box);
            return meshObject;
        }

        /// <summary>
        /// Assigns a mesh object to a StageSection from its bone hierarchy. Walking up from the
        /// parent bone, the first bone containing "Physics" decides physics relevance, false when
        /// that bone also contains "NonPhysics". The first bone containing "Section_" gives the
        /// section ID.
        /// </summary>
        private void SetMeshSection(ref MeshObject meshobject)
        {
            bool affectsPhysics = false;
            ModelBone parent = meshobject.Mesh.ParentBone;
            while (parent != null)
            {
                if (parent.Name.Contains(grpPhysicsRelevant))
                {
                    affectsPhysics = !parent.Name.Contains(grpNonPhysicsRelevant);
                    break;
                }
                else parent = parent.Parent;
            }
            parent = meshobject.Mesh.ParentBone;
            while (parent != null)
            {
                if (parent.Name.Contains(grpSection))
                {
                    string name = parent.Name;
                    // For example "pasted__Section_3_walls" becomes "Section_3_walls", then
                    // "3_walls", then "3", which gives ID 3; Convert.ToInt32 throws if the
                    // remaining text is not a number.
                    name = name.Replace("pasted__", "");
                    name = name.Remove(0, grpSection.Length);
                    if (name.Contains("_"))
                        name = name.Substring(0, name.IndexOf("_"));
                    int id = Convert.ToInt32(name);
                    // A section missing from the list is created with this ID, so IDs arrive in
                    // whatever order the meshes do.
                    StageSection ss = _stageSections.Find(sec => sec.ID == id);
                    if (ss == null)
                    {
                        ss = new StageSection();
                        ss.ID = id;
                        _stageSections.Add(ss);
                    }
                    ss.AddMeshObject(meshobject, affectsPhysics);
                    break;
                }
                else parent = parent.Parent;
            }
        }


        /// <summary>
        /// Destroys every TriggerObject component, gathered first and destroyed afterwards.
        /// </summary>
        private void RemoveTriggers()
        {
            List<TriggerObject> tgs = new List<TriggerObject>();
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is TriggerObject)
                {
                    tgs.Add((TriggerObject)c);
                }
            }
            foreach (TriggerObject t in tgs)
            {
                t.Destroy();
            }
        }

        /// <summary>
        /// Resets triggers in place without removing any, so SetActivatable links stay intact.
        /// </summary>
        private void ResetTriggers()
        {
            
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is TriggerObject)
                {
                    ((TriggerObject)c).Reset();
                }
            }
        }

        /// <summary>
        /// Removes every section switch, gathered first and removed afterwards.
        /// </summary>
        private void RemoveSectionSwitchs()
        {
            List<SectionSwitch> ssws = new List<SectionSwitch>();
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is SectionSwitch)
                {
                    ssws.Add((SectionSwitch)c);
                }
            }
            foreach (SectionSwitch ssw in ssws)
            {
                ssw.Remove();
            }
        }

        /// <summary>
        /// Removes only the power-ups flagged isStatic; RemovePowerUps handles the others.
        /// </summary>
        private void RemoveSPowerUps()
        {
            List<PowerUp> pss = new List<PowerUp>();
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is PowerUp && (gc as PowerUp).isStatic)
                {
                    pss.Add((PowerUp)gc);
                }
            }
            foreach (PowerUp p in pss)
            {
                p.Remove();
            }
        }

        /// <summary>
        /// Removes every camera switch, gathered first and removed afterwards.
        /// </summary>
        private void RemoveCameraSwitches()
        {
            List<CameraSwitch> css = new List<CameraSwitch>();
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is CameraSwitch)
                {
                    css.Add((CameraSwitch)c);
                }
            }
            foreach (CameraSwitch cs in css)
            {
                cs.Remove();
            }
        }

        /// <summary>
        /// Removes every button and double button, gathered in one pass.
        /// </summary>
        private void RemoveButtons()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.Button> bs = new List<MM25D.StageObjects.Button>();
            List<MM25D.StageObjects.DoubleButton> dbs = new List<MM25D.StageObjects.DoubleButton>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.Button)
                {
                    bs.Add((MM25D.StageObjects.Button)gc);
                }
                if (gc is MM25D.StageObjects.DoubleButton)
                {
                    dbs.Add((MM25D.StageObjects.DoubleButton)gc);
                }
            }
            foreach (MM25D.StageObjects.Button d in bs)
            {
                d.Remove();
            }
            foreach (MM25D.StageObjects.DoubleButton d in dbs)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every door and hammer, gathered in one pass.
        /// </summary>
        private void RemoveDoors()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.Door> ds = new List<MM25D.StageObjects.Door>();
            List<MM25D.StageObjects.Hammer> hs = new List<MM25D.StageObjects.Hammer>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.Door)
                {
                    ds.Add((MM25D.StageObjects.Door)gc);
                }
                if (gc is MM25D.StageObjects.Hammer)
                {
                    hs.Add((MM25D.StageObjects.Hammer)gc);
                }
            }
            foreach (MM25D.StageObjects.Door d in ds)
            {
                d.Remove();
            }
            foreach (MM25D.StageObjects.Hammer d in hs)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every cutscene text, gathered first and removed afterwards.
        /// </summary>
        private void RemoveCutSceneTexts()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<CutSceneText> ds = new List<CutSceneText>();
            foreach (GameComponent gc in comps)
            {
                if (gc is CutSceneText)
                {
                    ds.Add((CutSceneText)gc);
                }
            }
            foreach (CutSceneText d in ds)
            {
                d.Remove();
            }
        }
        
        /// <summary>
        /// Removes every player rotation object, gathered first and removed afterwards.
        /// </summary>
        private void RemovePlayerRotations()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.PlayersRotate> ds = new List<MM25D.StageObjects.PlayersRotate>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.PlayersRotate)
                {
                    ds.Add((MM25D.StageObjects.PlayersRotate)gc);
                }
            }
            foreach (MM25D.StageObjects.PlayersRotate d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every explosion effect, gathered first and removed afterwards.
        /// </summary>
        private void RemoveExplotions()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<ExplosionEffect> ds = new List<ExplosionEffect>();
            foreach (GameComponent gc in comps)
            {
                if (gc is ExplosionEffect)
                {
                    ds.Add((ExplosionEffect)gc);
                }
            }
            foreach (ExplosionEffect d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every boss intro control, gathered first and removed afterwards.
        /// </summary>
        private void RemoveBossIntro()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<BossIntroControl> ds = new List<BossIntroControl>();
            foreach (GameComponent gc in comps)
            {
                if (gc is BossIntroControl)
                {
                    ds.Add((BossIntroControl)gc);
                }
            }
            foreach (BossIntroControl d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every disappearing block group, gathered first and removed afterwards.
        /// </summary>
        private void RemoveDisappearingBlockGroups()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.DisappearingBlockGroup> ds = new List<MM25D.StageObjects.DisappearingBlockGroup>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.DisappearingBlockGroup)
                {
                    ds.Add((MM25D.StageObjects.DisappearingBlockGroup)gc);
                }
            }
            foreach (MM25D.StageObjects.DisappearingBlockGroup d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every pendulum initializer, gathered first and removed afterwards.
        /// </summary>
        private void RemovePendulums()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<DynamicMeshObjectInitializer_Pendulum> ds = new List<DynamicMeshObjectInitializer_Pendulum>();
            foreach (GameComponent gc in comps)
            {
                if (gc is DynamicMeshObjectInitializer_Pendulum)
                {
                    ds.Add((DynamicMeshObjectInitializer_Pendulum)gc);
                }
            }
            foreach (DynamicMeshObjectInitializer_Pendulum d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every bomb row, gathered first and removed afterwards.
        /// </summary>
        private void RemoveBombs()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MM25D.StageObjects.BombRow> ds = new List<MM25D.StageObjects.BombRow>();
            foreach (GameComponent gc in comps)
            {
                if (gc is MM25D.StageObjects.BombRow)
                {
                    ds.Add((MM25D.StageObjects.BombRow)gc);
                }
            }
            foreach (MM25D.StageObjects.BombRow d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every raft, gathered first and removed afterwards.
        /// </summary>
        private void RemoveRafts()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<Raft> ds = new List<Raft>();
            foreach (GameComponent gc in comps)
            {
                if (gc is Raft)
                {
                    ds.Add((Raft)gc);
                }
            }
            foreach (Raft d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes only the power-ups that are not static, so the ones built by CreateSPowerUps
        /// survive a restart.
        /// </summary>
        private void RemovePowerUps()
        {
            // Stage powerups
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<PowerUp> pss = new List<PowerUp>();
            foreach (GameComponent gc in comps)
            {
                if (gc is PowerUp && !(gc as PowerUp).isStatic)
                {
                    pss.Add((PowerUp)gc);
                }
            }
            foreach (PowerUp p in pss)
            {
                p.Remove();
            }
        }

        /// <summary>
        /// Removes every explosion effect, gathered first and removed afterwards.
        /// </summary>
        private void RemoveExplosionEffects()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<ExplosionEffect> ds = new List<ExplosionEffect>();
            foreach (GameComponent gc in comps)
            {
                if (gc is ExplosionEffect)
                {
                    ds.Add((ExplosionEffect)gc);
                }
            }
            foreach (ExplosionEffect d in ds)
            {
                d.Remove();
            }
        }

        /// <summary>
        /// Removes every Robot component, the players' robots included, then clears the robot and
        /// control of every player component and every entry in the Players list. A player found in
        /// both places is handled twice, and the second pass finds its control already null.
        /// </summary>
        private void RemoveRobots()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<Robot> rs = new List<Robot>();
            List<Player> ps = new List<Player>();
            foreach (GameComponent gc in comps)
            {

                if (gc is Robot)
                {
                    rs.Add((Robot)gc);
                }
                if (gc is Player)
                {
                    ps.Add((Player)gc);
                }
            }
            foreach (Robot r in rs)
            {
                r.Remove();
            }
            foreach (Player p in MM25DGame.Instance.Players)
            {
                ps.Add(p);
            }
            foreach (Player p in ps)
            {
                if (p.Control != null)
                {
                    p.Control.Remove();
                    p.Control = null;
                }
                p.Robot = null;
            }
            // Trims the Players list to one entry, or two in MULTIPLAYER; RemoveAt at a fixed
            // index shrinks the list until its count equals i, so for example three players in
            // single-player lose the entry at index 1 twice.
            int i = MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1;
            while (i < MM25DGame.Instance.Players.Count)
            {
                MM25DGame.Instance.Players[i].Remove();
                MM25DGame.Instance.Players.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes every spawner, gathered first and removed afterwards.
        /// </summary>
        private void RemoveSpawners()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<Spawner> ss = new List<Spawner>();
            foreach (GameComponent gc in comps)
            {
                if (gc is Spawner)
                {
                    ss.Add((Spawner)gc);
                }
            }
            foreach (Spawner s in ss)
            {
                s.Remove();
            }
        }

        /// <summary>
        /// Removes every projectile, gathered first and removed afterwards.
        /// </summary>
        private void RemoveProjectiles()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<Projectile> ps = new List<Projectile>();
            foreach (GameComponent c in comps)
            {
                if (c is Projectile)
                {
                    ps.Add((Projectile)c);
                }
            }
            foreach (Projectile p in ps)
            {
                p.Remove();
            }
        }

        /// <summary>
        /// Each dynamic mesh object is removed and also taken out of the component collection
        /// directly.
        /// </summary>
        private void RemoveDynamicMeshObjects()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<DynamicMeshObject> dmos = new List<DynamicMeshObject>();
            foreach (GameComponent gc in comps)
            {
                if (gc is DynamicMeshObject)
                {
                    dmos.Add((DynamicMeshObject)gc);
                }
            }
            foreach (DynamicMeshObject dmo in dmos)
            {
                dmo.Remove();
                comps.Remove(dmo);
            }
        }

        /// <summary>
        /// Removes every MeshObject, dynamic ones included, then clears the entries of the local
        /// list.
        /// </summary>
        private void RemoveMeshObjects()
        {
            GameComponentCollection comps = MM25DGame.Instance.Components;
            List<MeshObject> meshes = new List<MeshObject>();
            foreach (GameComponent c in comps)
            {
                if (c is MeshObject)
                {
                    meshes.Add((MeshObject)c);
                }

            }
            foreach (MeshObject m in meshes)
            {
                m.Remove();
            }
            for (int i = 0; i < meshes.Count; i++)
            {
                meshes[i] = null;
            }
    
        }
    }
}
