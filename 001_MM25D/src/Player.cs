/*
 * Player links a robot to an input source and to its on-screen overlays, which are an energy
 * display and a quick menu. Each frame Update does nothing useful without a robot. Otherwise it
 * ticks the first weapon, pushes life and ammo to the energy display and times a short weapon-icon
 * popup. It then takes input from an attached IControl or, failing that, from UpdateInput reading
 * the gamepads. UpdateInput turns button states into weapon cycling, energy-tank use and
 * quick-menu navigation before passing them to the robot's SolveInput. The weapon-switching paths
 * call the energy display without a null check, so SetupIngameMenus is expected to run before
 * gameplay input arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;

namespace MM25D
{
    public class Player : GameComponent
    {
        /// <summary>
        /// Starts at -1. It picks the overlay alignment in SetupIngameMenus and which input source
        /// UpdateInput reads: 0 reads input1 and 1 reads input2. Any other value, including the
        /// default -1, leaves UpdateInput with an all-default PlayerInput.
        /// </summary>
        private int _playerIndex = -1; public int PlayerIndex { get { return _playerIndex; } set { _playerIndex = value; } }
        
        private string _robotName; public string RobotName { get { return _robotName; } set { _robotName = value; } }

        /// <summary>
        /// While this is null, Update only hides the energy display and returns. Remove nulls it
        /// after removing the robot.
        /// </summary>
        private Robot _robot; public Robot Robot { get { return _robot; } set { _robot = value; } }

        /// <summary>
        /// When set, the next UpdateInput refreshes both input1 and input2 once and then clears the
        /// flag, so changed bindings take effect on the following read.
        /// </summary>
        public bool new_controls;

        /// <summary>
        /// Lives are not stored on the player but in the save data. The player in slot 0 of
        /// MM25DGame.Instance.Players maps to lives1 and every other player maps to lives2, so a
        /// third player shares lives2.
        /// </summary>
        public int Lives
        {
            get
            {
                return MM25DGame.Instance.Players[0] == this ? Configuration.Data.Save.lives1 : Configuration.Data.Save.lives2;
            }
            set
            {
                // Values are clamped only from above, so setting 12 stores 9 while negative values
                // pass through to the short cast unchanged.
                if (value > 9) value = 9;

                if (MM25DGame.Instance.Players[0] == this)
                    Configuration.Data.Save.lives1 = (short)value;
                else
                    Configuration.Data.Save.lives2 = (short)value;
            }
        }

        /// <summary>
        /// Clamped the same way as Lives: assigning 15 stores 9, and there is no lower bound.
        /// </summary>
        private int _etanks; public int ETanks { get { return _etanks; } set { if (value > 9) value = 9; _etanks = value; } }
        private int _points; public int Points { get { return _points; } set { _points = value; } }
        /// <summary>
        /// 10 * 2 gives 20 slots, and the constructor fills every slot with 28.
        /// </summary>
        public float[] TempEnergy = new float[10 * 2];

        /// <summary>
        /// Both overlays are public, are created by SetupIngameMenus and are torn down and nulled
        /// by Remove.
        /// </summary>
        public PlayerEnergyDisplay _overlayEnergyDisplay;
        public PlayerQuickMenu _overlayQuickMenu;

        /// <summary>
        /// The weapon icon pops up over the robot after a weapon change. _weaponIconShow marks it
        /// active, and _weaponIconShowElapsed accumulates frame time in Update until it reaches
        /// _weaponIconShowDurtion seconds, when the icon is hidden again.
        /// </summary>
        private SpriteObject _weaponIcon;
        private AnimationSet _weaponIconAnimSet = new AnimationSet();
        private AnimationSequence _weaponIconAnimSeq = new AnimationSequence();
        private bool _weaponIconShow;
        private float _weaponIconShowElapsed;
        private const float _weaponIconShowDurtion = 1;

        /// <summary>
        /// Hides the popup at once and zeroes the timer, so the next weapon change starts a full
        /// one-second display.
        /// </summary>
        public void ClearWeaponIcon()
        {
            _weaponIconShow = false;
            _weaponIconShowElapsed = 0;
            _weaponIcon.Visible = false;
            _weaponIcon.toDraw = false;
        }

        /// <summary>
        /// The base constructor binds the component to the single game instance. The icon is a
        /// sprite on a 0.5-unit box, drawn at order 1, hidden at start, with its texture scale
        /// multiplied by 4.
        /// </summary>
        public Player()
            : base(MM25DGame.Instance)
        {
            _weaponIcon = new SpriteObject(new BEPUphysics.Entities.Prefabs.Box(Vector3.Zero, 0.5f, 0.5f, 0.5f));
            _weaponIcon.DrawOrder = 1;
            _weaponIcon.Visible = false;
            _weaponIcon.TextureResizeFactor *= 4;
            // The icon uses a one-frame "Default" sequence. Each weapon change only swaps that
            // sequence's Texture, so no new animation objects are built per switch.
            _weaponIconAnimSeq.FrameDurations = new float[] {1};
            _weaponIconAnimSeq.NumFrames = 1;
            _weaponIconAnimSet.Animations.Add("Default", _weaponIconAnimSeq);
            _weaponIcon.AnimationSet = _weaponIconAnimSet;

            for (int i = 0; i < TempEnergy.Length; i++)
                TempEnergy[i] = 28;
        }

        /// <summary>
        /// Tears down in a fixed order: the icon, then the energy display after stopping its
        /// sounds, the quick menu, the robot and the control. Each reference is nulled so a later
        /// Update hits the null-robot early return. Disabling the component keeps the game from
        /// calling Update at all.
        /// </summary>
        public virtual void Remove()
        {
            _weaponIcon.Remove();

            if (_overlayEnergyDisplay != null)
            {
                _overlayEnergyDisplay.StopSoundEffects();
                _overlayEnergyDisplay.Remove(); _overlayEnergyDisplay = null;
            }

            if (_overlayQuickMenu != null) { _overlayQuickMenu.Destroy(); _overlayQuickMenu = null; }

            if (_robot != null) { _robot.Remove(); _robot = null; }

            if (Control != null)
            {
                Control.Remove();
                Control = null;
            }

            this._weaponIcon.Remove();
            this.Enabled = false;
        }

        /// <summary>
        /// Hides the icon and removes or destroys both overlays but leaves the robot, control and
        /// field references in place. SetupIngameMenus builds fresh overlays afterwards.
        /// </summary>
        public void Reset()
        {
            _weaponIcon.Visible = false;

            if (_overlayEnergyDisplay != null) _overlayEnergyDisplay.Remove();
            if (_overlayQuickMenu != null) _overlayQuickMenu.Destroy();
        }

        /// <summary>
        /// Builds a new energy display bound to this player and a new quick menu. Index 0 aligns
        /// top left, 1 top right and 2 top middle. Any other index keeps whatever alignment the
        /// display starts with.
        /// </summary>
        public void SetupIngameMenus()
        {
            _overlayEnergyDisplay = new PlayerEnergyDisplay();
            _overlayEnergyDisplay.Player = this;
            _overlayQuickMenu = new PlayerQuickMenu();

            //Setup alignment
            switch (_playerIndex)
            {
                case 0:
                    _overlayEnergyDisplay.Align = OnScreenAlign.TopLeft;
                    break;
                case 1:
                    _overlayEnergyDisplay.Align = OnScreenAlign.TopRight;
                    break;
                case 2:
                    _overlayEnergyDisplay.Align = OnScreenAlign.TopMiddle;
                    break;
            }
            _overlayEnergyDisplay.Visible = true;

            //Setting attached to overlay
            _overlayQuickMenu.AttachToEnergyDisplay(_overlayEnergyDisplay);
        }

        /// <summary>
        /// Per-frame logic runs in this order: weapon tick, energy display refresh, icon timer,
        /// icon placement, then input. Because the icon placement check runs after the timer, an
        /// icon that expires this frame is not shown again.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Without a robot there is nothing to display, so the energy bar is hidden and every
            // later step, which reads _robot, is skipped.
            if (_robot == null && _overlayEnergyDisplay != null)
            {
                _overlayEnergyDisplay.Visible = false;
                return;
            }
            else if (_robot == null) return;

            // Only Weapons[0] is updated by its owner each frame, whichever weapon is currently
            // selected.
            if (_robot.Weapons != null && _robot.Weapons.Count > 0)
                _robot.Weapons[0].UpdateByOwner(_robot, gameTime);

            //Update energy display
            if (_overlayEnergyDisplay != null) _overlayEnergyDisplay.Update(gameTime);

            //Update energy display values
            if (_overlayEnergyDisplay != null)
            {
                // Values are pushed every frame rather than on change. When no weapon is selected,
                // the weapon bar is set to 0.
                _overlayEnergyDisplay.SetEnergyHealth(Robot.Life);

                if (Robot.Weapon != null)
                    _overlayEnergyDisplay.SetEnergyWeapon(Robot.Weapon.Ammo);
                else
                    _overlayEnergyDisplay.SetEnergyWeapon(0);
            }

            if (_weaponIconShow)
            {
                // The icon copies the robot sprite's Z rotation and mirrors horizontally whenever
                // the robot reports inverted movement.
                _weaponIcon.RotateZ = _robot.Sprite.RotateZ;

                //Player with inverted horizontal movement
                if (_robot.InvertMovement())
                    _weaponIcon.MirrorHz = true;
                else
                    _weaponIcon.MirrorHz = false;

                // Frame time is added until it reaches 1 second. At 60 frames per second each
                // frame adds about 0.0167, so the icon disappears roughly 60 frames after the last
                // switch.
                _weaponIconShowElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_weaponIconShowElapsed >= _weaponIconShowDurtion)
                {
                    _weaponIconShow = false;
                    _weaponIcon.Visible = false;
                    _weaponIcon.toDraw = false;
                    _weaponIconShowElapsed = 0;
                }
            }
            if (_weaponIconShow)
            {
                // Position is set only when the robot is a ProtoMan, 14.3 units above the sprite.
                // While sliding, half the collision body's height is added to that offset. For
                // other robot types the icon is made visible without being moved here.
                _weaponIcon.setAnimationSequence("Default", true, 0, 0, -1, true);
                float s = 14.3f;
                if (this.Robot is ProtoMan)
                {
                    if ((this.Robot as ProtoMan).State
                        == EnemyStates.Sliding)
                    {
                        _weaponIcon.Body.Position = this.Robot.Sprite.Body.Position
                            + new Vector3(0f, s + (this.Robot as ProtoMan).NewBody.Body.Height / 2, 0f);
                    }
                    else if ((this.Robot as ProtoMan).IsOnTornadoPlatform())
                    {
                        // On a tornado platform the icon sits 25 units above the platform's stored
                        // position. One horizontal coordinate is then taken from the robot's body:
                        // X when the ignored axis is Z, otherwise Z. This keeps the icon over the
                        // robot on the axis it actually moves along.
                        _weaponIcon.Body.Position =
                            (this.Robot as ProtoMan).TornadoPlatformYPos
                            + Vector3.Up * 25;
                        if ((this.Robot as ProtoMan).CurrentIgnoredAxisISZ())
                        {
                            _weaponIcon.Body.Position = new Vector3(
                                (this.Robot as ProtoMan).NewBody.Position.X,
                                _weaponIcon.Body.Position.Y,
                                _weaponIcon.Body.Position.Z);
                        }
                        else
                        {
                            _weaponIcon.Body.Position = new Vector3(
                                _weaponIcon.Body.Position.X,
                                _weaponIcon.Body.Position.Y,
                                (this.Robot as ProtoMan).NewBody.Position.Z);
                        }
                    }
                    else
                    {
                        _weaponIcon.Body.Position = this.Robot.Sprite.Body.Position
                            + new Vector3(0f, s, 0f);
                    }
                }
                _weaponIcon.Visible = true;
                _weaponIcon.toDraw = true;
            }

            //Control the player
            PlayerInput _pInput = null;
            // An attached IControl supplies input only while no player has a quick menu open, so
            // an open menu pauses computer or remote control for everyone.
            if (Control != null && !anyQuickMenuOnScreen())
            {
                _pInput = Control.Control(gameTime, this);

                if (this.IsQuickMenuOnScreen()) this.HideQuickMenu();
            }

            // Gamepad input is read only when the top screen is the stage, or a fade popup that
            // has not reached full opacity. Once the fade is fully black, input stops.
            if (_pInput == null)
            {
                if (MM25DGame.ScreenManager.Peek() is StageScreen
                    || (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp
                        && (MM25DGame.ScreenManager.Peek() as FadeToBlackPopUp).Opacity < 1))
                {
                    UpdateInput();
                }
            }

            // Input from the IControl reaches the robot only in the Ingame state, with the stage
            // or a fade popup on top, and with no quick menu open for any player.
            if (_pInput != null && MM25DGame.GameState.Ingame == MM25DGame.Instance.CurrentGameState && _robot != null)
            {
                if (MM25DGame.ScreenManager.Peek() is StageScreen
                    || MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                {
                    if (!anyQuickMenuOnScreen())
                    {
                        _robot.SolveInput(_pInput);
                    }
                }
            }
        }

        /// <summary>
        /// Re-syncs the energy display with the current weapon. It needs both the overlay and the
        /// robot to be present.
        /// </summary>
        public void SetWeaponColor()
        {
            _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);
        }

        /// <summary>
        /// Selects the first weapon and updates the display. With a null or empty weapon list
        /// nothing changes.
        /// </summary>
        public void ResetWeapon()
        {
            if (_robot.Weapons != null && _robot.Weapons.Count > 0)
            {
                _robot.Weapon = _robot.Weapons[0];
                _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);
            }
        }

        /// <summary>
        /// Optional input source. When set, it takes priority over the gamepads in Update, and
        /// Remove disposes of it.
        /// </summary>
        private IControl _control;
        public IControl Control { get { return _control; } set { _control = value; } }
        /// <summary>
        /// Starts as an empty PlayerInput and is replaced at the end of UpdateInput. The early
        /// returns in UpdateInput skip that store, so during quick-menu navigation it keeps the
        /// last input from before the menu.
        /// </summary>
        private PlayerInput prevPlayerInput = new PlayerInput();
        public PlayerInput PreviousPlayerInput { get { return this.prevPlayerInput; } }

        public bool IsQuickMenuOnScreen()
        {
            return _overlayQuickMenu != null && _overlayQuickMenu.OnScreen();
        }

        /// <summary>
        /// Checks every player's menu, not just this one. One open menu therefore blocks input and
        /// robot control for all players.
        /// </summary>
        public bool anyQuickMenuOnScreen()
        {

            foreach (Player player in MM25DGame.Instance.Players)
            {
                if (player._overlayQuickMenu != null && player._overlayQuickMenu.OnScreen())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the fold-in animation only when the menu is currently on screen, so calling it
        /// with a hidden menu has no effect.
        /// </summary>
        public void HideQuickMenu()
        {
            if (_overlayQuickMenu != null && _overlayQuickMenu.OnScreen())
            {
                _overlayQuickMenu.DoFoldIn();
            }
        }

        public void UpdateInput()
        {
            if (new_controls)
            {
                MM25DGame.ScreenManager.input1.RefreshInputs();
                MM25DGame.ScreenManager.input2.RefreshInputs();
                new_controls = false;
            }

            // Each button reads GamePads[controllerId][slot]. GetControllerId maps this player and
            // the logical button to a controller, and the second index is a fixed slot per button:
            // Up 0, Down 1, Left 2, Right 3, Shoot 4, Jump 5, Quickmenu 6, NextWeapon 7,
            // PrevWeapon 8 and ETank 11.
            PlayerInput _pInput = new PlayerInput();
            #region Update Virtual Input

            if (_playerIndex == 0)
            {
                _pInput.Up =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.UP)][0];
                _pInput.Down =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.DOWN)][1];
                _pInput.Left =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.LEFT)][2];
                _pInput.Right =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.RIGHT)][3];
                _pInput.Shoot =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.SHOOT)][4];
                _pInput.Jump =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.JUMP)][5];
                _pInput.Quickmenu =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.QUICKMENU)][6];
                _pInput.NextWeapon =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.NEXTWPN)][7];
                _pInput.PrevWeapon =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.PREVWPN)][8];
                _pInput.ETank =
                    MM25DGame.ScreenManager.input1.
                    GamePads[MM25DGame.ScreenManager.input1.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.ETANK)][11];
            }
            // Same mapping as player 0, but read from input2.
            if (_playerIndex == 1)
            {
                _pInput.Up =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.UP)][0];
                _pInput.Down =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.DOWN)][1];
                _pInput.Left =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.LEFT)][2];
                _pInput.Right =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.RIGHT)][3];
                _pInput.Shoot =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.SHOOT)][4];
                _pInput.Jump =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.JUMP)][5];
                _pInput.Quickmenu =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.QUICKMENU)][6];
                _pInput.NextWeapon =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.NEXTWPN)][7];
                _pInput.PrevWeapon =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.PREVWPN)][8];
                _pInput.ETank =
                    MM25DGame.ScreenManager.input2.
                    GamePads[MM25DGame.ScreenManager.input2.GetControllerId((
                    PlayerIndex)_playerIndex, Configuration.inputButtons.ETANK)][11];
            }

            #endregion

            #region Update Individual Behavior
            // Outside the Ingame state no behaviour runs and the input is only stored as the
            // previous input.
            if (MM25DGame.GameState.Ingame == MM25DGame.Instance.CurrentGameState)
            {
                // The weapon and menu handling applies only to a ProtoMan robot on a live stage,
                // with no fade popup on top and no teleport state active. Every other case falls
                // to the plain SolveInput call at the end.
                ProtoMan _prot = this.Robot as ProtoMan;
                if (!(MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                    && _prot != null
                    && StageScreen.Instance != null
                    && _prot.State != EnemyStates.PreTeleport && _prot.State != EnemyStates.Teleport
                    && _prot.State != EnemyStates.TeleportL
                    && _prot.State != EnemyStates.TeleportOut
                    && _prot.State != EnemyStates.TeleportOutStart
                    )
                {
                    // This return also skips storing prevPlayerInput for the frame.
                    if (anyQuickMenuOnScreen())
                    {
                        if (MM25DGame.ScreenManager.PressCancelOrJump()
                            || MM25DGame.ScreenManager.PressStartOrShoot())
                            return; //because of the pressed keys when the game is paused, this would lead to dubble up
                    }
                    if (!IsQuickMenuOnScreen())
                    {
                        #region Adjust to toggle weapons
                        // Pressing NextWeapon while PrevWeapon is held or pressed jumps straight
                        // to Weapons[0], and does nothing if that weapon is already selected.
                        // Otherwise it steps forward with wrap-around: with 4 weapons, index 3
                        // becomes (3 + 1) % 4 = 0.
                        if (_pInput.NextWeapon == ButtonStatePlus.Pressed_Down)
                        {
                            if (_pInput.PrevWeapon == ButtonStatePlus.Pressed_Down || _pInput.PrevWeapon == ButtonStatePlus.Pressed)
                            {
                                if (_prot.Weapon != _robot.Weapons[0])
                                {
                                    _robot.Weapon = _robot.Weapons[0];
                                    _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                                    _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                                    _weaponIconShowElapsed = 0;
                                    _weaponIconShow = true;
                                }
                            }
                            else if (_prot.Weapons.Count > 1)
                            {
                                int _next_index = _robot.Weapons.IndexOf(_robot.Weapon);
                                _next_index = (_next_index + 1) % (_robot.Weapons.Count);
                                // Energy tanks are skipped by one extra step unless QuickTank is
                                // on. With [buster, A, ETank] and A selected, index 2 is an ETank,
                                // so the selection moves on to (2 + 1) % 3 = 0.
                                if (_robot.Weapons[_next_index] is ETank && !Globals.QuickTank)
                                {
                                    _next_index = (_next_index + 1) % (_robot.Weapons.Count);
                                }

                                _robot.Weapon = _robot.Weapons[_next_index];
                                _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                                _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                                _weaponIconShowElapsed = 0;
                                _weaponIconShow = true;
                            }
                        }

                        // If both buttons go down in the same frame, the forward block has already
                        // selected Weapons[0], so this block's inner check finds nothing to
                        // change.
                        if (_pInput.PrevWeapon == ButtonStatePlus.Pressed_Down)
                        {
                            if (_pInput.NextWeapon == ButtonStatePlus.Pressed_Down || _pInput.NextWeapon == ButtonStatePlus.Pressed)
                            {
                                if (_prot.Weapon != _robot.Weapons[0])
                                {
                                    _robot.Weapon = _robot.Weapons[0];
                                    _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                                    _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                                    _weaponIconShowElapsed = 0;
                                    _weaponIconShow = true;
                                }
                            }
                            else if (_prot.Weapons.Count > 1)
                            {
                                int _next_index = _robot.Weapons.IndexOf(_robot.Weapon);
                                // Count is added before subtracting to keep the operand
                                // non-negative: with 4 weapons, index 0 becomes (4 + 0 - 1) % 4 =
                                // 3.
                                _next_index = (_robot.Weapons.Count + _next_index - 1) % (_robot.Weapons.Count);
                                if (_robot.Weapons[_next_index] is ETank && !Globals.QuickTank)
                                {
                                    _next_index = (_robot.Weapons.Count + _next_index - 1) % (_robot.Weapons.Count);
                                }

                                _robot.Weapon = _robot.Weapons[_next_index];
                                _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                                _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                                _weaponIconShowElapsed = 0;
                                _weaponIconShow = true;
                            }
                        }
                        #endregion Adjust to toggle weapons
                        
                        #region Use etank without quickmenu
                        // A tank is used by pressing Shoot with an ETank selected, or by the
                        // dedicated ETank button. It fires only when the last entry in the weapon
                        // list is an ETank, so the tank is expected to sit at the end of the list.
                        if ((_pInput.Shoot == ButtonStatePlus.Pressed_Down && _prot.Weapon is ETank)
                            || _pInput.ETank == ButtonStatePlus.Pressed_Down)
                        {
                            if (_prot.Weapons[_prot.Weapons.Count - 1] is ETank)
                            {
                                _prot.Weapons[_prot.Weapons.Count - 1].Shoot(Vector3.Zero, Vector3.Zero);
                            }
                        }
                        #endregion
                    }
                    #region quick menu
                    // The quick menu refuses to open while an ETank is selected and plays an error
                    // sound. Otherwise the button toggles the menu, and folding it in returns so
                    // the robot gets no input that frame.
                    if (_pInput.Quickmenu == ButtonStatePlus.Pressed_Down)
                    {
                        if (this.Robot.Weapon is ETank)
                        {
                            AudioPlayer.PlaySfx("error_select");
                            return;
                        }
                        else
                        {
                            if (IsQuickMenuOnScreen())
                            {
                                _overlayQuickMenu.DoFoldIn();
                                return;
                            }
                            else
                            {
                                _overlayQuickMenu.DoFoldOut();
                            }
                        }
                    }

                    // While the menu is open and not folding in, Up and Down cycle through every
                    // weapon, including tanks, with wrap-around. The method then returns, so the
                    // robot receives no movement or shooting input while the player browses.
                    if (IsQuickMenuOnScreen() && !_overlayQuickMenu.FoldingIn())
                    {
                        if (_pInput.Down == ButtonStatePlus.Pressed_Down)
                        {
                            int _next_index_of_robot = _robot.Weapons.IndexOf(_robot.Weapon);
                            // Leaving slot 0 on a MegaMan first resets the buster's charge, so a
                            // charge does not carry over into the next time the buster is
                            // selected.
                            if (_next_index_of_robot == 0 && this.Robot is MegaMan)
                            {
                                (_robot.Weapons[0] as MegaBuster).ResetCharge();
                            }

                            // Wraps to the start: with 3 weapons at index 2, 3 is not below 3, so
                            // index 0 is selected.
                            _next_index_of_robot++;
                            if (_next_index_of_robot < _robot.Weapons.Count)
                                _robot.Weapon = _robot.Weapons[_next_index_of_robot];
                            else
                            {
                                _next_index_of_robot = 0;
                                _robot.Weapon = _robot.Weapons[0];
                            }

                            _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                            _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                            _weaponIconShowElapsed = 0;
                            _weaponIconShow = true;
                        }
                        if (_pInput.Up == ButtonStatePlus.Pressed_Down)
                        {
                            int _next_index_of_robot = _robot.Weapons.IndexOf(_robot.Weapon);
                            if (_next_index_of_robot == 0 && this.Robot is MegaMan)
                            {
                                (_robot.Weapons[0] as MegaBuster).ResetCharge();
                            }

                            // Wraps to the end: index 0 becomes -1, which resolves to Count - 1.
                            _next_index_of_robot--;
                            if (_next_index_of_robot >= 0)
                                _robot.Weapon = _robot.Weapons[_next_index_of_robot];
                            else
                            {
                                _next_index_of_robot = _robot.Weapons.Count - 1;
                                _robot.Weapon = _robot.Weapons[_next_index_of_robot];
                            }

                            _overlayEnergyDisplay.SetByWeapon(_robot.Weapon);

                            _weaponIconAnimSeq.Texture = _robot.Weapon.GetIcon();
                            _weaponIconShowElapsed = 0;
                            _weaponIconShow = true;
                        }
                        return;
                    }
                    #endregion quick menu
                    else
                    {
                        // With the menu closed, input reaches the robot only if no other player
                        // has a menu open.
                        if (!anyQuickMenuOnScreen())
                            _robot.SolveInput(_pInput);
                    }
                }
                else
                {
                    // Non-ProtoMan robots, teleporting states and fade screens skip the weapon and
                    // menu handling and pass input straight to the robot, still blocked by any
                    // open quick menu.
                    if(!anyQuickMenuOnScreen())
                        _robot.SolveInput(_pInput);
                }
            }
            #endregion

            //Save/Update previous input
            prevPlayerInput = _pInput;
        }

        /// <summary>
        /// As in XNA, a disposed component leaves the game's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The component is taken out of the game's list only on explicit disposal. A finalizer
            // call, with disposing false, leaves the list untouched.
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }
    }
}
