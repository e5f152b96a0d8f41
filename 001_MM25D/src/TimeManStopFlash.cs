/*
 * Shows five flash sprites at fixed points of the screen overlay, each cut as a 64-pixel frame
 * from one texture strip. Update steps every flash to its next of three frames each 150 ms, but
 * only while a StageScreen is on top. Draw renders them whenever Show is true.
 */
using System;
using System.Collections.Generic;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
namespace MM25D
{
    public class TimeManStopFlash : DrawableGameComponent
    {
        Texture2D _flash;
        List<Vector2> _flashes;
        List<int> _frames;
        /// <summary>
        /// The time per animation frame, in milliseconds.
        /// </summary>
        Int16 DURATIONFRAME = 150;
        private float _elapsed;
        private bool show = true;
        public bool Show
        {
            get { return show; }
            set { show = value; }
        }

        public TimeManStopFlash():
            base(MM25DGame.Instance)
        {
            _flash = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/TimeMan/time_man_flash");
            
            _flashes = new List<Vector2>();
            _frames = new List<int>();
            // _flashes and _frames are parallel lists read by the same index; the starting frames
            // alternate between 0 and 1, so neighbouring flashes are out of step.
            _flashes.Add(new Vector2(200,150));
            _frames.Add(0);
            _flashes.Add(new Vector2(200, 600));
            _frames.Add(1);
            _flashes.Add(new Vector2(590, 350));
            _frames.Add(0);
            _flashes.Add(new Vector2(1130, 170));
            _frames.Add(1);
            _flashes.Add(new Vector2(1125, 615));
            _frames.Add(0);
        }
        public override void Update(GameTime gameTime)
        {
            if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                return;
            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsed >= DURATIONFRAME)
            {
                // Subtracting rather than zeroing carries the leftover time into the next frame;
                // at most one step is taken per update.
                _elapsed -= DURATIONFRAME;
                for (int i = 0; i < _frames.Count; i++)
                {
                    // Frames cycle 0, 1, 2 and back, so frame 2 wraps to 0.
                    _frames[i] = (_frames[i] + 1) % 3;
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (!show)
                return;
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                      SamplerState.LinearClamp, DepthStencilState.None,
                      null,
                      null, MM25DGame.Instance.OverlayTransform);

            for (int i = 0; i < _frames.Count; i++)
            {
                // The source rectangle's x is frame times 64, picking the strip column at 0, 64 or
                // 128.
                MM25DGame.SpriteBatch.Draw(_flash, _flashes[i], new Rectangle(_frames[i] * 64, 0, 64, 64), Color.White);
            }

            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
