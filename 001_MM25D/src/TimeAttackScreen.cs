/*
 * Runs a menu for setting up a time-attack run and then starts that run. LoadContent loads the
 * textures and music and restores earlier choices from Globals._TimeAttackSettings. HandleInput
 * moves a cursor over eight rows, skipping rows that do not apply to the chosen type and mode, and
 * left/right changes the value of the current row. On confirm it either builds Player objects and
 * loads one StageScreen (practice) or hands off to a StageSelectScreen (live). Draw renders the
 * labels, values, arrows and weapon icons from the same option fields, and the shared state lives
 * in Globals._TimeAttackSettings and Configuration.Data.Save.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    /// <summary>
    /// A menu screen whose option fields are written only by HandleInput and read back by Draw;
    /// shared settings are kept in Globals._TimeAttackSettings rather than on the instance.
    /// </summary>
    public class TimeAttackScreen : GameScreen
    {
        /// <summary>
        /// Maps a stage index to the stage name passed to StageScreen. It is filled only when
        /// practice is confirmed, and its keys follow the same order as the stage array so that
        /// StageOption indexes both.
        /// </summary>
        Dictionary<int, string> _stages = new Dictionary<int, string>();
        /// <summary>
        /// Static, so every instance shares it; each LoadContent call loads it again.
        /// </summary>
        private static Texture2D _background;
        /// <summary>
        /// Holds eight icons, and icon i matches weapon bit i, so WeaponEnabled(i) and the flag 2^i
        /// refer to the icon drawn in slot i.
        /// </summary>
        private static Texture2D[] WeaponIcons;
        SpriteFont spriteFont;
        Texture2D _arrow;
        int _width;
        int _height;
        /// <summary>
        /// Cursor row: 0 game mode, 1 type, 2 E-tanks, 3 stage, 4 player 1, 5 player 2, 6 weapons,
        /// 7 OK. It is clamped to 0..7 and does not wrap.
        /// </summary>
        int selectedoption = 0;
        /// <summary>
        /// 0 means single player and 1 means cooperative; the value wraps between the two.
        /// </summary>
        int GameModeOption;
        /// <summary>
        /// 0 means practice and 1 means live. It is kept equal to
        /// Globals._TimeAttackSettings.IsTimeAttack minus one.
        /// </summary>
        int TimeAttackTypeOption = 0;
        /// <summary>
        /// Wraps within 0..9 and is copied to Globals._TimeAttackSettings.ETankCount on every
        /// change.
        /// </summary>
        int EtanksOption;
        /// <summary>
        /// Index into stage and _stages; it wraps over all 13 entries.
        /// </summary>
        int StageOption = 0;
        /// <summary>
        /// Index of the weapon icon under the cursor on row 6; it wraps within 0..7.
        /// </summary>
        int WeaponOption = 0;
        /// <summary>
        /// Index into chars and into Configuration.Data.Save.availableRobots; both share the same
        /// order because chars is copied from that list.
        /// </summary>
        int Player1Option;
        int Player2Option;
        /// <summary>
        /// A snapshot of the available robots taken in LoadContent. Draw indexes it with both
        /// player options, so it needs at least one entry.
        /// </summary>
        private string[] chars;

        /// <summary>
        /// Display names in stage order. Indices 0 to 7 are the regular stages and 8 to 12 are the
        /// castle stages, which HandleInput handles separately with its StageOption &lt; 8 test.
        /// </summary>
        String[] stage =
		{
            "Shadow Man",
            "Pharaoh Man",
            "Quick Man",
            "Snake Man",
            "Tornado Man",
            "Time Man",
            "Star Man",
            "Splash Woman",
            "Wily Castle 1",
            "Wily Castle 2",
            "Wily Castle 3",
            "Wily Castle 4",
            "Wily Castle 5",
		};

        /// <summary>
        /// Each time the screen is built, the run timer is reset and every stage is marked not
        /// defeated, so a time-attack run starts from a clean save state.
        /// </summary>
        public TimeAttackScreen(Game game)
        {
            Globals.timeInStage = 0;
            for (int i = 0; i < Configuration.Data.Save.defeatedStages.Length; ++i)
            {
                Configuration.Data.Save.defeatedStages[i] = false;
            }
        }

        /// <summary>
        /// Loads assets, starts the menu music and sets the option fields. On the first entry it
        /// starts in practice; on later entries it restores the previous choices.
        /// </summary>
        public override void LoadContent()
        {
            // The font and screen images come from Content, while the weapon icons below come from
            // BaseContent.
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman1Font");
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/TimeAttackScreen");
            _arrow = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/VsSettingScreenArrow");
            // The viewport size is cached here and refreshed each frame in Update, because Draw
            // uses it to size the background.
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            // The array order must match the weapon flag bits, because HandleInput toggles bit
            // 2^WeaponOption and Draw tests WeaponEnabled(i) for icon i.
            WeaponIcons = new Texture2D[8];
            WeaponIcons[0] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/ShadowBlade");
            WeaponIcons[1] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/SearchSnake");
            WeaponIcons[2] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/TimeSlow");
            WeaponIcons[3] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/PharaohShot");
            WeaponIcons[4] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/StarCrash");
            WeaponIcons[5] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/QuickBoomerang");
            WeaponIcons[6] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");
            WeaponIcons[7] = MM25DGame.Instance.BaseContent.Load<Texture2D>("Content/Sprites/Weapons/Icons/LaserTrident");
            base.LoadContent();
            // The jingle plays once and the looping track is queued after it. UnloadContent stops
            // both.
            AudioPlayer.Play("achievement", false);
            AudioPlayer.addSongToQueue("achievement_loop", true);
            // An IsTimeAttack value of 0 marks a fresh entry (the cancel path resets it to 0).
            // Setting it to 1 selects practice, which matches TimeAttackTypeOption's default of 0.
            if (Globals._TimeAttackSettings.IsTimeAttack == 0)
            {
                Globals._TimeAttackSettings.IsTimeAttack = 1;
            }
            else
            {
                // The menu index is the mode's integer value minus one. The player options and the
                // weapon flags are not restored here: the player choices start again at 0, and the
                // weapon flags keep whatever is already stored in the settings.
                GameModeOption = (int)MM25DGame.Instance.MultiplayerMode - 1;
                TimeAttackTypeOption = Globals._TimeAttackSettings.IsTimeAttack - 1;
                EtanksOption = Globals._TimeAttackSettings.ETankCount;
            }
            // A copy, so later changes to availableRobots do not change the menu's list until
            // LoadContent runs again.
            chars = Configuration.Data.Save.availableRobots.ToArray();
            // Every run started from this menu uses normal difficulty and four lives for each
            // player, whatever was set before.
            MM25DGame.Instance.Difficulty = StageSelectScreen.Difficulty.NORMAL;
            Configuration.Data.Save.lives1 = 4;
            Configuration.Data.Save.lives2 = 4;
        }

        /// <summary>
        /// Handles the buttons for back, confirm and toggle, then up/down for row movement, then
        /// left/right for value changes. The left/right block returns early when there is no net
        /// horizontal press.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Only player one's InputState is handled. The second pad can still move the cursor
            // because the checks below poll input2 with PlayerIndex.Two.
            if (input.player == PlayerIndex.Two) return;
            base.HandleInput(input);
            // Back leaves the menu, clears the time-attack settings and returns to the title
            // screen.
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                MM25DGame.ScreenManager.Pop();
                // A reset to 0 makes the next LoadContent take the fresh-entry branch instead of
                // restoring these choices.
                Globals._TimeAttackSettings.IsTimeAttack = 0;
                Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.None;
                Globals._TimeAttackSettings.ETankCount = 0;

                // The title screen is added after Pop, so it takes the place of this screen.
                MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance));
            }
            else if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                // On the weapons row, confirm toggles the weapon under the cursor in and out of
                // the allowed set.
                if (selectedoption == 6)
                {
                    // The flag is 2 raised to the weapon index. For example, WeaponOption 3 gives
                    // Math.Pow(2, 3) = 8.0, which is cast to the flag with value 8.
                    WeaponModifierFlags f = (WeaponModifierFlags)(int)Math.Pow(2, WeaponOption);
                    // If the weapon is currently enabled, its bit is cleared; otherwise it is set,
                    // so each press flips the weapon.
                    if (Globals._TimeAttackSettings.WeaponEnabled(WeaponOption))
                    {
                        Globals._TimeAttackSettings.WeaponFlags &= ~f;
                    }
                    else
                    {
                        Globals._TimeAttackSettings.WeaponFlags |= f;
                    }
                    AudioPlayer.PlaySfx("vs_point");
                }
                // OK row: confirm starts the run that matches the chosen type.
                if (selectedoption == 7)
                {
                    // Practice: this branch builds the Player list and the stage-name table
                    // itself, then jumps straight to the chosen stage.
                    if (TimeAttackTypeOption == 0)
                    {
                        #region practice
                        // Single player adds one Player and uses the stage names with the
                        // _singleplayer suffix.
                        if (GameModeOption == 0)
                        {
                            // Only this single-player branch writes Globals.robotp1.
                            Globals.robotp1 = Player1Option;

                            MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.SINGLEPLAYER;
                            Player _player = new Player();
                            _player.PlayerIndex = 0;
                            // The robot is looked up in availableRobots rather than in chars; the
                            // index matches because chars is a copy of that list.
                            _player.RobotName = Configuration.Data.Save.availableRobots[Player1Option];
                            MM25DGame.Instance.Players.Add(_player);
                            // The keys 0 to 12 follow the order of the stage array, so StageOption
                            // picks the stage whose name is shown.
                            _stages.Add(0, "ShadowMan_singleplayer");
                            _stages.Add(1, "PharaohMan_singleplayer");
                            _stages.Add(2, "QuickMan_singleplayer");
                            _stages.Add(3, "SnakeMan_singleplayer");
                            _stages.Add(4, "TornadoMan_singleplayer");
                            _stages.Add(5, "TimeMan_singleplayer");
                            _stages.Add(6, "StarMan_singleplayer");
                            _stages.Add(7, "SplashWoman_singleplayer");
                            _stages.Add(8, "Wily1_singleplayer");
                            _stages.Add(9, "Wily2_singleplayer");
                            _stages.Add(10, "Wily3_singleplayer");
                            _stages.Add(11, "Wily4_singleplayer");
                            _stages.Add(12, "Wily5_singleplayer");

                        }
                        else
                        {
                            MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.MULTIPLAYER;

                            // Two players on the same robot are refused with an error sound, and
                            // confirm does nothing more. MultiplayerMode has already been set by
                            // then.
                            if (Player1Option == Player2Option)
                            {
                                AudioPlayer.PlaySfx("error_select");
                                return;
                            }

                            // Cooperative play adds two Players with PlayerIndex 0 and 1 and uses
                            // the stage names without a suffix.
                            Player _player1 = new Player();
                            _player1.PlayerIndex = 0;
                            _player1.RobotName = Configuration.Data.Save.availableRobots[Player1Option];
                            MM25DGame.Instance.Players.Add(_player1);
                            Player _player2 = new Player();
                            _player2.PlayerIndex = 1;
                            _player2.RobotName = Configuration.Data.Save.availableRobots[Player2Option];
                            MM25DGame.Instance.Players.Add(_player2);
                            _stages.Add(0, "ShadowMan");
                            _stages.Add(1, "PharaohMan");
                            _stages.Add(2, "QuickMan");
                            _stages.Add(3, "SnakeMan");
                            _stages.Add(4, "TornadoMan");
                            _stages.Add(5, "TimeMan");
                            _stages.Add(6, "StarMan");
                            _stages.Add(7, "SplashWoman");
                            _stages.Add(8, "Wily1");
                            _stages.Add(9, "Wily2");
                            _stages.Add(10, "Wily3");
                            _stages.Add(11, "Wily4");
                            _stages.Add(12, "Wily5");
                        }
                        // Regular stages (indices 0 to 7) load with the current weapon flags.
                        if (StageOption < 8)
                            LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, _stages[StageOption]));
                        else
                        {
                            // Castle stages (indices 8 to 12) always get every weapon, overwriting
                            // the choices made on the weapons row, and are loaded with the first
                            // LoadingScreen flag set to false.
                            Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.AllWeaponsAvailable;
                            LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, _stages[StageOption]));
                        }
                        #endregion
                    }
                    else
                    {
                        // Live: only the mode is set here; the players are picked later through
                        // StageSelectScreen.
                        if (GameModeOption == 0)
                        {
                            MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.SINGLEPLAYER;
                        }
                        else
                        {
                            MM25DGame.Instance.MultiplayerMode = StageSelectScreen.Mode.MULTIPLAYER;

                            if (Player1Option == Player2Option)
                            {
                                AudioPlayer.PlaySfx("error_select");
                                return;
                            }
                        }
                        // Both robot choices are stored even in single player, where Player2Option
                        // stays at whatever value it last had.
                        Globals.robotp1 = Player1Option;
                        Globals.robotp2 = Player2Option;
                        // Live runs clear the weapon and E-tank settings, so values chosen earlier
                        // in practice do not carry over.
                        Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.None;
                        Globals._TimeAttackSettings.ETankCount = 0;

                        // The chosen mode is passed to StageSelectScreen, which takes over instead
                        // of a fixed stage.
                        LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageSelectScreen(MM25DGame.Instance.MultiplayerMode));
                    }
                }
            }
            // Up/down moves the cursor. Rows that do not apply to the current type and mode are
            // jumped over, so the cursor never rests on them.
            if (input.player == PlayerIndex.One)
            {
                PlayerIndex pIndex;
                // Any one of the player-one button, the keyboard arrow or the second pad's button
                // counts as a press.
                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.UP, out pIndex) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Up, null, out pIndex) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.UP, out pIndex))
                {
                    AudioPlayer.PlaySfx("button_press_a");
                    // After the step up, the checks below skip hidden rows. For example, in live
                    // single player, moving up from OK (7) reaches 6, which the first test turns
                    // into 4, so the cursor lands on player 1.
                    selectedoption--;
                    // The tests run in order, and each one sees the result of the ones before it.
                    if (selectedoption == 6 && TimeAttackTypeOption == 1 && GameModeOption == 0) selectedoption -= 2;
                    if (selectedoption == 5 && TimeAttackTypeOption == 0 && GameModeOption == 0) selectedoption -= 1;
                    if (selectedoption == 6 && TimeAttackTypeOption == 1 && GameModeOption == 1) selectedoption -= 1;
                    if (selectedoption == 3 && TimeAttackTypeOption == 1) selectedoption -= 2;
                    // The cursor stops at the top row rather than wrapping.
                    if (selectedoption < 0) selectedoption = 0;
                }
                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.DOWN, out pIndex) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Down, null, out pIndex) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.DOWN, out pIndex))
                {
                    // Mirror of the up rules. In live, moving down from row 1 reaches 2, which
                    // becomes 4 (E-tanks and stage are skipped). In live single player, moving
                    // down from 4 reaches 5, which becomes 7.
                    selectedoption++;
                    AudioPlayer.PlaySfx("button_press_a");
                    // In practice single player, only row 5 is skipped (5 becomes 6). In live
                    // cooperative play, only the weapons row is skipped (6 becomes 7).
                    if (selectedoption == 2 && TimeAttackTypeOption == 1) selectedoption += 2;
                    if (selectedoption == 5 && TimeAttackTypeOption == 1 && GameModeOption == 0) selectedoption += 2;
                    if (selectedoption == 5 && TimeAttackTypeOption == 0 && GameModeOption == 0) selectedoption += 1;
                    if (selectedoption == 6 && TimeAttackTypeOption == 1 && GameModeOption == 1) selectedoption += 1;
                    // The cursor stops at OK rather than wrapping.
                    if (selectedoption > 7) selectedoption = 7;
                }
            }
            // Left/right changes the value of the current row. Pressing both in the same frame
            // cancels out to 0.
            if (input.player == PlayerIndex.One)
            {
                PlayerIndex pIndex;
                // The net direction: +1 for right, -1 for left, 0 for none or both.
                int increment = 0;
                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out pIndex) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out pIndex) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out pIndex))
                {
                    increment++;
                }
                if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out pIndex) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out pIndex) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out pIndex))
                {
                    increment--;
                }
                // Returning here skips the click sound; nothing else in the method follows.
                if (increment == 0) return;
                AudioPlayer.PlaySfx("button_press_a");
                // Rows 6 and 7 have their own actions on confirm; row 6 also uses left/right to
                // move between weapon icons.
                switch (selectedoption)
                {
                    default:
                        break;
                    case 0://game mode
                        GameModeOption += increment;
                        if (GameModeOption < 0) GameModeOption = 1;
                        if (GameModeOption > 1) GameModeOption = 0;
                        break;
                    case 1://time attack type
                        // The type only toggles between 0 and 1, and IsTimeAttack is set to the
                        // new value plus one.
                        TimeAttackTypeOption += increment;
                        // From 0, right gives 1 and left gives -1; both end as live (1) with
                        // IsTimeAttack 2. The next test then sees 1 and leaves it alone.
                        if (TimeAttackTypeOption < 0 || TimeAttackTypeOption == 1)
                        {
                            TimeAttackTypeOption = 1;
                            Globals._TimeAttackSettings.IsTimeAttack = 2;
                        }
                        // From 1, right gives 2 and left gives 0; both end as practice (0) with
                        // IsTimeAttack 1.
                        if (TimeAttackTypeOption > 1 || TimeAttackTypeOption == 0)
                        {
                            Globals._TimeAttackSettings.IsTimeAttack = 1;
                            TimeAttackTypeOption = 0;
                        }
                        break;
                    case 2://etank count
                        // For example, 9 plus 1 wraps to 0 and 0 minus 1 wraps to 9; the result is
                        // stored in the settings at once.
                        EtanksOption += increment;
                        if (EtanksOption < 0) EtanksOption = 9;
                        if (EtanksOption > 9) EtanksOption = 0;
                        Globals._TimeAttackSettings.ETankCount = EtanksOption;
                        break;
                    case 3://stage select
                        // With 13 stages, 12 plus 1 wraps to 0 and 0 minus 1 wraps to 12.
                        StageOption += increment;
                        if (StageOption < 0) StageOption = stage.Length - 1;
                        if (StageOption > (stage.Length - 1)) StageOption = 0;
                        break;
                    case 4://p1 select
                        Player1Option += increment;
                        // The range follows the snapshot taken in LoadContent. With three robots,
                        // 2 plus 1 wraps to 0.
                        if (Player1Option < 0) Player1Option = chars.Length - 1;
                        if (Player1Option > (chars.Length - 1)) Player1Option = 0;
                        break;
                    case 5://p2 select
                        Player2Option += increment;
                        if (Player2Option < 0) Player2Option = chars.Length - 1;
                        if (Player2Option > (chars.Length - 1)) Player2Option = 0;
                        break;
                    case 6:
                        // The range 0..7 matches the eight weapon icons and flag bits.
                        WeaponOption += increment;
                        if (WeaponOption < 0) WeaponOption = 7;
                        if (WeaponOption > 7) WeaponOption = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps the cached viewport size current for Draw, then runs the base update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            int timeSpan = gameTime.ElapsedGameTime.Milliseconds;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Stops the jingle and the looping track started in LoadContent.
        /// </summary>
        public override void UnloadContent()
        {
            AudioPlayer.Stop();
            base.UnloadContent();
        }

        public override void reAppear()
        {
            base.reAppear();
        }

        /// <summary>
        /// Draws the menu in overlay space: labels, the arrows on the current row, the current
        /// values, OK, and the weapon icons. It reads only the option fields and the shared weapon
        /// flags.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // leftColumnX is the x position of the labels' center, and rightColumnX is the x
            // position of the values' center. Both are in overlay space, not screen pixels.
            float leftColumnX = 427f;
            float rightColumnX = 918f;
            Vector2 stringDimensions;

            // Immediate sort mode draws each item in call order, so later text and icons appear
            // over the background.
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            // The size is the viewport divided by OverlayScale, which turns screen size into the
            // overlay units that the other coordinates use.
            MM25DGame.SpriteBatch.Draw(_background,
                new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)),
                null,
                Color.White
                );
            // Each label is centred on leftColumnX and on its row's y (122, 185, 249, 312, 376,
            // 440, 504) by subtracting half its measured size. The selected row is white and the
            // others are grey.
            stringDimensions = spriteFont.MeasureString("GAME MODE");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "GAME MODE", new Vector2(leftColumnX - (stringDimensions.X / 2), 122 - (stringDimensions.Y / 2)), (selectedoption == 0) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("TIME ATTACK TYPE");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "TIME ATTACK TYPE", new Vector2(leftColumnX - (stringDimensions.X / 2), 185 - (stringDimensions.Y / 2)), (selectedoption == 1) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("E-TANKS");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "E-TANKS", new Vector2(leftColumnX - (stringDimensions.X / 2), 249 - (stringDimensions.Y / 2)), (selectedoption == 2) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("STAGE");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "STAGE", new Vector2(leftColumnX - (stringDimensions.X / 2), 312 - (stringDimensions.Y / 2)), (selectedoption == 3) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("PLAYER 1");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "PLAYER 1", new Vector2(leftColumnX - (stringDimensions.X / 2), 376 - (stringDimensions.Y / 2)), (selectedoption == 4) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("PLAYER 2");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "PLAYER 2", new Vector2(leftColumnX - (stringDimensions.X / 2), 440 - (stringDimensions.Y / 2)), (selectedoption == 5) ? Color.White : Color.Gray);
            stringDimensions = spriteFont.MeasureString("WEAPONS");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "WEAPONS", new Vector2(leftColumnX - (stringDimensions.X / 2), 504 - (stringDimensions.Y / 2)), (selectedoption == 6) ? Color.White : Color.Gray);
            // Arrows are drawn 220 units to each side of the value column, only for rows 0 to 5.
            // Their y uses stringDimensions from the last label measured, WEAPONS.
            switch (selectedoption)
            {
                default:
                    break;
                case 0:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 122 - (stringDimensions.Y / 2)), Color.White);
                    // The right arrow is the same texture flipped horizontally, so it points the
                    // other way.
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 122 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f
                        );
                    break;
                case 1:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 185 - (stringDimensions.Y / 2)), Color.White);
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 185 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                    break;
                case 2:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 249 - (stringDimensions.Y / 2)), Color.White);
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 249 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                    break;
                case 3:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 312 - (stringDimensions.Y / 2)), Color.White);
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 312 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                    break;
                case 4:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 376 - (stringDimensions.Y / 2)), Color.White);
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 376 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                    break;
                case 5:
                    //triangolino
                    MM25DGame.SpriteBatch.Draw(_arrow, new Vector2(rightColumnX - 220, 440 - (stringDimensions.Y / 2)), Color.White);
                    MM25DGame.SpriteBatch.Draw(_arrow,
                        new Vector2(rightColumnX + 220, 440 - (stringDimensions.Y / 2)),
                        null,
                        Color.White, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
                    break;
            }
            // Each value is centred on rightColumnX at the same y as its label.
            switch (GameModeOption)
            {
                case 0:
                    stringDimensions = spriteFont.MeasureString("Singleplayer");
                    MM25DGame.SpriteBatch.DrawString(spriteFont, "Single player", new Vector2(rightColumnX - (stringDimensions.X / 2), 122 - (stringDimensions.Y / 2)), (selectedoption == 0) ? Color.White : Color.Gray);
                    break;
                case 1:
                    stringDimensions = spriteFont.MeasureString("Cooperative");
                    MM25DGame.SpriteBatch.DrawString(spriteFont, "Cooperative", new Vector2(rightColumnX - (stringDimensions.X / 2), 122 - (stringDimensions.Y / 2)), (selectedoption == 0) ? Color.White : Color.Gray);
                    break;
            }
            switch (TimeAttackTypeOption)
            {
                case 0:
                    stringDimensions = spriteFont.MeasureString("Practice");
                    MM25DGame.SpriteBatch.DrawString(spriteFont, "Practice", new Vector2(rightColumnX - (stringDimensions.X / 2), 185 - (stringDimensions.Y / 2)), (selectedoption == 1) ? Color.White : Color.Gray);
                    break;
                case 1:
                    stringDimensions = spriteFont.MeasureString("Live");
                    MM25DGame.SpriteBatch.DrawString(spriteFont, "Live", new Vector2(rightColumnX - (stringDimensions.X / 2), 185 - (stringDimensions.Y / 2)), (selectedoption == 1) ? Color.White : Color.Gray);
                    break;
            }
            // The E-tank count is drawn as a plain number from 0 to 9.
            int dummy = EtanksOption;
            stringDimensions = spriteFont.MeasureString(dummy.ToString());
            MM25DGame.SpriteBatch.DrawString(spriteFont, dummy.ToString(), new Vector2(rightColumnX - (stringDimensions.X / 2), 249 - (stringDimensions.Y / 2)), (selectedoption == 2) ? Color.White : Color.Gray);
            // StageOption is kept within the array's range by HandleInput, so this lookup stays in
            // bounds.
            stringDimensions = spriteFont.MeasureString(stage[StageOption]);
            MM25DGame.SpriteBatch.DrawString(spriteFont, stage[StageOption], new Vector2(rightColumnX - (stringDimensions.X / 2), 312 - (stringDimensions.Y / 2)), (selectedoption == 3) ? Color.White : Color.Gray);
            // Robot names are drawn as stored, except that a few internal names are replaced with
            // spaced display text. The same mapping is repeated for player 2.
            string character = chars[Player1Option];
            // Both the player-1 and player-2 values are always drawn, even when the cursor skips
            // the player-2 row.
            if (character.Equals("MegaMan")) character = "Mega Man";
            if (character.Equals("ProtoMan")) character = "Proto Man";
            if (character.Equals("DrLight")) character = "Dr Light";
            if (character.Equals("BadBoxArtMegaMan")) character = "Bad box art Mega Man";
            stringDimensions = spriteFont.MeasureString(character);
            MM25DGame.SpriteBatch.DrawString(spriteFont, character, new Vector2(rightColumnX - (stringDimensions.X / 2), 376 - (stringDimensions.Y / 2)), (selectedoption == 4) ? Color.White : Color.Gray);
            character = chars[Player2Option];
            if (character.Equals("MegaMan")) character = "Mega Man";
            if (character.Equals("ProtoMan")) character = "Proto Man";
            if (character.Equals("DrLight")) character = "Dr Light";
            if (character.Equals("BadBoxArtMegaMan")) character = "Bad box art Mega Man";
            stringDimensions = spriteFont.MeasureString(character);
            MM25DGame.SpriteBatch.DrawString(spriteFont, character, new Vector2(rightColumnX - (stringDimensions.X / 2), 440 - (stringDimensions.Y / 2)), (selectedoption == 5) ? Color.White : Color.Gray);
            // OK sits at a fixed position near the bottom right and turns white only when row 7 is
            // selected.
            stringDimensions = spriteFont.MeasureString("OK");
            MM25DGame.SpriteBatch.DrawString(spriteFont, "OK", new Vector2(1010 - (stringDimensions.X / 2), 718 - (stringDimensions.Y / 2)), (selectedoption == 7) ? Color.White : Color.Gray);
            // Icons are laid out in a row from x = 362, each at its texture width plus 17.5 units
            // from the last. For a 32-unit icon, slot 2 sits at 362 + 49.5 × 2 = 461.
            for (int i = 0; i < WeaponIcons.Length; ++i)
            {
                // The icon under the cursor on the weapons row is tinted light blue; otherwise
                // enabled weapons are drawn white and disabled ones grey.
                if (WeaponOption == i && selectedoption == 6)
                    MM25DGame.SpriteBatch.Draw(WeaponIcons[i], new Vector2(362 + (WeaponIcons[i].Width + 17.5f) * i, 543), Color.LightBlue);
                else if (Globals._TimeAttackSettings.WeaponEnabled(i))
                    MM25DGame.SpriteBatch.Draw(WeaponIcons[i], new Vector2(362 + (WeaponIcons[i].Width + 17.5f) * i, 543), Color.White);
                else
                    MM25DGame.SpriteBatch.Draw(WeaponIcons[i], new Vector2(362 + (WeaponIcons[i].Width + 17.5f) * i, 543), Color.Gray);
            }
            // The batch must be ended before base.Draw, so this screen's drawing is finished
            // before the base draw runs.
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
