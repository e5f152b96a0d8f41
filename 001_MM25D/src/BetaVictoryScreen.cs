/*
 * Shows the beta win picture fading in from black with its ending music, and unlocks achievement 1
 * the first time. LoadContent records the achievement, loads the art and captures the viewport
 * size. Update raises _opacity, and Draw covers the picture with a black quad whose alpha is one
 * minus it. HandleInput waits for full opacity, then any key or press replaces this screen with a
 * new TitleScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// Screen shown after beating the beta, fading in from black.
    /// </summary>
    class BetaVictoryScreen : GameScreen
    {
        private int _height, _width;
        /// <summary>
        /// _opacity climbs from 0 by the elapsed milliseconds divided by _miliSecondsToFade, so it
        /// reaches 1 after about one second; at 16 ms per frame it gains 0.016 a frame.
        /// </summary>
        float _miliSecondsToFade = 1000f, /*Time the background is going from fused to opaque*/ _opacity;

        static Texture2D _background;


        public BetaVictoryScreen(Game game)
        {
        }

        /// <summary>
        /// Loads graphics for the background image.
        /// </summary>
        public override void LoadContent()
        {
            // The saved flag guards this block, so the notification and the save happen only on
            // the first win, not on every visit.
            if (!Configuration.Data.Save.Achievements[1])
            {
                Configuration.Data.Save.Achievements[1] = true;
                AchievementNotification.ShowNotification(1);
                Configuration.Save();
            }
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/beta_4_0_win_screen");

            // The size is captured once here; the background keeps it while the black overlay in
            // Draw reads the live viewport.
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;

            base.LoadContent();

            AudioPlayer.Play("beta_3_0_ending", true);
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Input is ignored until the fade finishes, so an early press cannot skip the fade-in.
            if (_opacity >= 1f)
            {
                PlayerIndex playerIndex;
                if (input.IsNewKeyPress(Keys.Enter, null, out playerIndex) || input.IsNewKeyPress(Keys.Escape, null, out playerIndex) || input.WasSomethingPressed())
                {
                    // This screen is popped before the title screen is added in its place.
                    MM25DGame.ScreenManager.Pop();
                    MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // ElapsedGameTime.Milliseconds is only the millisecond component of the frame time,
            // which is the whole value for any frame under a second.
            _opacity += gameTime.ElapsedGameTime.Milliseconds / _miliSecondsToFade;

            // The clamp keeps the overlay alpha from going below zero and keeps the input check
            // true from here on.
            if (_opacity >= 1f)
            {
                _opacity = 1f;
            }

            // Every Update disposes and clears all players; after the first frame the list is
            // empty and the loop does nothing.
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                MM25DGame.Instance.Players[i].Dispose();
            }

            MM25DGame.Instance.Players.Clear();
            base.Update(gameTime , otherScreenHasFocus , coveredByOtherScreen);
        }
        public override void UnloadContent()
        {
            AudioPlayer.Stop();
            base.UnloadContent();
        }
        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {
            // A 1x1 black texture is stretched over the viewport to act as the fade overlay.
            Texture2D blackness = new Texture2D(MM25DGame.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            Color[] cblack = { Color.Black };
            blackness.SetData(cblack, 0, blackness.Width * blackness.Height);
            MM25DGame.SpriteBatch.Begin();

            MM25DGame.SpriteBatch.Draw(_background,
                new Rectangle(0, 0, _width, _height),
                Color.White);

            // The alpha is 1 - _opacity: at an _opacity of 0.25 the black quad is 0.75 opaque, and
            // at 1 it is invisible.
            MM25DGame.SpriteBatch.Draw(blackness, new Rectangle(0, 0, MM25DGame.Instance.Viewport.Width, MM25DGame.Instance.Viewport.Height), new Color(1f, 1f, 1f, (1-_opacity)));
            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
