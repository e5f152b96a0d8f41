/*
 * Draws a debug overlay each frame: a frames-per-second figure, the stage timer, camera position
 * and zoom, player positions, velocity and state text, and a gamepad picture with lit buttons for
 * each shown player. Update measures time in one-second windows and copies the number of Draw
 * calls counted in that window into frameRate, so the figure shown lags by up to a second. Update
 * also toggles DrawHelp on a fresh H press, and Draw skips all output while DrawHelp is set.
 * LoadContent must run before Draw, because it sets the back-buffer height used to place text rows
 * and loads every font and texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MM25DContentLibBase;
using BEPUphysics;

namespace MM25D
{
    /// <summary>
    /// A drawable game component, so the framework calls its Update and Draw each frame once it is
    /// added to the game's components.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        /// <summary>
        /// A private content manager built over the game's services; UnloadContent unloads only
        /// what this manager loaded, leaving assets loaded elsewhere alone.
        /// </summary>
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        SpriteFont spriteFont2;
        /// <summary>
        /// Pressed and released images for each pad button; Draw lays the one matching the button's
        /// state over the Control background at the same position, with no offset.
        /// </summary>
        private Texture2D Uppressed;
        private Texture2D Upnotpressed;
        private Texture2D Downpressed;
        private Texture2D Downnotpressed;
        private Texture2D Leftpressed;
        private Texture2D Leftnotpressed;
        private Texture2D Rightpressed;
        private Texture2D Rightnotpressed;
        private Texture2D Shotoff;
        private Texture2D Shoton;
        private Texture2D Jumpoff;
        private Texture2D Jumpon;
        private Texture2D Control;
        Space physics;


        /// <summary>
        /// When true, Draw returns right after counting the frame, so the overlay disappears while
        /// frames are still counted for the FPS figure.
        /// </summary>
        public bool DrawHelp { get; set; }
        /// <summary>
        /// Time gathered toward the current one-second FPS window; Update subtracts one second when
        /// the window closes, so the leftover carries into the next window.
        /// </summary>
        TimeSpan elapsedTime = TimeSpan.Zero;
        KeyboardState previousKeyState;


        /// <summary>
        /// Draw calls counted in the last finished window, which is the figure shown; framecounter
        /// counts the window in progress.
        /// </summary>
        int frameRate = 0;
        /// <summary>
        /// bbHeight is the back-buffer height less 160 pixels, and every text row is placed at a
        /// fixed distance above it.
        /// </summary>
        int bbWidth;
        int bbHeight;
        int framecounter = 0;


        public FrameRateCounter(Game game, Space physics)
            : base(game)
        {
            content = new ContentManager(game.Services);
            this.physics = physics;
        }

        #region graphic/logic methods.
        /// <summary>
        /// Reads the back-buffer size; LoadContent calls it directly with null arguments, which are
        /// not used.
        /// </summary>
        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            bbWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            // Example: a 720-pixel back buffer gives bbHeight 560, so the camera row at bbHeight -
            // 155 lands at y 405.
            bbHeight = GraphicsDevice.PresentationParameters.BackBufferHeight - 160;
        }
        #endregion

        #region MonoGame Overrides
        protected override void LoadContent()
        {
            // Sets bbHeight before the first Draw; if it were left at zero, every row would sit at
            // a negative y above the screen.
            GraphicsDevice_DeviceReset(null, null);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = content.Load<SpriteFont>(@"Content/Font");
            spriteFont2 = content.Load<SpriteFont>(@"Content/Font2");
            Uppressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/up_on");
            Upnotpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/up_off");
            Downpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/down_on");
            Downnotpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/down_off");
            Leftpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/left_on");
            Leftnotpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/left_off");
            Rightpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/right_on");
            Rightnotpressed = content.Load<Texture2D>(@"Content/Sprites/DebugControl/right_off");
            Shotoff = content.Load<Texture2D>(@"Content/Sprites/DebugControl/shoot_off");
            Shoton = content.Load<Texture2D>(@"Content/Sprites/DebugControl/shoot_on");
            Jumpoff = content.Load<Texture2D>(@"Content/Sprites/DebugControl/jump_off");
            Jumpon = content.Load<Texture2D>(@"Content/Sprites/DebugControl/jump_on");
            Control = content.Load<Texture2D>(@"Content/Sprites/DebugControl/gamepad_bg");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;
            // Strictly greater: at 60 frames per second, the window closes on the frame that
            // pushes elapsedTime past 1 s, for example to 1.016 s, leaving 0.016 s for the next
            // window.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = framecounter;
                // the actual framerate must be stored, otherwise it will change every frame
                framecounter = 0;
            }


            // H toggles the flag only on the frame the key goes down, so holding it changes
            // nothing further.
            KeyboardState keyState = Keyboard.GetState();
            if (!DrawHelp && keyState.IsKeyDown(Keys.H) && previousKeyState.IsKeyUp(Keys.H))
                DrawHelp = true;
            else
                if(DrawHelp && keyState.IsKeyDown(Keys.H) && previousKeyState.IsKeyUp(Keys.H))
                    DrawHelp = false;
            // Saved every frame, not only when H is down, so the next frame compares against the
            // latest state; otherwise a stale down state would block the next toggle.
            previousKeyState = keyState;

        }

        public override void Draw(GameTime gameTime)
        {
            // Counted before the DrawHelp check, so the FPS figure stays correct while the overlay
            // is hidden.
            framecounter++;
            if(DrawHelp)
                return;

            string fps = "FPS: " + frameRate;

            // Immediate sort mode draws each sprite in call order, which lets the button images
            // stack over the pad background; every coordinate below passes through
            // MM25DGame.Instance.OverlayTransform.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, RasterizerState.CullCounterClockwise, null, MM25DGame.Instance.OverlayTransform);
            // Each text is drawn twice, black first and then the coloured copy one pixel right and
            // down, which gives a drop shadow; the same pattern repeats for every row below.
            spriteBatch.DrawString(spriteFont, fps, new Vector2(50, 6), Color.Black);
            spriteBatch.DrawString(spriteFont, fps, new Vector2(50 + 1, 6 + 1), Color.Yellow);
            // Shows the first entry of Globals.AIBUTTONS just below the FPS figure.
            spriteBatch.DrawString(spriteFont, Globals.AIBUTTONS[0].ToString(), new Vector2(50, 46), Color.Black);
            spriteBatch.DrawString(spriteFont, Globals.AIBUTTONS[0].ToString(), new Vector2(50 + 1, 46 + 1), Color.Yellow);
            Camera cam = ((MM25DGame)Game).Camera;
            float timer = 0;
            int jumps=0; 
            string txt;

            // If several StageScreen instances are listed, the last one's time wins; with none,
            // timer stays 0 and the time row is skipped.
            foreach (GameScreen scr in MM25DGame.ScreenManager.GetScreens())
                if (scr is StageScreen)
                    timer = (scr as StageScreen).GetTime();

            if (timer != 0)
            {
                // The cast truncates, so 12.9 seconds shows as 12.
                spriteBatch.DrawString(spriteFont, "Time: " + (int)timer + ", jumps: " + jumps, new Vector2(0, bbHeight - 5 - 100), Color.Black);
                spriteBatch.DrawString(spriteFont, "Time: " + (int)timer + ", jumps: " + jumps, new Vector2(0 + 1, bbHeight - 4 - 100), Color.Yellow);
            }
            // The format item {00:F2} is argument 0 with two decimals, so 3.14159 becomes 3.14.
            txt = "Cam: " + 
                        String.Format("{00:F2}",cam.AbsolutePosition.X) + "X " + String.Format("{00:F2}",cam.AbsolutePosition.Y) + "Y " + String.Format("{00:F2}",cam.AbsolutePosition.Z) + "Z " +
                        String.Format("{00:F2}",cam.Zoom) + "Zoom " + String.Format("{00:F2}",cam.TargetZoom) + "TrgZoom ";
            spriteBatch.DrawString(spriteFont, txt, new Vector2(0, bbHeight - 5 - 150), Color.Black);
            spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 1, bbHeight - 4 - 150), Color.Yellow);

            // Everything player-related, including the pad pictures, is skipped until at least one
            // player exists, so Players[0] can be indexed inside this block.
            if (MM25DGame.Instance.Players.Count > 0)
            {
                spriteBatch.DrawString(spriteFont, Globals.DebugOutput, new Vector2(0, bbHeight - 5 - 80), Color.Black);
                spriteBatch.DrawString(spriteFont, Globals.DebugOutput, new Vector2(0 + 1, bbHeight - 4 - 80), Color.Yellow);
                // A player may exist without a robot; the position and velocity rows need
                // Robot.Sprite.Body, so they wait until a robot is present.
                if (MM25DGame.Instance.Players[0].Robot != null)
                {
                    Vector3 v = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;
                    // Objects is the count of Game.Components.
                    txt = "Player1: " + String.Format("{00:F2}", v.X) + "X " + String.Format("{00:F2}", v.Y) + "Y " + String.Format("{00:F2}", v.Z) + "Z :, Objects: " + MM25DGame.Instance.Components.Count;
                    spriteBatch.DrawString(spriteFont, txt, new Vector2(0, bbHeight - 25 - 60), Color.Black);
                    spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 1, bbHeight - 24 - 60), Color.Yellow);
                    // The second row holds the linear velocity of the same body, drawn in fuchsia
                    // to tell it apart from the position row.
                    txt = " " + String.Format("{00:F2}", MM25DGame.Instance.Players[0].Robot.Sprite.Body.LinearVelocity.X) + "X " + String.Format("{00:F2}", MM25DGame.Instance.Players[0].Robot.Sprite.Body.LinearVelocity.Y) + "Y " + String.Format("{00:F2}", MM25DGame.Instance.Players[0].Robot.Sprite.Body.LinearVelocity.Z) + "Z ";
                    spriteBatch.DrawString(spriteFont, txt, new Vector2(0, bbHeight - 5 - 60), Color.Black);
                    spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 1, bbHeight - 4 - 60), Color.Fuchsia);

                }
                // Player two's row appears only when a second player exists and the game is in
                // multiplayer mode; the count check is what makes Players[1] valid to index.
                if (MM25DGame.Instance.Players.Count > 1 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    if (MM25DGame.Instance.Players[1].Robot != null)
                    {
                        Vector3 v = MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position;
                        txt = "Player2: " + String.Format("{00:F2}", v.X) + "X " + String.Format("{00:F2}", v.Y) + "Y " + String.Format("{00:F2}", v.Z) + "Z ";
                        spriteBatch.DrawString(spriteFont, txt, new Vector2(0, bbHeight - 5 - 40), Color.Black);
                        spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 1, bbHeight - 4 - 40), Color.Yellow);
                    }

                if (MM25DGame.Instance.Players[0].Robot != null)
                {
                    // Only a ProtoMan robot exposes State here; other robots show no state row.
                    if (MM25DGame.Instance.Players[0].Robot is ProtoMan)
                    {
                        txt = (MM25DGame.Instance.Players[0].Robot as ProtoMan).State.ToString();
                        
                        spriteBatch.DrawString(spriteFont, txt, new Vector2(0, bbHeight - 5 - 20), Color.Black);
                        spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 1, bbHeight - 4 - 20), Color.LightBlue);
                    }

                    // Player one's pad picture sits at (150, 0); player two's uses (350, 0).
                    Vector2 pos = new Vector2(150, 0);

                    PlayerInput button = new PlayerInput();
                    // Cast to PlayerIndex, 0 is PlayerIndex.One.
                    int lPlayer = 0;
                    // Each button looks up its controller through GetControllerId, then reads a
                    // fixed slot of that pad's entry: 0 Up, 1 Down, 2 Left, 3 Right, 4 Shoot, 5
                    // Jump. Reordering these indices would light the wrong image.
                    button.Up = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.UP)][0];
                    button.Down = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.DOWN)][1];
                    button.Left = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.LEFT)][2];
                    button.Right = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.RIGHT)][3];
                    button.Shoot = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.SHOOT)][4];
                    button.Jump = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId((PlayerIndex)lPlayer, Configuration.inputButtons.JUMP)][5];

                    // The background is drawn first, and each button image below is drawn at the
                    // same position on top of it.
                    spriteBatch.Draw(Control, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    // A button counts as lit when it equals Pressed or when its underlying integer
                    // value is 0; any other value shows the released image. The same test applies
                    // to all six buttons.
                    if (button.Up == ButtonStatePlus.Pressed || (int)button.Up == 0)
                    {
                        spriteBatch.Draw(Uppressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Upnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    if (button.Down == ButtonStatePlus.Pressed || (int)button.Down == 0)
                    {
                        spriteBatch.Draw(Downpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Downnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    if (button.Left == ButtonStatePlus.Pressed || (int)button.Left == 0)
                    {
                        spriteBatch.Draw(Leftpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Leftnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    if (button.Right == ButtonStatePlus.Pressed || (int)button.Right == 0)
                    {
                        spriteBatch.Draw(Rightpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Rightnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    if (button.Shoot == ButtonStatePlus.Pressed || (int)button.Shoot == 0)
                    {
                        spriteBatch.Draw(Shoton, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Shotoff, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    if (button.Jump == ButtonStatePlus.Pressed || (int)button.Jump == 0)
                    {
                        spriteBatch.Draw(Jumpon, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }
                    else
                    {
                        spriteBatch.Draw(Jumpoff, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                    }

                }
                if (MM25DGame.Instance.Players.Count > 1 && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    if (MM25DGame.Instance.Players[1].Robot != null)
                    {
                        // Player two's state text sits 100 pixels to the right of player one's on
                        // the same row, in tomato.
                        if (MM25DGame.Instance.Players[1].Robot is ProtoMan)
                        {
                            txt = (MM25DGame.Instance.Players[1].Robot as ProtoMan).State.ToString();
                            
                            spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 100, bbHeight - 5 - 20), Color.Black);
                            spriteBatch.DrawString(spriteFont, txt, new Vector2(0 + 100 + 1, bbHeight - 4 - 20), Color.Tomato);

                        }

                        Vector2 pos = new Vector2(350, 0);

                        // This is the same six-slot read as for player one, but through input2;
                        // nPlayer is also 0, so the lookup again uses PlayerIndex.One within that
                        // input.
                        PlayerInput button = new PlayerInput();
                        int nPlayer = 0;
                        button.Up = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.UP)][0];
                        button.Down = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.DOWN)][1];
                        button.Left = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.LEFT)][2];
                        button.Right = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.RIGHT)][3];
                        button.Shoot = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.SHOOT)][4];
                        button.Jump = MM25DGame.ScreenManager.input2.GamePads[MM25DGame.ScreenManager.input2.GetControllerId((PlayerIndex)nPlayer, Configuration.inputButtons.JUMP)][5];

                        spriteBatch.Draw(Control, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        // Same lit test as for player one: Pressed or an integer value of 0.
                        if (button.Up == ButtonStatePlus.Pressed || (int)button.Up == 0)
                        {
                            spriteBatch.Draw(Uppressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Upnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        if (button.Down == ButtonStatePlus.Pressed || (int)button.Down == 0)
                        {
                            spriteBatch.Draw(Downpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Downnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        if (button.Left == ButtonStatePlus.Pressed || (int)button.Left == 0)
                        {
                            spriteBatch.Draw(Leftpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Leftnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        if (button.Right == ButtonStatePlus.Pressed || (int)button.Right == 0)
                        {
                            spriteBatch.Draw(Rightpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Rightnotpressed, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        if (button.Shoot == ButtonStatePlus.Pressed || (int)button.Shoot == 0)
                        {
                            spriteBatch.Draw(Shoton, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Shotoff, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        if (button.Jump == ButtonStatePlus.Pressed || (int)button.Jump == 0)
                        {
                            spriteBatch.Draw(Jumpon, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(Jumpoff, pos, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
                        }
                    }
            }

            // Closes the batch opened above; every path after Begin reaches this line, since the
            // early return for DrawHelp happens before Begin.
            spriteBatch.End();
        }
        #endregion
    }
}
