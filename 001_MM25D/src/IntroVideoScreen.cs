/*
 * Plays an intro video stretched over the whole viewport, then hands over to the title screen.
 * LoadContent loads the clip, starts the player at the configured sound volume and stops any
 * music. HandleInput and Update both send the game to a TitleScreen through LoadingScreen:
 * HandleInput on any new key press, Update when the clip has finished. Draw takes the player's
 * current frame on each call. UnloadContent stops and disposes the player, so Draw and Update
 * depend on LoadContent having run and UnloadContent not yet having run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    class IntroVideoScreen : GameScreen
    {
        /// <summary>
        /// Viewport size is captured once in LoadContent, and Draw stretches every video frame to
        /// it.
        /// </summary>
        int _width;
        int _height;

        VideoPlayer _vplayer;
        Video _intro;

        public IntroVideoScreen(Game game)
        {
            
        }

        public override void LoadContent()
        {
            _intro = MM25DGame.Instance.Content.Load<Video>("Content/TitleScreen/megaman25d_intro");
            _vplayer = new VideoPlayer();
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            _vplayer.Play(_intro);
            _vplayer.Volume = Configuration.Data.Audio.SoundVolume;
            AudioPlayer.Stop();
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            // Any new key press skips the rest of the video.
            if(input.IsThereANewKeyPress() )
            {
                LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new TitleScreen(MM25DGame.Instance));
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // When the clip reaches its end, the game moves to the title screen the same way a
            // skip does.
            if (_vplayer.State == MediaState.Stopped)
            {
                LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new TitleScreen(MM25DGame.Instance));
            }
        }

        public override void UnloadContent()
        {
            _vplayer.Stop();
            _vplayer.Dispose();
            AudioPlayer.Stop();
            base.UnloadContent();
        }

        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {
            
            MM25DGame.SpriteBatch.Begin();
            MM25DGame.SpriteBatch.Draw(_vplayer.GetTexture(), new Rectangle(0, 0, _width, _height), Color.White);
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
