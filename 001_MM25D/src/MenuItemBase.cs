/*
 * Menu entry that draws either a three-part frame or a plain left-aligned label, then its text
 * through its own TextDrawer. The frame has a left cap, a middle piece stretched to Size.X, and a
 * right cap. The static Init must load the shared textures before any item is drawn. Input code
 * calls KeyDown or KeyPressedDown, and these raise the matching events with the item as sender.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MM25D;

namespace MM25D
{
    public class MenuItemBase
    {

        /// <summary>
        /// Static, so every item shares one set of textures. They stay null until Init runs, and
        /// Draw dereferences them.
        /// </summary>
        protected static Texture2D _txtMenuPointLeft;
        protected static Texture2D _txtMenuPointMiddle;
        protected static Texture2D _txtMenuPointRight;

        /// <summary>
        /// The highlighted frame uses these in place of the plain set whenever Highlighting is not
        /// zero.
        /// </summary>
        protected static Texture2D _txtMenuPointLeftSel;
        protected static Texture2D _txtMenuPointMiddleSel;
        protected static Texture2D _txtMenuPointRightSel;
        protected static Texture2D _txtButtonLeft;
        protected static Texture2D _txtButtonMiddle;
        protected static Texture2D _txtButtonRight;
        protected static Texture2D _arrow;
        /// <summary>
        /// Copied into the TextDrawer on every Draw, so changes take effect on the next frame.
        /// </summary>
        public Matrix Transform;
        /// <summary>
        /// X is the width the middle piece stretches to; both X and Y size the text rectangle.
        /// </summary>
        public Vector2 Size;
        public Vector2 Position;
        public float Alpha;
        /// <summary>
        /// Any nonzero value selects the highlighted frame, and the value is subtracted from Alpha.
        /// For example, Alpha 1 and Highlighting 0.3 give a frame alpha of 0.7. Without a border, a
        /// value above zero shows the arrow.
        /// </summary>
        public float Highlighting;

        public event KeyDownEventHandler OnKeyDown;
        public event KeyPressedDownEventHandler OnKeyPressedDown;


        /// <summary>
        /// Raises OnKeyPressedDown only when a handler is attached; otherwise it does nothing.
        /// </summary>
        public void KeyPressedDown()
        {
            if ( OnKeyPressedDown != null )
                OnKeyPressedDown(this);
        }
        public void KeyDown()
        {
            if ( OnKeyDown != null )
                OnKeyDown( this );
        }

        public delegate void KeyDownEventHandler(object sender);
        public delegate void KeyPressedDownEventHandler(object sender);
        public TextDrawer TextDrawer = new TextDrawer();

        public bool Enabled = true;

        /// <summary>
        /// Needs MM25DGame.Instance and its BaseContent to exist. It must run before the first Draw
        /// of any item.
        /// </summary>
        public static void Init()
        {

            _txtMenuPointLeft = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointLeft" );
            _txtMenuPointMiddle = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointMiddle" );
            _txtMenuPointRight = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointRight" );
            _txtMenuPointLeftSel = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointLeftActive" );
            _txtMenuPointMiddleSel = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointMiddleActive" );
            _txtMenuPointRightSel = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/MenuPointRightActive" );
            _txtButtonLeft = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/ButtonLeft" );
            _txtButtonMiddle = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/ButtonMiddle" );
            _txtButtonRight = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/ButtonRight" );
            _arrow = MM25DGame.Instance.BaseContent.Load<Texture2D>( "Content/Menus/white_arrow" );
        }

        public MenuItemBase()
        {
        }

        /// <summary>
        /// Must be called while the shared SpriteBatch is between Begin and End, since every sprite
        /// and the text go through it.
        /// </summary>
        public virtual void Draw( bool drawborder, GameTime gameTime )
        {
            if ( Enabled == false )
                return;

            Vector2 drawPos = Position;
            // The middle starts right after the left cap, and the right cap sits Size.X further
            // along. For example, Position (100,50), a 10 px cap and Size.X 200 put the middle at
            // x 110 and the right cap at 310.
            Vector2 borderDrawPos = Position + new Vector2( _txtMenuPointLeft.Width, 0 );
            Vector2 rightDrawPos = borderDrawPos + new Vector2( Size.X, 0 );

            if ( drawborder )
            {
                if ( Highlighting == 0 )
                {
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointLeft, drawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f );
                    // The X scale is Size.X divided by the texture width, so the middle covers
                    // exactly Size.X pixels. For example, a 4 px texture and Size.X 200 give a
                    // scale of 50.
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointMiddle, borderDrawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, new Vector2( ( 1f / _txtMenuPointMiddle.Width ) * Size.X, 1f ), SpriteEffects.None, 0f );
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointRight, rightDrawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f );
                }
                else
                {
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointLeftSel, drawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f );
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointMiddleSel, borderDrawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, new Vector2( ( 1f / _txtMenuPointMiddle.Width ) * Size.X, 1f ), SpriteEffects.None, 0f );
                    MM25DGame.SpriteBatch.Draw( _txtMenuPointRightSel, rightDrawPos, null, new Color( 1f, 1f, 1f, Alpha - Highlighting ), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f );
                }
            }
            else
            {
                if ( Highlighting > 0 )
                {
                    // Places the arrow two arrow-widths left of Position and 4 px lower. For
                    // example, a 16 px arrow at (100,50) lands at (68,54).
                    MM25DGame.SpriteBatch.Draw( _arrow, drawPos - new Vector2( _arrow.Width*2, -4), null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f );
                }
            }

            if ( drawborder )
            {
                // With a border, the text box begins after the left cap so the text sits over the
                // middle piece.
                this.TextDrawer.Rect = new Rectangle( (int)borderDrawPos.X, (int)borderDrawPos.Y, (int)this.Size.X, (int)this.Size.Y );
            }
            else
            {
                // Without a border, the text is forced to left alignment at Position. The bordered
                // path never resets Align, so it stays Left afterwards.
                this.TextDrawer.Align = MM25D.TextDrawer.TextAlign.Left;
                this.TextDrawer.Rect = new Rectangle( (int)drawPos.X, (int)drawPos.Y, (int)this.Size.X, (int)this.Size.Y );
            }
            this.TextDrawer.Transform = Transform;
            this.TextDrawer.Draw( gameTime );

        }


    }
}
