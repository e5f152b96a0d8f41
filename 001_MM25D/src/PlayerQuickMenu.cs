/*
 * Draws a fold-out panel for one player beside that player's energy display. The panel shows the
 * robot's weapon overlays with ammo pips, the lives count, an etank1 or etank2 save value and four
 * secret flags from the save data. The component adds itself to the game's components on
 * construction. AttachToEnergyDisplay must be called before the first draw, because Draw reads the
 * attached display without a null check. DoFoldOut and DoFoldIn only set a direction; Update turns
 * that direction into a change of _expandPercentage, and Draw uses the value both as the revealed
 * width and as the panel's alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class PlayerQuickMenu : DrawableGameComponent
    {
        #region Variables
        private float _totalElapsed;
        private Texture2D _texFrame;
        /// <summary>
        /// Fraction of the frame revealed, kept within 0..1 and moved only in steps of 0.125 from
        /// 0, so it always holds a multiple of 0.125; Draw also uses it as the panel's alpha.
        /// </summary>
        private float _expandPercentage;
        /// <summary>
        /// Fold direction: 1 opens, -1 closes, and the default 0 leaves the panel as it is.
        /// </summary>
        private int _expandFactor;
        /// <summary>
        /// Supplies the screen position, alignment and player for Draw; set through
        /// AttachToEnergyDisplay.
        /// </summary>
        private PlayerEnergyDisplay _attachedTo;
        private Texture2D _texBarElement;
        private Texture2D _eTank;
        private Texture2D _lives;
        private Texture2D _specialB;
        private Texture2D _specialO;
        private Texture2D _specialN;
        private Texture2D _specialD;
        private TextDrawer _textDrawer;

        // Our texture size
        private int SizeX;
        private int SizeY;

        private SpriteFont _spriteFont;
        #endregion

        public void AttachToEnergyDisplay(PlayerEnergyDisplay display)
        {
            _attachedTo = display;
        }

        #region Constructor
        // Constructor
        public PlayerQuickMenu() : base(MM25DGame.Instance)
        {
            // Add to our game's 2D components
            MM25DGame.Instance.Components.Add(this);

            // A higher DrawOrder draws later, so this large value puts the panel above components
            // with lower orders.
            this.DrawOrder = 2000000;
        }

        public void Destroy()
        {
            // Once removed from the game's component collection, the panel no longer receives
            // Update or Draw calls.
            MM25DGame.Instance.Components.Remove(this);
        }
        #endregion

        #region Load
        // Initialize
        public override void Initialize()
        {
            // DrawableGameComponent.Initialize calls LoadContent, so the frame texture and its
            // sizes are ready once this returns.
            base.Initialize();
            _textDrawer = new TextDrawer();
            _spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");
            _texBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            _eTank = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/Etank_QuickMenu");
            _lives = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/Life_QuickMenu");
            _specialB = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/hidden_b_QuickMenu");
            _specialO = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/hidden_o_QuickMenu");
            _specialN = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/hidden_n_QuickMenu");
            _specialD = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/hidden_d_QuickMenu");

        }

        // Load content
        protected override void LoadContent()
        {
            // Load from our content manager
            _texFrame = MM25DGame.Instance.Content.Load<Texture2D>(
                "Content/Overlays/QuickMenuFrame"
            );

            // Set our proper sizes
            SizeX = _texFrame.Width;
            SizeY = _texFrame.Height;
        }
        #endregion

        #region Update
        // Update
        public override void Update(GameTime gameTime)
        {
            // Get elapsed
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _totalElapsed += elapsed;

            // Elapsed time is summed, so short frames still count toward reaching one game tick
            // before the fold moves.
            if (_totalElapsed > MM25DGame.GameTick)
            {
                // Update our expansion percentage
                _expandPercentage += (0.125f * _expandFactor);
                // Each step moves 0.125 in the fold direction, so a full open from 0 takes eight
                // steps: 0.125, 0.25, up to 1.0. The clamp stops repeated steps at closed or fully
                // open.
                _expandPercentage = MathHelper.Clamp(_expandPercentage, 0.0f, 1.0f);
            }
        }

        public Boolean OnScreen()
        {
            // True while any part of the panel is unfolded, including during fold-in.
            return _expandPercentage > 0;
        }
        #endregion

        #region Draw
        // Draw
        public override void Draw(GameTime gameTime)
        {
            // Position we draw at
            Vector2 position = _attachedTo.ScreenPos;

            // This return comes before SpriteBatch.Begin, so no unmatched Begin is left when the
            // player has no robot.
            if (_attachedTo.Player.Robot == null)
                return;

            // Get our correct effect
            MM25DGame.Instance._defaultEffect.CurrentTechnique =
                MM25DGame.Instance._defaultEffect.Techniques[Globals.shaderUsed];

            // Get bounding rectangle
            int realSizeX = (int)((float)_texFrame.Width * _expandPercentage);
            // Width of the revealed part of the frame; for example, a 256 px frame at 0.5 gives
            // 128. At 0 the panel is closed and nothing is drawn, also before Begin.
            if (realSizeX == 0)
                return;
            Rectangle rect;
            
            // A left-aligned panel grows rightward from ScreenPos. Otherwise the panel is shifted
            // left by the revealed width, so its right edge stays at ScreenPos and it grows
            // leftward. Both cases crop the frame from its left edge.
            if(_attachedTo.Align == OnScreenAlign.Left)
            {
                // Draw at our exotic position
                position = _attachedTo.ScreenPos;
                rect = new Rectangle(
                    0,
                    0,
                    realSizeX,
                    _texFrame.Height
                );
            }
            else
            {
                // Offset to the left
                position = _attachedTo.ScreenPos;
                position.X -= realSizeX;

                rect = new Rectangle(
                    0,
                    0,
                    realSizeX,
                    _texFrame.Height
                );
            }
            
            // Draw the weapon portraits
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate,
                            BlendState.NonPremultiplied,
                             null,
                             null,
                             null,
                             null, MM25DGame.Instance.OverlayTransform);


            // Immediate mode with NonPremultiplied blending lets each tint's alpha fade the frame
            // and icons with the fold, all under the overlay transform.
            MM25DGame.SpriteBatch.Draw(
                _texFrame,
                position,
                rect,
                new Color(1.0f, 1.0f, 1.0f, _expandPercentage),
                0.0f,
                Vector2.Zero,
                Vector2.One,
                SpriteEffects.None,
                0.0f
            );
            int i = 0;
            int j = 11;
            int k = 0;
            int topMargin = 10;
            // Each weapon takes a 32 px row; i counts rows, j is the fixed left margin and
            // topMargin the top margin. The fourth weapon, for example, sits at y = 10
            // + 3 * 32 = 106.
            foreach (Weapon w in _attachedTo.Player.Robot.Weapons)
            {
                int yOffset = 0;
                // ETank overlays sit 40 px lower than their row and get no ammo pips.
                if (w is ETank)
                    yOffset = 40;
                Color colorBlend;
                // The robot's current weapon is drawn in full color and the others in gray; both
                // carry the fold alpha.
                if (_attachedTo.Player.Robot.Weapon == w)
                    colorBlend = new Color(1.0f, 1.0f, 1.0f, _expandPercentage);
                else
                    colorBlend = new Color(new Vector4(Color.Gray.ToVector3(), _expandPercentage));
                Vector2 newPosition = position + new Vector2(j, topMargin + i * 32);
                // Because the fold only takes multiples of 0.125, this 0.9 threshold means icons
                // appear only at 1.0 and vanish on the first fold-in step to 0.875.
                if (w.GetOverlay() != null && _expandPercentage >= 0.9f)
                {
                    MM25DGame.SpriteBatch.Draw(
                        w.GetOverlay(),
                        new Rectangle((int)newPosition.X, yOffset + (int)newPosition.Y, w.GetOverlay().Width, w.GetOverlay().Height),
                        colorBlend);
                    // Draws one 2x12 pip per whole unit of ammo, 4 px apart, starting 66 px right
                    // of and 18 px below the row. For example, ammo 5.7 floors to 5 pips at x
                    // offsets 66, 70, 74, 78 and 82.
                    for (int ammo = 0; ammo < Math.Floor(w.Ammo); ammo++)
                    {
                        // Only an ETank row has a non-zero yOffset, so this skips every pip for
                        // it.
                        if (yOffset != 0)
                        {
                            break;
                        }
                        if (ammo == 0)
                        {

                            // The first pip is drawn only while element 0 of the first player's
                            // weapon energy bar is Full, whichever player this panel belongs to.
                            if (MM25DGame.Instance.Players[0]._overlayEnergyDisplay.ElementsWeapon[ammo].State == PlayerEnergyDisplay.EnergyBarElementState.Full)
                            {
                                // A tint equal to the full-color one marks the current weapon,
                                // whose pips are opaque white; other weapons' pips use the gray
                                // fading tint.
                                if (colorBlend == new Color(1.0f, 1.0f, 1.0f, _expandPercentage))
                                {
                                    MM25DGame.SpriteBatch.Draw(w.GetEnergyElementQM(), new Rectangle((int)newPosition.X + 66 + ammo * 4, yOffset + 18 + (int)newPosition.Y, 2, 12), Color.White);
                                }
                                else
                                {
                                    MM25DGame.SpriteBatch.Draw(w.GetEnergyElementQM(), new Rectangle((int)newPosition.X + 66 + ammo * 4, yOffset + 18 + (int)newPosition.Y, 2, 12), colorBlend);

                                }
                            }
                        }
                        else
                        {
                            if (colorBlend == new Color(1.0f, 1.0f, 1.0f, _expandPercentage))
                            {
                                MM25DGame.SpriteBatch.Draw(w.GetEnergyElementQM(), new Rectangle((int)newPosition.X + 66 + ammo * 4, yOffset + 18 + (int)newPosition.Y, 2, 12), Color.White);
                            }
                            else
                            {
                                MM25DGame.SpriteBatch.Draw(w.GetEnergyElementQM(), new Rectangle((int)newPosition.X + 66 + ammo * 4, yOffset + 18 + (int)newPosition.Y, 2, 12), colorBlend);
                            }
                        }
                    }
                }

                i++;
                k++;

            }
            // Lives, the save value and the secret letters also wait until the panel is fully
            // open.
            if (_expandPercentage >= 0.9f)
            {
                // A Lives value of 32767 is shown as a dash instead of a number.
                if (_attachedTo.Player.Lives != 32767)
                {
                    MM25DGame.SpriteBatch.DrawString(
                        _spriteFont,
                        _attachedTo.Player.Lives.ToString(),
                        position + new Vector2(90, 624),
                        Color.White
                    );
                }
                else
                {
                    MM25DGame.SpriteBatch.DrawString(
                        _spriteFont,
                        "-",
                        position + new Vector2(90, 624),
                        Color.White
                    );
                }

                // The first player shows etank1 from the save data; any other player shows etank2.
                if (_attachedTo.Player.Equals(MM25DGame.Instance.Players[0]))
                {
                    MM25DGame.SpriteBatch.DrawString(
                    _spriteFont,
                    Configuration.Data.Save.etank1.ToString(),
                    position + new Vector2(215, 624),
                    Color.White
                );
                }
                else
                {
                    MM25DGame.SpriteBatch.DrawString(
                    _spriteFont,
                    Configuration.Data.Save.etank2.ToString(),
                    position + new Vector2(215, 624),
                    Color.White
                );
                }
                // Each of the four secret flags adds its own letter texture; the four are spaced
                // 40 px apart along y 705.
                if (Configuration.Data.Save.Secrets[0] == true)
                {
                    MM25DGame.SpriteBatch.Draw(
                        _specialB,
                        position + new Vector2(16, 705),
                        Color.White
                    );
                }
                if (Configuration.Data.Save.Secrets[1] == true)
                {
                    MM25DGame.SpriteBatch.Draw(
                        _specialO,
                        position + new Vector2(56, 705),
                        Color.White
                    );
                }
                if (Configuration.Data.Save.Secrets[2] == true)
                {
                    MM25DGame.SpriteBatch.Draw(
                        _specialN,
                        position + new Vector2(96, 705),
                        Color.White
                    );
                }
                if (Configuration.Data.Save.Secrets[3] == true)
                {
                    MM25DGame.SpriteBatch.Draw(
                        _specialD,
                        position + new Vector2(136, 705),
                        Color.White
                    );
                }
            }
            // Done w/ drawing
            MM25DGame.SpriteBatch.End();
        }

        /// <summary>
        /// Only sets the direction; Update applies it one 0.125 step at a time.
        /// </summary>
        public void DoFoldOut() { _expandFactor = 1; }
        public void DoFoldIn() { _expandFactor = -1; }
        /// <summary>
        /// False before any fold call and while folding out.
        /// </summary>
        public bool FoldingIn() { return (_expandFactor == -1); }
        #endregion
    }
}
