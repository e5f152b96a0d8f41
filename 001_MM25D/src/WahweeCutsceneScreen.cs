/*
 * Plays the Wily castle intro video numbered one above the given stage index and lets Start or
 * Shoot cut it short. Once playback has stopped, it queues the matching Wily stage through the
 * loading screen. For number 0 it plays wily_castle_intro_1 and then loads Wily1, or
 * Wily1_singleplayer in single-player mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    class WahweeCutsceneScreen : GameScreen
    {
        int _width;
        int _height;
        VideoPlayer _vplayer;
        Video _intro;
        int Stage;
        public WahweeCutsceneScreen(Game game, int number)
            : base()
        {
            _vplayer = new VideoPlayer();
            Stage = number;
        }
        public override void LoadContent()
        {
            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;
           _intro = MM25DGame.Instance.Content.Load<Video>("Content/WahweeCutscenes/wily_castle_intro_" + (Stage + 1));
            _vplayer.Play(_intro);
            // Volume is taken from the configured music volume after playback has started.
            _vplayer.Volume = Configuration.Data.Audio.MusicVolume;
            base.LoadContent();
        }
        public override void HandleInput(InputState input)
        {
            // Stopping the player is enough to skip, because Update sees the Stopped state on its
            // next call and moves on to the stage.
            if (MM25DGame.ScreenManager.PressStartOrShoot()) _vplayer.Stop();
            base.HandleInput(input);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (_vplayer.State == MediaState.Stopped)
            {
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER) LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new GameScreen[] { new StageScreen(MM25DGame.Instance, "Wily" + (Stage + 1) + "_singleplayer",  null) });
                else LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new GameScreen[] { new StageScreen(MM25DGame.Instance, "Wily" + (Stage + 1), null) });
                return;
            }
            else
            {
                // The viewport size is re-read every frame while the video plays, so Draw follows
                // size changes.
                _width = (int)MM25DGame.Instance.Viewport.Width;
                _height = (int)MM25DGame.Instance.Viewport.Height;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void UnloadContent()
        {
            // The player is stopped and disposed, and any other audio is stopped, when this screen
            // unloads.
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
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            // The viewport size is divided by OverlayScale to match the OverlayTransform the batch
            // was begun with. Nothing is drawn unless the player is in the Playing state.
            if (_vplayer.State == MediaState.Playing)
                MM25DGame.SpriteBatch.Draw(_vplayer.GetTexture(), new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), null, Color.White);
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
