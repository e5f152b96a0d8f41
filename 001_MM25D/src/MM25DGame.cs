/*
 * Runs the game as an XNA Game subclass and is reached from elsewhere through static accessors for
 * the single instance, sprite batch and screen manager. The constructor loads configuration, lists
 * the adapter's display modes and adds the camera and screen manager as components. LoadContent
 * applies the configured resolution, loads shared content and menus, and then queues the splash
 * screen. Each Update reads the keyboard and steps components and audio, either every frame or one
 * step at a time in frame-by-frame mode. Draw resets render states, clears, draws components and
 * then lets the screen manager draw a final pass on top. ChangeResolution letterboxes a viewport
 * inside the chosen display mode and rebuilds the overlay scale from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.DataStructures;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.MathExtensions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MM25DContentLibBase;

namespace MM25D
{
    /// <summary>
    /// One object per run: the constructor stores it in _gameInstance, and the static Instance,
    /// SpriteBatch and ScreenManager accessors expose it and its shared objects.
    /// </summary>
    public class MM25DGame : Microsoft.Xna.Framework.Game
    {
        private static VSOptions _vsoptions;
        /// <summary>
        /// The bases are one million apart, so an offset below one million added to a base stays
        /// inside its band.
        /// </summary>
        public enum DrawOrderIntervals
        {
            OpaqueObjects = 0,
            AlphaBlendedObjects = 1000000,
            Overlays = 2000000
        }
        private static ScreenManager _screenmanager;
        /// <summary>
        /// Rebuilt by ChangeResolution as a scale of the viewport size against 1360x768, with Z
        /// scaled to 0.
        /// </summary>
        private Matrix _overlaysTransform = Matrix.Identity;
        //ontop of _overlaysTransform. Only here because the screens still have a different transform deal...
        private Vector2 _overlaysScale = Vector2.One;
        /// <summary>
        /// Filled once in the constructor, in the adapter's order;
        /// Configuration.Data.Graphics.DisplayModeID indexes it, and its last entry sizes
        /// _defaultviewport.
        /// </summary>
        private List<DisplayMode> _displayModes = new List<DisplayMode>();

        private static MM25DGame _gameInstance;
        private static SpriteBatch _spriteBatch;
        public static SpriteBatch SpriteBatch { get { return _spriteBatch; } }
        public static float GameTick { get { return _gameTick; } }
        private GraphicsDeviceManager _graphics;
        private ContentManager _content;
        private ContentManager _baseContent;
        public bool UpdatePhysics
        {
            get
            {
                return updatePhysics;
            }
        }
        private bool updatePhysics = true;
        public ContentManager BaseContent
        {
            get
            {
                return _baseContent;
            }
        }
        private Viewport _viewport;
        private Viewport _defaultviewport;
        private RenderTarget2D _renderTarget;
        private Space _BEPUspace;
        public static ScreenManager ScreenManager { get { return _screenmanager; } }
        public static MM25DGame Instance { get { return _gameInstance; } }

        public Space PhysicsSystem { get { return _BEPUspace; } set { _BEPUspace = value; } }
        private List<Player> _players = new List<Player>();
        public List<Player> Players { get { return _players; } }
        public Viewport Viewport { get { return _viewport; } }

        private Camera _camera;
        /// <summary>
        /// Computed in ChangeResolution with the same formula as _viewport.Y, so the two always
        /// hold equal values.
        /// </summary>
        private int _ydisplacement;

        public enum GameState
        {
            Title = 0,
            Ingame = 20,
            IngameMenu = 30
        }
        private GameState _gameState;

        public GameState CurrentGameState { get { return _gameState; } set { _gameState = value; } }

        public Matrix OverlayTransform
        {
            get { return _overlaysTransform; }
        }
        public Vector2 OverlayScale
        {
            get { return _overlaysScale; }
        }

        private KeyboardState _oldKbState;

        public Camera Camera { get { return _camera; } }

        private StageSelectScreen.Mode _mode;
        private StageSelectScreen.Difficulty _difficulty;
        private GameType _gametype;
        public StageSelectScreen.Mode MultiplayerMode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }
        public StageSelectScreen.Difficulty Difficulty
        {
            get
            {
                return _difficulty;
            }
            set
            {
                _difficulty = value;
            }
        }
        public GameType Gametype
        {
            get
            {
                return _gametype;
            }
            set
            {
                _gametype = value;
            }
        }

        public Effect _defaultEffect;

        public static VSOptions Vsoptions
        {
            get
            {
                return _vsoptions;
            }
            set
            {
                _vsoptions = value;
            }
        }

        #region Constructors
        /// <summary>
        /// _gameInstance is assigned before the camera and screen manager are built, so anything
        /// reached through Instance during their construction finds this object.
        /// </summary>
        public MM25DGame()
        {
            AudioPlayer.Init();
            _graphics = new GraphicsDeviceManager(this);
            _content = new ContentManager(Services);
            _baseContent = new ContentManager(Services);


            _gameInstance = this;


            // Must run before ChangeResolution and LoadMenus, which both read Configuration.Data.
            Configuration.Load();
            foreach (var a in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                _displayModes.Add(a);
            }


            // With a fixed step, Update runs at the default 1/60 s target, the same interval
            // _gameTick holds.
            this.IsFixedTimeStep = true;

            CollisionDefinitions.Init();
            _camera = new Camera(this);
            // The camera is added before the screen manager, so with equal UpdateOrder it is
            // updated first, since the sort in UpdateComponents is stable.
            Components.Add(_camera);
            _oldKbState = Keyboard.GetState();
            IsMouseVisible = false;

            Window.Title = "Mega Man 2.5D 1.1.0";
            Window.AllowUserResizing = false;


            _screenmanager = new ScreenManager(this);
            Components.Add(_screenmanager);
        }
        #endregion


        #region Initialize
        protected override void Initialize()
        {
            // XNA's base.Initialize initializes components and calls LoadContent, so the
            // resolution and content are already set up before the states below are assigned.
            base.Initialize();
            RasterizerState rs = new RasterizerState();

            DepthStencilState d = new DepthStencilState();
            d.DepthBufferEnable = true;
            d.DepthBufferWriteEnable = true;
            d.DepthBufferFunction = CompareFunction.LessEqual;
            d.StencilEnable = true;
            // Preferred settings on the manager only take effect at the next ApplyChanges, which
            // ChangeResolution performs.
            _graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            // Draw replaces DepthStencilState every frame through Set3dRenderstates, so this one
            // only holds until the first draw.
            _graphics.GraphicsDevice.DepthStencilState = d;
            _graphics.PreferMultiSampling = true;
            this.GraphicsDevice.PresentationParameters.MultiSampleCount = 16;



            PresentationParameters p = this.GraphicsDevice.PresentationParameters;
        }
        #endregion
        #region LoadContent
        protected override void LoadContent()
        {
            
                
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            // Takes the device's current viewport; ChangeResolution later overwrites its width and
            // height with the last display mode.
            _defaultviewport = _graphics.GraphicsDevice.Viewport;

            _viewport = new Viewport();
            //Resolution is set inside this method
            this.GraphicsDevice.DeviceLost += new EventHandler<EventArgs>(GraphicsDevice_DeviceLost);
            // Subscribed before ChangeResolution, so a device loss triggered by the first
            // resolution change already reaches the handler.
            this.GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);
            // Must follow the line above, because ChangeResolution writes fields of _viewport, a
            // struct held in this field.
            ChangeResolution();
            //load effect first
            _defaultEffect = BaseContent.Load<Effect>("Content/Effects/Default2");
            //load texture params second (not like it matters, just to have it in a certain order


            Globals.TextureParams = BaseContent.Load<TextureParameters>(@"Content/Params/Stages/TextureParameters");


            // Runs after the effect and texture parameters are loaded; the splash screen is added
            // last, once menus exist.
            LoadMenus();

            _screenmanager.AddScreen(new SplashScreen(this), null);

        }

        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A lost device reapplies the configured resolution, which also reruns ApplyChanges and
        /// resets the viewport.
        /// </summary>
        void GraphicsDevice_DeviceLost(object sender, EventArgs e)
        {
            ChangeResolution();
        }
        #endregion
        #region UnloadContent
        protected override void UnloadContent()
        {

        }
        #endregion
        private bool ShowDebug;
        /// <summary>
        /// Keeps a name unless it is marked only for other difficulties; the matching is
        /// case-sensitive and looks for substrings. On EASY, "boss_hard" gives false,
        /// "boss_easy_hard" gives true, and "boss" or null gives true. It reads Instance.Difficulty
        /// rather than this object's own field.
        /// </summary>
        public bool ShouldBeIncluded(string name)
        {
            if (name == null) return true;
            switch (Instance.Difficulty)
            {
                case StageSelectScreen.Difficulty.EASY:
                    {
                        if (name.Contains("hard") || name.Contains("normal"))
                        {
                            if (!name.Contains("easy"))
                            {
                                return false;

                            }
                        }
                        break;
                    }
                case StageSelectScreen.Difficulty.NORMAL:
                    {
                        if (name.Contains("hard") || name.Contains("easy"))
                        {
                            if (!name.Contains("normal"))
                            {
                                return false;

                            }
                        }
                        break;
                    }
                case StageSelectScreen.Difficulty.HARD:
                    {
                        if (name.Contains("easy") || name.Contains("normal"))
                        {
                            if (!name.Contains("hard"))
                            {
                                return false;

                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }


            return true;
        }
        bool framebyframe = false;
        /// <summary>
        /// Holds the GameTime from the latest Update, for code that needs it outside the update
        /// call.
        /// </summary>
        public GameTime gt;
        #region Update
        /// <summary>
        /// base.Update is not called; components are stepped only through UpdateComponents, and
        /// only on the branches below.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            this.gt = gameTime;
            KeyboardState kbState = Keyboard.GetState();
            #region Toggle between realtime gameloop and frame by frame
            // Toggles on the press edge only: F12 must be down now and up in the state saved at
            // the end of the previous Update.
            if (kbState.IsKeyDown(Keys.F12) && _oldKbState.IsKeyUp(Keys.F12))
            {
                ShowDebug = !ShowDebug;
            }
            // In frame-by-frame mode a step runs when the pipe key is held and any key state
            // differs from the previous frame. Pressing the pipe key gives one step; holding it
            // with nothing else changing gives none.
            if(framebyframe && kbState.IsKeyDown(Keys.OemPipe) && kbState != _oldKbState)
            {
                    PCInput.PCGamepadManager.Update();
                    // Components, including the camera and screen manager, update only inside
                    // UpdateComponents, so skipping it freezes the game.
                    UpdateComponents(gameTime);
                    AudioPlayer.Update(gameTime);
            }
            else if(!framebyframe)
            {
                PCInput.PCGamepadManager.Update();
                UpdateComponents(gameTime);
                AudioPlayer.Update(gameTime);
            }
            // Saved on every frame, including frames with no step, so edge checks always compare
            // against the previous frame.
            _oldKbState = kbState;
            #endregion
        }

        /// <summary>
        /// Updates the components as XNA's Game.Update does: a snapshot in UpdateOrder, each
        /// updated only if still enabled, so one removed (disabled) earlier in the same frame is
        /// skipped. MonoGame's base.Update would still update it. One taken out of Components
        /// earlier in the frame (a shot when the stage unloads and clears Players) is skipped too.
        /// </summary>
        private void UpdateComponents(GameTime gameTime)
        {
            // ToList takes a copy, so components added or removed during an update don't break the
            // loop; OrderBy is stable, so components with equal UpdateOrder keep their Components
            // order.
            List<IUpdateable> updateables = Components.OfType<IUpdateable>().OrderBy(u => u.UpdateOrder).ToList();
            foreach (IUpdateable updateable in updateables)
            {
                if (updateable.Enabled && Components.Contains((IGameComponent)updateable))
                    updateable.Update(gameTime);
            }
        }
    #endregion
    #region Draw
        /// <summary>
        /// Render states are reset before the clear on each frame, and the screen manager's extra
        /// pass runs after base.Draw so it lands over every drawn component.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {


            Set3dRenderstates();
            // Colour goes to black, depth to 1 (the far plane) and stencil to 0.
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1f, 0);
            base.Draw(gameTime);
            _screenmanager.DrawAfterEverythingElse(gameTime);
        }
#endregion

        #region OpenGL Renderstate
        //Effectively overrides annoying concepts of the game like "alpha blending" and "depth buffering" and other OpenGL nonsense.
        public void Set3dRenderstates(bool depthbufferwriteenable)
        {
            // Depth testing stays on while depth writes follow the argument, and blending becomes
            // alpha; the sampler and rasterizer states on the device are left as they were.
            DepthStencilState d = new DepthStencilState();
            d.DepthBufferEnable = true;
            d.DepthBufferWriteEnable = depthbufferwriteenable;
            RasterizerState r = new RasterizerState();
            r.CullMode = CullMode.CullClockwiseFace;
            r.FillMode = FillMode.Solid;
            MM25DGame.Instance.GraphicsDevice.DepthStencilState = d;
            MM25DGame.Instance.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        }
        public void Set3dRenderstates() //called in draw
        {
            // Texture coordinates outside 0..1 wrap on sampler 0.
            SamplerState s = new SamplerState();
            s.AddressU = TextureAddressMode.Wrap;
            s.AddressV = TextureAddressMode.Wrap;

            this.GraphicsDevice.SamplerStates[0] = s;
            DepthStencilState d = new DepthStencilState();
            d.DepthBufferEnable = true;
            d.DepthBufferWriteEnable = true;
            RasterizerState r = new RasterizerState();
            r.CullMode = CullMode.CullClockwiseFace;
            r.FillMode = FillMode.Solid;
            MM25DGame.Instance.GraphicsDevice.DepthStencilState = d;
            MM25DGame.Instance.GraphicsDevice.BlendState = BlendState.Opaque;
            MM25DGame.Instance.GraphicsDevice.RasterizerState = r;
            MM25DGame.Instance.GraphicsDevice.PresentationParameters.MultiSampleCount = 32;
        }
        #endregion

        #region ChangeResolution
        /// <summary>
        /// An out-of-range DisplayModeID falls back to the last mode. For a 1280x1024 mode, with
        /// the 16:9 aspect of the existing comment: width = min(1280, 1024*1.778 = 1820) = 1280 and
        /// X = 0; height = min(1024, 1024*1.25/1.778 = 720) = 720 and Y = (1024-720)/2 = 152.
        /// </summary>
        public void ChangeResolution()
        {
            if (Configuration.Data.Graphics.DisplayModeID >= _displayModes.Count || Configuration.Data.Graphics.DisplayModeID < 0)
                Configuration.Data.Graphics.DisplayModeID = _displayModes.Count - 1;
            DisplayMode dnew = _displayModes[Configuration.Data.Graphics.DisplayModeID];
            _viewport.Width = Math.Min(dnew.Width, (int)(dnew.Height * Globals.AspectRatio));
            _viewport.X = (dnew.Width - _viewport.Width) / 2;
            // Height scales by the mode's own aspect over 16:9, so a 1920x1200 mode (1.6) gives
            // 1200*1.6/1.778 = 1080 rows; a mode wider than 16:9 keeps the full screen height and
            // is centred horizontally instead.
            _viewport.Height = Math.Min(dnew.Height, (int)(dnew.Height * dnew.AspectRatio / Globals.AspectRatio));
            _ydisplacement = (dnew.Height - _viewport.Height) / 2;
            _viewport.Y = (dnew.Height - _viewport.Height) / 2;
            // The back buffer takes the full mode size; only the viewport inside it is
            // letterboxed.
            _graphics.IsFullScreen = Configuration.Data.Graphics.FullScreen;
            _graphics.PreferredBackBufferWidth = dnew.Width;
            _graphics.PreferredBackBufferHeight = dnew.Height;

            _defaultviewport.Width = _displayModes[_displayModes.Count - 1].Width;


            _defaultviewport.Height = _displayModes[_displayModes.Count - 1].Height;


            // If applying the mode throws, the ID is decremented and the method calls itself with
            // the next mode down, stopping once the ID falls below 0.
            try
            {
                _graphics.ApplyChanges();
                // A 1920x1080 viewport gives scales 1920/1360 ≈ 1.412 and 1080/768 = 1.406,
                // clamped to 0..10.
                _overlaysScale.X = MathHelper.Clamp((((float)Instance.Viewport.Width) / 1360f), 0f, 10f);
                _overlaysScale.Y = MathHelper.Clamp((((float)Instance.Viewport.Height) / 768f), 0f, 10f);
                _overlaysTransform = Matrix.Identity * Matrix.CreateScale(_overlaysScale.X, _overlaysScale.Y, 0);
                // The letterboxed viewport is assigned after ApplyChanges, once the new back
                // buffer settings are in place.
                base.GraphicsDevice.Viewport = _viewport;
            }
            catch (Exception)
            {
                Configuration.Data.Graphics.DisplayModeID--;
                if (Configuration.Data.Graphics.DisplayModeID >= 0)
                    ChangeResolution();
            }
        }
#endregion
        /// <summary>
        /// One 60 Hz frame in seconds, about 0.0166667; static and exposed read-only as GameTick.
        /// </summary>
        private static float _gameTick = 16.666668f / 1000f;
        #region LoadMenus
        /// <summary>
        /// Menus are initialized first and then set from the configuration; the controls menus are
        /// initialized after the other settings are applied.
        /// </summary>
        private void LoadMenus()
        {
            MM25D.Menu.Init();
            PlayerEnergyDisplay.Init();
            MenuItemBase.Init();
            TextDrawer.Init();
            Menu_Extras.Init();
            Menu_Main.Init();
            Menu_Difficulty.Init();
            Menu_NewLoad.Init();
            Menu_IngameMain.Init();
            Menu_ConfirmExitGame.Init();
            Menu_ConfirmBackToStageSelect.Init();
            Menu_OptionsMain.Init();
            Menu_OptionsVideo.Init();
            Menu_Misc.Init();
            Menu_OptionsAudio.Init();
            Menu_GameOver.Init();
            foreach (var a in _displayModes)
            {
                // Labels are added in _displayModes order, so a list index matches DisplayModeID,
                // which the next line selects.
                Menu_OptionsVideo.AddResolution(a.Width + "x" + a.Height);
            }
            Menu_OptionsVideo.SelectResolution(Configuration.Data.Graphics.DisplayModeID);
            Menu_OptionsVideo.SelectFullscreen(Configuration.Data.Graphics.FullScreen);
            Menu_OptionsAudio.SelectRemix(Configuration.Data.Audio.Remix);
            // Volumes are stored as fractions and shown as whole percentages, truncated: 0.755
            // becomes 75.
            Menu_OptionsAudio.SetMusicVolume((int)(Configuration.Data.Audio.MusicVolume * 100));
            Menu_OptionsAudio.SetSFXVolume((int)(Configuration.Data.Audio.SoundVolume * 100));
            Menu_Misc.SelectFriendlyFire(Configuration.Data.Misc.FriendlyFire);
            Menu_Misc.SelectQuickTank(Configuration.Data.Misc.QuickTank);
            Menu_Misc.SelectMegaBuster(Configuration.Data.Misc.MegaBuster);
            Menu_Misc.SelectProtoShield(Configuration.Data.Misc.ProtoShield);
            Menu_Misc.SelectBassDash(Configuration.Data.Misc.BassDash);
            Menu_Misc.SelectEqualizer(Configuration.Data.Misc.Equalizer);
            Menu_Misc.SelectColorFilter(Configuration.Data.Misc.Filter);
            Menu_OptionsControlsMain.Init();
            Menu_OptionsControlsPlayer.Init();
        }
#endregion
    }
}
