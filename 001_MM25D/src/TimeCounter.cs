/*
 * Draws the stage timer as an overlay in the form minutes:seconds:milliseconds. Time is added to
 * the shared Globals.timeInStage inside Draw, and only while the state is RUNNING, which Start
 * sets and Pause toggles. Frames drawn while a LoadingScreen is on top add nothing. A failed
 * spriteBatch.Begin is caught so the game keeps running.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace MM25D
{
    public class TimeCounter : DrawableGameComponent
    {
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        SpriteFont spriteFont2;
        TimeSpan elapsedTime = TimeSpan.Zero;
        int bbWidth;
        int bbHeight;
        private enum State
        {
            STOPPED,
            RUNNING,
            PAUSED
        }
        /// <summary>
        /// Defaults to STOPPED, the enum's first member, so no time accumulates until Start is
        /// called.
        /// </summary>
        State _state;
        public TimeCounter(Game game)
            : base(game)
        {
            content = new ContentManager(game.Services);
        }

        /// <summary>
        /// The height is fixed at 10, and only the width follows the back buffer.
        /// </summary>
        private void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            bbWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            bbHeight = 10;
            bbWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
        }

        protected override void LoadContent()
        {
            // Called directly so that the sizes are filled in before the first draw.
            GraphicsDevice_DeviceReset(null, null);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The font comes from the game's shared content manager, so content.Unload in
            // UnloadContent does not release it.
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman3Font");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }
        public void Start()
        {
            _state = State.RUNNING;
        }
        public void Pause(bool pause)
        {
            if(pause)
                _state = State.PAUSED;
            else
            _state = State.RUNNING;
        }
        public override void Draw(GameTime gameTime)
        {
            //Skip drawing if the spritebatch is disposed, happens sometimes during debugging
            if (spriteBatch.IsDisposed)
                return;
            
            if (MM25DGame.ScreenManager.Peek().GetType() == typeof(LoadingScreen))
                return;
            // Because time is added here rather than in Update, the counter advances only on
            // frames that reach this point.
            if(_state == State.RUNNING)
                Globals.timeInStage += gameTime.ElapsedGameTime.Milliseconds;
            string startString = "00:00:00";
            string str;
            // Example: 83456 ms gives 83 seconds, so 1 minute and 23 seconds; the last three
            // digits "456" complete "01:23:456".
            int secondsInStage = (int)(Globals.timeInStage/1000);
            int mins = secondsInStage/60;
            secondsInStage %= 60;
            // Larger values take their last three digits as the millisecond part, while small ones
            // are zero-padded, so 7 becomes "007".
            if (Globals.timeInStage > 100)
            {
                str = mins.ToString("00") + ":" + secondsInStage.ToString("00") + ":" + Globals.timeInStage.ToString().Substring(Globals.timeInStage.ToString().Length - 3);
            }
            else { str = mins.ToString("00") + ":" + secondsInStage.ToString("00") + ":" + Globals.timeInStage.ToString("000"); }
            
            bool begun = false;
            try
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                          SamplerState.LinearClamp, DepthStencilState.None,
                          RasterizerState.CullCounterClockwise,
                          null, MM25DGame.Instance.OverlayTransform);
                begun = true;
                // The string is centred on x=664 using the width of "00:00:00", so its position
                // does not move as the digits change.
                spriteBatch.DrawString(spriteFont, str, new Vector2(664-spriteFont.MeasureString(startString).X/2, 60), Color.White);
                spriteBatch.End();
            }

            // We can get an exception if we try to call spriteBatch.Begin() when Windows tells us the application
            // is running in the background. This is a known issue. So here we're just catching and exception and
            // moving on.
            catch (Exception)
            {
                // End is called only if Begin succeeded, which leaves the batch out of the begun
                // state for the next frame.
                if (begun)
                    spriteBatch.End();
            }
        }
    }
}
