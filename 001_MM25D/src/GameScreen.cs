#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace MM25D
{
    /// <summary>
    /// Enum describes the screen transition state.
    /// </summary>
    /// 
    public enum ScreenState
    {
        /// <summary>
        /// Fading in. This state still counts as active for input.
        /// </summary>
        TransitionOn,
        TransitionOff,
        /// <summary>
        /// Fully covered by another screen, after the transition off has finished.
        /// </summary>
        Hidden,
        Active
    }

    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can be combined with other layers to build up a complex menu system.
    /// For instance the main menu, the options menu, the "are you sure you
    /// want to quit" message box, and the main game itself are all implemented
    /// as screens.
    /// </summary>
    public abstract class GameScreen
    {
        #region Properties

        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }
        bool isPopup = false;

        /// <summary>
        /// Indicates how long the screen takes to
        /// transition on when it is activated.
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        TimeSpan transitionOnTime = TimeSpan.Zero;

        /// <summary>
        /// Indicates how long the screen takes to
        /// transition off when it is deactivated.
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        TimeSpan transitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// Gets the current position of the screen transition, ranging
        /// from zero (fully active, no transition) to one (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        /// <summary>
        /// Starts fully off, so a new screen fades in over its first updates. With a zero
        /// TransitionOnTime it is fully on after one Update.
        /// </summary>
        float transitionPosition = 1;

        /// <summary>
        /// Gets the current alpha of the screen transition, ranging
        /// from 1 (fully active, no transition) to 0 (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionAlpha
        {
            // Alpha mirrors the position: a position of 0.25 gives an alpha of 0.75.
            get { return 1f - TransitionPosition; }
        }

        /// <summary>
        /// Gets the current screen transition state.
        /// </summary>
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }
        ScreenState screenState = ScreenState.TransitionOn;

        /// <summary>
        /// There are two possible reasons why a screen might be transitioning
        /// off. It could be temporarily going away to make room for another
        /// screen that is on top of it, or it could be going away for good.
        /// This property indicates whether the screen is exiting for real:
        /// if set, the screen will automatically remove itself as soon as the
        /// transition finishes.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }
        bool isExiting = false;

        /// <summary>
        /// Checks whether this screen is active and can respond to user input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // TransitionOn counts as active, so a screen takes input while fading in.
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }
        bool otherScreenHasFocus;

        /// <summary>
        /// Gets the manager that this screen belongs to.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }
        ScreenManager screenManager;

        /// <summary>
        /// Gets the index of the player who is currently controlling this screen,
        /// or null if it is accepting input from any player. This is used to lock
        /// the game to a specific player profile. The main menu responds to input
        /// from any connected gamepad, but whichever player makes a selection from
        /// this menu is given control over all subsequent screens, so other gamepads
        /// are inactive until the controlling player returns to the main menu.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }
        PlayerIndex? controllingPlayer;

        /// <summary>
        /// Holds the menu screen corresponding to the game screen.
        /// At the beginning of the game screen's life is set to null;
        /// </summary>
        protected Screen MenuScreen = null;
        #endregion

        #region Initialization

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public virtual void LoadContent()
        {
        }


        /// <summary>
        /// Unload content for the screen.
        /// </summary>
        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void reAppear()
        {
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Allows the screen to run logic, such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the screen
        /// is active, hidden, or in the middle of a transition.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            // Stored every frame so IsActive follows the latest focus.
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                // An exiting screen is removed only once its position reaches 1.
                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }
            }
        }
        /// <summary>
        /// Moves the position one step toward 0 (direction -1) or toward 1 (direction +1). At the
        /// end it clamps to 0..1 and returns false. A zero duration finishes in a single step. With
        /// 250 ms and a 16.67 ms frame, each step is about 0.067, so the transition takes about 15
        /// frames.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1)))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }


        /// <summary>
        /// Lets the screen handle user input. Unlike Update, this method
        /// is only called when the screen is active, and not when some other
        /// screen has taken the focus.
        /// </summary>
        public virtual void HandleInput(InputState input)
        {
        }


        /// <summary>
        /// This is called when the screen should draw itself.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
        }
        public virtual void DrawAfterEverythingElse(GameTime gameTime)
        {
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which
        /// instantly kills the screen, this method respects the transition timings
        /// and will give the screen a chance to gradually transition off.
        /// </summary>
        public void ExitScreen()
        {
            // With no off transition there is nothing to wait for. Otherwise Update removes the
            // screen when the fade finishes.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                // If the screen has a zero transition time, remove it immediately.
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }
        /// <summary>
        /// Stops the current music and starts the list from MenuScreen, picked by the Remix
        /// setting. MenuScreen starts null and the picked list needs at least one entry, so a
        /// screen must set both before this runs. The last entry is queued with the true flag.
        /// </summary>
        public virtual void ChangeMusic()
        {
            AudioPlayer.Stop();

            // The first section of a Wily5 stage is left silent.
            if (StageScreen.Instance != null && StageScreen.Instance.StageName().Contains("Wily5") && StageScreen.Instance.CurrentSection == 0)
            {
                return;
            }

            if (!Configuration.Data.Audio.Remix)
            {
                AudioPlayer.Play(MenuScreen.BGMusic[0], false);
                if (MenuScreen.BGMusic.Count > 1)
                    AudioPlayer.Play(MenuScreen.BGMusic[0], false);
                for (int i = 1; i < MenuScreen.BGMusic.Count - 1; i++)
                    AudioPlayer.addSongToQueue(MenuScreen.BGMusic[i]);
                AudioPlayer.addSongToQueue(MenuScreen.BGMusic[MenuScreen.BGMusic.Count - 1], true);
            }
            else
            {
                AudioPlayer.Play(MenuScreen.BGMusicRemix[0], false);
                if (MenuScreen.BGMusicRemix.Count > 1)
                    AudioPlayer.Play(MenuScreen.BGMusicRemix[0], false);
                for (int i = 1; i < MenuScreen.BGMusicRemix.Count - 1; i++)
                    AudioPlayer.addSongToQueue(MenuScreen.BGMusicRemix[i]);
                AudioPlayer.addSongToQueue(MenuScreen.BGMusicRemix[MenuScreen.BGMusicRemix.Count - 1], true);
            }

        }

        public virtual void EnterScreen()
        { }
        #endregion
    }
}
