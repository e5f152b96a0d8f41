/*
 * Runs one playable stage as a screen. LoadContent builds a new physics space with downward
 * gravity, loads the stage parameters, animation sets and weapon data, adds the players to the
 * game's components, fills the stage's music lists and starts at section 0. Each Update handles
 * the end flag, pauses or unpauses according to the players' quick menus, advances the versus
 * clock and the stage timer, and steps the physics space. DrawAfterEverythingElse draws the versus
 * countdown and sets the end flag once a time or points limit is reached, and the next Update
 * turns that flag into a fade-out screen. The static Instance points at this screen from its
 * construction until UnloadContent, which saves secrets, removes the players, replaces the content
 * manager and disposes the physics space.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;
using BEPUphysics;
#endregion
namespace MM25D
{
    /// <summary>
    /// Other game code reaches this screen through the static Instance and through public fields
    /// such as CurrentSection and _beatenboss.
    /// </summary>
    public class StageScreen : GameScreen
    {
        /// <summary>
        /// Private member fields
        /// </summary>	
        //Components
        private List<GameComponent> _components = new List<GameComponent>();
        private List<DrawableGameComponent> _meshes = new List<DrawableGameComponent>();

        const float _stepSize = 1 / 30.0f;

        //SpriteFont
        SpriteFont _font;
        /// <summary>
        /// Milliseconds of versus play, added in Update only while the screen is not paused and no
        /// PausePopUp is on top; DrawAfterEverythingElse compares it with the time limit.
        /// </summary>
        long _start;

        //Flag for Completion of Level
        bool _end = false;
        //Mouse Information
        MouseState originalMouseState;
        MouseState currentMouseState;
        /// <summary>
        /// Builds the content path in LoadContent and is tested for "Wily4", "Wily5" and "Before"
        /// to pick music and to decide whether physics steps.
        /// </summary>
        string _stageName;

        PausePopUp _pausepopup;
        FrameRateCounter frc;
        /// <summary>
        /// Created only when the time attack setting is nonzero, so it can be null; UnloadContent
        /// checks for that before removing it.
        /// </summary>
        TimeCounter _timeC;

        /// <summary>
        /// This variable contains the cleared bosses name
        /// </summary>
        public string _beatenboss;

        /// <summary>
        /// Set by RestartStage and consumed in HandleInput, so a restart happens on the next
        /// unpaused input pass, not at the moment it is requested.
        /// </summary>
        bool restart = false;
        Stage _stage;
        bool paused = false;
        bool _onBoss = false;

		/// <summary>
		/// This is going to spin the timer on and off
		/// </summary>
		bool countingTime = true;
        /// <summary>
        /// The current section that the player is on
        /// </summary>
        public int CurrentSection;
        /// <summary>
        /// Six slots, copied index for index into the saved Secrets array; a secret number outside
        /// 0 to 5 makes GotSecret throw IndexOutOfRangeException.
        /// </summary>
        bool[] secrets = new bool[6];

        //Robots 
        public static bool RobotDefeated(string robotname)
        {
            // Maps a robot name to a slot of the saved defeatedStages array. Names not matched
            // below leave dex at 0, and no name selects slot 4.
            int dex = 0;

            // Any name containing "Wily" or "Cutscene" reports not defeated without reading the
            // save data.
            if (robotname.Contains("Wily") || robotname.Contains("Cutscene"))
            {
                return false;
            }

            // Only the text before the first underscore is compared, so "SnakeMan_x" is treated as
            // "SnakeMan" and gives dex 1; with no underscore IndexOf returns -1 and the whole name
            // is used.
            int index = robotname.IndexOf('_');

            string robotNameNoPower = robotname;
            if(index!=-1)
                robotNameNoPower = robotname.Substring(0, index);

            if (robotNameNoPower.Equals("ShadowMan"))
            { dex = 0; }
            if (robotNameNoPower.Equals("SnakeMan"))
            { dex = 1; }
            if (robotNameNoPower.Equals("TimeMan"))
            { dex = 2; }
            if (robotNameNoPower.Equals("PharaohMan"))
            { dex = 3; }
            if (robotNameNoPower.Equals("StarMan"))
            { dex = 5; }
            if (robotNameNoPower.Equals("QuickMan"))
            { dex = 6; }
            if (robotNameNoPower.Equals("TornadoMan"))
            { dex = 7; }
            if (robotNameNoPower.Equals("SplashWoman"))
            { dex = 8; }

            return Configuration.Data.Save.defeatedStages[dex];
        }

        /// <summary>
        /// Records the secret for this screen and immediately writes it to the saved configuration.
        /// </summary>
        public void GotSecret(int secret)
        {
            secrets[secret] = true;
            SaveSecrets();
        }

        /// <summary>
        /// Merges the secrets found here into the save data. Slots are only ever set to true, never
        /// cleared, so secrets saved in earlier sessions stay found.
        /// </summary>
        public void SaveSecrets()
        {
            for (int i = 0; i < secrets.Length; i++)
            {
                if (secrets[i])
                {
                    Configuration.Data.Save.Secrets[i] = true;
                }
            }

            // The configuration is saved before the completion check, so the new secret is stored
            // even when not all are found.
            Configuration.Save();

            // Any saved secret still false ends the method. Once all are true, notification 4 is
            // shown on every call, including the call from UnloadContent.
            foreach (var theSecret in Configuration.Data.Save.Secrets)
            {
                if (!theSecret)
                {
                    return;
                }
            }

            AchievementNotification.ShowNotification(4);
        }

        /// <summary>
        /// Initializes a new instance of the StageScreen class.
        /// </summary>
        /// <param name="game"></param>
        public StageScreen(Game game, string stagename, string BeatenBoss = null)
        {
            Globals.ShesezMesh = false;
            _stageName = stagename;
            // Instance is assigned here, before LoadContent, so code that looks the screen up
            // through Instance can find it as soon as it is built.
            _instance = this;
            _stage = new Stage(this);
            _beatenboss = BeatenBoss;

            // In time attack the counter is added to the game's own components with a very large
            // DrawOrder so it draws after the other drawable components. It starts counting at
            // construction, not when content loads.
            if (Globals._TimeAttackSettings.IsTimeAttack != 0)
            {
                _timeC = new TimeCounter(MM25DGame.Instance);
                MM25DGame.Instance.Components.Add(_timeC);
                _timeC.DrawOrder = 999999999;
                _timeC.Start();
            }
        }

        /// <summary>
        /// Uses the first two entries of Players in MULTIPLAYER mode and the first one in every
        /// other mode, so the list must hold at least that many. Each player sets up its in-game
        /// menus and is added as a game component so the game updates it.
        /// </summary>
        public void InitCooperativeMode()
        {
            //Player
            for (int i = 0; i < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)? 2 : 1); i++)
            {
                Player player = MM25DGame.Instance.Players[i];
                player.SetupIngameMenus();
                MM25DGame.Instance.Components.Add(player);
            }
        }

        /// <summary>
        /// First removes every listed player, then sweeps the component collection for any other
        /// Player instance.
        /// </summary>
        private void RemovePlayers()
        {
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                Player player = MM25DGame.Instance.Players[i];
                MM25DGame.Instance.Components.Remove(player);
            }

            for (int i = 0; i < MM25DGame.Instance.Components.Count; i++)
            {
                if (MM25DGame.Instance.Components[i] is Player)
                {
                    MM25DGame.Instance.Components.RemoveAt(i);
                    // Stepping the index back after RemoveAt keeps it on the element that moved
                    // into the freed slot, so consecutive players are not skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// Order matters here: the physics space is assigned to the game before the stage loads,
        /// and sprites and weapons are loaded before the players are added and the stage starts.
        /// </summary>
        public override void LoadContent()
        {
            string path = "Content/Params/Stages/" + _stageName;
            _font = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");

            Space space = new Space();
            // Gravity is -100 along Y, in the same units the stage uses for positions.
            space.ForceUpdater.Gravity = new Vector3(0, -100, 0);

            //Assign the space to the PhysicsSystem.
            MM25DGame.Instance.PhysicsSystem = space;
            _stage.Load(path);

            LoadSprites();

            LoadWeapons();

            InitCooperativeMode();

            AudioPlayer.Stop();

            // Each music list is built as the intro tracks followed by the loop track as its last
            // entry; ChangeMusic relies on that last entry being the one that loops.
            foreach (string str in _stage.StageParameters.BGMusic)
            {
                _stage.BGMusic.Add(str);
            }
            _stage.BGMusic.Add(_stage.StageParameters.BGMusicLoop);

            foreach (string str in _stage.StageParameters.BGMusicRemix)
            {
                _stage.BGMusicRemix.Add(str);
            }
            _stage.BGMusicRemix.Add(_stage.StageParameters.BGMusicLoopRemix);
            // Starts at section 0 only after the music lists are filled.
            _stage.StartAtSection(0);

            _pausepopup = new PausePopUp();
            MM25DGame.Instance.CurrentGameState = MM25DGame.GameState.Ingame;
        }

        /// <summary>
        /// Returns without changing anything for section 0 of a Wily5 stage, or when the extra
        /// Players entry past the human players (index 1 in single player, index 2 in multiplayer)
        /// has no life left.
        /// </summary>
        public override void ChangeMusic()
        {
            if (StageName().Contains("Wily5") && CurrentSection == 0)
            {
                return;
            }
            else
            {
                if (MM25DGame.Instance.Players.Count >= 2 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER && MM25DGame.Instance.Players[1].Robot.Life <= 0)
                {
                    return;
                }
                if (MM25DGame.Instance.Players.Count >= 3 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[2].Robot.Life <= 0)
                {
                    return;
                }
                AudioPlayer.Stop();

                // More Players entries than the mode's human count (2 or more in single player,
                // challenge and SPARKMAN, 3 or more in multiplayer) selects the boss tracks;
                // otherwise the stage's own lists play.
                if ((MM25DGame.Instance.Players.Count >= 2 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) ||
                    (MM25DGame.Instance.Players.Count >= 3 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ||
                    (MM25DGame.Instance.Players.Count >= 2 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE) ||
                    (MM25DGame.Instance.Players.Count >= 2 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SPARKMAN))
                {
                    // The Remix audio setting picks between the normal and remix track names;
                    // Wily4 gets the same tracks either way.
                    if (!Configuration.Data.Audio.Remix)
                    {
                        AudioPlayer.Stop();

                        if (GetStageName().Contains("Wily4"))
                        {
                            AudioPlayer.Play("Wily4/wilyboss4", false);
                            AudioPlayer.addSongToQueue("Wily4/wilyboss4_loop", true);
                        }
                        else
                        {
                            if (GetStageName().Contains("Wily5"))
                            {
                                AudioPlayer.Play("Wily5/wilyboss5", false);
                                AudioPlayer.addSongToQueue("Wily5/wilyboss5_loop", true);
                            }
                            else
                            {
                                AudioPlayer.Play("Boss", true);
                                AudioPlayer.Play("Boss_loop", true);
                            }
                        }
                    }
                    else
                    {
                        AudioPlayer.Stop();
                        if (GetStageName().Contains("Wily4"))
                        {
                            AudioPlayer.Play("Wily4/wilyboss4", false);
                            AudioPlayer.addSongToQueue("Wily4/wilyboss4_loop", true);
                        }
                        else
                        {
                            if (GetStageName().Contains("Wily5"))
                            {
                                AudioPlayer.Play("Wily5/wilyboss5remix", false);
                                AudioPlayer.addSongToQueue("Wily5/wilyboss5remix_loop", true);
                            }
                            else
                            {
                                AudioPlayer.Play("BossRemix", false);
                                AudioPlayer.Play("BossRemix_loop", true);
                            }

                        }
                    }
                }
                else
                {
                    // The stage lists always hold at least the loop entry added in LoadContent, so
                    // index 0 and Count - 1 are valid.
                    if (!Configuration.Data.Audio.Remix)
                    {
                        AudioPlayer.Play(stage.BGMusic[0], false);
                        if (stage.BGMusic.Count > 1)
                        {
                            AudioPlayer.Play(stage.BGMusic[0], false);
                        }
                        // The loop queues every entry after the first, up to but not including the
                        // last. Example: with entries A, B, C, D, B and C are queued here, then D
                        // loops below. With a list of two or fewer the loop does
                        // not run.
                        for (int i = 1; i < stage.BGMusic.Count - 1; i++)
                        {
                            AudioPlayer.addSongToQueue(stage.BGMusic[i], false);
                        }
                        // The last entry is queued with looping on. With one entry, that track is
                        // both the first one played and the loop.
                        AudioPlayer.addSongToQueue(stage.BGMusic[stage.BGMusic.Count - 1], true);
                    }
                    else
                    {
                        // The remix list is handled exactly like the normal list, using
                        // BGMusicRemix.
                        AudioPlayer.Play(stage.BGMusicRemix[0], false);
                        if (stage.BGMusicRemix.Count > 1)
                        {
                            AudioPlayer.Play(stage.BGMusicRemix[0], false);
                        }
                        for (int i = 1; i < stage.BGMusicRemix.Count - 1; i++)
                        {
                            AudioPlayer.addSongToQueue(stage.BGMusicRemix[i], false);
                        }

                        AudioPlayer.addSongToQueue(stage.BGMusicRemix[stage.BGMusicRemix.Count - 1], true);
                    }

                }
            }
        }

        /// <summary>
        /// Builds a list of resource names, made of fixed robots, effects, hazards, weapons and
        /// power-ups plus this stage's enemies and boss. For each name it loads the AnimSetData
        /// under Content/Params and turns each sequence into an AnimationSequence keyed by its
        /// name.
        /// </summary>
        private void LoadSprites()
        {
            //Dudes
            AnimSetData dudeddAnSetDat;
            AnimationSet dudeAnSet;
            List<string> resList = new List<string>();

            //Bass
            resList.Add("/Robots/Bass");
            resList.Add("/Robots/MegaMan");
            resList.Add("/Robots/BadBoxArtMegaMan");
            resList.Add("/Robots/ProtoMan");
            resList.Add("/Robots/ShadowMan");
            resList.Add("/Robots/DrLight");
            resList.Add("/Robots/Roll");
            resList.Add("/Robots/Auto");
            resList.Add("/Robots/BondMan");

            //Effects
            resList.Add("/Effects/SlideDust");
            resList.Add("/Effects/PipiEggShell");
            resList.Add("/Effects/FireExplosion01");
            resList.Add("/Effects/RobotExplosion01");
            resList.Add("/Effects/MusicNotes");
            resList.Add("/Effects/RobotHurt");
            resList.Add("/Effects/explosionA");
            resList.Add("/Effects/AsteroidExplosion");
            resList.Add("/Effects/WaterSplash");
            resList.Add("/Effects/RisingLava");
            resList.Add("/Effects/BreathingBubble");

            // Objects
            resList.Add("/StageHazards/Steam");
            resList.Add("/StageHazards/SmallBubble");
            resList.Add("/StageHazards/BigBubble");

            //Weapons
            resList.Add("/Weapons/ShadowBlade");
            resList.Add("/Weapons/ShadowShadowBlade");
            resList.Add("/Weapons/SparkBusterProjectile");
            resList.Add("/Weapons/SearchSnake");
            resList.Add("/Weapons/QuickBoomerang");
            resList.Add("/Weapons/LeafShield");
            resList.Add("/Weapons/MegaBuster");
            resList.Add("/Weapons/TimeBuster");
            resList.Add("/Weapons/LaserTrident");
            resList.Add("/Weapons/RollingCutter");
            resList.Add("/Weapons/StarCrash");
            resList.Add("/Weapons/TornadoBlow");
            resList.Add("/Weapons/PharaohShot");

            //RushJet and RushCoil
            resList.Add("/Robots/RushCoil");
            resList.Add("/Robots/RushCoil2");
            resList.Add("/Robots/RushJet");
            resList.Add("/Robots/RushJet2");
            resList.Add("/Robots/Debris");


            //Generic Projectiles
            resList.Add("/Weapons/EnemyProjectile");


            //Enemies
            foreach (string str in _stage.StageParameters.Enemies)
            {
                resList.Add("/Robots/" + str);
            }

            // A boss room still named "BossRoom" adds no boss robot resource.
            if (!_stage.StageParameters.BossRoom.Name.Equals("BossRoom"))
                resList.Add("/Robots/" + _stage.StageParameters.BossRoom.Name);

            // Remove drops only the first "/Robots/TimeHands" entry, so if the enemy list named it
            // twice one entry remains.
            if (resList.Contains("/Robots/TimeHands"))
            {
                resList.Remove("/Robots/TimeHands");
            }


            //Cossacks
            resList.Add("/Robots/Dada");


            //Powerups new ones
            resList.Add("/PowerUps/LifeRefillBig");
            resList.Add("/PowerUps/LifeRefillMedium");
            resList.Add("/PowerUps/LifeRefillSmall");

            resList.Add("/PowerUps/WeaponRefillBig");
            resList.Add("/PowerUps/WeaponRefillMedium");
            resList.Add("/PowerUps/WeaponRefillSmall");
            resList.Add("/PowerUps/1Up");

            resList.Add("/PowerUps/ETank");

            resList.Add("/PowerUps/SecretLetters");

            resList.Add("/PowerUps/VSPoint");
            //Create animation sequences
            foreach (string resName in resList)
            {
                // Entries whose names contain "None", such as an enemy slot written as "None", are
                // skipped.
                if (!resName.Contains("None"))
                {
                    dudeddAnSetDat = MM25DGame.Instance.Content.Load<AnimSetData>("Content/Params" + resName);
                    dudeAnSet = new AnimationSet();

                    foreach (AnimSeqData seqDat in dudeddAnSetDat.Data)
                    {
                        AnimationSequence anSeq = new AnimationSequence();
                        // First tries the content pipeline. If that throws, it reads the raw
                        // "<asset>.png" file from disk, opened relative to the working directory.
                        try
                        {
                            anSeq.Texture = MM25DGame.Instance.Content.Load<Texture2D>(seqDat.Asset);
                        }
                        catch
                        {
                            // If the file cannot be opened, the exception leaves the catch block.
                            // The finally block still adds the sequence without a texture before
                            // the exception propagates out of LoadSprites.
                            System.IO.FileStream fs = new System.IO.FileStream(seqDat.Asset + ".png", System.IO.FileMode.Open);
                            anSeq.Texture = Texture2D.FromStream(MM25DGame.Instance.GraphicsDevice, fs);
                            fs.Close();
                        }
                        finally
                        {
                            // Frame count and durations are copied from the loaded data whether or
                            // not a texture was set.
                            anSeq.NumFrames = seqDat.NumFrames;
                            anSeq.FrameDurations = seqDat.FrameDurations;
                            dudeAnSet.Animations.Add(seqDat.Name, anSeq);
                        }
                    }
                    // A name already registered keeps its existing set, and the newly built one is
                    // discarded.
                    if (!Globals.AnimationSets.ContainsKey(dudeddAnSetDat.Name))
                        Globals.AnimationSets.Add(dudeddAnSetDat.Name, dudeAnSet);
                }
            }
        }

        /// <summary>
        /// Initialises each weapon type's shared data before the players are added in LoadContent.
        /// </summary>
        private void LoadWeapons()
        {
            MegaBuster.Init();
            GenericBuster.Init();
            QuickBoomerangBuster.Init();
            ETank.Init();
            BassBuster.Init();
            ShadowBladeBuster.Init();
            ShadowShadowBladeBuster.Init();
            SearchSnakeBuster.Init();
            LaserTridentBuster.Init();
            BBAMTornadoBuster.Init();
            StarCrashBuster.Init();
            PharaohShotBuster.Init();
            RushCoilBuster.Init();
            this.originalMouseState = currentMouseState;
        }

        /// <summary>
        /// Null before any StageScreen is constructed and again after UnloadContent.
        /// </summary>
        public static StageScreen Instance
        {
            get
            {
                return _instance;
            }
        }

        private List<GameComponent> Components
        {
            get
            { return _components; }
        }

        public List<DrawableGameComponent> Meshes
        {
            get
            {
                return _meshes;
            }
        }

        public string GetStageName()
        {
            return _stageName;
        }

        /// <summary>
        /// Returns the same value as GetStageName.
        /// </summary>
        public string StageName()
        {
            return _stageName;
        }

        public bool Paused()
        {
            return paused;
        }

        public Stage stage
        {
            get { return _stage; }
        }

        public TimeCounter TimeC { get { return _timeC; } set  { _timeC = value; } }

        /// <summary>
        /// In versus with a time limit, TimeLimit counts minutes. For example, 3 gives 180000 ms;
        /// with _start at 170500 the remaining 9500 ms shows "00:09".
        /// </summary>
        public override void DrawAfterEverythingElse(GameTime gameTime)
        {
 	        if(MM25DGame.Vsoptions.TimeLimit > 0 && MM25DGame.Instance.Gametype == GameType.VERSUS && !_end)
            {
                MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
                TimeSpan currTime = TimeSpan.FromMilliseconds(_start);
                TimeSpan timeLimit = TimeSpan.FromMilliseconds(MM25DGame.Vsoptions.TimeLimit * 60 * 1000);
                // Reaching or passing the limit sets the end flag, which the next Update turns
                // into the fade-out screen.
                if(currTime == timeLimit || currTime > timeLimit)
                {
                    _end = true;
                }
                TimeSpan offsetTime = timeLimit - currTime;
                // Once ended, the display is held at 00:00.
                if(_end)
                {
                    offsetTime = TimeSpan.FromMilliseconds(0);
                }
                string timeString = offsetTime.Minutes.ToString("00") + ":" + offsetTime.Seconds.ToString("00");
                Vector2 stringDim = _font.MeasureString(timeString);
                // The black copy, one pixel to the right, acts as a shadow under the white text,
                // which is centred on x = 684.
                MM25DGame.SpriteBatch.DrawString(_font, timeString, new Vector2(684 - stringDim.X / 2 + 1, 2), Color.Black);
                MM25DGame.SpriteBatch.DrawString(_font, timeString, new Vector2(684 - stringDim.X / 2 , 2), Color.White);
                MM25DGame.SpriteBatch.End();
            }

            // When the versus mode is not 0, a PointsLimit from 1 to 10 becomes five points per
            // step: 4 gives 20. Any other value leaves int.MaxValue, so the points check never
            // ends the game. Players 0 and 1 must exist.
            if(MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode != 0)
            {
                int PointsLimit = MM25DGame.Vsoptions.PointsLimit;
                int index = int.MaxValue;
                if(PointsLimit > 0 && PointsLimit < 11)
                {
                    index = PointsLimit * 5;
                }

                if(MM25DGame.Instance.Players[0].Points >= index || MM25DGame.Instance.Players[1].Points >= index)
                {
                    _end = true;
                }
            }
            base.DrawAfterEverythingElse(gameTime);
        }

        /// <summary>
        /// Only stops Timer from accumulating. No code here sets countingTime back to true.
        /// </summary>
        public void StopTimer()
        {
            countingTime = false;
        }

        /// <summary>
        /// Zeroes the timer but does not restart counting if StopTimer was called.
        /// </summary>
        public void ResetTimer()
        {
            Timer = 0;
        }

        /// <summary>
        /// Seconds of stage time added in Update while the screen is unpaused and no PausePopUp is
        /// on top.
        /// </summary>
        float Timer;
        public float GetTime() { return Timer; }

        /// <summary>
        /// Only flags the restart; HandleInput carries it out.
        /// </summary>
        public void RestartStage()
        {
            restart = true;
        }

        /// <summary>
        /// While paused no input is handled, and a pending restart waits.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (paused)
            {
                return;
            }

            base.HandleInput(input);
            currentMouseState = Mouse.GetState();

            if (restart)
            {
                // Restarts at the section stored on the static Instance.
                _stage.StartAtSection(Instance.CurrentSection);
                restart = false;
            }
        }

        /// <summary>
        /// Never pauses in versus. The paused check stops the sound from playing twice.
        /// </summary>
        public void Pause()
        {
            if (MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                return;
            }
            if (paused)
            {
                return;
            }
            AudioPlayer.PlaySfx("menu_open");
            // Every game component is disabled except menus, the screen manager, mesh objects,
            // quick menus and players, which keep running so the quick menu stays usable.
            foreach (GameComponent comp in MM25DGame.Instance.Components)
            {
                if (comp is Menu || comp is ScreenManager || comp is MeshObject || comp is PlayerQuickMenu || comp is Player)
                {
                    continue;
                }
                else
                {
                    comp.Enabled = false;
                }
            }

            paused = true;
        }

        /// <summary>
        /// The reverse of Pause: it sets Enabled to true on every component not of those kinds,
        /// whatever its state was before Pause.
        /// </summary>
        public void UnPause()
        {
            if (MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                return;
            }
            if (!paused)
            {
                return;
            }
            AudioPlayer.PlaySfx("menu_open");
            foreach (GameComponent comp in MM25DGame.Instance.Components)
            {
                if (comp is Menu || comp is ScreenManager || comp is MeshObject || comp is PlayerQuickMenu || comp is Player)
                {
                    continue;
                }
                else
                {
                    comp.Enabled = true;
                }
            }

            paused = false;
        }

        public bool OnBoss()
        {
            return _onBoss;
        }

        public void SetOnBoss(bool onboss)
        {
            _onBoss = onboss;
        }

        /// <summary>
        /// While the end flag is set, nothing else updates. The fade screen is added only when one
        /// is not already on top, so it is not stacked every frame.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (_end)
            {
                if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                {
                    return;
                }
                FadeToBlackPopUp fade;
                // Versus mode 0 ends as a lives match; any other mode ends as a points match.
                if(MM25DGame.Vsoptions.GameMode == 0)
                        fade = new FadeToBlackPopUp(USE.VSENDLIVES);
                    else
                        fade = new FadeToBlackPopUp(USE.VSENDPOINTS);
                MM25DGame.ScreenManager.AddScreen(fade, null);
                return;
            }
            // Pausing follows the quick menus every frame: any player with a quick menu open
            // pauses the stage, and only when none is open does UnPause run.
            bool pause = true;
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                if (MM25DGame.Instance.Players[i].IsQuickMenuOnScreen())
                {
                    Pause();
                    pause = false;
                }
            }

            if (pause)
            {
                UnPause();
            }

            if (paused)
            {
                return;
            }

            // A PausePopUp on top stops the versus clock, the stage timer and physics without
            // setting paused.
            if (MM25DGame.ScreenManager.Peek() is PausePopUp)
            {
                return;
            }
            _start += gameTime.ElapsedGameTime.Milliseconds;
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (countingTime)
            {
                Timer += seconds;
            }
            // Physics steps when the game's UpdatePhysics flag is set, or when the top screen is a
            // StageScreen whose name contains "Before", and in both cases only while
            // Globals.paused is false. Each step uses the frame's elapsed seconds.
            if (MM25DGame.Instance.UpdatePhysics || (MM25DGame.ScreenManager.Peek().GetType().Equals(typeof(StageScreen)) && ((StageScreen)MM25DGame.ScreenManager.Peek()).GetStageName().Contains("Before")))
            {
                if (!Globals.paused)
                    MM25DGame.Instance.PhysicsSystem.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }

        }

        /// <summary>
        /// Teardown order: remove the time counter, stop audio, save secrets, unload the stage and
        /// remove the players while the stage and content still exist.
        /// </summary>
        public override void UnloadContent()
        {
            if (_timeC != null)
            {
                MM25DGame.Instance.Components.Remove(_timeC);
            }
            AudioPlayer.Stop();
            SaveSecrets();
            _stage.Unload();
            RemovePlayers();
            _stage = null;

            // Disposing the content manager releases assets loaded through it, and a new manager
            // is created for the next screen to load from.
            MM25DGame.Instance.Content.Dispose();
            MM25DGame.Instance.Content = new ContentManager(MM25DGame.Instance.Services);

            // Clearing Instance here means code reading StageScreen.Instance after unload gets
            // null.
            _instance = null;
            MM25DGame.Instance.PhysicsSystem.Dispose();

            base.UnloadContent();
            GC.Collect();
        }

        /// <summary>
        /// Backing field for Instance, shared by all StageScreen objects, so only the most recently
        /// constructed screen is reachable through it.
        /// </summary>
        private static StageScreen _instance;

    }
}
