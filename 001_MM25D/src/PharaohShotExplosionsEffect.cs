/*
 * Draws five explosion sprites at fixed overlay positions, animated from a 64x64 frame strip.
 * Update runs only while a StageScreen is the top screen and only while shown. All five sprites
 * step one frame every 64 ms. When they reach frame 5 the effect hides itself, so one pass takes
 * about 320 ms. The 2600 ms timer also hides it if it runs that long. Setting Show to true again
 * replays the effect.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class PharaohShotExplosionsEffect : DrawableGameComponent
    {
        Texture2D _flash;

        /// <summary>
        /// _flashes and _frames are parallel lists: entry i is a sprite's position and its current
        /// strip column.
        /// </summary>
        List<Vector2> _flashes;
        List<int> _frames;

        float _elapsed;

        /// <summary>
        /// Milliseconds per animation frame.
        /// </summary>
        float DURATIONFRAME = 64f;

        bool show = true;

        /// <summary>
        /// timer counts the time shown; explosionTimer is the limit after which the effect hides.
        /// </summary>
        float timer, explosionTimer = 2600f;

        public bool Show
        {
            get { return show; }
            // The setter resets only timer, not the frame counters or _elapsed.
            set { show = value; timer = 0;}
        }
        public PharaohShotExplosionsEffect()
            : base(MM25DGame.Instance)
        {

            _flash = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Effects/RobotExplosion01");
            _flashes = new List<Vector2>();
            _frames = new List<int>();

            _flashes.Add(new Vector2(200, 150));
            _frames.Add(0);
            _flashes.Add(new Vector2(200, 600));
            _frames.Add(0);

            _flashes.Add(new Vector2(590, 350));
            _frames.Add(0);

            _flashes.Add(new Vector2(1130, 170));
            _frames.Add(0);

            _flashes.Add(new Vector2(1125, 615));
            _frames.Add(0);
        }

        public override void Update(GameTime gameTime)
        {
            // While any other screen is on top, the animation stays frozen.
            if (!(MM25DGame.ScreenManager.Peek() is StageScreen)) { return; }

            if (Show)
            {
                timer += gameTime.ElapsedGameTime.Milliseconds;
            }
            else
            {
                return;
            }
            if (timer >= explosionTimer)
            {
                timer = 0;
                Show = false;
            }

            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsed >= DURATIONFRAME)
            {
                // Subtracting keeps the remainder. For example, 70 ms gives one step with 6 ms
                // carried over.
                _elapsed -= DURATIONFRAME;
                for (int i = 0; i < _frames.Count; i++)
                {
                    _frames[i]++;
                    // Frames 0 to 4 are drawn from columns at x 0, 64, 128, 192 and 256. All
                    // counters move together, so all five sprites reset and hide on the same step.
                    if (_frames[i] >= 5)
                    {
                        show = false;
                        _frames[i] = 0;
                        timer = _elapsed = 0;
                    }
                }
            }
            base.Update(gameTime);
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!show) { return; }

            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
              SamplerState.LinearClamp, null, null, null, MM25DGame.Instance.OverlayTransform); 
            for (int i = 0; i < _frames.Count; i++)
            {
                // The source rectangle picks column _frames[i] from the strip.
                MM25DGame.SpriteBatch.Draw(_flash, _flashes[i], new Rectangle(_frames[i] * 64, 0, 64, 64), Color.White);
               
            }
            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
