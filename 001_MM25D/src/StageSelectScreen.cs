/*
 * Runs the stage select screen. A cursor moves over a 3x3 grid of boss portraits, and in basic
 * play without time attack there is a fourth save row below the grid. After a stage is confirmed,
 * the screen switches to picking which available robot each player uses, then creates Player
 * objects and loads the chosen stage. The constructor clears the previous players and loads the
 * eye textures. LoadContent builds the stage table, robot animation sets, scene meshes and camera.
 * HandleInput drives the two-state flow through _state, _cursorPos and _playerIndex, and Update
 * plays the timed white flash once every master stage is beaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNAModel = Microsoft.Xna.Framework.Graphics.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.BroadPhaseEntries;
using System.IO;
namespace MM25D
{
    public class StageSelectScreen : GameScreen
    {
        private XNAModel _model;

        /// <summary>
        /// Created only when time attack is on. UnloadContent checks for null before removing it
        /// from the game components.
        /// </summary>
        private TimeCounter _timeC;

        /// <summary>
        /// True while the reveal flash sequence runs. During that time HandleInput stops after
        /// cursor handling and MoveEyes keeps following the cursor.
        /// </summary>
        private bool flashingWahwee = false;
        /// <summary>
        /// Milliseconds gathered toward the current flash stage. Only the overflow past a stage's
        /// duration is subtracted, so leftover time carries into the next stage.
        /// </summary>
        private float _elapsedFlashing = 0;
        /// <summary>
        /// Index into flashingWahwees. Odd values show the flash mesh and even values hide it.
        /// </summary>
        private int currentFlashingStage = 0;
        /// <summary>
        /// Durations in milliseconds of the five flash stages. The whole sequence takes about 500
        /// ms and ends when the index reaches 5.
        /// </summary>
        private float[] flashingWahwees = {100f,100f,100f,100f,100f};

        /// <summary>
        /// X is the column (0..2) and Y is the row (0..2, or 3 for the save row). The start (1,1)
        /// is the centre cell, whose stage key is 1*3+1 = 4.
        /// </summary>
        private Vector2 _cursorPos = new Vector2(1, 1);

        /// <summary>
        /// Holds two indices into availableRobots: X for player one and Y for player two. Both are
        /// stored as floats and cast back with (int) wherever they are used.
        /// </summary>
        private Vector2 _playerIndex = Vector2.Zero;

        private Box _player1;
        private Box _player2;

        private SpriteObject _sp1;
        private SpriteObject _sp2;

        /// <summary>
        /// Inclusive maximum cursor coordinates, which give a grid of three columns and three rows.
        /// </summary>
        private Vector2 _gridSize = new Vector2(2, 2);

        /// <summary>
        /// World offset per grid step. HandleInput overwrites this on every call before it is used.
        /// </summary>
        private Vector2 _increments = new Vector2(30, -20);

        /// <summary>
        /// World position of the frame at cell (0,0). HandleInput also overwrites this on every
        /// call.
        /// </summary>
        private Vector3 _basePos = new Vector3(-161.6f, 65.67f, 2.1f);

        private List<MeshObjectAnimation> _blockAnimations = new List<MeshObjectAnimation>();

        /// <summary>
        /// Maps the cell index X*3+Y to a stage name. A missing key means the cell cannot be
        /// entered.
        /// </summary>
        private Dictionary<Int32, String> _stages = new Dictionary<int,string>();

        /// <summary>
        /// Starts at its default value, robotmasterselect. Challenge and Sparkman modes switch it
        /// to playerselect in LoadContent.
        /// </summary>
        private currentstate _state;

        public enum Mode
        {
            SINGLEPLAYER = 1,
            MULTIPLAYER = 2,
            CHALLENGE = 3,
            SPARKMAN = 4
        }

        public enum Difficulty
        {
            EASY,
            NORMAL,
            HARD
        }

        private Mode _mode;

        private List<MeshObject> meshes = new List<MeshObject>();

        Texture2D[] eyes;
        MeshObject savebutton;
        MeshObject whiteflash;

        MeshObject meshObject;
        /// <summary>
        /// Slot n-1 holds the mesh whose name ends in portrait number n. Slot 4 is the centre face
        /// whose eye texture MoveEyes swaps.
        /// </summary>
        MeshObject[] robotsPortraits = new MeshObject[9];

        /// <summary>
        /// Resets shared game state for a fresh selection. It restores the last robot choices from
        /// Globals.robotp1/robotp2, which the player-select confirm writes back.
        /// </summary>
        public StageSelectScreen(Mode mode)
        {
            Globals.ScreenShake = false;

            MM25D.StageObjects.Door.openBondDoor = false;
            _playerIndex.X = Globals.robotp1;
            _playerIndex.Y = Globals.robotp2;

            // Each existing player is disposed before the list is cleared, so no Player from the
            // previous session survives into this one.
            for(int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                MM25DGame.Instance.Players[i].Dispose();
            }
            MM25DGame.Instance.MultiplayerMode = mode;
            MM25DGame.Instance.Players.Clear();
            _mode = mode;

            // Loads ten eye textures with suffixes 0 to 9. Indices 0..8 match the cursor cell
            // index, and 9 is shown once every master stage is defeated.
            eyes = new Texture2D[10];

            for (int i = 0; i < eyes.Length; i++)
            {
                eyes[i] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/StageSelect/mm_look_" + i);
            }
            AudioPlayer.PLAYINGTIME = 0;
        }

        /// <summary>
        /// Releases what LoadContent created: the time counter, the frame mesh, every scene mesh
        /// and both sprite components. It also clears the shared animation sets so the next screen
        /// rebuilds them.
        /// </summary>
        public override void UnloadContent()
        {
            if (_timeC != null)
                MM25DGame.Instance.Components.Remove(_timeC);
           
            meshObject.Dispose();

            _blockAnimations.Clear();
            Globals.AnimationSets.Clear();
            MM25DGame.Instance.Components.Remove(_sp1);
            MM25DGame.Instance.Components.Remove(_sp2);

            foreach (MeshObject m in meshes)
                m.Dispose();
            base.UnloadContent();
            AudioPlayer.PLAYINGTIME = 80;
        }

        /// <summary>
        /// Takes a 1-based portrait number and shifts the texture offset of that portrait's first
        /// animation by 0.5. LoadContent calls it for stages already defeated.
        /// </summary>
        public void DisableRobot(int index)
        {
            robotsPortraits[index - 1].Animations[0].additionalTextureOffset = 0.5f;
        }

        /// <summary>
        /// Returns true when every defeatedStages entry except index 4 is set. Index 4 is the
        /// centre cell. An empty array also gives true.
        /// </summary>
        public bool AllMasterRobotDefeated()
        {
            for (int i = 0; i < Configuration.Data.Save.defeatedStages.Length; i++)
            {
                if (i == 4) continue; // Skip Wily stage
                if (!Configuration.Data.Save.defeatedStages[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Takes a cell index 0..8 and shows the matching eye texture on the centre portrait. Once
        /// all masters are defeated and no reveal is pending or running, it always shows eyes[9]
        /// instead, whatever the cursor is on.
        /// </summary>
        public void MoveEyes(int index)
        {
            if (AllMasterRobotDefeated() && !flashingWahwee && !Globals.nowahwee)
            {
                robotsPortraits[4].ChangeBossPortrait(eyes[9]);
                return;
            }
            robotsPortraits[4].ChangeBossPortrait(eyes[index]);
        }


        /// <summary>
        /// Must run before HandleInput. It creates savebutton, meshObject, the portrait meshes and
        /// the sprites that input handling moves and animates.
        /// </summary>
        public override void LoadContent()
        {
            MM25DGame.Instance.Camera.FarPlaneDistance = 1000f;

            // Screen parameters come from a file named after the runtime type name, so a subclass
            // would read its own file.
            string file = "Content/Params/Screens/" + this.GetType().Name;
            this.MenuScreen = new Screen();
            MenuScreen.Load(file);

            // Each music list is the intro tracks in order followed by the loop track, so the loop
            // is always the last entry.
            foreach (string s in MenuScreen.ScreenParameters.BGMusic)
            {
                MenuScreen.BGMusic.Add(s);
            }
            MenuScreen.BGMusic.Add(MenuScreen.ScreenParameters.BGMusicLoop);
            foreach (string s in MenuScreen.ScreenParameters.BGMusicRemix)
            {
                MenuScreen.BGMusicRemix.Add(s);
            }
            MenuScreen.BGMusicRemix.Add(MenuScreen.ScreenParameters.BGMusicLoopRemix);

            // The keys follow the cell index X*3+Y: (0,0)=0, (1,1)=4 for the centre and (2,2)=8.
            // Multiplayer only gets its own table in basic play.
            if (_mode == Mode.MULTIPLAYER && MM25DGame.Instance.Gametype == GameType.BASIC)
            {
                _stages.Add(0, "ShadowMan");
                _stages.Add(1, "SnakeMan");
                _stages.Add(2, "TimeMan");
                _stages.Add(3, "PharaohMan");
                _stages.Add(4, "Wily1");
                _stages.Add(5, "StarMan");
                _stages.Add(6, "QuickMan");
                _stages.Add(7, "TornadoMan");
                _stages.Add(8, "SplashWoman");
            }
             else if (MM25DGame.Instance.Gametype == GameType.BASIC)
            {
                _stages.Add(0, "ShadowMan_singleplayer");
                _stages.Add(1, "SnakeMan_singleplayer");
                _stages.Add(2, "TimeMan_singleplayer");
                _stages.Add(3, "PharaohMan_singleplayer");
                _stages.Add(4, "Wily2_singleplayer");
                _stages.Add(5, "StarMan_singleplayer");
                _stages.Add(6, "QuickMan_singleplayer");
                _stages.Add(7, "TornadoMan_singleplayer");
                _stages.Add(8, "SplashWoman_singleplayer");
            }
             else if (MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                _stages.Add(0, "GutsMan_vs");
                _stages.Add(1, "BubbleMan_vs");
                _stages.Add(2, "ChargeMan_vs");
                _stages.Add(3, "MetalMan_vs");
                _stages.Add(5, "NapalmMan_vs");
                _stages.Add(6, "NitroMan_vs");
                _stages.Add(7, "GalaxyMan_vs");
                _stages.Add(8, "AirMan_vs");
            }
            
            base.LoadContent();

            #region Gestion de l'animation du joueur


            // Distinct removes repeated robot names. Without it, Globals.AnimationSets.Add would
            // throw on a second set with the same name.
            List<String> ListAnimSetData = new List<string>();
            foreach (string n in Configuration.Data.Save.availableRobots)
                ListAnimSetData.Add("/Robots/" + n);

            ListAnimSetData = ListAnimSetData.Distinct().ToList();
            Globals.AnimationSets.Clear();
            foreach (string path in ListAnimSetData)
            {
                // changeAnim later looks sets up by robot name. The Name of each loaded set must
                // therefore equal the string in availableRobots.
                MM25DContentLibBase.AnimSetData _ASD = MM25DGame.Instance.Content.Load<MM25DContentLibBase.AnimSetData>("Content/Params" + path);
                AnimationSet _aSet = new AnimationSet();

                foreach (MM25DContentLibBase.AnimSeqData _ASequenceD in _ASD.Data)
                {
                    AnimationSequence _aSequence = new AnimationSequence();

                    try
                    {
                        // Loading tries the content pipeline first and falls back to reading a
                        // .png file beside the asset path.
                        _aSequence.Texture = MM25DGame.Instance.Content.Load<Texture2D>(_ASequenceD.Asset);
                    }
                    catch
                    {
                        System.IO.FileStream Stream = new FileStream(_ASequenceD.Asset + ".png", FileMode.Open);
                        _aSequence.Texture = Texture2D.FromStream(MM25DGame.Instance.GraphicsDevice, Stream);
                        Stream.Close();
                    }
                    finally
                    {
                        _aSequence.NumFrames = _ASequenceD.NumFrames;
                        _aSequence.FrameDurations = _ASequenceD.FrameDurations;
                        _aSet.Animations.Add(_ASequenceD.Name, _aSequence);
                    }
                }

                Globals.AnimationSets.Add(_ASD.Name, _aSet);
            }

            // Kinematic-free boxes that serve only as anchors for the billboarded robot sprites.
            // The second robot is placed further along Z in multiplayer.
            _player1 = new Box(new Vector3(380.0f, 56.02f, 72.9f), 40f, 60f, 40f);
            _sp1 = new SpriteObject(_player1);
            _sp1.SetBillboarding(true);
            _sp1.TextureResizeFactor = 0.6f;
            _sp1.AlwaysVisible = true;


            // _sp2 exists only in multiplayer. changeAnim touches it only under the same mode
            // check, so single-player never uses it.
            if (_mode == Mode.MULTIPLAYER)
            {
                _player2 = new Box(new Vector3(380.0f, 56.02f, 153.76f), 40f, 60f, 40f);
                _sp2 = new SpriteObject(_player2);
                _sp2.SetBillboarding(true);
                _sp2.AlwaysVisible = true;
                _sp2.TextureResizeFactor = 0.6f;

            }

            #endregion

            if(MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                _model = MM25DGame.Instance.Content.Load<XNAModel>("Content/Models/StageSelect/StageSelectVS");
            }
            else
            {
                _model = MM25DGame.Instance.Content.Load<XNAModel>("Content/Models/StageSelect/StageSelect");
            }

            foreach (ModelMesh mesh in _model.Meshes)
            {
                // Each mesh's Tag is expected to hold a BoundingBox. The expression Max - size/2
                // gives the midpoint, so min (0,0,0) and max (10,4,2) give centre (5,2,1) and box
                // size 10x4x2.
                BoundingBox bb = (BoundingBox)mesh.Tag;
                Vector3 center = bb.Max - (bb.Max - bb.Min) / 2.0f;
                Vector3 dimensions = bb.Max - bb.Min;
                MeshObject newmesh = new MeshObject(mesh, new Box(center, dimensions.X, dimensions.Y, dimensions.Z), null);
                newmesh.Body.BecomeKinematic();
                meshes.Add(newmesh);
                // The save button mesh starts paused. HandleInput plays its animations only while
                // the cursor is on the save row.
                if (mesh.Name.Equals("mesh_00347"))
                {
                    savebutton = newmesh;
                    
                    foreach (MeshObjectAnimation anim in savebutton.Animations)
                    {
                        anim.CurrentState = MeshObjectAnimation.State.Paused;
                    }
                }
                // Hidden until the reveal sequence in Update toggles it.
                if(mesh.Name.Equals("wrevealflash_001"))
                {
                    whiteflash = newmesh;
                    whiteflash.ShouldBeVisible = false;
                }
                if(mesh.Name.Equals("select_arrows_008"))
                {
                    // In single-player or scenario play, the arrow animations are frozen on frame
                    // 1.
                    if(MM25DGame.Instance.MultiplayerMode == Mode.SINGLEPLAYER || MM25DGame.Instance.Gametype == GameType.SCENARIO)
                    {
                        foreach (MeshObjectAnimation anim in newmesh.Animations)
                        {
                            anim.CurrentState = MeshObjectAnimation.State.Paused;
                            anim.CurrentFrame = 1;
                        }
                    }
                }

                if (mesh.Name.Contains("boss_portrait"))
                {
                    // Parses the characters after the first 14 of the mesh name as the portrait
                    // number. Numbers outside 1..9 are ignored.
                    int num = int.Parse(mesh.Name.Substring(14));
                    if (num >= 1 && num <= 9)
                    {
                        robotsPortraits[num - 1] = newmesh;
                        // Portrait 5 keeps its own texture because MoveEyes drives its eyes. The
                        // other portraits get their texture set, and outside versus they are
                        // dimmed if defeated.
                        if (num != 5) // Wily portrait is the face
                        {
                            if (Configuration.Data.Save.defeatedStages[num - 1] && MM25DGame.Instance.Gametype != GameType.VERSUS)
                            {
                                DisableRobot(num);
                            }
                            if (MM25DGame.Instance.Gametype == GameType.VERSUS)
                            {
                                newmesh.ChangePortraitVsTexture();
                            }
                            else
                            {
                                newmesh.ChangePortraitTexture();
                            }
                        }
                    }
                }
            }
            // Shows the eyes for cell index 1 at load, or eyes[9] if every master is already
            // beaten.
            MoveEyes(1);

            // FrameMeshObject

           

            String frameString = "Content/Models/SingleModels/stageselect_frame01";
            Stage.ModelInfo modelFrame = new Stage.ModelInfo();
            modelFrame.Name = frameString;
            modelFrame.Model = MM25DGame.Instance.Content.Load<XNAModel>(frameString);
            Matrix[] modelTransform = new Matrix[modelFrame.Model.Bones.Count];
            Matrix meshMatrix = modelFrame.Model.Root.Transform;
            // An identity rotation and a zero translation leave the root transform unchanged. The
            // absolute bone transforms are then copied into modelTransform.
            meshMatrix = meshMatrix * Matrix.CreateFromYawPitchRoll(0, 0, 0);
            meshMatrix = meshMatrix * Matrix.CreateTranslation(Vector3.Zero);
            modelFrame.Model.Root.Transform = meshMatrix;
            modelFrame.Model.CopyAbsoluteBoneTransformsTo(modelTransform);
            
            ModelMesh mesh2 = modelFrame.Model.Meshes[0];

            BoundingBox bb2 = (BoundingBox)mesh2.Tag;
            Vector3 size2 = bb2.Max - bb2.Min;

            // This is the selection frame. It is created at the origin and placed on the current
            // cell by HandleInput, which also hides it on the save row.
            meshObject = new MeshObject(mesh2, new Box(Vector3.Zero, size2.X, size2.Y, size2.Z), null);
            meshObject.Body.BecomeKinematic();

            // These are the robot-select camera values. reAppear sets the same ones again.
            MM25DGame.Instance.Camera.AbsolutePosition = new Vector3(-130f, 40f, 180f);
            MM25DGame.Instance.Camera.AbsoluteAngle = new Vector3(0f, 0f, 0f);
            MM25DGame.Instance.Camera.TargetPosition = new Vector3(-130f, 40f, 180f);
            MM25DGame.Instance.Camera.TargetAngles = new Vector3(0.10471976f, 0f, 0f);
            MM25DGame.Instance.Camera.Mode = MM25DContentLibBase.CameraMode.Custom;
            MM25DGame.Instance.Camera.Zoom = 0f;
            // Both players' sprites are set without a sound. In single-player the second call does
            // nothing, but the robotp2 index must still be valid for availableRobots.
            changeAnim(true, Configuration.Data.Save.availableRobots[(int)_playerIndex.X], false);
            changeAnim(false, Configuration.Data.Save.availableRobots[(int)_playerIndex.Y], false);

            ChangeMusic();

            // Challenge and Sparkman skip the grid, turn the camera straight to the side view and
            // open in player select.
            if (_mode == Mode.CHALLENGE || _mode == Mode.SPARKMAN)
            {
                MM25DContentLibBase.CameraSetupParameters cameraSetupParameters = new MM25DContentLibBase.CameraSetupParameters();
                cameraSetupParameters.Position = new Vector3(110f, 30f, 60f);
                cameraSetupParameters.TargetAngle = new Vector3(0f, -90f, 0f);
                cameraSetupParameters.Zoom = MM25DGame.Instance.Camera.Zoom;
                MM25DGame.Instance.Camera.SetCustomParamsInstantly(cameraSetupParameters);

                _state = currentstate.playerselect;
            }

            

            // Any non-zero time attack value starts the timer, and the large DrawOrder draws it
            // after the other components.
            if (Globals._TimeAttackSettings.IsTimeAttack != 0)
            {
                _timeC = new TimeCounter(MM25DGame.Instance);
                MM25DGame.Instance.Components.Add(_timeC);
                _timeC.DrawOrder = 999999999;
                _timeC.Start();
            }

            // Only positive time attack values hide the save button mesh. It is found by unique
            // name among the game's components.
            if (Globals._TimeAttackSettings.IsTimeAttack > 0)
            {
                foreach (IGameComponent comp in MM25DGame.Instance.Components)
                {
                    MeshObject m = comp as MeshObject;
                    if(m != null)
                    {
                        if(m.UniqueName.Equals("mesh_00347"))
                        {
                            m.ShouldBeVisible = false;
                        }
                    }
                }
            }
            

        }
        /// <summary>
        /// Switches one player's sprite to the named robot's animation set and plays Materialize
        /// once, then Idle. The playsfx flag controls the materialize sound. For player two it only
        /// acts in multiplayer.
        /// </summary>
        public void changeAnim(bool player1, string newRobot, bool playsfx = true)
        {
            if (player1)
            {
                if(playsfx)
                    AudioPlayer.PlaySfx("player_materialize");
                _sp1.SwitchAnimationSet(Globals.AnimationSets[newRobot]);
                _sp1.setAnimationSequence("Materialize", true, 0, 0f, -1, true);
                _sp1.setNextAnimationSequence("Idle");
            }
            else if (_mode == Mode.MULTIPLAYER)
            {
                if(playsfx)
                    AudioPlayer.PlaySfx("player_materialize");
                _sp2.SwitchAnimationSet(Globals.AnimationSets[newRobot]);
                _sp2.setAnimationSequence("Materialize", true, 0, 0f, -1, true);
                _sp2.setNextAnimationSequence("Idle");
            }
        }
        
        /// <summary>
        /// Restores the robot-select camera whenever this screen comes back into view.
        /// </summary>
        public override void reAppear()
        {
            MM25DGame.Instance.Camera.AbsolutePosition = new Vector3(-130f, 40f, 180f);
            MM25DGame.Instance.Camera.TargetPosition = new Vector3(-130f, 40f, 180f);
            MM25DGame.Instance.Camera.TargetAngles = new Vector3(0.10471976f, 0f, 0f);
            MM25DGame.Instance.Camera.Mode = MM25DContentLibBase.CameraMode.Custom;
            MM25DGame.Instance.Camera.Zoom = 0f;
            base.reAppear();
        }

        

        /// <summary>
        /// Runs the reveal flash. The pending reveal (all masters beaten with Globals.nowahwee set)
        /// starts the sequence on one frame, and the else branch advances it on later frames.
        /// </summary>
        public override void Update(GameTime gameTime , bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (AllMasterRobotDefeated() && Globals.nowahwee && !flashingWahwee)
            {
                AudioPlayer.PlaySfx("w_reveal");
                flashingWahwee = true;
                if(whiteflash != null)
                    whiteflash.Visible = true;
            }
            else
            {
                #region Update de l'animation des blocs montrant les robots
                foreach (MeshObjectAnimation anim in _blockAnimations)
                {
                    anim.Update(gameTime);
                }

                #endregion

                #region Wily Feedback
                if (flashingWahwee)
                {
                    // Advances by elapsed milliseconds. With 100 ms stages, an accumulated 130
                    // moves to stage 1, shows the flash and keeps 30 toward the next stage.
                    _elapsedFlashing += gameTime.ElapsedGameTime.Milliseconds;
                    if (_elapsedFlashing >= flashingWahwees[currentFlashingStage])
                    {
                        _elapsedFlashing -= flashingWahwees[currentFlashingStage];
                        currentFlashingStage++;
                        if (whiteflash != null)
                        {
                            if (currentFlashingStage % 2 == 1)
                            {
                                whiteflash.ShouldBeVisible = true;
                            }
                            else
                            {
                                whiteflash.ShouldBeVisible = false;
                            }
                        }
                        // After the fifth stage the flash is hidden and Globals.nowahwee is
                        // cleared. This lets MoveEyes switch the centre face to eyes[9].
                        if (currentFlashingStage >= flashingWahwees.Length)
                        {
                            flashingWahwee = false;
                            whiteflash.ShouldBeVisible = false;
                            Globals.nowahwee = false;
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// robotmasterselect moves the cursor over the grid, and playerselect cycles the robots for
        /// each player.
        /// </summary>
        private enum currentstate { robotmasterselect, playerselect }

        /// <summary>
        /// Every call reads direction presses into per-player offsets and applies them to whichever
        /// state is active. Confirm and cancel are then handled only for player one's input and
        /// only while the exit confirmation menu is hidden.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // During the reveal flash, the incoming input is replaced with a freshly built
            // InputState for player one.
            if(flashingWahwee)
            {
                input = new InputState(Microsoft.Xna.Framework.PlayerIndex.One);
            }
            // These values, rather than the field initialisers, are the ones that position the
            // frame below.
            _basePos = new Vector3(-161.6f, 90f, 2.1f);
            _increments = new Vector2(30, -25);
            base.HandleInput(input);
            PlayerIndex p;
            bool cursorMove = false;
            bool cursorMove2 = false;
            Vector2 translateCursor = Vector2.Zero;
            Vector2 translateCursor2 = Vector2.Zero;

            // cursorMove tracks horizontal presses and cursorMove2 vertical ones. Each player's
            // presses accumulate into their own offset vector.
            if (input.player == PlayerIndex.One)
            {
                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.DOWN, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove2 = true;
                    translateCursor.Y++;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.UP, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove2 = true;
                    translateCursor.Y--;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.LEFT, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove = true;
                    translateCursor.X--;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.RIGHT, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove = true;
                    translateCursor.X++;
                }
            }

            if (input.player == PlayerIndex.Two)
            {
                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.DOWN, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove2 = true;
                    translateCursor2.Y++;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.UP, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove2 = true;
                    translateCursor2.Y--;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.LEFT, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove = true;
                    translateCursor2.X--;
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.RIGHT, out p) && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    cursorMove = true;
                    translateCursor2.X++;
                }
            }

            // Both players' offsets move the same grid cursor.
            if (_state == currentstate.robotmasterselect)
            {
                _cursorPos += translateCursor;
                _cursorPos += translateCursor2;

                bool selectSoundPlayed = false;
                // The sound plays only if the moved position is still inside the grid before
                // clamping. At column 2, pressing right gives 3, so there is no sound and the
                // clamp pulls X back to 2.
                if ((_cursorPos.X >= 0 && _cursorPos.X <= _gridSize.X) && cursorMove)
                {
                    if (translateCursor.X != 0 || translateCursor2.X != 0)
                    {
                        AudioPlayer.PlaySfx("menu_select");
                        selectSoundPlayed = true;
                    }
                }
                // selectSoundPlayed stops a diagonal press from playing the sound twice.
                if (!selectSoundPlayed && (_cursorPos.Y >= 0 && _cursorPos.Y <= _gridSize.Y) && cursorMove2)
                {
                    if (translateCursor.Y != 0 || translateCursor2.Y != 0)
                        AudioPlayer.PlaySfx("menu_select");
                }

                
                // Only basic play without time attack allows row 3, the save row.
                if (MM25DGame.Instance.Gametype == GameType.BASIC && Globals._TimeAttackSettings.IsTimeAttack == 0)
                {
                    _cursorPos.Y = MathHelper.Clamp(_cursorPos.Y, 0, _gridSize.Y + 1);
                }
                else
                {
                    _cursorPos.Y = MathHelper.Clamp(_cursorPos.Y, 0, _gridSize.Y);
                }
                // On the save row the column is forced to 1, so the save row has a single cell.
                if(_cursorPos.Y > _gridSize.Y )
                {
                    _cursorPos.X = 1f;
                }
                else
                {
                    _cursorPos.X = MathHelper.Clamp(_cursorPos.X, 0, _gridSize.X);
                }


                // On the save row the save button animates and the frame hides. Leaving the row
                // rewinds the animation to frame 0 and shows the frame again.
                if (MM25DGame.Instance.Gametype == GameType.BASIC && Globals._TimeAttackSettings.IsTimeAttack == 0)
                {
                    if (_cursorPos.Y > _gridSize.Y)
                    {
                        foreach (MeshObjectAnimation anim in savebutton.Animations)
                        {
                            anim.CurrentState = MeshObjectAnimation.State.Playing;
                        }
                        meshObject.ShouldBeVisible = false;
                        if (cursorMove2)
                            AudioPlayer.PlaySfx("menu_select");
                    }
                    else
                    {
                        foreach (MeshObjectAnimation anim in savebutton.Animations)
                        {
                            anim.CurrentState = MeshObjectAnimation.State.Paused;
                            anim.CurrentFrame = 0;
                        }
                        meshObject.ShouldBeVisible = true;
                    }
                }
                

                // The cell index picks the eyes. Cell (2,1) gives 1+2*3 = 7. The save row uses row
                // 2 with column 1, giving (3-1)+1*3 = 5.
                if(_cursorPos.Y <= _gridSize.Y)
                {
                    MoveEyes((int)(_cursorPos.Y + _cursorPos.X * 3));
                }else
                {
                    MoveEyes((int)((_cursorPos.Y-1) + _cursorPos.X * 3));
                }

                // For cell (1,1) the frame moves to (-161.6+30, 90-25, 2.1) = (-131.6, 65, 2.1).
                meshObject.Body.Position = _basePos + new Vector3(_cursorPos * _increments, 0);
            }

            // Only vertical presses change robots here. Each player's index wraps around: with
            // four robots, going up from 0 gives -1, which becomes 3.
            if (_state == currentstate.playerselect)
            {
                if (translateCursor != Vector2.Zero || translateCursor2 != Vector2.Zero)
                {
                    _playerIndex.X += translateCursor.Y;
                    if (_playerIndex.X < 0)
                        _playerIndex.X = Configuration.Data.Save.availableRobots.Count - 1;
                    if (_playerIndex.X > Configuration.Data.Save.availableRobots.Count - 1)
                        _playerIndex.X = 0;

                    if (_mode == Mode.MULTIPLAYER)
                    {
                        _playerIndex.Y += translateCursor2.Y;
                        if (_playerIndex.Y < 0)
                            _playerIndex.Y = Configuration.Data.Save.availableRobots.Count - 1;
                        if (_playerIndex.Y > Configuration.Data.Save.availableRobots.Count - 1)
                            _playerIndex.Y = 0;
                    }

                    if (translateCursor.Y != 0)
                    {
                        changeAnim(true, Configuration.Data.Save.availableRobots[(int)_playerIndex.X]);
                    }
                    if (_mode == Mode.MULTIPLAYER && translateCursor2.Y != 0)
                    {
                        changeAnim(false, Configuration.Data.Save.availableRobots[(int)_playerIndex.Y]);
                    }
                }
            }
            if (flashingWahwee)
            {
                return;
            }
            // While the reveal flash runs, the method returns above, so no confirm or cancel can
            // happen during it.
            if (input.player == 0 && _state == currentstate.robotmasterselect  && MM25DGame.ScreenManager.PressStartOrShoot() && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
            {
                // The key uses the same X*3+Y index. On the save row the cell (1,3) gives 6, which
                // exists in the basic table, so the save-row branch below is reached.
                if (!_stages.ContainsKey((int)(_cursorPos.X * 3 + _cursorPos.Y)))
                {
                    AudioPlayer.PlaySfx("error_select");
                    return;
                }
                // The centre cell is locked until every other master stage is beaten. Confirming
                // it returns silently, without the error sound.
                if (_cursorPos.Y == 1 && _cursorPos.X == 1 && !this.AllMasterRobotDefeated())
                {
                    return;
                }
                AudioPlayer.PlaySfx("boss_confirm");
                if (_cursorPos.Y > _gridSize.Y)
                {
                    LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new SaveLoadScreen(MM25DGame.Instance, true, _mode));
                    return;
                }
                // Time attack skips player select. It builds players from the choices stored in
                // Globals.robotp1/robotp2 and loads the stage directly.
                if(Globals._TimeAttackSettings.IsTimeAttack != 0)
                {
                    Player p1 = new Player();
                    p1.PlayerIndex = 0;
                    p1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
                    MM25DGame.Instance.Players.Add(p1);
                    if (_mode == Mode.MULTIPLAYER)
                    {
                        Player p2 = new Player();
                        p2.PlayerIndex = 1;
                        p2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
                        MM25DGame.Instance.Players.Add(p2);
                    }
                    AudioPlayer.Stop();

                    // The centre cell loads the cutscene stage instead of its table entry. Other
                    // cells pass false as the second Load argument for an already defeated stage
                    // and true otherwise.
                    if (_cursorPos.X == 1 & _cursorPos.Y == 1)
                    {
                        LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, "BeforeFortressCutscene", null));
                    }
                    else
                    {
                        if (Configuration.Data.Save.defeatedStages[(int)(_cursorPos.X * 3 + _cursorPos.Y)])
                        {
                            LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, _stages[(int)(_cursorPos.X * 3 + _cursorPos.Y)], null));
                        }
                        else
                        {
                            LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, _stages[(int)(_cursorPos.X * 3 + _cursorPos.Y)], null));
                        }
                    }

                    return;
                }
                // Otherwise the camera turns and shifts to the robot picker. Cancel later
                // subtracts the same offset to return the camera.
                _state = currentstate.playerselect;

                MM25DGame.Instance.Camera.TargetAngles = new Vector3(0.10471976f, -MathHelper.PiOver2, 0f);
                MM25DGame.Instance.Camera.TargetPosition += new Vector3(240f, -10f, -120f);
            }
            else if (input.player == 0 && _state == currentstate.robotmasterselect && MM25DGame.ScreenManager.PressCancelOrJump() && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
            {
                if (Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                {
                    Menu_ConfirmExitGame.Show(null);
                }
            }
            else if (input.player == 0 && _state == currentstate.playerselect && MM25DGame.ScreenManager.PressCancelOrJump() && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
            {
                // Challenge and Sparkman have no grid to return to, so cancel opens the exit
                // confirmation instead.
                if (_mode == Mode.CHALLENGE || _mode == Mode.SPARKMAN)
                {
                    if (Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
                    {
                        Menu_ConfirmExitGame.Show(null);
                    }
                    return;
                }
                if (_mode != Mode.CHALLENGE || _mode == Mode.SPARKMAN)
                {
                    _state = currentstate.robotmasterselect;
                    MM25DGame.Instance.Camera.TargetAngles = new Vector3(0.10471976f, 0f, 0f);
                    MM25DGame.Instance.Camera.TargetPosition -= new Vector3(240f, -10f, -120f);
                }
            }
            else if (input.player == 0 && _state == currentstate.playerselect && MM25DGame.ScreenManager.PressStartOrShoot() && Menu_ConfirmExitGame.GetMenu().CurrentState == Menu.State.hidden)
            {
                // Unless cheat flag 6 is set, two multiplayer players cannot pick the same robot.
                if (!Globals.KhatCheats[6])
                {
                    if (_playerIndex.X == _playerIndex.Y && _mode == Mode.MULTIPLAYER)
                    {
                        AudioPlayer.PlaySfx("error_select");
                        return;
                    }
                }
                Player p1 = new Player();
                p1.PlayerIndex = 0;
                p1.RobotName = Configuration.Data.Save.availableRobots[(int)_playerIndex.X];
                // Versus game mode 1 and a lives limit of 0 both give each player short.MaxValue
                // lives. Otherwise each gets five per limit step, so a limit of 3 gives 15.
                if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                {
                    Configuration.Data.Save.lives1 = short.MaxValue;
                    Configuration.Data.Save.lives2 = short.MaxValue;
                }
                else if (MM25DGame.Instance.Gametype == GameType.VERSUS)
                {
                    if (MM25DGame.Vsoptions.LivesLimit == 0)
                    {
                        Configuration.Data.Save.lives1 = short.MaxValue;
                        Configuration.Data.Save.lives2 = short.MaxValue;
                    }
                    else
                    {
                        Configuration.Data.Save.lives1 = (short)(5 * MM25DGame.Vsoptions.LivesLimit);
                        Configuration.Data.Save.lives2 = (short)(5 * MM25DGame.Vsoptions.LivesLimit);
                    }
                }
                MM25DGame.Instance.Players.Add(p1);
                if (_mode == Mode.MULTIPLAYER)
                {
                    Player p2 = new Player();
                    p2.PlayerIndex = 1;
                    p2.RobotName = Configuration.Data.Save.availableRobots[(int)_playerIndex.Y];
                    MM25DGame.Instance.Players.Add(p2);
                }
                AudioPlayer.Stop();
                // These choices are stored for the next construction of this screen and for time
                // attack, which reads them instead of _playerIndex.
                Globals.robotp1 = (int)_playerIndex.X;
                Globals.robotp2 = (int)_playerIndex.Y;
                // Both standard modes load the stage for the confirmed cell, using the same
                // centre-cell and defeated rules as the time attack path. Challenge and Sparkman
                // each load one fixed stage whatever cell was chosen.
                switch (_mode)
                {
                    case Mode.SINGLEPLAYER:
                    case Mode.MULTIPLAYER:
                        if (_cursorPos.X == 1 & _cursorPos.Y == 1)
                        {
                            LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, "BeforeFortressCutscene", null));
                        }
                        else
                        {
                            if (Configuration.Data.Save.defeatedStages[(int)(_cursorPos.X * 3 + _cursorPos.Y)])
                            {
                                LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, _stages[(int)(_cursorPos.X * 3 + _cursorPos.Y)], null));
                            }
                            else
                            {
                                LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, _stages[(int)(_cursorPos.X * 3 + _cursorPos.Y)], null));
                            }
                        }
                        break;
                    case Mode.CHALLENGE:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, "ChallengeStage", null));
                        break;
                    case Mode.SPARKMAN:
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, "Sparkman_singleplayer", null));
                        break;
                }
            }
        }
    }
}
