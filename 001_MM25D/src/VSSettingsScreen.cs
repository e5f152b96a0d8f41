/*
 * Lets player one set up a versus match before choosing a stage. The menu has eight rows, indexed
 * 0–6 for settings and 7 for OK, and selectedoption tracks the current one. Up/down move the
 * selection, left/right cycle the selected setting with wraparound, and confirm on OK copies the
 * values into MM25DGame.Vsoptions and loads the multiplayer stage select. Cancel returns to the
 * title screen. Game mode decides which of life limit (death match, 0) or point limit (point
 * chase, 1) can be reached; Draw greys out the other and centres labels and values in two columns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;


namespace MM25D
{
    public class VSSettingsScreen : GameScreen
    {
        public enum State
        {
            ENDING,
            CREDITS
	}

		/// <summary>
		/// Static, so every instance of this screen shares the one loaded texture.
		/// </summary>
		private static Texture2D _background;
		SpriteFont spriteFont;
		Texture2D _arrow;

		private int _width;
		private int _height;

		/// <summary>
		/// Current row: 0 game mode, 1 starting weapons, 2 time limit, 3 power-ups, 4 life limit, 5
		/// point limit, 6 player push, 7 OK.
		/// </summary>
		int selectedoption = 0;

		/// <summary>
		/// Each setting holds the index edited on screen, not the displayed number. Ranges are
		/// vsmode 0–1, startwithweapons 0–1, timelimit 0–10, drops 0–3, lives 0–10, point 0–10 and
		/// push 0–1.
		/// </summary>
		int vsmode;
		int startwithweapons;
		int timelimit;
		int drops;
		int lives;
		int point;
		int push;

		/// <summary>
		/// Defaults: all weapons, all power-ups, 5 lives, 10 points. The rest stay 0: death match,
		/// no time limit, push shown as YES.
		/// </summary>
		public VSSettingsScreen(Game game)
        {
			startwithweapons = 1;
			lives = 1;
			point = 2;
			drops = 1;
		}

		public override void LoadContent() {		
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VsSettingScreen");
			_arrow = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VsSettingScreenArrow");

			this._width = (int)MM25DGame.Instance.Viewport.Width;
            this._height = (int)MM25DGame.Instance.Viewport.Height;

            base.LoadContent();
			// The one-shot track plays first, then the looping track is queued to follow it.
			AudioPlayer.Play("achievement",false);
			AudioPlayer.addSongToQueue("achievement_loop",true);
		}

        public override void HandleInput(InputState input)
        {
			// Only player one's pass acts. The checks below read input2 for PlayerIndex.Two
			// directly, so player two's pad still navigates through this pass.
			if (input.player == PlayerIndex.Two)
				return;

			base.HandleInput(input);
			// Leaving resets Globals.FriendlyFire to false before the title screen is pushed.
			if (MM25DGame.ScreenManager.PressCancelOrJump())
			{
				MM25DGame.ScreenManager.Pop();
				Globals.FriendlyFire = false;
				MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance),null);
			}

			else if (MM25DGame.ScreenManager.PressStartOrShoot()) {
				// Confirm does anything only on the OK row; on a settings row it is ignored.
				if (selectedoption == 7) {
					// Passes the raw indices. For example, lives 2 appears on screen as 10 LIVES
					// but is stored here as 2.
					MM25DGame.Vsoptions = new VSOptions()
					{
						GameMode = vsmode,
						LivesLimit = lives,
						playerpush = push,
						PointsLimit = point,
						PowerUps = drops,
						StartingWeapons = startwithweapons,
						TimeLimit = timelimit
					};

					// The stage select is built with the game's current MultiplayerMode and loaded
					// through the loading screen.
					LoadingScreen.Load(MM25DGame.ScreenManager, true,null, new GameScreen[] {   new StageSelectScreen(MM25DGame.Instance.MultiplayerMode)});
				}
			}

            if (input.player == PlayerIndex.One)
            {
                PlayerIndex c;
                
                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.UP, out c)
                    || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Up, null, out c)
                    || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.UP, out c))
                {
                    AudioPlayer.PlaySfx("button_press_a");

					// Moving up skips whichever limit row the mode disables. In point chase, going
					// from row 5 to 4 jumps on to 3; in death match, going from row 6 to 5 jumps
					// on to 4.
					selectedoption = selectedoption - 1;

					if (selectedoption == 4 && vsmode == 1)
						selectedoption = selectedoption - 1;

					if (selectedoption == 5 && vsmode == 0)
						selectedoption = selectedoption - 1;

					// The selection stops at the top row rather than wrapping.
					if (selectedoption < 0) 
						selectedoption = 0;

                }

                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.DOWN, out c)
                    || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Down, null, out c)
                    || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.DOWN, out c))
                {
					// Mirrors the up case: in point chase 3 goes to 4 and then skips to 5; in
					// death match 4 goes to 5 and then skips to 6.
					selectedoption = selectedoption + 1;
					AudioPlayer.PlaySfx("button_press_a");

					if (selectedoption == 4 && vsmode == 1)
						selectedoption = selectedoption + 1;

					if (selectedoption == 5 && vsmode == 0)
						selectedoption = selectedoption + 1;

					// The selection stops at OK rather than wrapping.
					if (selectedoption > 7) 
						selectedoption = 7;
                }
            }

            if (input.player == PlayerIndex.One)
            {
                // Net horizontal direction. Pressing left and right in the same frame cancels to
                // 0, so nothing changes and no sound plays.
                int d = 0;
                PlayerIndex c;

                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out c)
                    || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out c)
                    || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out c))
                {
                    d = d + 1;
                }

                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out c)
                    || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out c)
                    || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out c))
                {
                    d = d - 1;
                }
                if (d == 0)
                {
                    return;
                }
                AudioPlayer.PlaySfx("button_press_a");

                // Each case adds d and wraps to the other end of its range. For example, timelimit
                // 0 with left becomes -1 and then 10; 10 with right becomes 11 and then 0. On the
                // OK row nothing changes, but the sound above has already played.
                switch (selectedoption)
                {
				case 0:
					vsmode += d;
					if (vsmode < 0) vsmode = 1;
					if (vsmode > 1) vsmode = 0;
					break;
				case 1:
					startwithweapons += d;
					if (startwithweapons < 0) startwithweapons = 1;
					if (startwithweapons > 1) startwithweapons = 0;
					break;
				case 2:
					timelimit += d;
					if (timelimit < 0) timelimit = 10;
					if (timelimit > 10) timelimit = 0;
					break;
				case 3:
					drops += d;
					if (drops < 0) drops = 3;
					if (drops > 3) drops = 0;
					break;
				case 4:
					lives += d;
					if (lives < 0) lives = 10;
					if (lives > 10) lives = 0;
					break;
				case 5:
					point += d;
					if (point < 0) point = 10;
					if (point > 10) point = 0;
					break;
				case 6:
					push += d;
					if (push < 0) push = 1;
					if (push > 1) push = 0;
					break;

                    default:
                        break;
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
			// The viewport size is re-read every frame, so the background in Draw follows size
			// changes.
			this._width = (int)MM25DGame.Instance.Viewport.Width;
			this._height = (int)MM25DGame.Instance.Viewport.Height;
			float _elapsedTime = (float)gameTime.ElapsedGameTime.Milliseconds;			
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

		public override void UnloadContent(){
			AudioPlayer.Stop();
			base.UnloadContent();
		}

        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {
			// Column centres in overlay coordinates. Every string is centred on its column X and
			// row Y by subtracting half its measured size.
			float leftColumnX = 427;
			float rightColumnX = 918;

			MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
			// Dividing by the overlay scale makes the background fill the viewport once
			// OverlayTransform is applied.
			MM25DGame.SpriteBatch.Draw (_background, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);

			
			//MENU ITEM NAMES-----------------------------

			Vector2 sizetxt;
			sizetxt = spriteFont.MeasureString("GAME MODE");
			MM25DGame.SpriteBatch.DrawString(spriteFont, "GAME MODE", new Vector2(leftColumnX - sizetxt.X / 2, 122 - sizetxt.Y / 2), (selectedoption == 0) ? Color.White : Color.Gray);
			
			sizetxt = spriteFont.MeasureString("STARTING WEAPONS");
			MM25DGame.SpriteBatch.DrawString(spriteFont, "STARTING WEAPONS", new Vector2(leftColumnX - sizetxt.X / 2, 185 - sizetxt.Y / 2), (selectedoption == 1) ? Color.White : Color.Gray);

			sizetxt = spriteFont.MeasureString("TIME LIMIT");
			MM25DGame.SpriteBatch.DrawString(spriteFont, "TIME LIMIT", new Vector2(leftColumnX - sizetxt.X / 2, 249 - sizetxt.Y / 2), (selectedoption == 2) ? Color.White : Color.Gray);

			sizetxt = spriteFont.MeasureString("POWER-UPS");
			MM25DGame.SpriteBatch.DrawString(spriteFont, "POWER-UPS", new Vector2(leftColumnX - sizetxt.X / 2, 312 - sizetxt.Y / 2), (selectedoption == 3) ? Color.White : Color.Gray);

			sizetxt = spriteFont.MeasureString("LIFE LIMIT");
			// The life-limit row can be selected only in death match; otherwise it is always grey,
			// matching the row the up/down handler skips.
			if (vsmode == 0)
				MM25DGame.SpriteBatch.DrawString(spriteFont, "LIFE LIMIT", new Vector2(leftColumnX - sizetxt.X / 2, 376 - sizetxt.Y / 2), (selectedoption == 4) ? Color.White : Color.Gray);
			else
				MM25DGame.SpriteBatch.DrawString(spriteFont, "LIFE LIMIT", new Vector2(leftColumnX - sizetxt.X / 2, 376 - sizetxt.Y / 2), Color.Gray);

			sizetxt = spriteFont.MeasureString("POINT LIMIT");
			// Likewise, point limit can be selected only in point chase.
			if (vsmode == 1)
				MM25DGame.SpriteBatch.DrawString(spriteFont, "POINT LIMIT", new Vector2(leftColumnX - sizetxt.X / 2, 439 - sizetxt.Y / 2), (selectedoption == 5) ? Color.White : Color.Gray);
			else
				MM25DGame.SpriteBatch.DrawString(spriteFont, "POINT LIMIT", new Vector2(leftColumnX - sizetxt.X / 2, 439 - sizetxt.Y / 2), Color.Gray);

			sizetxt = spriteFont.MeasureString("PLAYER PUSH");
			MM25DGame.SpriteBatch.DrawString(spriteFont, "PLAYER PUSH", new Vector2(leftColumnX - sizetxt.X / 2, 502 - sizetxt.Y / 2), (selectedoption == 6) ? Color.White : Color.Gray);
			
			//MENU ITEM VALUES---------------------

			// GAME MODE
			switch (vsmode)
			{
				case 0:
					sizetxt = spriteFont.MeasureString("DEATH MATCH");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "DEATH MATCH", new Vector2(rightColumnX - sizetxt.X / 2, 122 - sizetxt.Y / 2), (selectedoption == 0) ? Color.White : Color.Gray);
					break;
				case 1:
					sizetxt = spriteFont.MeasureString("POINT CHASE");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "POINT CHASE", new Vector2(rightColumnX - sizetxt.X / 2, 122 - sizetxt.Y / 2), (selectedoption == 0) ? Color.White : Color.Gray);
					break;
			}

			// ARROWS! draw only next to the selected option
			switch(selectedoption)
            {
				case 0:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 122 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 122 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 1:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 185 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 185 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 2:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 249 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 249 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 3:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 312 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 312 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 4:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 376 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 376 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 5:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 439 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 439 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
				case 6:
					MM25DGame.SpriteBatch.Draw (_arrow, new Vector2(rightColumnX - 220, 502 - sizetxt.Y / 2), Color.White);
					MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX + 220, 502 - sizetxt.Y / 2), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
					break;
            }


			// STARTING WEAPON
			switch (this.startwithweapons)
			{
				case 0:
					sizetxt = spriteFont.MeasureString("BUSTER");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "BUSTER", new Vector2(rightColumnX - sizetxt.X / 2, 185 - sizetxt.Y / 2), (selectedoption == 1) ? Color.White : Color.Gray);
					break;
				case 1:
					sizetxt = spriteFont.MeasureString("ALL WEAPONS");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "ALL WEAPONS", new Vector2(rightColumnX - sizetxt.X / 2, 185 - sizetxt.Y / 2), (selectedoption == 1) ? Color.White : Color.Gray);
					break;


			}

			// TIME LIMIT
			if (this.timelimit == 0)
			{
				sizetxt = spriteFont.MeasureString("NONE");
				MM25DGame.SpriteBatch.DrawString(spriteFont, "NONE", new Vector2(rightColumnX - sizetxt.X / 2, 249 - sizetxt.Y / 2), (selectedoption == 2) ? Color.White : Color.Gray);
			}
			else
			{
				int rightcloumntemp = timelimit;
				string txttemp = rightcloumntemp + " MIN";
				sizetxt = spriteFont.MeasureString(txttemp);
				MM25DGame.SpriteBatch.DrawString(spriteFont, txttemp, new Vector2(rightColumnX - sizetxt.X / 2, 249 - sizetxt.Y / 2), (selectedoption == 2) ? Color.White : Color.Gray);
			}

			// POWER-UPS
			switch (drops)
			{
				case 0:
					sizetxt = spriteFont.MeasureString("NONE");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "NONE", new Vector2(rightColumnX - sizetxt.X / 2, 312 - sizetxt.Y / 2), (selectedoption == 3) ? Color.White : Color.Gray);
					break;
				case 1:
					sizetxt = spriteFont.MeasureString("ALL");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "ALL", new Vector2(rightColumnX - sizetxt.X / 2, 312 - sizetxt.Y / 2), (selectedoption == 3) ? Color.White : Color.Gray);
					break;
				case 2:
					sizetxt = spriteFont.MeasureString("WEAPON ENERGY");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "WEAPON ENERGY", new Vector2(rightColumnX - sizetxt.X / 2, 312 - sizetxt.Y / 2), (selectedoption == 3) ? Color.White : Color.Gray);
					break;
				case 3:
					sizetxt = spriteFont.MeasureString("LIFE ENERGY");
					MM25DGame.SpriteBatch.DrawString(spriteFont, "LIFE ENERGY", new Vector2(rightColumnX - sizetxt.X / 2, 312 - sizetxt.Y / 2), (selectedoption == 3) ? Color.White : Color.Gray);
					break;
			}

			// LIVES

			if (lives == 0)
			{
				sizetxt = spriteFont.MeasureString("NONE");
				MM25DGame.SpriteBatch.DrawString(spriteFont, "NONE", new Vector2(rightColumnX - sizetxt.X / 2, 376 - sizetxt.Y / 2), (selectedoption == 4) ? Color.White : Color.Gray);
			}
			else
			{
				// The displayed life count is the index times five, so 1 shows 5 LIVES and 10
				// shows 50 LIVES.
				int rightcloumntemp = lives*5;
				string txttemp = rightcloumntemp + " LIVES";
				sizetxt = spriteFont.MeasureString(txttemp);
				MM25DGame.SpriteBatch.DrawString(spriteFont, txttemp, new Vector2(rightColumnX - sizetxt.X / 2, 376 - sizetxt.Y / 2), (selectedoption == 4) ? Color.White : Color.Gray);
			}
			
			// POINTS
			
			if (this.point == 0)
			{
				sizetxt = spriteFont.MeasureString("NONE");
				MM25DGame.SpriteBatch.DrawString(spriteFont, "NONE", new Vector2(rightColumnX - sizetxt.X / 2, 439 - sizetxt.Y / 2), (selectedoption == 5) ? Color.White : Color.Gray);
			}
			else
			{
				// Points scale the same way: the default 2 shows 10 POINTS.
				int rightcloumntemp = point * 5;
				string txttemp = rightcloumntemp + " POINTS";
				sizetxt = spriteFont.MeasureString(txttemp);
				MM25DGame.SpriteBatch.DrawString(spriteFont, txttemp, new Vector2(rightColumnX - sizetxt.X / 2, 439 - sizetxt.Y / 2), (selectedoption == 5) ? Color.White : Color.Gray);
			}

			// PLAYER PUSH

			if (this.push == 0)
			{
				sizetxt = spriteFont.MeasureString("YES");
				MM25DGame.SpriteBatch.DrawString(spriteFont, "YES", new Vector2(rightColumnX - sizetxt.X / 2, 502 - sizetxt.Y / 2), (selectedoption == 6) ? Color.White : Color.Gray);
			}
			else
			{
				sizetxt = spriteFont.MeasureString("NO");
				MM25DGame.SpriteBatch.DrawString(spriteFont, "NO", new Vector2(rightColumnX - sizetxt.X / 2, 502 - sizetxt.Y / 2), (selectedoption == 6) ? Color.White : Color.Gray);
			}


			//GUARDAR Y SALIR
			sizetxt = spriteFont.MeasureString("OK");
			// OK is not in either column; it is centred on a fixed x of 1010 below the settings
			// rows.
			MM25DGame.SpriteBatch.DrawString(spriteFont, "OK", new Vector2(910 + 100 - sizetxt.X / 2, 598 - sizetxt.Y / 2), (selectedoption == 7) ? Color.White : Color.Gray);

			MM25DGame.SpriteBatch.End();
			base.Draw(gameTime);


        }
    }

}
