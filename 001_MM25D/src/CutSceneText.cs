/*
 * Shows a timed series of captions, one after another, as a drawable game component. Update adds
 * the frame's milliseconds and moves to the next Text once the current one's time is reached.
 * After the last caption the index becomes -1, and if DestroyOnFinish is set, the component
 * removes itself from the game's components. Draw opens its own SpriteBatch pass with the overlay
 * transform. It can fill a black bar along the bottom of the screen, then measures the current
 * caption and hands it to the TextDrawer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// One caption, with the number of milliseconds it stays up before the next one replaces it.
    /// </summary>
    public struct Text
    {
        public string text;
        public float time;
        public Text(string _text, float _time)
        {
            text = _text;
            time = _time;
        }
    }
    public class CutSceneText : DrawableGameComponent
    {
        Texture2D rect;

        List<Text> texts;

        /// <summary>
        /// Index of the caption on screen. It starts at 0 and becomes -1 once the series ends,
        /// which stops both timing and drawing.
        /// </summary>
        int _textRendered;

        float _elapsed;

        TextDrawer _textd;

        /// <summary>
        /// Opacity of the black box, 0 to 255, used as the alpha of the tint in Draw.
        /// </summary>
        int alpha = 255;
        public bool DestroyOnFinish = true;
        public bool ShowBlackBox = true;

        public bool Center = false;

        public Vector2 TextPosition = Vector2.Zero;

        public float Elapsed
        {
            get
            {
                return _elapsed;
            }
            set
            {
                _elapsed = value;
            }
        }
        public List<Text> Texts
        {
            get
            {
                return texts;
            }
            set
            {
                texts = value;
            }
        }

        public int TextRendered
        {
            get { return _textRendered; }
        }

        public int Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public CutSceneText()
            : base(MM25DGame.Instance)
        {

            // A 1x1 black texture that Draw stretches to fill the box.
            rect = new Texture2D(MM25DGame.Instance.GraphicsDevice, 1, 1);
            rect.SetData(new Color[] { Color.Black });

            this.Texts = new List<Text>();

            _textd = new TextDrawer();
            _textd.SCALE = Vector2.One;
        }

        public void Remove()
        {
            _textd.Remove();
        }
        public override void Update(GameTime gameTime)
        {
            // An empty list gives Count - 1 = -1, so 0 <= -1 fails and nothing advances.
            if (this._textRendered != -1 && this._textRendered <= this.Texts.Count - 1)
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;

                // With a time of 3000 and 16 ms frames, the caption changes on the frame where the
                // sum first reaches 3000. Any overshoot is dropped because _elapsed goes back to
                // 0.
                if (_elapsed >= Texts[_textRendered].time)
                {
                    _elapsed = 0;
                    this._textRendered++;
                    if (_textRendered >= Texts.Count)
                    {
                        this._textRendered = -1;
                        if (DestroyOnFinish)
                            MM25DGame.Instance.Components.Remove(this);
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {

            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
            null, null, null, null, MM25DGame.Instance.OverlayTransform);

            if (ShowBlackBox)
            {
                // The box covers x 0 to 1368 and y 620 to 768 in overlay space. A white tint keeps
                // the texture black and changes only its opacity.
                MM25DGame.SpriteBatch.Draw(rect, new Rectangle(0, 620, 1368, 148), new Color(255, 255, 255, Alpha));
            }
            int x = 20, y = 630;
            bool hasText = _textRendered >= 0 && _textRendered < this.Texts.Count;
            Vector2 dims = hasText ? TextDrawer._spriteFont.MeasureString(this.Texts[_textRendered].text) : Vector2.Zero;
            if (Center)
            {
                // Centered text sits around (680, 65), near the top. For example, a 200x30 caption
                // is placed at (580, 50).
                x = (int)(680 - dims.X / 2);
                y = (int)(65 - dims.Y / 2);
            }
            if (hasText)
            {
                _textd.Rect = new Rectangle(x, y,
                (int)dims.X, (int)dims.Y);
                _textd.MaxCharacterToDraw = 2000;

                _textd.Align = TextDrawer.TextAlign.Left;

                _textd.Text = Texts[_textRendered].text;

                _textd.Draw(gameTime);
            }
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// As in XNA, a disposed component leaves the game's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }
    }
}
