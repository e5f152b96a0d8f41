/*
 * Draws one player's heads-up display: a life bar, an optional weapon-energy bar, and counters for
 * lives, energy tanks and versus points, or a horizontal boss-style life bar when aligned to the
 * top middle. Callers push values through SetEnergyHealth, SetEnergyWeapon and SetByWeapon, which
 * only mark each of the 28 bar elements as due to empty or refill. Update then fades those
 * elements one at a time on the game tick and starts or stops a looping refill sound, and Draw
 * paints each element with its current alpha. The static Init must load the shared textures and
 * effect before any instance draws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace MM25D
{
    /// <summary>
    /// Class for displaying the player's energy and information on what to do with it.
    /// </summary>
    public class PlayerEnergyDisplay : DrawableGameComponent
    {
        #region Data
        /// <summary>
        /// Looping refill sound started by the life-bar refill pass; _se2 is its counterpart for
        /// the weapon bar.
        /// </summary>
        private SoundEffectInstance _se;
        private SoundEffectInstance _se2;

        /// <summary>
        /// To draw or not to draw...
        /// </summary>
        public bool ToDraw = true;
        #endregion

        /// <summary>
        /// Disposes both refill sound instances. Once either is disposed, the refill passes in
        /// Update return at once instead of starting a new loop.
        /// </summary>
        public void StopSoundEffects()
        {
            if (_se != null)
                _se.Dispose();
            if (_se2 != null)
                _se2.Dispose();
        }

        #region Constructor/Load/Initialize Method
        public Player Player
        {
            get { return _player; }
            set { _player = value; }
        }

        /// <summary>
        /// Removes the display from the game's components.
        /// </summary>
        public void Remove()
        {
            // Only unregisters the component; the sound instances are left as they are.
            MM25DGame.Instance.Components.Remove(this);
        }

        public OnScreenAlign Align
        {
            get { return _align; }
            set 
            { 
                _align = value;
                // Switching to the top-middle layout blanks all 28 life elements and resets the
                // last stored health to 0. A following SetEnergyHealth with any nonzero value then
                // animates the bar filling up from empty, while a call with 0 is skipped.
                if (value == OnScreenAlign.TopMiddle)
                {
                    for (int i = 0; i < 28; i++)
                    {
                        _elementsHealth[i].Alpha = 0;
                        _elementsHealth[i].State = EnergyBarElementState.Empty;
                        _energyHealthLast = 0;
                    }
                }
            }
        }
        public Vector2 ScreenPos
        {
            get { return _screenPos; }
        }
        public int Width
        {
            // Width of the shared frame texture, so it is only valid after Init has run.
            get { return _texEnergyBarFrame.Width; }
        }
        public EnergyBarElement[] ElementsWeapon
        {
            get { return _elementsWeapon; }
        }
        public EnergyBarElement[] ElementsHealth
        {
            get { return _elementsHealth; }
        }

        /// <summary>
        /// Constructs the player energy display with its overlay elements.
        /// All elements will display the color white.
        /// </summary>
        public PlayerEnergyDisplay()
            : base(MM25DGame.Instance)
        {
            // The element arrays must be filled before Align is assigned, because the Align setter
            // indexes them when switching to the top-middle layout.
            for (int i = 0; i < 28; i++)
                _elementsHealth[i] = new EnergyBarElement();
            for (int i = 0; i < 28; i++)
                _elementsWeapon[i] = new EnergyBarElement();

            Align = OnScreenAlign.TopLeft;
            // Adding itself to the game's components means Update and Draw are driven by the
            // framework. The large DrawOrder makes this overlay draw after components with lower
            // values.
            MM25DGame.Instance.Components.Add(this);
            DrawOrder = 2000000;
        }
        protected override void LoadContent()
        {
            ContentManager content = MM25DGame.Instance.BaseContent;
            // The font is loaded per instance here, while the textures and effect are static and
            // come from Init.
            spriteFont = content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");
        }
        /// <summary>
        /// Loads the textures and effect shared by every display into static fields; it must be
        /// called before Draw or Width is used. The main frame is picked by game type, so Init has
        /// to run again if that setting changes.
        /// </summary>
        public static void Init()
        {
            ContentManager content = MM25DGame.Instance.BaseContent;

            if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                _texEnergyBarFrame = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameVS");
            else
                _texEnergyBarFrame = content.Load<Texture2D>("Content/Overlays/EnergyBarFrame");
            _textEnergyBarFrameLeft = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameVSLeft");
            _textEnergyBarFrameBothLeft = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameBothVSLeft");

            _textEnergyBarFrameRightDM = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameVSRightDM");
            _textEnergyBarFrameRight = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameVSRight");
            _textEnergyBarFrameBothRight = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameBothVSRight");
            _textEnergyBarFrameBoth = content.Load<Texture2D>("Content/Overlays/EnergyBarFrameBoth");

            _bossEnergyBarFrame = content.Load<Texture2D>("Content/Overlays/life_energy_ShadowMan");
            _texBarElement = content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _effect = content.Load<Effect>("Content/Effects/Default2");

            // Recolours the element texture: every pure red (255, 0, 0) pixel becomes the tan
            // (247, 216, 165) tone used for life.
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            dict.Add(new Color(255, 0, 0), new Color(247, 216, 165));
            _texBarElement = SpriteObject.PalleteSwap(_texBarElement, dict);

            // Frame width in overlay units, subtracted from the scaled viewport width to
            // right-align the display.
            SizeX = 53;
        }
        public void ChangeBossEnergyBarFrame(string robotname)
        {
            // Uses the game's main content manager rather than BaseContent. The asset name is
            // built from the robot name, so it must match a "life_energy_" overlay asset.
            var content = MM25DGame.Instance.Content;
            _bossEnergyBarFrame = content.Load<Texture2D>("Content/Overlays/life_energy_" + robotname);
        }
        /// <summary>
        /// Instantly sets the life energy to full.
        /// </summary>
        public void SetEnergyImmediately()
        {
            // Skips the fade animation: every element is set to Full with alpha 1. The colours and
            // the stored last value are not touched.
            for (int i = _elementsHealth.Length - 1; i >= 0; i--)
            {
                _elementsHealth[i].State = EnergyBarElementState.Full;
                _elementsHealth[i].Alpha = 1f;
            }
        }
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);
            // Only the life refill loop is stopped here; a playing weapon refill loop in _se2
            // keeps running.
            if (_se != null && !_se.IsDisposed)
                if (_se.State == SoundState.Playing)
                    _se.Stop();
        }
        #endregion

        #region Update Method

        private Vector2 _screenPos = Vector2.Zero;

        /// <summary>
        /// The current and last values are kept in the 0..28 range by the setters' clamp. The last
        /// values let repeated identical inputs be ignored.
        /// </summary>
        private int _energyHealth = 28; //Energy health of the player from 0 through 28, 28 being the limit.
        private int _energyWeapon = 28; //Energy health of the player from 0 through 28, 28 being the limit.

        private int _energyHealthLast = 28;
        private int _energyWeaponLast = 28; 

        /// <summary>
        /// One element per energy unit: index 0 is the bottom of a vertical bar, or the left end of
        /// the top-middle bar.
        /// </summary>
        private EnergyBarElement[] _elementsHealth = new EnergyBarElement[28]; //Life energy bar elements of the player from 0 through 28,
        private EnergyBarElement[] _elementsWeapon = new EnergyBarElement[28]; //Life energy bar elements of the player from 0 through 28,

        private float _totalElapsed = 0f;
        #endregion
        public override void Update(GameTime gameTime)
        {              
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _totalElapsed += elapsed;
            // Work is done only after more than Globals.GameTick seconds have built up, so fade
            // speed is measured in ticks rather than frames.
            if (_totalElapsed > Globals.GameTick)
            {
                //LIFE
                //Count down from the _energyHealth index to zero looking for an element which must be "emptied".
                for (int i = _elementsHealth.Length - 1; i >= 0; i--)
                {
                    // Emptying pass, from the top element down. It stops at the first Full or
                    // ToBeRefilled element, so only the run of emptying elements above the filled
                    // part is touched.
                    if (_elementsHealth[i].State == EnergyBarElementState.Full ||
                        _elementsHealth[i].State == EnergyBarElementState.ToBeRefilled)
                    {
                        break;
                    }

                    // One element fades per tick. For example, an element marked ToBeEmptied at
                    // 0.5 drops by 0.04 per tick and becomes Empty on its first tick. After about
                    // 13 ticks it reaches 0, and the loop continues to the element below in that
                    // same tick.
                    _elementsHealth[i].Alpha = MathHelper.Clamp(_elementsHealth[i].Alpha - (1f/25f), 0, 1);
                    if (_elementsHealth[i].Alpha > 0)
                    {
                        _elementsHealth[i].State = EnergyBarElementState.Empty;
                        break;
                    }
                }

                //Count up from the _energyHealth index to max energy _energyHealth looking for an element which must be "refilled".
                for (int i = 0; i < _elementsHealth.Length; i++)
                {
                    // Refill pass, from the bottom element up. The first Empty or ToBeEmptied
                    // element ends the filled run, so the refill loop sound is stopped there.
                    if (_elementsHealth[i].State == EnergyBarElementState.Empty ||
                        _elementsHealth[i].State == EnergyBarElementState.ToBeEmptied)
                    {
                        if (_se != null && !_se.IsDisposed)
                            if (_se.State == SoundState.Playing)
                                _se.Stop();
                        break;
                    }


                    // Elements already Full also pass through here and keep gaining alpha up to
                    // the clamp. A ToBeRefilled element starting at 0.2 needs about eight ticks to
                    // reach 1 and become Full.
                    _elementsHealth[i].Alpha = MathHelper.Clamp(_elementsHealth[i].Alpha + (1f/10f), 0, 10);
                    if (_elementsHealth[i].Alpha < 1f)
                    {
                        // Once StopSoundEffects has disposed either instance, Update returns
                        // before starting any sound. This skips the rest of this tick, including
                        // the weapon bar.
                        if ((_se != null && _se.IsDisposed) || (_se2 != null && _se2.IsDisposed))
                            return;
                        // A new loop starts only when neither the life nor the weapon loop is
                        // playing, so this display never runs both at once.
                        if ((_se2 == null || _se2.State == SoundState.Stopped) && (_se == null || _se.State == SoundState.Stopped))
                            _se = AudioPlayer.PlayLoopedSfx("boss_loop");
                        break;
                    }

                    _elementsHealth[i].State = EnergyBarElementState.Full;
                }

                // Stops the refill loop once the top element is Full. For NeoMetall only the first
                // element is checked, the same rule FullHealth uses.
                if (_elementsHealth[_elementsHealth.Length - 1].State == EnergyBarElementState.Full ||
                    (_player.Robot is NeoMetall && _elementsHealth[0].State == EnergyBarElementState.Full))
                {
                    if (_se != null && !_se.IsDisposed)
                        if (_se.State == SoundState.Playing)
                            _se.Stop();
                }
            /////END HEALTH - START WEAPON


            ///WEAPON - START INDEX CHECK
                if (_align == OnScreenAlign.TopMiddle)
                    return;

            // Same emptying pass as for life, but fading 0.05 per tick, so an element at 0.5
            // clears in about 10 ticks. The top-middle layout returned just above, so it never
            // reaches the weapon bar.
            for (int i = _elementsWeapon.Length - 1; i >= 0; i--)
            {

                if (_elementsWeapon[i].State == EnergyBarElementState.Full ||
                    _elementsWeapon[i].State == EnergyBarElementState.ToBeRefilled)
                {
                    break;
                }

                _elementsWeapon[i].Alpha = MathHelper.Clamp(_elementsWeapon[i].Alpha - (1f/20f), 0, 1);
                if (_elementsWeapon[i].Alpha > 0)
                {
                    _elementsWeapon[i].State = EnergyBarElementState.Empty;
                    break;
                }
            }

            ///Only update every frame if it's not the megabuster. Always Max.
            if (Player.Robot != null && Player.Robot.Weapon != Player.Robot.Weapons[0])
                for (int i = 0; i < _elementsWeapon.Length; i++)
                {
                    if (_elementsWeapon[i].State == EnergyBarElementState.Empty ||
                        _elementsWeapon[i].State == EnergyBarElementState.ToBeEmptied)
                    {
                        if (_se2 != null && !_se2.IsDisposed)
                            if (_se2.State == SoundState.Playing)
                                _se2.Stop();
                        break;
                    }

                    // Unlike the life pass, alpha is capped at 1 here.
                    _elementsWeapon[i].Alpha = MathHelper.Clamp(_elementsWeapon[i].Alpha + (1f/10f), 0, 1);
                    if (_elementsWeapon[i].Alpha < 1f)
                    {
                        if ((_se != null && _se.IsDisposed) || (_se2 != null && _se2.IsDisposed))
                            return;
                        if ((_se2 == null || _se2.State == SoundState.Stopped) && (_se == null || _se.State == SoundState.Stopped))
                            _se2 = AudioPlayer.PlayLoopedSfx("boss_loop");
                        break;
                    }


                    _elementsWeapon[i].State = EnergyBarElementState.Full;
                }

            // Stops the weapon refill loop when the top weapon element has become Full.
            if (_elementsWeapon[_elementsWeapon.Length - 1].State == EnergyBarElementState.Full)
            {
                if (_se2 != null && !_se2.IsDisposed)
                    if (_se2.State == SoundState.Playing)
                        _se2.Stop();
            }

            _totalElapsed -= elapsed;
            }
        }

        #region Draw Method

        /// <summary>
        /// Returns before SpriteBatch.Begin when drawing is switched off or there is no robot.
        /// Every path that does call Begin ends with a matching End.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (!ToDraw)
                return;

            if (Player.Robot == null)
                return;

            // The technique name is built from Globals.shaderUsed plus "ps", so every shader
            // setting needs a matching technique in the effect.
            _effect.CurrentTechnique = _effect.Techniques[Globals.shaderUsed + "ps"];
            MM25DGame.Instance._defaultEffect.Parameters["ambientLightColor"].SetValue(LightsManager.ambientLight);

            //Draw the element that will be the background of the bar.
            MM25DGame.Instance._defaultEffect.Parameters["AlphaBW"].SetValue(1);

            // Only X is set for the right and middle layouts, so Y keeps its earlier value. The
            // right edge is the viewport width divided by the overlay scale, minus the 53-unit
            // frame width. The middle layout centres on half that width, offset by 75.
            switch (_align)
            {
                case OnScreenAlign.TopLeft: _screenPos = Vector2.Zero; break;
                case OnScreenAlign.TopRight: _screenPos.X = MM25DGame.Instance.Viewport.Width / MM25DGame.Instance.OverlayScale.X - SizeX; break;
                case OnScreenAlign.TopMiddle: _screenPos.X = (MM25DGame.Instance.Viewport.Width / MM25DGame.Instance.OverlayScale.X / 2f) - 75; break;
            }

            if (_align != OnScreenAlign.TopMiddle)
            {
                if (_align == OnScreenAlign.TopLeft)
                {
                    MM25DGame.SpriteBatch.Begin(
                        SpriteSortMode.Immediate,
                        BlendState.NonPremultiplied,
                        SamplerState.LinearClamp,
                        null,
                        null,
                        _effect,
                        MM25DGame.Instance.OverlayTransform);

                    _effect.Parameters["AlphaBW"].SetValue(1);
                    // With the first weapon selected, the single-bar frame is drawn; any other
                    // weapon uses the two-bar frame. Versus game mode 1 swaps in the left-side
                    // variants.
                    if (Player.Robot.Weapon == Player.Robot.Weapons[0])
                    {
                        if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameLeft, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                        else
                            MM25DGame.SpriteBatch.Draw(
                                _texEnergyBarFrame, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameBothLeft, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                        else
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameBoth, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                    }

                    // Lives are hidden only in versus games with a lives limit of 0. Each text is
                    // drawn twice, black one unit to the right and then white on top, which gives
                    // it a drop shadow.
                    if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.LivesLimit != 0)
                    {

                        // When the lives count is exactly 32767, a dash is drawn instead of the
                        // number.
                        if (Configuration.Data.Save.lives1 == 32767)
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, "-", _screenPos + new Vector2(31, 150), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, "-", _screenPos + new Vector2(30, 150), Color.White);
                        }
                        else
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives1.ToString(), _screenPos + new Vector2(31, 150), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives1.ToString(), _screenPos + new Vector2(30, 150), Color.White);
                        }
                    }

                    MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank1.ToString(), _screenPos + new Vector2(31, 175), Color.Black);
                    MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank1.ToString(), _screenPos + new Vector2(30, 175), Color.White);

                    // Points are shown only in versus game mode 1.
                    if (MM25DGame.Vsoptions.GameMode == 1 && MM25DGame.Instance.Gametype == GameType.VERSUS)
                    {
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(31, 200), Color.Black);
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(30, 200), Color.White);
                    }


                }
                else
                {
                    MM25DGame.SpriteBatch.Begin(
                        SpriteSortMode.Immediate,
                        BlendState.NonPremultiplied,
                        SamplerState.LinearClamp,
                        null,
                        null,
                        _effect,
                        MM25DGame.Instance.OverlayTransform);

                    _effect.Parameters["AlphaBW"].SetValue(1);
                    // The right side chooses among three single-bar frames: the VS frame for game
                    // mode 1, the DM frame for other versus modes, and the plain frame outside
                    // versus.
                    if (Player.Robot.Weapon == Player.Robot.Weapons[0])
                    {
                        if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameRight, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                        else if (MM25DGame.Instance.Gametype == GameType.VERSUS)
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameRightDM, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                        else
                            MM25DGame.SpriteBatch.Draw(
                                _texEnergyBarFrame, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 1)
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameBothRight, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                        else
                            MM25DGame.SpriteBatch.Draw(
                                _textEnergyBarFrameBoth, _screenPos, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
                    }

                    if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.LivesLimit != 0)
                    {
                        if (Configuration.Data.Save.lives2 == 32767)
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, "-", _screenPos + new Vector2(1, 150), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, "-", _screenPos + new Vector2(0, 150), Color.White);
                        }
                        else if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 0)
                        {
                            // In versus game mode 0, two-digit counts are shifted 10 units left so
                            // they fit against the frame edge.
                            if (Configuration.Data.Save.lives2 >= 10)
                            {
                                MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(-11, 150), Color.Black);
                                MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(-10, 150), Color.White);
                            }
                            else
                            {
                                MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(-1, 150), Color.Black);
                                MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(0, 150), Color.White);
                            }
                        }
                        else if (MM25DGame.Instance.Gametype != GameType.VERSUS)
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(31, 150), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(30, 150), Color.White);
                        }
                        else
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(1, 150), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.lives2.ToString(), _screenPos + new Vector2(0, 150), Color.White);
                        }
                    }

                    // In any versus mode the tank count sits at x 0; outside versus it uses the
                    // same x 30 position as the left side.
                    if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.GameMode == 0)
                    {
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(1, 175), Color.Black);
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(0, 175), Color.White);
                    }
                    else if (MM25DGame.Instance.Gametype == GameType.VERSUS)
                    {
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(1, 175), Color.Black);
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(0, 175), Color.White);
                    }
                    else
                    {
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(31, 175), Color.Black);
                        MM25DGame.SpriteBatch.DrawString(spriteFont, Configuration.Data.Save.etank2.ToString(), _screenPos + new Vector2(30, 175), Color.White);
                    }

                    if (MM25DGame.Vsoptions.GameMode == 1 && MM25DGame.Instance.Gametype == GameType.VERSUS)
                    {
                        // Two-digit point totals are shifted left, matching the rule used for
                        // lives.
                        if (Player.Points >= 10)
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(-11, 200), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(-10, 200), Color.White);
                        }
                        else
                        {
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(1, 200), Color.Black);
                            MM25DGame.SpriteBatch.DrawString(spriteFont, Player.Points.ToString(), _screenPos + new Vector2(0, 200), Color.White);
                        }
                    }
                }
            } else
            {
                MM25DGame.SpriteBatch.Begin(
                    SpriteSortMode.Immediate,
                    BlendState.NonPremultiplied,
                    SamplerState.LinearClamp,
                    null,
                    null,
                    _effect,
                    MM25DGame.Instance.OverlayTransform);

                _effect.Parameters["AlphaBW"].SetValue(1);
                // The top-middle layout draws only the boss frame, chosen by
                // ChangeBossEnergyBarFrame, with no counters or weapon bar.
                MM25DGame.SpriteBatch.Draw(
                        _bossEnergyBarFrame, 
                        _screenPos,
                        null,
                        Color.White, 0f,
                        Vector2.Zero,
                        Vector2.One,
                        SpriteEffects.None,
                        0f);

            }

            //Draw the animating fill.
            int frameRate = _texBarElement.Height;
            for (int i = 0; i < _elementsHealth.Length; i++)
            {
                if (_align != OnScreenAlign.TopMiddle)
                {
                    // Vertical bars stack upward 5 units per element. With the extra (3, 14)
                    // offset, element 0 lands at y 139 and element 27 at y 4, relative to the
                    // frame.
                    Vector2 position = _screenPos + new Vector2(27, 125 - (i * 5));
                    Color col = new Color(new Vector4(_elementsHealth[i].Color.ToVector3(), _elementsHealth[i].Alpha));

                    // Each element's alpha is also fed to the effect's AlphaBW parameter. This is
                    // why SpriteSortMode.Immediate is used: the parameter change has to apply to
                    // the next draw alone.
                    _effect.Parameters["AlphaBW"].SetValue(_elementsHealth[i].Alpha);
                    MM25DGame.SpriteBatch.Draw(
                        _texBarElement,
                        position + new Vector2(3, 14),
                        null,
                        col, 0f,
                        Vector2.Zero,
                        Vector2.One,
                        SpriteEffects.None,
                        0);
                }
                else
                {
                    // The horizontal bar advances 5 units per element. After the -4.5 and (7, 9)
                    // offsets, element i sits at x 4.5 + 5i, and the sprite is rotated -90 degrees
                    // to lie sideways.
                    Vector2 position = _screenPos + new Vector2(2 + (i * 5), 41);
                    position += new Vector2(-4.5f, 0);
                    Color col = new Color(new Vector4(Color.White.ToVector3(), _elementsHealth[i].Alpha));

                    _effect.Parameters["AlphaBW"].SetValue(_elementsHealth[i].Alpha);

                    // A robot may supply its own element texture; otherwise the recoloured default
                    // is used. The element's stored colour is ignored here, and only its alpha is
                    // applied.
                    if (_player.Robot.HealthBarElement != null)
                        MM25DGame.SpriteBatch.Draw(
                            _player.Robot.HealthBarElement,
                            position + new Vector2(7, 9),
                            null,
                            col,
                            MathHelper.ToRadians(-90.0f), Vector2.Zero, Vector2.One,
                            SpriteEffects.None, 0f);
                    else
                        MM25DGame.SpriteBatch.Draw(
                        _texBarElement,
                        position + new Vector2(7, 9),
                        null,
                        col,
                        MathHelper.ToRadians(-90.0f), Vector2.Zero, Vector2.One,
                        SpriteEffects.None, 0f);
                }
            }

            if (_align != OnScreenAlign.TopMiddle)
            {
                // Buster weapons show no weapon bar. The batch is closed here because this path
                // returns before the End at the bottom.
                if (Player.Robot.Weapon is MegaBuster || Player.Robot.Weapon is GenericBuster || Player.Robot.Weapon is BassBuster)
                {
                    _effect.Parameters["AlphaBW"].SetValue(1);
                    MM25DGame.SpriteBatch.End();
                    return;

                }



                //Weapon animation depending on weapon ammo
                for (int i = 0; i < _elementsWeapon.Length; i++)
                {
                    // Weapon elements sit at x 8 - 2 = 6, left of the life bar at 30. They use the
                    // weapon's own element texture, tinted white with the element's alpha.
                    Vector2 position = _screenPos + new Vector2(8, 125 - (i * 5));
                    Color col = new Color(new Vector4(Color.White.ToVector3(), _elementsWeapon[i].Alpha));

                    _effect.Parameters["AlphaBW"].SetValue(_elementsWeapon[i].Alpha);
                    MM25DGame.SpriteBatch.Draw(
                        Player.Robot.Weapon.GetEnergyElement(),
                        position + new Vector2(-2, 14),
                        null,
                        col, 0f,
                        Vector2.Zero,
                        Vector2.One,
                        SpriteEffects.None,
                        0);
                }
            }

            // AlphaBW is reset to 1 so the next user of the shared effect does not inherit the
            // last element's alpha.
            _effect.Parameters["AlphaBW"].SetValue(1);
            MM25DGame.SpriteBatch.End();
        }

        /// <summary>
        /// Checks if the player has full health
        /// </summary>
        /// <returns></returns>
        public bool FullHealth()
        {
            // NeoMetall counts as full when its first element is Full. Because State becomes Full
            // only after Update's fade-in finishes, this returns false while a refill is still
            // animating.
            if (_player.Robot is NeoMetall)
            {
                if (_elementsHealth[0].State != EnergyBarElementState.Full)
                    return false;
                return true;
            }

            // Only the first Life elements are checked, so a robot with a lower Life value is full
            // once those are.
            for (int i = 0; i < _player.Robot.Life; i++)
            {
                if (_elementsHealth[i].State != EnergyBarElementState.Full)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the player's energy to the specified energy value.
        /// </summary>
        /// <param name="energy">Set the player's energy to a value from 0 to 28.</param>
        public void SetEnergyHealth(float energy)
        {
            // This compares with the value stored by the previous call, so repeating a value is
            // skipped.
            if (_energyHealthLast == energy)
                return;

            // The float is clamped to 0..28 and then truncated, so 27.9 becomes 27. Elements at
            // index 27 and above are then marked to empty, and elements 0..26 to refill.
            _energyHealth = (int)MathHelper.Clamp(energy, 0, 28);
            _energyHealthLast = _energyHealth;
            for (int i = 0; i < _elementsHealth.Length; i++)
            {
                // Elements at or above the new energy that are still filled are set to half alpha
                // and marked to fade out. Already-emptying elements keep their current alpha.
                if (_energyHealth <= i)
                {
                    if (_elementsHealth[i].State == EnergyBarElementState.Full ||
                        _elementsHealth[i].State == EnergyBarElementState.ToBeRefilled)
                    {
                        _elementsHealth[i].State = EnergyBarElementState.ToBeEmptied;
                        _elementsHealth[i].Alpha = 0.5f;
                    }
                    // Every element above the new value turns red, including ones already empty; a
                    // later refill restores the life colour.
                    _elementsHealth[i].Color = new Color(255, 64, 64);
                }
                else
                {
                    if (_elementsHealth[i].State == EnergyBarElementState.Empty ||
                        _elementsHealth[i].State == EnergyBarElementState.ToBeEmptied)
                    {
                        _elementsHealth[i].State = EnergyBarElementState.ToBeRefilled;
                        // Refilling elements restart from alpha 0.2, so Update can fade them in
                        // over several ticks.
                        _elementsHealth[i].Alpha = 0.2f;
                    }
                    _elementsHealth[i].Color = new Color(252, 216, 168);
                }
            }
        }

        /// <summary>
        /// Sets the player's weapon to the specified energy value.
        /// </summary>
        public void SetEnergyWeapon(float energy)
        {
            // Same rules as SetEnergyHealth, but refilled elements take the colour set by the last
            // SetByWeapon call, which is white by default.
            if (_energyWeaponLast == energy)
                return;

            _energyWeapon = (int)MathHelper.Clamp(energy, 0, 28);
            _energyWeaponLast = _energyWeapon;
            for (int i = 0; i < _elementsWeapon.Length; i++)
            {
                if (_energyWeapon <= i)
                {
                    if (_elementsWeapon[i].State == EnergyBarElementState.Full ||
                        _elementsWeapon[i].State == EnergyBarElementState.ToBeRefilled)
                    {
                        _elementsWeapon[i].State = EnergyBarElementState.ToBeEmptied;
                        _elementsWeapon[i].Alpha = 0.5f;
                    }
                    _elementsWeapon[i].Color = new Color(255, 64, 64);
                }
                else
                {
                    if (_elementsWeapon[i].State == EnergyBarElementState.Empty ||
                        _elementsWeapon[i].State == EnergyBarElementState.ToBeEmptied)
                    {
                        _elementsWeapon[i].State = EnergyBarElementState.ToBeRefilled;
                        _elementsWeapon[i].Alpha = 0.2f;
                    }
                    _elementsWeapon[i].Color = _weaponBarColor;
                }
            }
        }
        private Color _weaponBarColor = Color.White;
        /// <summary>
        /// Used when the weapon changes: the bar snaps straight to the weapon's ammo with no fade.
        /// _energyWeaponLast is left as it was, so a later SetEnergyWeapon still compares against
        /// its own previous input.
        /// </summary>
        public void SetByWeapon(Weapon wpn)
        {
            _weaponBarColor = wpn.BarColor;
            // Ammo is clamped to 0..28 and truncated; for example, 10 ammo gives elements 0..9
            // Full at alpha 1 and elements 10..27 Empty at alpha 0.
            _energyWeapon = (int)MathHelper.Clamp(wpn.Ammo, 0, 28);
            for (int i = 0; i < _elementsWeapon.Length; i++)
            {
                _elementsWeapon[i].Color = _weaponBarColor;
                if (_energyWeapon <= i)
                {
                    _elementsWeapon[i].State = EnergyBarElementState.Empty;
                    _elementsWeapon[i].Alpha = 0f;
                }
                else
                {
                    _elementsWeapon[i].State = EnergyBarElementState.Full;
                    _elementsWeapon[i].Alpha = 1f;
                }
            }
        }

        #endregion

        #region Class EnergyBarElement
        /// <summary>
        /// Full has the explicit value 4, while the other three take 0, 1 and 2. The code only
        /// compares states for equality.
        /// </summary>
        public enum EnergyBarElementState
        {
            Empty,
            ToBeRefilled,
            ToBeEmptied,
            Full = 4
        }

        /// <summary>
        /// A new element starts Full, opaque and white, so a fresh display shows full bars until a
        /// setter changes them.
        /// </summary>
        public class EnergyBarElement
        {
            public EnergyBarElementState State = EnergyBarElementState.Full;
            public float Alpha = 1f;
            public Color Color = Color.White;
        }
        #endregion

        #region Data Files
        private Player _player = null;
        private OnScreenAlign _align;
        private SpriteFont spriteFont;
        /// <summary>
        /// Static fields are shared by all displays and set by Init. Only the per-instance font is
        /// loaded in LoadContent.
        /// </summary>
        private static Effect _effect;
        
        private static Texture2D _texEnergyBarFrame;

        private static Texture2D _bossEnergyBarFrame;
        private static Texture2D _textEnergyBarFrameBoth;
        private static Texture2D _textEnergyBarFrameLeft;
        private static Texture2D _textEnergyBarFrameBothLeft;
        private static Texture2D _textEnergyBarFrameRight;
        private static Texture2D _textEnergyBarFrameRightDM;
        private static Texture2D _textEnergyBarFrameBothRight;
        private static Texture2D _texBarElement;

        private static int SizeX;
        #endregion
    }
}
