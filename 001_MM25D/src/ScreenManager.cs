#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PCInput;
#endregion

namespace MM25D
{
	/// <summary>
	/// The screen manager is a component which manages one or more GameScreen
	/// instances. It maintains the stack of screens, calls their Update and Draw
	/// methods at the appropriate times, and automatically routes input to the
	/// topmost active screen.
	/// </summary>
	public class ScreenManager : DrawableGameComponent
	{
		/// <summary>
		/// Check if either player chose an option, doesn't matter though
		/// </summary>
		/// <returns></returns>
		public bool PressStartOrShoot()
		{
			PlayerIndex index;
			// Either pad's start or shoot counts, and so does Enter; the keyboard is checked only
			// through input1.
			if (input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.START, out index) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.START, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Enter, null, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.SHOOT, out index) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.SHOOT, out index))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check if a specific player chose an option
		/// </summary>
		/// <param name="pi"></param>
		/// <returns></returns>
		public bool PressStartOrShoot(PlayerIndex pi)
		{
			PlayerIndex index;
			if (pi == PlayerIndex.One)
			{
				if (input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.START, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Enter, null, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.SHOOT, out index))
				{
					return true;
				}
				return false;
			}
			// Any index other than One is treated as player two, and the keyboard is not checked.
			if (MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.START, out index) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.SHOOT, out index))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check if either player wants to cancel something
		/// </summary>
		/// <returns></returns>
		public bool PressCancelOrJump()
		{
			PlayerIndex index;
			if (input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.CANCEL, out index) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.CANCEL, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Escape, null, out index) || MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.JUMP, out index) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.JUMP, out index))
			{
				return true;
			}
			return false;
		}

		public bool TraceEnabled
		{
			get { return traceEnabled; }
			set { traceEnabled = value; }
		}
		bool traceEnabled;

		bool isInitialized;

		/// <summary>
		/// A list of screens
		/// </summary>
		private List<GameScreen> screens = new List<GameScreen>();

		/// <summary>
		/// A list of screens to update.
		/// </summary>
		private List<GameScreen> screensToUpdate = new List<GameScreen>();

		/// <summary>
		/// input states
		/// </summary>
		public readonly InputState input1 = new InputState(PlayerIndex.One);
		public readonly InputState input2 = new InputState(PlayerIndex.Two);

		/// <summary>
		/// Initializes a new instance of the ScreenManager class, which will
		/// host the given game.
		/// </summary>
		public ScreenManager(Game game)
			: base(game)
		{
		}

		/// <summary>
		/// Initializes the screen manager component.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			isInitialized = true;
		}

		/// <summary>
		/// Load your graphics content.
		/// </summary>
		protected override void LoadContent()
		{
			// Load content belonging to the screen manager.
			foreach (GameScreen screen in screens)
			{
				screen.LoadContent();
			}
		}

		/// <summary>
		/// Unload your graphics content.
		/// </summary>
		protected override void UnloadContent()
		{
			// Tell each of the screens to unload their content.
			foreach (GameScreen screen in screens)
			{
				screen.UnloadContent();
			}
		}

		/// <summary>
		/// Allows each screen to run logic.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			PCGamepadManager.getInputManager().Update();
			input1.Update();
			input2.Update();

			// Make a copy of the master screen list, to avoid confusion if
			// the process of updating one screen adds or removes others.
			screensToUpdate.Clear();

			foreach (GameScreen screen in screens)
			{
				screensToUpdate.Add(screen);
			}

			// When the game window is inactive, no screen receives input this frame.
			bool otherScreenHasFocus = !Game.IsActive;
			bool coveredByOtherScreen = false;

			// Loop as long as there are screens waiting to be updated.
			while (screensToUpdate.Count > 0)
			{
				// Pop the topmost screen off the waiting list.
				GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

				screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

				// Update the screen.
				screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

				if (screen.ScreenState == ScreenState.TransitionOn ||
					screen.ScreenState == ScreenState.Active)
				{
					// If this is the first active screen we came across,
					// give it a chance to handle input.
					if (!otherScreenHasFocus)
					{
						// The same screen receives both players' input states, one after the
						// other.
						screen.HandleInput(input1);
						screen.HandleInput(input2);

						// Only the first screen that is active or transitioning on gets input;
						// every screen below it is told another screen has focus.
						otherScreenHasFocus = true;
					}

					// If this is an active non-popup, inform any subsequent
					// screens that they are covered by it.
					if (!screen.IsPopup)
						coveredByOtherScreen = true;
				}
			}

			// Print debug trace?
			if (traceEnabled)
				TraceScreens();
		}

		/// <summary>
		/// Collects the names of all the screens, for debugging.
		/// </summary>
		void TraceScreens()
		{
			List<string> screenNames = new List<string>();

			foreach (GameScreen screen in screens)
				screenNames.Add(screen.GetType().Name);
		}

		/// <summary>
		/// Tells each screen to draw itself.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Drawing runs from the bottom of the stack up, so later screens paint over earlier
			// ones.
			foreach (GameScreen screen in screens)
			{
				if (screen.ScreenState == ScreenState.Hidden)
					continue;

				screen.Draw(gameTime);
			}
		}
		/// <summary>
		/// A second pass over all non-hidden screens after Draw; the fade overlay paints here.
		/// </summary>
		public void DrawAfterEverythingElse(GameTime gameTime)
		{
			foreach (GameScreen screen in screens)
			{
				if (screen.ScreenState == ScreenState.Hidden)
					continue;

				screen.DrawAfterEverythingElse(gameTime);
			}
		}
		/// <summary>
		/// Adds a new screen to the screen manager.
		/// </summary>
		public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
		{
			screen.ControllingPlayer = controllingPlayer;
			screen.ScreenManager = this;
			// Cleared so that a screen which exited earlier can be added again.
			screen.IsExiting = false;

			// If we have a graphics device, tell the screen to load content.
			if (isInitialized)
			{
				// If the manager is not yet initialized, the screen's content loads later in
				// LoadContent, together with all other screens.
				screen.LoadContent();
			}

			screens.Add(screen);
			// Runs after the screen is in the list, so Peek inside EnterScreen returns this
			// screen.
			screen.EnterScreen();
		}

		/// <summary>
		/// Removes a screen from the screen manager. You should normally
		/// use GameScreen.ExitScreen instead of calling this directly, so
		/// the screen can gradually transition off rather than just being
		/// instantly removed.
		/// </summary>
		public void RemoveScreen(GameScreen screen)
		{
			// If we have a graphics device, tell the screen to unload content.
			if (isInitialized)
			{
				screen.UnloadContent();
			}

			screens.Remove(screen);
			// Also dropped from the pending list, so a screen removed during Update is not updated
			// later in the same frame.
			screensToUpdate.Remove(screen);
		}
		public void Pop()
		{
			GameScreen previous = null;
			if (screens.Count >= 2)
			{
				previous = screens[screens.Count - 2];
			}
			// Throws ArgumentOutOfRangeException when the stack is empty.
			GameScreen current = screens[screens.Count - 1];
			RemoveScreen(current);
			if (previous != null)
			{
				// The screen now on top is notified only after the removal.
				previous.reAppear();
			}
		}

		public GameScreen Peek()
		{
			// Throws ArgumentOutOfRangeException when the stack is empty.
			return (screens[screens.Count - 1]);
		}

		/// <summary>
		/// Expose an array holding all the screens. We return a copy rather
		/// than the real master list, because screens should only ever be added
		/// or removed using the AddScreen and RemoveScreen methods.
		/// </summary>
		public GameScreen[] GetScreens()
		{
			return screens.ToArray();
		}

		/// <summary>
		/// Helper that opens and closes the shared sprite batch; it draws nothing.
		/// </summary>
		public void FadeBackBufferToBlack(float alpha)
		{
			Viewport viewport = GraphicsDevice.Viewport;

			MM25DGame.SpriteBatch.Begin();
			MM25DGame.SpriteBatch.End();
		}
	}
}
