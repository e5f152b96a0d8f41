/*
 * Shows a logo animation video stretched over the viewport, then loads the intro video screen once
 * the clip stops, so start-up runs splash, intro video, then title. The screen adds no input
 * handling of its own, so a key press cannot skip the clip. LoadContent creates and starts the
 * video player, Draw pulls its current frame on each call, and UnloadContent stops and disposes
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    class SplashScreen : GameScreen
    {
        int _width;
        int _height;

        VideoPlayer _vplayer;
        Video _intro;

        public SplashScreen(Game game)
        {

        }

        public override void LoadContent()
        {
            _intro = MM25DGame.Instance.Content.Load<Video>("Content/TitleScreen/logo_animation");
            _vplayer = new VideoPlayer();
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            _vplayer.Play(_intro);
            // Video sound follows the configured sound volume, and the Stop below silences any
            // music that was playing under the logo.
            _vplayer.Volume = Configuration.Data.Audio.SoundVolume;
            AudioPlayer.Stop();
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
           
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The clip reaching its end is the only way this screen moves forward.
            if (_vplayer.State == MediaState.Stopped)
            {
                LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new IntroVideoScreen(MM25DGame.Instance));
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
