using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Threading;
using System.Diagnostics;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    /// <summary>
    /// The screen that appears when a level is being loaded up
    /// </summary>
    class LoadingScreen : GameScreen
    {
        float durationOfSongInMiliSeconds = 7000;
        
        bool loadingIsSlow;
        bool otherScreensAreGone;
        GameScreen[] screensToLoad;
        private string robotname;
        Thread backgroundThread;
        EventWaitHandle backgroundThreadExit;
        GraphicsDevice graphicsDevice;
        GameTime loadStartTime;
        Texture2D loadImage;
        Texture2D loadImage2;
        Texture2D loadThing;
        Texture2D p1;
        Texture2D p2;
        Texture2D masterRobot;
        Texture2D masterRobot2;
        Vector2 p1Pos;
        Vector2 p2Pos;
        float elapsedanimationTime = 0;
        float elapsedwalkinganimationtime = 0;
        int currentFrame = 0;
        int currentFrameMasterRobot = 0;
        int numberofFrames;
        string masterrobotName;
        SpriteFont font;
        float _elapsed = 0;
        Color alpha = new Color(255, 255, 255, 0);
        int accD = 400;
        int totD = 0;
        Vector2 startpos = new Vector2(1000, 600);
        float distance = 50;
        bool bgImage1 = false;

        float animationSpeedInMiliSeconds = 100f;
        float walkingSpeed = 1f;
        float wwalkingSpeedInMiliseconds = 10f;
        float bgTime = 150;

        /// <summary>
        /// Loading screen constructor - initializes and loads all necessary data
        /// </summary>
        /// <param name="screenManager">The screen manager</param>
        /// <param name="loadingIsSlow">Whether or not loading is slow</param>
        /// <param name="screensToLoad">The list of screens to load</param>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow,
                              GameScreen[] screensToLoad, bool masterRobot = false, string masterRobotName = "")
        {
            font = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");
            
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            this.masterrobotName = masterRobotName;

            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);

            loadImage = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/loading_screen1");
          
            // if we are going to load a background while we wait, begin that process here
            if (loadingIsSlow)
            {

                // The thread is created here but started in Update only once the old screens are
                // gone. It is created only when loading is slow.
                backgroundThread = new Thread(BackgroundWorkerThread);
                backgroundThreadExit = new ManualResetEvent(false);
                // The graphics device is kept so DrawLoadAnimation can clear and present the
                // screen while the load is running.
                graphicsDevice = screenManager.GraphicsDevice;

         
                if (!masterRobot)
                {
                    loadImage = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/loading_screen1");
                }
                else
                {
                    if (MM25DGame.Instance.Gametype == GameType.NORMAL)
                    {
                        loadImage = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/boss_selected");
                        loadImage2 = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/boss_selected1");
                        // The intro is started with false as its second argument, so Update can
                        // detect its end through IsMusicPlaying and trigger the load.
                        if (Configuration.Data.Audio.Remix)
                        {
                            AudioPlayer.Play("LoadingScreen/boss_intro_remix", false);
                        }
                        else
                        {
                            AudioPlayer.Play("LoadingScreen/boss_intro", false);
                        }

                        p1 = MM25DGame.Instance.Content.Load<Texture2D>(
                               "Content/Sprites/" + MM25DGame.Instance.Players[0].RobotName + "/WalkStageSelect");

                        this.robotname = masterRobotName;

                        if (masterRobotName.Contains("_"))
                        {
                            // Only the part before the first underscore names the sprite folder
                            // and the displayed name; for example, "Abc_2" becomes "Abc".
                            this.robotname = masterRobotName.Substring(0, masterRobotName.IndexOf('_'));
                        }

                        

                        this.masterRobot = MM25DGame.Instance.Content.Load<Texture2D>(
                               "Content/Sprites/" + robotname + "/WalkStagePose");
                        if (masterRobotName.Contains("Tornado"))
                        {
                            this.masterRobot2 = MM25DGame.Instance.Content.Load<Texture2D>(
                               "Content/Sprites/" + robotname + "/WalkStagePose2");
                            // The Tornado pose is split across two sheets of 8 frames each, so
                            // Draw switches to masterRobot2 from frame 8 onward.
                            this.numberofFrames = 16;
                        }
                        else
                        {
                            // Frames are 256 pixels wide in a single row; for example, a 2048-wide
                            // sheet gives 8 frames.
                            this.numberofFrames = this.masterRobot.Width / 256;
                        }

                      

                        // Both walkers start off-screen to the left, with player two one sprite
                        // width behind player one.
                        p1Pos = new Vector2(-256f * MM25DGame.Instance.OverlayScale.X, 438);

                        if (MM25DGame.Instance.Players.Count > 1)
                        {

                            p2 = MM25DGame.Instance.Content.Load<Texture2D>(
                                   "Content/Sprites/" + MM25DGame.Instance.Players[1].RobotName + "/WalkStageSelect");

                            // p2 stays null with a single player, and Draw skips it in that case.
                            p2Pos = new Vector2(-512f * MM25DGame.Instance.OverlayScale.X, 438);
                        }


                        // Pixels per millisecond, chosen so a full viewport width is crossed in
                        // the assumed song length. With a 1280-wide viewport this is 1280 / 7000 ≈
                        // 0.18.
                        walkingSpeed = MM25DGame.Instance.Viewport.Width / durationOfSongInMiliSeconds;

                    }
                    else
                    {
                        loadImage = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/loading_screen1");
                    }
                    

                }

                loadThing = MM25DGame.Instance.Content.Load<Texture2D>("Content/LoadingScreens/LoadingBar/single_mesh");
            }
        }

        /// <summary>
        /// The method to call when we need to load a new loading screen
        /// </summary>
        /// <param name="screenManager">The screen manager</param>
        /// <param name="loadingIsSlow">Whether the loading is slow</param>
        /// <param name="controllingPlayer">Whether there is a controlling player</param>
        /// <param name="screensToLoad">The screens to load</param>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer,
                                params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
            {
                // The old screens only begin their transition here; the actual load waits until
                // Draw sees this screen is the only one left.
                screen.ExitScreen();
            }

            LoadingScreen loadingScreen;

            // Only a single StageScreen counts as a boss load, and its stage name selects the
            // boss. The constructor still falls back to the plain image when loading is not slow
            // or the game type is not STORY.
            if (screensToLoad.Length == 1 && screensToLoad[0] is StageScreen)
            {
                StageScreen stageScreen = (screensToLoad[0] as StageScreen);
                loadingScreen = new LoadingScreen(screenManager,
                                   loadingIsSlow,
                                   screensToLoad, true, stageScreen.GetStageName());
            }
            else
            {
                loadingScreen = new LoadingScreen(screenManager,
                                   loadingIsSlow,
                                   screensToLoad, false);
            }


            // Create and activate the loading screen.
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        /// <summary>
        /// Updates the loading screen
        /// </summary>
        /// <param name="gameTime">A snapshot of game timing values provided by the framework</param>
        /// <param name="otherScreenHasFocus">Whether or not another screen has focus</param>
        /// <param name="coveredByOtherScreen">Whether or not another screen is covering this one</param>
        public override void Update(GameTime gameTime,
                                    bool otherScreenHasFocus,
                                    bool coveredByOtherScreen)
        {

            if (p1 != null)
            {
                elapsedanimationTime += gameTime.ElapsedGameTime.Milliseconds;
                elapsedwalkinganimationtime += gameTime.ElapsedGameTime.Milliseconds;

                if (elapsedanimationTime >= this.animationSpeedInMiliSeconds)
                {
                    this.currentFrame = (this.currentFrame + 1) % 4;
                    this.currentFrameMasterRobot++;

                    // The boss pose plays once and then holds its last frame until the load
                    // begins.
                    if (this.currentFrameMasterRobot >= numberofFrames)
                    {
                        this.currentFrameMasterRobot = numberofFrames - 1;
                    }

                    elapsedanimationTime = 0;
                }

                if (elapsedwalkinganimationtime >= this.wwalkingSpeedInMiliseconds)
                {
                    // Each step advances by speed × step length × 3, so a walker covers three
                    // viewport widths per 7000 ms. With a 1280-wide viewport one 10 ms step moves
                    // about 5.5 pixels.
                    this.p1Pos.X += walkingSpeed * wwalkingSpeedInMiliseconds * 3;
                    this.p2Pos.X += walkingSpeed * wwalkingSpeedInMiliseconds * 3;
                    // Subtracting the step length instead of zeroing keeps the leftover time, but
                    // only one step runs per frame, so a long frame does not move the walkers
                    // further.
                    elapsedwalkinganimationtime -= wwalkingSpeedInMiliseconds;
                }
            }


            totD++;
            // accD is 1 on every fourth update, which pauses the fading of the spinner dots in
            // Draw on that frame.
            if (totD % 4 == 0)
            {
                accD = 1;
            }
            else
            {
                accD = 0;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone)
            {
                // The load waits for the boss intro to stop playing; p1 is null on every non-boss
                // path, so those loads proceed as soon as the old screens are gone.
                if (!AudioPlayer.IsMusicPlaying() || p1 == null)
                {
                    if (backgroundThread != null)
                    {
                        // store the game time when we started loading,
                        // so we can update it when we return
                        loadStartTime = gameTime;

                        // start the loader thread
                        backgroundThread.Start();
                    }
                    // Remove the loading screen, add the loaded screen(s).
                    ScreenManager.RemoveScreen(this);

                    // Null entries are skipped, so a caller may pass null placeholders.
                    foreach (GameScreen screen in screensToLoad)
                    {
                        if (screen != null)
                        {
                            ScreenManager.AddScreen(screen, ControllingPlayer);
                        }
                    }

                    if (backgroundThread != null)
                    {
                        // signal the background thread to stop, and then wait for it to exit
                        backgroundThreadExit.Set();
                        // Screens are added synchronously on this thread, so the background thread
                        // only runs while they load. Join ensures it has stopped before the
                        // frame-time reset below.
                        backgroundThread.Join();
                    }

                    // Once the load has finished, we use ResetElapsedTime to tell the game's
                    // timing mechanism that we have just finished a very long frame, and that
                    // it should not try to catch up.
                    ScreenManager.Game.ResetElapsedTime();
                }
            }
        }

        /// <summary>
        /// Draws the loading screen
        /// </summary>
        /// <param name="gameTime">A snapshot of game timing values provided by the framework</param>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off.  We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if ((ScreenState == ScreenState.Active) &&
                (ScreenManager.GetScreens().Length == 1))
            {
                otherScreensAreGone = true;
            }

            Vector2 Scale;
            // The background is stretched to fill the viewport on each axis separately, so the
            // aspect ratio is not kept.
            Scale.X = (float)MM25DGame.Instance.GraphicsDevice.Viewport.Width / (float)loadImage.Width;
            Scale.Y = (float)MM25DGame.Instance.GraphicsDevice.Viewport.Height / (float)loadImage.Height;

            // The gameplay screen takes a while to load, so we display a loading
            // screen while that is going on, and the game logic for the other
            // screens is paused.
            if (loadingIsSlow)
            {

                this._elapsed += gameTime.ElapsedGameTime.Milliseconds;

                // The two boss backgrounds alternate every 150 ms. Subtracting bgTime keeps the
                // overshoot so the period stays steady.
                if (_elapsed > bgTime)
                {
                    _elapsed -= bgTime;
                    bgImage1 = !bgImage1;
                }

                Vector2 RobotSelectScale = MM25DGame.Instance.OverlayScale;

                MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate,
                                 BlendState.NonPremultiplied);

                // loadImage2 is loaded only for story-mode boss loads, so every other case always
                // shows loadImage.
                if (bgImage1 && loadImage2 != null)
                {
                    MM25DGame.SpriteBatch.Draw(loadImage2, Vector2.Zero, null, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                }
                else
                {
                    MM25DGame.SpriteBatch.Draw(loadImage, Vector2.Zero, null, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                }

                float Angle = MathHelper.ToRadians(30);

                for (int i = 0; i < 360; i += 30)
                {

                    Angle = MathHelper.ToRadians((float)i);
                    // Twelve dots, 30° apart, are placed on a circle of radius 50 around startpos.
                    // The result is scaled only by Scale.X, so it assumes roughly uniform scaling.
                    Vector2 d = startpos - new Vector2((float)(Math.Cos((double)Angle) * (double)distance), (float)(Math.Sin((double)Angle) * (double)distance));
                    // The spinner is drawn only on non-boss slow loads, but the alpha update below
                    // runs either way.
                    if (this.p1 == null)
                        MM25DGame.SpriteBatch.Draw(loadThing, d * Scale.X, null, alpha, MathHelper.ToRadians(90) + MathHelper.ToRadians(180) + Angle, new Vector2(7, 8), Scale, SpriteEffects.None, 0);
                    
                    if (accD != 1)
                    {
                        // Adding 254 and taking the result mod 255 lowers alpha by one per dot,
                        // wrapping from 0 to 254. For example, 0 → 254 → 253. With 12 dots per
                        // frame the spinner fades 12 steps each frame that is not paused.
                        alpha.A += 254;
                        alpha.A = (byte)(alpha.A % 255);
  
                    }
                }


                

                if (this.p1 != null)
                {

                    // A space goes before the last three characters of the name, or before the
                    // last five for names containing "Woman". Names shorter than that make Insert
                    // throw.
                    string Name = this.robotname.Insert(this.robotname.Length - 3, " ");

                    if (this.robotname.Contains("Woman"))
                    {
                        Name = this.robotname.Insert(this.robotname.Length - 5, " ");
                    }

                    // At overlay scales of 1 or more the text is drawn at 1 + scale and centred
                    // using that same factor. Below 1 it is drawn unscaled.
                    if (RobotSelectScale.Y >= 1)
                    {

                        MM25DGame.SpriteBatch.DrawString(font, Name, new Vector2(MM25DGame.Instance.Viewport.Width / 2 - font.MeasureString(Name).X * (1 + RobotSelectScale.Y) / 2, 345 * RobotSelectScale.Y), Color.White, 0,
                                             Vector2.Zero, 1 + 1 * RobotSelectScale.Y, SpriteEffects.None, 0);
                    }
                    else
                    {
                        MM25DGame.SpriteBatch.DrawString(font, Name, new Vector2(MM25DGame.Instance.Viewport.Width / 2 - font.MeasureString(Name).X / 2, 345 * RobotSelectScale.Y), Color.White, 0,
                                             Vector2.Zero, 1, SpriteEffects.None, 0);
                    }



                    MM25DGame.SpriteBatch.Draw(
                           p1,
                           new Rectangle((int)this.p1Pos.X, (int)(this.p1Pos.Y * RobotSelectScale.Y), (int)(256 * RobotSelectScale.X), (int)(256 * RobotSelectScale.Y)),
                           new Rectangle(this.currentFrame * 256, 0, 256, 256),
                           Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                    if (this.robotname.Contains("Tornado"))
                    {
                        if (this.currentFrameMasterRobot < 8)
                        {
                            MM25DGame.SpriteBatch.Draw(this.masterRobot,
                           new Vector2(MM25DGame.Instance.GraphicsDevice.Viewport.Width / 2 - (256 * RobotSelectScale.X) / 2, 50 * RobotSelectScale.Y),
                           new Rectangle(this.currentFrameMasterRobot * 256, 0, 256, 256),
                           Color.White, 0, Vector2.Zero, RobotSelectScale, SpriteEffects.None, 0);
                        }
                        else
                        {
                            MM25DGame.SpriteBatch.Draw(this.masterRobot2,
                                      new Vector2(MM25DGame.Instance.GraphicsDevice.Viewport.Width / 2 - (256 * RobotSelectScale.X) / 2, 50 * RobotSelectScale.Y),
                                      new Rectangle((this.currentFrameMasterRobot - 8) * 256, 0, 256, 256),
                                      Color.White, 0, Vector2.Zero, RobotSelectScale, SpriteEffects.None, 0);
                        }
                    }
                    else if (!this.robotname.Contains("Woman"))
                    {
                        MM25DGame.SpriteBatch.Draw(this.masterRobot,
                          new Vector2(MM25DGame.Instance.GraphicsDevice.Viewport.Width / 2 - (256 * RobotSelectScale.X) / 2, 50 * RobotSelectScale.Y),
                          new Rectangle(this.currentFrameMasterRobot * 256, 0, 256, 256),
                          Color.White, 0, Vector2.Zero, RobotSelectScale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        MM25DGame.SpriteBatch.Draw(this.masterRobot,
                          new Vector2(MM25DGame.Instance.GraphicsDevice.Viewport.Width / 2 - (256 * RobotSelectScale.X) / 2, 120 * RobotSelectScale.Y),
                          new Rectangle(this.currentFrameMasterRobot * 256, 0, 256, 256),
                          Color.White, 0, Vector2.Zero, RobotSelectScale, SpriteEffects.None, 0);
                    }
                }

                if (this.p2 != null)
                {
                    MM25DGame.SpriteBatch.Draw(
                      p2,
                      new Rectangle((int)this.p2Pos.X, (int)(this.p2Pos.Y * RobotSelectScale.Y), (int)(256 * RobotSelectScale.X), (int)(256 * RobotSelectScale.Y)),
                      new Rectangle(this.currentFrame * 256, 0, 256, 256),
                      Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                }
                MM25DGame.SpriteBatch.End();


            }
            else
            {
                MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate,
                              

                                 BlendState.NonPremultiplied);

                MM25DGame.SpriteBatch.Draw(loadImage, Vector2.Zero, null, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);


                MM25DGame.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Background thread that runs while the load is performed
        /// </summary>
        void BackgroundWorkerThread()
        {
            const int TIMEOUT = 33;
            Stopwatch.GetTimestamp();

            // The wait doubles as a roughly 30 Hz tick; the loop exits as soon as the exit event
            // is set.
            do
            {
            }
                // the thread will loop until the loader signals the thread to exit
            while (!backgroundThreadExit.WaitOne(TIMEOUT));
        }

        /// <summary>
        /// Converts a Stopwatch tick to a GameTime
        /// </summary>
        /// <param name="lastTime">The last time we measured</param>
        /// <returns>The new elapsed time</returns>
        GameTime GetGameTime(ref long lastTime)
        {
            long thisTime = Stopwatch.GetTimestamp();
            long elapsed = thisTime - lastTime;
            lastTime = thisTime;
            // Stopwatch ticks are converted to 100 ns TimeSpan ticks, since TimeSpan counts
            // 10,000,000 ticks per second. For example, with a 3,000,000 Hz stopwatch, 3,000,000
            // elapsed ticks become one second. Multiplying before dividing keeps precision but
            // limits the elapsed count to about 9.2e11 before it overflows.
            TimeSpan ts = TimeSpan.FromTicks(elapsed * 10000000L / Stopwatch.Frequency);
            // Times are reported relative to loadStartTime, which Update sets before starting the
            // thread.
            return new GameTime(loadStartTime.TotalGameTime + ts, ts);
        }

        /// <summary>
        /// Draws the load animation
        /// </summary>
        /// <param name="gameTime">A snapshot of game timing values provided by the framework</param>
        void DrawLoadAnimation(GameTime gameTime)
        {
            if (graphicsDevice == null || graphicsDevice.IsDisposed)
            {
                // Do not drop the above if() check, because DrawLoadAnimation() can be
                // called very late on some game exit paths, after the graphics device
                // has been destroyed
                return;
            }

            try
            {
                graphicsDevice.Clear(Color.Black);
                // Draw runs off the game thread here, so shared state may be changing under it.
                // Any exception disables further load-animation drawing instead of crashing the
                // load.
                Draw(gameTime);
                graphicsDevice.Present();
            }
            catch
            {
                // the game is not thread-safe, so the background thread may be in the
                // middle of modifying data when we draw. Some of the lifted objects may
                // be in bad states, so we disable drawing the load animation if that
                // happens, and just let the exit happen.
                graphicsDevice = null;
            }
        }
    }
}
