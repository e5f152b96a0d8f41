/*
 * Shows the versus-match result: LoadContent picks a background image from the winner string given
 * to the constructor and starts the game-over track. Update then advances a one-second slide that
 * brings the image in from the right edge to the left, and Draw positions it from that progress.
 * Input is ignored until the slide finishes. After that, either confirm or cancel pops this screen
 * and pushes a multiplayer stage select.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;


namespace MM25D
{
    class VSResultsScreen : GameScreen
    {
        private int _height;
        private int _width;
        private static Texture2D _background;
		/// <summary>
		/// Selects the background in LoadContent; if it matches none of the cases, _background
		/// keeps whatever texture it last held, since the field is static and shared by every
		/// instance.
		/// </summary>
		public string _winner;
		private float _elapsedmiliSeconds = 0f;
		private float _miliSecondsToMove = 1000f;
		/// <summary>
		/// Distance in pixels the image has slid in so far, from 0 up to _width once the slide
		/// ends.
		/// </summary>
		private float _pixelsPerDraw = 0f;
		/// <summary>
		/// True while the slide is running; HandleInput refuses to leave the screen until Update
		/// clears it.
		/// </summary>
		private bool moving = true;

		public VSResultsScreen(Game game, string Winner)
        {
			_winner = Winner;
        }

        public override void LoadContent()
        {
			switch (_winner)
			{
				case "Bass":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenBass");
					break;
				case "DrLight":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenDrLight");
					break;
				case "MegaMan":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenMegaMan");
					break;
				case "ProtoMan":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenProtoMan");
					break;
				case "Roll":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenRoll");
					break;
				case "BadBoxArtMegaMan":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenBadBoxArtMegaMan");
					break;
				case "Draw":
					_background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VSWinScreenDraw");
					break;

			}
			// Stops whatever was playing before starting the game-over track so the two do not
			// overlap.
			AudioPlayer.Stop();
			AudioPlayer.Play("GameOver",false);
			// Cached once here; Update uses it as the total slide distance and Draw uses both
			// values for the image size.
			this._width = (int)MM25DGame.Instance.Viewport.Width;
            this._height = (int)MM25DGame.Instance.Viewport.Height;
			_pixelsPerDraw = 0f;
			base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

			if (MM25DGame.ScreenManager.PressCancelOrJump() || MM25DGame.ScreenManager.PressStartOrShoot())
			{
				if (!moving) { //wait for the transition to complete before starting a new game
					MM25DGame.ScreenManager.Pop();
					MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(StageSelectScreen.Mode.MULTIPLAYER), null);
				}
			}
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
			if (moving) { //Update the transition
				// ElapsedGameTime.Milliseconds is only the millisecond component of the frame's
				// TimeSpan, which matches the whole frame time for any frame shorter than a
				// second.
				_elapsedmiliSeconds += gameTime.ElapsedGameTime.Milliseconds;
				if (_elapsedmiliSeconds > _miliSecondsToMove)
				{
					// Clamping makes the final progress exactly _width, so the image comes to rest
					// flush with the left edge.
					_elapsedmiliSeconds = _miliSecondsToMove;
					moving = false;
				}
				// Progress is linear in time: with _width 1280 and 500 ms elapsed this gives 500 *
				// 1280 / 1000 = 640 pixels.
				_pixelsPerDraw = _elapsedmiliSeconds * _width / _miliSecondsToMove;
			}
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void UnloadContent()
        {
			AudioPlayer.Stop();
			base.UnloadContent();
        }

        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {
			MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
			// The left edge is the distance still to travel, divided by the overlay scale because
			// the batch draws through OverlayTransform. At progress 0 it sits fully off the right
			// side, and at the end it is 0.
			MM25DGame.SpriteBatch.Draw(_background, new Rectangle((int)((_width-_pixelsPerDraw)/MM25DGame.Instance.OverlayScale.X), 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);
			MM25DGame.SpriteBatch.End();
			base.Draw(gameTime);
        }
    }
}
