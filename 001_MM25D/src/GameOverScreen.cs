using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Input;


namespace MM25D
{
    /// <summary>
    /// This class continue a level
    /// </summary>
    class GameOverScreen : GameScreen
    {
        // Screen size .. stored as ints.
        int _height, _width;

        // All image assets
        static Texture2D _background;

        // Save the level being loaded
        public string _stageName;

        // How long the background takes to slide in, in miliseconds
        private float _miliSecondsToMove = 1000f;
        private float _elapsedmiliSeconds = 0;
        private float _pixelsPerDraw;
        private bool moving = true;

        /// <summary>
        /// Construct the game over screen for the given stage
        /// </summary>
        public GameOverScreen(Game game, string stageName)
        {
            _stageName = stageName;
        }


        /// <summary>
        /// Load graphics content for the game
        /// </summary>
        public override void LoadContent()
        {
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/mm25d_gameover_001");
            AudioPlayer.Stop();
            
            AudioPlayer.Stop();
            AudioPlayer.Play("GameOver", false);

            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;
            _pixelsPerDraw = 0;

            // Energy is refilled to 28 for player one, and for player two in multiplayer, before
            // continuing. Players[1] is assumed to exist in MULTIPLAYER mode.
            if (MM25DGame.Instance.Players != null && MM25DGame.Instance.Players.Count > 0)
            {
                for (int i = 0; i < MM25DGame.Instance.Players[0].TempEnergy.Length; i++)
                    MM25DGame.Instance.Players[0].TempEnergy[i] = 28;
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    for (int i = 0; i < MM25DGame.Instance.Players[1].TempEnergy.Length; i++)
                        MM25DGame.Instance.Players[1].TempEnergy[i] = 28;
            }

            base.LoadContent();
            
        }


        /// <summary>
        /// What to do when user presses something
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }


        /// <summary>
        /// Update Menu Screen - run standard update logic then update this screens bg position
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (moving)
            {
                // Only whole milliseconds are added, so frames shorter than 1 ms contribute
                // nothing.
                _elapsedmiliSeconds += gameTime.ElapsedGameTime.Milliseconds;

                // Clamping keeps the final offset at exactly the screen width. The continue menu
                // and the one-shot reset then happen once, because moving is cleared.
                if (_elapsedmiliSeconds > _miliSecondsToMove)
                {
                    _elapsedmiliSeconds = _miliSecondsToMove;
                    moving = false;
                    Menu_GameOver.Show(MM25DGame.ScreenManager.Peek());
                    Globals.ResetOneShotMan();
                }

                // Slid distance grows linearly. For example, 500 of 1000 ms on a 1280-wide
                // viewport gives 640 px.
                _pixelsPerDraw = _elapsedmiliSeconds * _width / _miliSecondsToMove;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Unload content for this screen
        /// </summary>
        public override void UnloadContent()
        {
            AudioPlayer.Stop();
            base.UnloadContent();
        }


        /// <summary>
        /// Start again
        /// </summary>
        public override void reAppear()
        {
            base.reAppear();
        }


        /// <summary>
        /// Draw the game over background sliding in.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Render backround image
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
                
                MM25DGame.SpriteBatch.Draw(_background,
                    new Rectangle((int)((_width - _pixelsPerDraw) / MM25DGame.Instance.OverlayScale.X), 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)),
                    null, Color.White);

                

               
            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
