/*
 * Fades the screen to black and, once fully opaque, tears down the current play session and picks
 * the next screen according to the USE value given at construction. Update raises the opacity
 * every frame, and DrawAfterEverythingElse paints a full-viewport black quad at that opacity. When
 * opacity reaches 1, rumble is stopped, explosion effects are removed, menus are hidden and
 * configuration is saved before the branch for the chosen use runs. Most branches unwind the
 * ScreenManager stack down to the StageScreen with Peek and Pop, then push a results, game-over,
 * cutscene, loading or stage-select screen, and several rebuild MM25DGame.Instance.Players for
 * that screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    public class FadeToBlackPopUp : GameScreen
    {
	    /// <summary>
	    /// Fade progress used as the alpha of the black quad; starts at 0 and is not clamped, so on
	    /// the frame that crosses 1 it can be slightly above 1.
	    /// </summary>
	    private float _opacity;
	    public float Opacity
	    {
		    get {return _opacity;}
		    set {_opacity = value;}
	    }
	    /// <summary>
	    /// Set once in the constructor; selects which branch of Update runs after the fade
	    /// completes.
	    /// </summary>
	    private USE _use;
		private Texture2D _gameOver;
		private string rob1;
		private string rob2;
	    public FadeToBlackPopUp(USE use)
	    {
		    _use = use;

		    // Not a popup, so ScreenManager.Update marks every screen below this one as covered
		    // while it is active.
		    IsPopup = false;
			_gameOver = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/mm25d_gameover_001");
	    }

	    public override void LoadContent()
	    {
		    base.LoadContent();
	    }

	    public override void HandleInput(InputState input)
	    {
		    base.HandleInput(input);
	    }
	    public override void UnloadContent()
	    {
		    base.UnloadContent();
	    }

	    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	    {
		    base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// Elapsed milliseconds divided by 1000 in VERSUS (about a one-second fade) or 3000
			// otherwise (about three seconds). At 60 fps a frame is about 16 ms, so VERSUS adds
			// about 0.016 per frame and reaches 1 after roughly 62 frames.
			_opacity += (float)gameTime.ElapsedGameTime.Milliseconds / (MM25DGame.Instance.Gametype == GameType.VERSUS ? 1000.0f : 3000.0f);

		    if (_opacity >= 1)
		    {
				// Robot names are read here, before the DEATH branch removes robots, and are used
				// for its versus result; player 2 falls back to an empty string when only one
				// player exists.
				string RobotP1 = MM25DGame.Instance.Players[0].Robot.ClassName;
				string RobotP2 = MM25DGame.Instance.Players.Count > 1 ? MM25DGame.Instance.Players[1].Robot.ClassName : "";
				// stop the rumble
				PCInput.PCGamepadManager.StopRumble(PlayerIndex.One);
				PCInput.PCGamepadManager.StopRumble(PlayerIndex.Two);
				// remove explosion effefcts
				List<ExplosionEffect> _effects = new List<ExplosionEffect>();
				foreach (GameComponent component in MM25DGame.Instance.Components)
				{
					// Exact type match, so subclasses of ExplosionEffect are not gathered.
					if (component.GetType().Equals(typeof(ExplosionEffect)))
					{
						_effects.Add(component as ExplosionEffect);
					}
					if (component is Menu)
					{
						(component as Menu).Hide();
					}
				}
				for (int k = 0; k < _effects.Count; k++)
				{
					_effects[k].Remove();
				}
				// save data
				Configuration.Save();
				// pop winning screen
				if (_use == USE.ENDOFLEVELREMATCH)
				{
					MM25DGame.ScreenManager.Pop();
				}
				if (_use == USE.VSENDLIVES)
				{
					// A StageScreen must be somewhere on the stack, since Peek indexes the last
					// screen and would fail once the stack is empty.
					while (MM25DGame.ScreenManager.Peek().GetType() != typeof
						(StageScreen))
					{
						MM25DGame.ScreenManager.Pop();
					}
					string Vs = "Draw";
					// Winner by remaining lives only when versus GameMode is 0; equal lives or any
					// other mode leave "Draw". E.g. lives1 3 and lives2 1 give player 1's robot
					// class name.
					if (MM25DGame.Vsoptions.GameMode == 0)
					{
						if (Configuration.Data.Save.lives1 > Configuration.Data.Save.lives2)
						{
							Vs = MM25DGame.Instance.Players[0].Robot.ClassName;
						}
						else if (Configuration.Data.Save.lives1 < Configuration.Data.Save.lives2)
						{
							Vs = MM25DGame.Instance.Players[1].Robot.ClassName;
						}
					}
					// vs results last
					MM25DGame.ScreenManager.Pop();
					MM25DGame.ScreenManager.AddScreen(new VSResultsScreen
						(MM25DGame.Instance, Vs), PlayerIndex.One);
				}
				if (_use == USE.VSENDPOINTS)
				{
					while (MM25DGame.ScreenManager.Peek().GetType() != typeof
						(StageScreen))
					{
						MM25DGame.ScreenManager.Pop();
					}
					string Vs = "Draw";
					// Winner by points only when GameMode is 1; this reads Players[1], so it needs
					// two players.
					if (MM25DGame.Vsoptions.GameMode == 1)
					{
						if (MM25DGame.Instance.Players[0].Points > MM25DGame.Instance.Players[1].Points)
						{
							Vs = MM25DGame.Instance.Players[0].Robot.ClassName;
						}
						else if (MM25DGame.Instance.Players[0].Points < MM25DGame.Instance.Players[1].Points)
						{
							Vs = MM25DGame.Instance.Players[1].Robot.ClassName;
						}
					}
					// vs results last
					MM25DGame.ScreenManager.Pop();
					MM25DGame.ScreenManager.AddScreen(new VSResultsScreen
						(MM25DGame.Instance, Vs), PlayerIndex.One);

				}
			    // Only robots still alive are removed; the robot that died is left as it is and is
			    // checked below.
			    if (_use == USE.DEATH)
			    {
				    // remove all players
				    for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
				    {
					    if (MM25DGame.Instance.Players[k].Robot.Life > 0)
						    MM25DGame.Instance.Players[k].Robot.Remove();
				    }
					// deduct lives
				    if (!Globals.KhatCheats[3])
				    {
						// Outside versus both counters drop together; in versus only the player
						// whose robot has Life <= 0 loses one, player 1 checked first, and a
						// counter equal to Int16.MaxValue is never decremented.
						if (MM25DGame.Instance.Gametype != GameType.VERSUS)
						{
							Configuration.Data.Save.lives1--;
							Configuration.Data.Save.lives2--;
						}
						else
						{
							if (MM25DGame.Instance.Players[0].Robot.Life <= 0)
							{
								if (Configuration.Data.Save.lives1 != Int16.MaxValue)
									Configuration.Data.Save.lives1--;
							}
							else if (Configuration.Data.Save.lives2 != Int16.MaxValue)
								Configuration.Data.Save.lives2--;
						}
				    }

				    // Game over when either counter is below zero, e.g. NORMAL with lives1 going
				    // from 0 to -1; otherwise the else branch restarts the stage.
				    if (Configuration.Data.Save.lives1 < 0 || Configuration.Data.Save.lives2 < 0)
				    {
					    // reset lives
						if (Globals.KhatCheats[1])
						{
							Configuration.Data.Save.lives1 = 30;
							Configuration.Data.Save.lives2 = 30;
						}
						else if (MM25DGame.Instance.Gametype != GameType.VERSUS)
						{
							switch (MM25DGame.Instance.Difficulty)
							{
								case StageSelectScreen.Difficulty.EASY:
									Configuration.Data.Save.lives1 = 9;
									Configuration.Data.Save.lives2 = 9;
									break;
								case StageSelectScreen.Difficulty.NORMAL:
									Configuration.Data.Save.lives1 = 4;
									Configuration.Data.Save.lives2 = 4;
									break;
								case StageSelectScreen.Difficulty.HARD:
									Configuration.Data.Save.lives1 = 2;
									Configuration.Data.Save.lives2 = 2;
									break;
							}
						}
						Configuration.Save();
						// unload stage
						while (MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen))
						{
							MM25DGame.ScreenManager.Pop();
						}
						// The stage is unloaded while its StageScreen is on top, then popped; the
						// stageScreen reference stays in use for StageName below.
						StageScreen stageScreen = MM25DGame.ScreenManager.Peek() as StageScreen;
						stageScreen.stage.Unload();
						MM25DGame.ScreenManager.Pop();
						// game over
						if (MM25DGame.Instance.Gametype == GameType.VERSUS)
						{
							// Uses the robot names captured before robots were removed, comparing
							// lives for mode 0 and points for any other mode.
							if (MM25DGame.Vsoptions.GameMode == 0)
							{
								string Vs = "Draw";
								if (MM25DGame.Vsoptions.GameMode == 0)
								{
									if (Configuration.Data.Save.lives1 > Configuration.Data.Save.lives2)
									{
										Vs = RobotP1;
									}
									else if (Configuration.Data.Save.lives1 < Configuration.Data.Save.lives2)
									{
										Vs = RobotP2;
									}
								}
								MM25DGame.ScreenManager.AddScreen(new VSResultsScreen(MM25DGame.Instance, Vs), PlayerIndex.One);
							}
							else
							{
								string Vs = "Draw";
								if (MM25DGame.Vsoptions.GameMode == 1)
								{
									if (MM25DGame.Instance.Players[0].Points > MM25DGame.Instance.Players[1].Points)
									{
										Vs = RobotP1;
									}
									else if (MM25DGame.Instance.Players[0].Points < MM25DGame.Instance.Players[1].Points)
									{
										Vs = RobotP2;
									}
								}
								MM25DGame.ScreenManager.AddScreen(new VSResultsScreen(MM25DGame.Instance, Vs), PlayerIndex.One);
							}
						}
						else
						{
							// Non-versus game over shows GameOverScreen for this stage with no
							// controlling player.
							MM25DGame.ScreenManager.AddScreen(new GameOverScreen(MM25DGame.Instance, stageScreen.StageName()), null);
						}
						// remove me
						ExitScreen();
					}
					else
					{
						// Lives remain: this popup exits and the stage restarts at
						// StageScreen.Instance's current section, without popping the StageScreen.
						ExitScreen();
						StageScreen.Instance.stage.StartAtSection(StageScreen.Instance.CurrentSection);
					}
				}
				if (_use == USE.ENDOFLEVEL)
				{
					string toDefeat = null;
					Configuration.Save();
					// Stage name, robot names and TempEnergy are read before the stage is unloaded
					// and the players are removed just below.
					while (MM25DGame.ScreenManager.Peek().GetType() != typeof(StageScreen))
					{
						MM25DGame.ScreenManager.Pop();
					}
					StageScreen stageScreen = MM25DGame.ScreenManager.Peek() as StageScreen;
					string stage = stageScreen.StageName();
					string rp1 = MM25DGame.Instance.Players[0].RobotName;
					string rp2 = null;
					// rp2 stays null unless the mode is MULTIPLAYER.
					if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
						rp2 = MM25DGame.Instance.Players[1].RobotName;
					Globals.TempEnergyP1 = MM25DGame.Instance.Players[0].TempEnergy;
					if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
						Globals.TempEnergyP2 = MM25DGame.Instance.Players[1].TempEnergy;
					stageScreen.stage.Unload();
					MM25DGame.ScreenManager.Pop();
					// remove players
					for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
					{
						MM25DGame.Instance.Players[k].Remove();
					}

					// True when StageScreen.RobotDefeated reports this stage as already beaten;
					// then no defeatedStages flag is set and no boss cutscene follows.
					bool alrDef = false;
					// defeated flag
					if (stage != null)
					{
						if (StageScreen.RobotDefeated(stage))
						{
							alrDef = true;
						}
					}
					if (stage != null && !alrDef)
					{
						// The part of the stage name before the first underscore is taken as the
						// robot name. Any such part containing MAN after ToUpper becomes toDefeat,
						// so "SplashWoman" qualifies too; only the eight listed names set a
						// defeatedStages slot, at the indexes written, not in list order.
						string[] parse = stage.Split('_');
						if (parse[0].ToUpper().Contains("MAN"))
						{
							toDefeat = parse[0];
						}
						if (parse[0].Equals("ShadowMan"))
							Configuration.Data.Save.defeatedStages[0] = true;
						else if (parse[0].Equals("SnakeMan"))
							Configuration.Data.Save.defeatedStages[1] = true;
						else if (parse[0].Equals("TornadoMan"))
							Configuration.Data.Save.defeatedStages[7] = true;
						else if (parse[0].Equals("PharaohMan"))
							Configuration.Data.Save.defeatedStages[3] = true;
						else if (parse[0].Equals("StarMan"))
							Configuration.Data.Save.defeatedStages[5] = true;
						else if (parse[0].Equals("QuickMan"))
							Configuration.Data.Save.defeatedStages[6] = true;
						else if (parse[0].Equals("TimeMan"))
							Configuration.Data.Save.defeatedStages[2] = true;
						else if (parse[0].Equals("SplashWoman"))
							Configuration.Data.Save.defeatedStages[8] = true;

					}
					if (stage != null)
					{
						// time attack mode
						if (Globals._TimeAttackSettings.IsTimeAttack == 1)
						{
							MM25DGame.ScreenManager.AddScreen(new TimeAttackScreen(MM25DGame.Instance), null);
							ExitScreen();
							Globals.ScreenShake = false;
							for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
							{
								MM25DGame.Instance.Players[k].Remove();
							}
							MM25DGame.Instance.Players.Clear();
						}
						else
						{
							// wahwee cutscene
							if (stage.Contains("Wily"))
							{
								// Takes the character right after "Wily" as the cutscene number,
								// e.g. "Wily3" gives 3; this assumes the name starts with "Wily"
								// followed by a digit, otherwise Substring or int.Parse throws.
								int wcutsceneno = int.Parse(stage.Substring(4, 1));
								// Numbers below 5 rebuild the players from the saved robot
								// choices, carrying TempEnergy over, and load the Wahwee cutscene;
								// 5 or more loads EndingScreen with the robot names read before
								// teardown.
								if (wcutsceneno < 5)
								{
									Globals.ScreenShake = false;
									MM25DGame.Instance.Players.Clear();
									Player p1 = new Player();
									p1.PlayerIndex = 0;
									p1.TempEnergy = Globals.TempEnergyP1;
									p1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
									MM25DGame.Instance.Players.Add(p1);
									if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
									{
										Player p2 = new Player();
										p2.PlayerIndex = 1;
										p2.TempEnergy = Globals.TempEnergyP2;
										p2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
										MM25DGame.Instance.Players.Add(p2);
									}
									AudioPlayer.PLAYINGTIME = 80;
									LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new WahweeCutsceneScreen(MM25DGame.Instance, wcutsceneno));
									ExitScreen();
								}
								else
								{
									LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new EndingScreen(rp1, rp2));
								}
							}
							else if (stage.Contains("BeforeFortressCutscene"))
							{
								// Loads cutscene 0 and rebuilds the players from the saved robot
								// choices, without carrying TempEnergy over.
								LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new WahweeCutsceneScreen(MM25DGame.Instance, 0));
								ExitScreen();
								Globals.ScreenShake = false;
								for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
								{
									MM25DGame.Instance.Players[k].Remove();
								}
								MM25DGame.Instance.Players.Clear();
								Player p1 = new Player();
								p1.PlayerIndex = 0;
								p1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
								MM25DGame.Instance.Players.Add(p1);
								if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
								{
									Player p2 = new Player();
									p2.PlayerIndex = 1;
									p2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
									MM25DGame.Instance.Players.Add(p2);
								}
							}
							else if (!alrDef && toDefeat != null && !stage.Contains("Challenge") && !stage.Contains("Spark"))
							{
								LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, "BossDefeatedCutscene", toDefeat));
								ExitScreen();
								Globals.ScreenShake = false;
								for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
								{
									MM25DGame.Instance.Players[k].Remove();
								}
								MM25DGame.Instance.Players.Clear();
								Player p1 = new Player();
								p1.PlayerIndex = 0;
								p1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
								MM25DGame.Instance.Players.Add(p1);
								if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
								{
									Player p2 = new Player();
									p2.PlayerIndex = 1;
									p2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
									MM25DGame.Instance.Players.Add(p2);
								}
							}
							else
							{
								// Challenge stages return to the title screen with the extras menu
								// shown; any other stage clears the players and opens stage select
								// in the current multiplayer mode.
								if (stage.Contains("Challenge"))
								{
									// back to title
									MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
									Menu_Extras.Show(null);
								}
								else
								{
									// remove players
									for (int k = 0; k < MM25DGame.Instance.Players.Count; k++)
									{
										MM25DGame.Instance.Players[k].Remove();
									}
									MM25DGame.Instance.Players.Clear();
									MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode), null);
									return;
								}
							}
						}
					}
				}
		    }
	    }
	    /// <summary>
	    /// A 1x1 black texture is stretched over the viewport and tinted (1,1,1,_opacity). With
	    /// SpriteBatch's default premultiplied blending, the black texel times that tint gives
	    /// (0,0,0,a), so a of 0.5 halves the brightness below and 1 gives solid black.
	    /// </summary>
	    public override void DrawAfterEverythingElse(GameTime gameTime)
	    {
			//get texture
			Texture2D texture = new Texture2D(MM25DGame.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);//Size of one
			Color[] colour = new[] { Color.Black };//Color (has to be in an array)
			texture.SetData(colour, 0, texture.Width * texture.Height);//Set the data to the texture
			//draw the quad
			MM25DGame.SpriteBatch.Begin();
			MM25DGame.SpriteBatch.Draw(texture, new Rectangle(0, 0, MM25DGame.Instance.Viewport.Width, MM25DGame.Instance.Viewport.Height), new Color(1f, 1f, 1f, _opacity));// <- Destination draw
			MM25DGame.SpriteBatch.End();
			// Disposed only after End, because SpriteBatch in its default deferred mode does its
			// drawing at End.
			texture.Dispose();
			base.Draw(gameTime);
	    }
    }
}
