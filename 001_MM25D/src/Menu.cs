/*
 * Runs an animated overlay menu: a vertical list of items inside an optional header and footer
 * border, driven by a small state machine. Show hides every other Menu in the game's component
 * list, adds this one, and starts the unfold. Update then raises a 0..1 progress value by a
 * per-state stride and moves through unfold, item fade-in, text reveal and ready; Hide fades
 * everything out, and the hidden state removes the component. The static Init must load the border
 * textures before any menu is sized or positioned. CalcSize must run before CalcPositions, and
 * subscribers to OnStateChanged use the hidden notification to open the next menu.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace MM25D
{
    #region Event Args
    /// <summary>
    /// Event data holding a keyboard state snapshot; the public field is left at its default by the
    /// constructor.
    /// </summary>
    public class KeyDownEventArgs : EventArgs
    {
        public KeyboardState KeyboardState;

        public KeyDownEventArgs() : base() { }
    }
    #endregion

    /// <summary>
    /// Draws at a very high DrawOrder so it sits above other drawable components, and is only
    /// updated and drawn while present in the game's component list.
    /// </summary>
    public class Menu : DrawableGameComponent
    {
        #region StateChanged
        public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);
        public event StateChangedEventHandler OnStateChanged;

        /// <summary>
        /// Called from SetState on every transition, so listeners also see the reset state that
        /// Show passes through immediately before unfold.
        /// </summary>
        public void StateChanged()
        {
            if (OnStateChanged != null)
            {
                StateChangedEventArgs args = new StateChangedEventArgs();
                args.State = _state;
                OnStateChanged(this, args);
            }
        }
        #endregion
        #region CursorChanged
        public delegate void CursorMovedEventHandler(object sender);
        public event CursorMovedEventHandler OnCursorChanged;

        /// <summary>
        /// Raised by UpdateInput only after an up or down press has moved and wrapped the
        /// selection.
        /// </summary>
        public void CursorChanged()
        {
            if (OnCursorChanged != null)
            {
                OnCursorChanged(this);
            }
        }
        #endregion
        /// <summary>
        /// Progress within the current state only; every transition in Update sets it back to 0, so
        /// a value of 0.5 in unfold means half unfolded.
        /// </summary>
        public float GetProgress()
        {
            return _stateProgress;
        }
        #region Enums

        /// <summary>
        /// Show runs reset then unfold. Update advances unfold to appearmenupoints, then
        /// appeartext, then ready, which loops until Hide starts hide; hide leads to hidden, where
        /// the menu removes itself.
        /// </summary>
        public enum State
        {
            @reset,
            unfold,
            appearmenupoints,
            appeartext,
            ready,
            hide,
            hidden
        };

        #endregion

        #region Constants

        /// <summary>
        /// Gap in pixels above the first item, between items and below the last item; it enters
        /// both the height and each item's Y position.
        /// </summary>
        private const int _spacing = 10;

        #endregion

        #region Declarations

        /// <summary>
        /// Starts hidden, so UpdateInput, which only acts in ready, ignores input until Show has
        /// run the intro to the end.
        /// </summary>
        private State _state = State.hidden;
        private float _stateProgress;
        /// <summary>
        /// Border tint whose alpha alone changes: it rises during unfold and falls during hide; it
        /// starts fully transparent.
        /// </summary>
        private Color _color = new Color(1, 1, 1, 0);

        /// <summary>
        /// Amount added to the progress on each advancing step; the switch in Update sets it to
        /// 0.06 in ready and 0.2 in hide, and otherwise it keeps the last value set.
        /// </summary>
        private float _stride = 0.1f;

        public KeyboardState _oldKbState = Keyboard.GetState();

        /// <summary>
        /// Seconds accumulated across frames and compared against Globals.GameTick to decide
        /// whether the animation advances this frame.
        /// </summary>
        private float _totalElapsed = 0;

        /// <summary>
        /// Half of the panel height, scaled by the unfold progress; it pulls the header up and the
        /// footer down from the vertical middle. With 3 enabled items: (3*40 + 4*10)/2 = 80, so at
        /// progress 0.5 the offset is 40.
        /// </summary>
        private int _yOffset = 0;

        private int _menuPointHeight = 40;

        /// <summary>
        /// Layout, sizing and selection wrap count the enabled entries and then use that many
        /// entries from the front of this list, so disabling an item only drops it cleanly when it
        /// sits at the end.
        /// </summary>
        private List<MenuItemBase> _menuPoints = new List<MenuItemBase>();
        /// <summary>
        /// When false, the header and footer are not drawn, items receive false in Draw, and the
        /// ready highlight stays at 0.5 instead of pulsing.
        /// </summary>
        public bool MenuBorder { get; set; }
        /// <summary>
        /// Screen-space shift added to the panel origin in CalcPositions; Show copies it from the
        /// parent menu or sets it to zero.
        /// </summary>
        public Vector2 offset { get; set; }
        public Menu Parent
        {
            get { return parent; }
        }
        private Menu parent;
        /// <summary>
        /// Makes the navigation branches of UpdateInput return early and pins the highlight at 0.5;
        /// the confirm checks at the end of UpdateInput do not test it.
        /// </summary>
        public bool Locked;
        private int _selectedMenuPointIndex;
        /// <summary>
        /// The setter does no range check; only UpdateInput wraps the index into the count of
        /// enabled items.
        /// </summary>
        public int SelectedMenuPointIndex
        {
            get { return _selectedMenuPointIndex; }
            set { _selectedMenuPointIndex = value; }
        }
        public List<MenuItemBase> MenuPoints
        {
            get { return _menuPoints; }
        }

        /// <summary>
        /// Shared by every Menu instance and filled once by the static Init; sizing, positioning
        /// and drawing all read their widths and heights.
        /// </summary>
        private static Texture2D _txtMenuHeadLeft;
        private static Texture2D _txtMenuHeadMiddle;
        private static Texture2D _txtMenuHeadRight;

        private static Texture2D _txtMenuFooterLeft;
        private static Texture2D _txtMenuFooterMiddle;
        private static Texture2D _txtMenuFooterRight;

        /// <summary>
        /// Positions in menu-local space; _transform maps them to the screen when drawing.
        /// </summary>
        private Vector2 _posMenuHeadLeft;
        private Vector2 _posMenuHeadMiddle;
        private Vector2 _posMenuHeadRight;
        private Vector2 _posMenuFooterLeft;
        private Vector2 _posMenuFooterMiddle;
        private Vector2 _posMenuFooterRight;

        /// <summary>
        /// Overlay transform followed by the translation to the panel origin; it is passed to
        /// SpriteBatch.Begin and copied to each positioned item.
        /// </summary>
        private Matrix _transform;

        /// <summary>
        /// Width of the stretched middle segment, excluding the left and right caps.
        /// </summary>
        private int _width;
        private int _height;
        /// <summary>
        /// Middle width plus both header caps; used to centre the panel horizontally.
        /// </summary>
        private int _widthTotal;

        public State CurrentState
        {
            get { return _state; }
        }

        /// <summary>
        /// Stores the inner width and derives the height from the number of enabled items. Example:
        /// width 200 with 2 enabled items gives height 2*40 + 3*10 = 110 and a total width of 200
        /// plus both cap widths.
        /// </summary>
        public void CalcSize(int width)
        {
            _width = width;
            _widthTotal = _width + _txtMenuHeadLeft.Width + _txtMenuHeadRight.Width;
            int visiblecounter = 0;
            for (int i = 0; i < _menuPoints.Count; i++)
            {
            	 if (_menuPoints[i].Enabled)
                    visiblecounter++;
            }
            _height = visiblecounter * _menuPointHeight + (visiblecounter + 1) * _spacing;
        }
        /// <summary>
        /// Left edge of the panel in screen pixels, used when Centered is false.
        /// </summary>
        private int _startX;
        private bool _centered;

        #endregion

        #region Constructor
        /// <summary>
        /// _widthTotal is still 0 here, so the start X works out to the viewport's horizontal
        /// centre. Reading MM25DGame.Instance means the game instance must exist before any Menu is
        /// built.
        /// </summary>
        public Menu() : base(MM25DGame.Instance)
        {

            DrawOrder = 2000000;
            MenuBorder = true;
            _startX = (int)(MM25DGame.Instance.Viewport.Width / 2 - ((_widthTotal / 2) * MM25DGame.Instance.OverlayScale.X));
            
        }

        public bool Centered
        {
            get { return _centered; }
            set { _centered = value; }
        }
        public int StartX
        {
            get { return _startX; }
            set { _startX = value; }
        }
        private bool playSfx;
        public bool PlaySfx
        {
            get { return playSfx; }
            set { playSfx = value; }
        }
        /// <summary>
        /// Places the panel at a fixed left edge instead of the centre-derived one.
        /// </summary>
        public Menu(int startpos) : base(MM25DGame.Instance)
        {

            DrawOrder = 2000000;
            MenuBorder = true;
            _startX = startpos;
        }
        #endregion

        /// <summary>
        /// Loads the six border textures shared by all menus; it has to run before any CalcSize,
        /// CalcPositions or Draw call.
        /// </summary>
        public static void Init()
        {
            _txtMenuHeadLeft = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuHeadLeft");
            _txtMenuHeadMiddle = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuHeadMiddle");
            _txtMenuHeadRight = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuHeadRight");

            _txtMenuFooterLeft = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuFooterLeft");
            _txtMenuFooterMiddle = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuFooterMiddle");
            _txtMenuFooterRight = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Menus/MenuFooterRight");
        }
        /// <summary>
        /// Positions the panel from the stored _startX.
        /// </summary>
        public void CalcPositions()
        {
            CalcPositions(_startX);
        }
        /// <summary>
        /// Finds the screen origin, then lays out the header, items and footer locally. X comes
        /// from _startX, or when Centered from the viewport centre minus half the total width times
        /// the overlay scale (viewport 1280, total width 300, scale 1 gives 490). Y centres _height
        /// vertically the same way.
        /// </summary>
        public void CalcPositions(int StartX)
        {
            int visiblecounter = 0;
            for (int i = 0; i < _menuPoints.Count; i++)
            {
            	 if (_menuPoints[i].Enabled)
                    visiblecounter++;
            }
            Vector2 pos = Vector2.Zero;
            pos.X = _startX;
            if (Centered)
                pos.X = MM25DGame.Instance.Viewport.Width / 2 - ((_widthTotal / 2) * MM25DGame.Instance.OverlayScale.X);
            pos.Y = MM25DGame.Instance.Viewport.Height / 2 - ((_height / 2) * MM25DGame.Instance.OverlayScale.Y);
            pos += offset;
        	// Truncates the origin to whole pixels so the translation lands exactly on the pixel
        	// grid.
        	pos.X = (int)pos.X;
        	pos.Y = (int)pos.Y;
            // XNA multiplies row vectors, so local points first pass through OverlayTransform and
            // are then shifted by the unscaled origin.
            _transform = MM25DGame.Instance.OverlayTransform * Matrix.CreateTranslation(pos.X, pos.Y, 0);

            _posMenuHeadLeft.X = 0;
            // At progress 0 the header and footer both sit at half the height; unfold moves them
            // apart by _yOffset.
            _posMenuHeadLeft.Y = _height / 2 - _yOffset;
            _posMenuHeadMiddle.X = _posMenuHeadLeft.X + _txtMenuHeadLeft.Width;
            _posMenuHeadMiddle.Y = _height / 2 - _yOffset;
            _posMenuHeadRight.X = _posMenuHeadMiddle.X + _width;
            _posMenuHeadRight.Y = _height / 2 - _yOffset;

            // Only as many items as are enabled receive a transform, size and position, taken from
            // the front of the list.
            for (int i = 0; i < visiblecounter ; i++)
            {
                _menuPoints[i].Transform = _transform;
                // Item width is the middle width reduced by both header cap widths, so items sit
                // inside the border.
                _menuPoints[i].Size.X = _width - _txtMenuHeadLeft.Width - (_txtMenuHeadRight.Width);
                _menuPoints[i].Size.Y = _menuPointHeight;
                _menuPoints[i].Position.X = _posMenuHeadMiddle.X;
                // Items stack below the header's middle strip, one spacing down and then one
                // height plus one spacing per index. With the header at Y 0, the item at index 1
                // sits at the strip height + 40 + 10 + 10.
                _menuPoints[i].Position.Y = _posMenuHeadMiddle.Y + _txtMenuHeadMiddle.Height + i * _menuPointHeight + i * _spacing + _spacing;

            }
            _posMenuFooterLeft.X = 0;
            // The footer mirrors the header, moving downward from half the height as _yOffset
            // grows.
            _posMenuFooterLeft.Y = _height / 2 + _yOffset;
            _posMenuFooterMiddle.X = _posMenuFooterLeft.X + _txtMenuFooterLeft.Width;
            _posMenuFooterMiddle.Y = _height / 2 + _yOffset + _txtMenuFooterMiddle.Height;
            _posMenuFooterRight.X = _posMenuFooterMiddle.X + _width;
            _posMenuFooterRight.Y = _height / 2 + _yOffset;
        }

        /// <summary>
        /// Returns at once when already in reset. Otherwise it collapses the panel: progress 0
        /// makes _yOffset 0, and the border, item alpha and drawn character counts are cleared, so
        /// the intro starts from nothing.
        /// </summary>
        private void Reset()
        {
            if (_state == State.reset)
                return;
            SetState(State.reset);
            _stateProgress = 0;

            int visiblecounter = 0;
            for (int i = 0; i < _menuPoints.Count; i++)
            {
                if (_menuPoints[i].Enabled)
                    visiblecounter++;
            }
            _yOffset = (int)(((visiblecounter * _menuPointHeight) + (visiblecounter + 1) * _spacing) / 2 * _stateProgress);
            _color = new Color(1, 1, 1, 0);

            foreach (MenuItemBase item in _menuPoints)
            {
                item.Alpha = 0;
                item.TextDrawer.MaxCharacterToDraw = 0;
            }
        }

        /// <summary>
        /// Scans the game's component list and calls Hide on every other Menu; Hide returns early
        /// for menus already hiding or hidden, so they are not restarted.
        /// </summary>
        public void HideAllMenusButThis()
        {
            for(int i = 0;i<MM25DGame.Instance.Components.Count;i++)
            {
                var g = MM25DGame.Instance.Components[i] as GameComponent;
               
                if(g!=null)
                if(g is Menu)
                if(!g.Equals(this))
                {
                   (g as Menu).Hide();
                }
            }
        }
        /// <summary>
        /// Needs at least one item. It clears the highlight on the previously selected item before
        /// moving the selection to 0, because Update only ever writes the highlight of the current
        /// selection. The offset copied below takes effect at the next CalcPositions, which Update
        /// runs on each advancing step.
        /// </summary>
        public void Show(Menu parent)
        {
            HideAllMenusButThis();
            _menuPoints[_selectedMenuPointIndex].Highlighting = 0;
            _selectedMenuPointIndex = 0;

            CalcPositions();
            this.parent = parent;
            if (parent != null)
            {
                MenuBorder = parent.MenuBorder;
                offset = parent.offset;
            }
            else
            {
                MenuBorder = true;
                offset = Vector2.Zero;
            }

            // The check keeps a menu that is still fading out, and so still registered, from being
            // added to the component list twice.
            if (!MM25DGame.Instance.Components.Contains(this))
                MM25DGame.Instance.Components.Add(this);

            // Reset followed by unfold raises two state events back to back; the reset case in
            // Update is not reached from this path.
            Reset();
            SetState(State.unfold);
            AudioPlayer.PlaySfx("menu_open");
        }

        /// <summary>
        /// The early return keeps repeated Hide calls from restarting the fade; setting progress to
        /// 0 starts the fade from full opacity.
        /// </summary>
        public void Hide()
        {
            if (_state == State.hide || _state == State.hidden)
                return;

            _stateProgress = 0;
            SetState(State.hide);
        }

        /// <summary>
        /// Acts only in ready. The else-if chain handles at most one navigation input per frame: a
        /// new up or down press moves the selection, while a new left or right press (or Delete)
        /// and held directions go to the selected item.
        /// </summary>
        private void UpdateInput()
        {
            if (State.ready != _state)
                return;

            bool cursorChange = false;
            PlayerIndex inputPlayerUses;

            // The out argument receives whichever player the last evaluated check reports; this
            // method never reads it.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.UP, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Up, null, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.UP, out inputPlayerUses))
            {
                if (Locked)
                    return;
                cursorChange = true;
                // Clears the old item's highlight before moving, so no item other than the
                // selected one stays lit.
                _menuPoints[_selectedMenuPointIndex].Highlighting = 0;
                _selectedMenuPointIndex--;
                AudioPlayer.PlaySfx("menu_select");
            }
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.DOWN, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Down, null, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.DOWN, out inputPlayerUses))
            {
                if (Locked)
                    return;
                cursorChange = true;
                _menuPoints[_selectedMenuPointIndex].Highlighting = 0;
                _selectedMenuPointIndex++;
                AudioPlayer.PlaySfx("menu_select");
            }
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                // The item's OnKeyDown handlers query the input themselves to decide what the
                // press means, for example cycling a list left.
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            }
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out inputPlayerUses)
                // Delete reaches the item's handler too; the controls menu clears a binding on it.
                || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Delete, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            }
            else if (MM25DGame.ScreenManager.input1.IsKeyPressed(PlayerIndex.One, Configuration.inputButtons.LEFT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.LEFT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Keys.Left, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                _menuPoints[_selectedMenuPointIndex].KeyPressedDown();
            }
            else if (MM25DGame.ScreenManager.input1.IsKeyPressed(null, Configuration.inputButtons.RIGHT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Keys.Right, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                _menuPoints[_selectedMenuPointIndex].KeyPressedDown();
            }
            else if (MM25DGame.ScreenManager.input1.IsKeyPressed(null, Configuration.inputButtons.UP, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.UP, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Keys.Up, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                _menuPoints[_selectedMenuPointIndex].KeyPressedDown();
            }
            else if (MM25DGame.ScreenManager.input1.IsKeyPressed(null, Configuration.inputButtons.DOWN, out inputPlayerUses)
                || MM25DGame.ScreenManager.input2.IsKeyPressed(PlayerIndex.Two, Configuration.inputButtons.DOWN, out inputPlayerUses)
                || MM25DGame.ScreenManager.input1.IsKeyPressed(Keys.Down, null, out inputPlayerUses))
            {
                if (Locked)
                    return;
                _menuPoints[_selectedMenuPointIndex].KeyPressedDown();
            }
            // Wraps the selection within the enabled count: with 4 enabled items, down from index
            // 3 gives 4, which becomes 0, and up from index 0 gives -1, which becomes 3.
            int visiblecounter = 0;
            for (int i = 0; i < _menuPoints.Count; i++)
            {
                if (_menuPoints[i].Enabled)
                    visiblecounter++;
            }
            if (_selectedMenuPointIndex < 0)
                _selectedMenuPointIndex = visiblecounter - 1;
            if (_selectedMenuPointIndex >= visiblecounter)
                _selectedMenuPointIndex = 0;

            // Raised after wrapping, so listeners read the final index.
            if (cursorChange)
                CursorChanged();
            // Start, cancel, shoot, jump, Enter and Escape all confirm the selected item. Enter
            // and Escape use IsNewKeyPress, like the others.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.START, out inputPlayerUses) || MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.CANCEL, out inputPlayerUses))
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            else if (MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.START, out inputPlayerUses) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.CANCEL, out inputPlayerUses))
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Enter, null, out inputPlayerUses) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Escape, null, out inputPlayerUses))
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.SHOOT, out inputPlayerUses) || MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.JUMP, out inputPlayerUses))
                _menuPoints[_selectedMenuPointIndex].KeyDown();
            else if (MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.SHOOT, out inputPlayerUses) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.JUMP, out inputPlayerUses))
                _menuPoints[_selectedMenuPointIndex].KeyDown();
        }
        #region Update & Draw

        /// <summary>
        /// Input is read before the animation step, so a press in a frame where ready ends is still
        /// handled in that frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateInput();

            float elapsed = (float)(gameTime.ElapsedGameTime.TotalSeconds);

            _totalElapsed += elapsed;
            // The animation advances only on frames where the accumulated time is past the game
            // tick.
            if (_totalElapsed > Globals.GameTick)
            {
                _totalElapsed -= elapsed;

                // Clamping lets the progress land on exactly 1, which the equality tests in each
                // state depend on. Ten additions of 0.1 can sum slightly below 1, and the next
                // step then clamps to 1.
                _stateProgress += _stride;
                _stateProgress = MathHelper.Clamp(_stateProgress, 0, 1);

                switch (_state)
                {
                    // The stride is set back to 0.1 here before the panel unfolds.
                    case State.reset:
                        _stride = 0.1f;
                        _stateProgress = 0;
                        SetState(State.unfold);
                        break;
                    case State.unfold:
                        int visiblecounter = 0;
                        for (int i = 0; i < _menuPoints.Count; i++)
                        {
                            if (_menuPoints[i].Enabled)
                                visiblecounter++;
                        }
                        // The border fades in together with the vertical spread of the header and
                        // footer.
                        _color = new Color(1, 1, 1, _stateProgress);
                        _yOffset = (int)(((visiblecounter * _menuPointHeight) + (visiblecounter + 1) * _spacing) / 2 * _stateProgress);

                        if (1 == _stateProgress)
                        {
                            _stateProgress = 0;
                            SetState(State.appearmenupoints);
                        }
                        break;
                    case State.appearmenupoints:
                        foreach (MenuItemBase item in _menuPoints)
                        {
                            // Items fade in only after the border has fully unfolded.
                            item.Alpha = _stateProgress;
                        }

                        if (1 == _stateProgress)
                        {
                            _stateProgress = 0;
                            SetState(State.appeartext);
                        }
                        break;
                    case State.appeartext:
                        foreach (MenuItemBase item in _menuPoints)
                        {
                            item.TextDrawer.Alpha = _stateProgress;
                            // Reveals the label character by character: with the text Options (7
                            // characters) and progress 0.5, 3 characters are drawn.
                            item.TextDrawer.MaxCharacterToDraw = (int)(item.TextDrawer.Text.Length * _stateProgress);
                        }

                        if (1 == _stateProgress)
                        {
                            _stateProgress = 0;
                            SetState(State.ready);
                        }
                        break;
                    // A stride of 0.06 needs 17 steps to reach 1 (16 steps give 0.96). Progress
                    // then drops to 0, so the bordered highlight pulses as sin(pi*p)*0.5 from 0 up
                    // to 0.5 and back.
                    case State.ready:
                        _stride = 0.06f;
                        if(Locked)
                            _menuPoints[_selectedMenuPointIndex].Highlighting = 0.5f;
                        else
                        if(MenuBorder)
                            _menuPoints[_selectedMenuPointIndex].Highlighting = (float)(Math.Sin((MathHelper.Pi * _stateProgress)) * 0.5);
                        else
                            _menuPoints[_selectedMenuPointIndex].Highlighting = 0.5f;

                        if (1 == _stateProgress)
                        {
                            _stateProgress = 0;
                        }
                        break;
                    // A stride of 0.2 fades the border, items and text from 1 to 0 in five steps;
                    // the text alpha follows the item alpha.
                    case State.hide:
                        _stride = 0.2f;
                        _color = new Color(1, 1, 1, 1 - _stateProgress);
                        foreach (MenuItemBase item in _menuPoints)
                        {
                            item.Alpha = 1 - _stateProgress;
                            item.TextDrawer.Alpha = item.Alpha;
                        }
                        if (1 == _stateProgress)
                        {
                            _stateProgress = 0;
                            SetState(State.hidden);
                        }

                        break;
                    // Hidden was announced one step earlier by SetState, so listeners have already
                    // opened the next menu when this removal stops updates and drawing.
                    case State.hidden:
                        MM25DGame.Instance.Components.Remove(this);
                        break;

                }
                // Recomputed on every advancing step, so the header, items and footer follow the
                // changing _yOffset.
                CalcPositions();
            }
        }


        /// <summary>
        /// Every state change in this class goes through here, so OnStateChanged sees each
        /// transition.
        /// </summary>
        private void SetState(State state)
        {
            _state = state;
            StateChanged();
        }
        /// <summary>
        /// One immediate-mode batch with the panel transform: header first, then every item, then
        /// the footer, so the footer draws over the items.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, _transform);
        	if(MenuBorder)
            {
                MM25DGame.SpriteBatch.Draw(_txtMenuHeadLeft, _posMenuHeadLeft, null, _color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                // Stretches only the X axis to the inner width; a middle texture 8 pixels wide
                // with a width of 200 gets an X scale of 25.
                MM25DGame.SpriteBatch.Draw(_txtMenuHeadMiddle, _posMenuHeadMiddle, null, _color, 0, Vector2.Zero, new Vector2(1f / _txtMenuHeadMiddle.Width * _width, 1), SpriteEffects.None, 0);
                MM25DGame.SpriteBatch.Draw(_txtMenuHeadRight, _posMenuHeadRight, null, _color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
        	}

            foreach (MenuItemBase item in _menuPoints)
            {
                item.Draw(MenuBorder, gameTime);
            }
        	if(MenuBorder)
            {
                // The footer caps share _color with the header, so they fade with the border
                // during unfold and hide.
                MM25DGame.SpriteBatch.Draw(_txtMenuFooterLeft, _posMenuFooterLeft, null, _color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                MM25DGame.SpriteBatch.Draw(_txtMenuFooterMiddle, _posMenuFooterMiddle, null, _color, 0, Vector2.Zero, new Vector2(1f / _txtMenuFooterMiddle.Width * _width, 1), SpriteEffects.None, 0);
                MM25DGame.SpriteBatch.Draw(_txtMenuFooterRight, _posMenuFooterRight, null, _color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
            MM25DGame.SpriteBatch.End();
        }
        #endregion
    }

}
