/*
 * Draws a string with a black drop shadow through the shared SpriteBatch. The text is centred in
 * Rect, or left-aligned and vertically centred, and cut to MaxCharacterToDraw characters. The
 * static Init must load the font and the random generator before any Draw.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D
{
    public class TextDrawer 
    {
        public static SpriteFont _spriteFont;
        private const short cellsize = 9;

        public string Text = "";
        /// <summary>
        /// Left at its default of 0, it makes Draw show an empty string for any non-empty Text.
        /// </summary>
        public int MaxCharacterToDraw;
        public Matrix Transform;
        public Rectangle Rect;
        public float Alpha = 1f;
        public TextAlign Align = TextAlign.Center;
        /// <summary>
        /// The value (-1,-1) means no override, so Draw uses the game's OverlayScale instead.
        /// </summary>
        public Vector2 SCALE = Vector2.One * -1;
        public bool selected = false;

        public static void Init()
        {
            r = new Random();
            _spriteFont = MM25DGame.Instance.BaseContent.Load<SpriteFont>( "Content/Fonts2/Megaman1Font" );
        }

        public enum TextAlign
        {
            Left,
            Center
        }

        /// <summary>
        /// Does nothing; it exists so owners can call Remove uniformly.
        /// </summary>
        public void Remove()
        {
            return;
        }

        private static Random r;
        public void Draw( GameTime gameTime )
        {
            Vector2 dimensions = Vector2.Zero;

            string txt = this.Text;
            if ( MaxCharacterToDraw < this.Text.Length )
            {
                txt = this.Text.Substring( 0, MaxCharacterToDraw );
            }
            // The origin is taken from the full Text, not the cut string. Centred text therefore
            // starts where the whole text would, whatever number of characters is shown.
            Vector2 orgin = _spriteFont.MeasureString( this.Text ) / 2;
            switch ( Align )
            {
                case TextAlign.Left:
                    dimensions.X = Rect.X;
                    dimensions.Y = Rect.Y + ( Rect.Height / 2 );
                    // Zeroing only X anchors the text at Rect.X while keeping it vertically
                    // centred.
                    orgin.X = 0;
                    break;
                case TextAlign.Center:
                    dimensions.X = Rect.X + ( Rect.Width / 2 );
                    dimensions.Y = Rect.Y + ( Rect.Height / 2 );
                    break;
            }
            Vector2 realScale = MM25DGame.Instance.OverlayScale;
            if ( SCALE != Vector2.One * -1 )
                realScale = SCALE;
            // Each axis is capped at 1 and never enlarged. For example, an OverlayScale of (1.5,
            // 0.8) becomes (1, 0.8).
            if ( realScale.X > 1 )
                realScale.X = 1;
            if ( realScale.Y > 1 )
                realScale.Y = 1;

            //shadow
            MM25DGame.SpriteBatch.DrawString( _spriteFont, txt, dimensions + Vector2.One * 3, new Color( 0f, 0f, 0f, Alpha ), 0f, orgin, realScale, SpriteEffects.None, 1f );
            // Selected text gets fresh random RGB values on every call, so it flickers from frame
            // to frame while keeping Alpha.
            if ( selected == false )
            {
                MM25DGame.SpriteBatch.DrawString( _spriteFont, txt, dimensions, new Color( 1f, 1f, 1f, Alpha ), 0f, orgin, realScale, SpriteEffects.None, 1f );
            }
            else
            {
                MM25DGame.SpriteBatch.DrawString( _spriteFont, txt, dimensions, new Color( (float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble(), Alpha ), 0f, orgin, realScale, SpriteEffects.None, 1f );
            }
        }

    }
}
