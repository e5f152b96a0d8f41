/*
 * Lets the player pick one of eight save slots, either to write current progress or to load a
 * slot, using single-player or multiplayer data according to the mode passed in. HandleInput moves
 * the slot cursor and reloads the highlighted slot's preview record into data after each real
 * move. When saving onto a slot that already exists, it runs a yes/no overwrite prompt. Draw shows
 * the slot cursor or the prompt, then a data or no-data panel and, when a record is present, its
 * lives, tanks, difficulty, play time, defeated-stage icons and secret letters. Update only
 * animates the four-frame cursor.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    class SaveLoadScreen : GameScreen
    {
        /// <summary>
        /// Current frame of the four-frame cursor sheets, cycled 0 to 3 by Update; Draw uses it as
        /// a 256-pixel column offset.
        /// </summary>
        int _cursorframe;
        int _height;
        int _width;
        /// <summary>
        /// Milliseconds each cursor frame stays on screen; elapsed carries the leftover time from
        /// one update to the next.
        /// </summary>
        float _cursoranimSpeed = 120.0f;
        float elapsed;

        Texture2D _background;
        Texture2D _nodata;
        Texture2D _data;
        Texture2D _cursor;
        Texture2D _overwrite;
        Texture2D _cursorOW;

        /// <summary>
        /// Overwrite prompt choice: true points at YES, false at NO. It starts on NO and keeps the
        /// last choice when the prompt opens again.
        /// </summary>
        bool cursorYESNO = false;

        /// <summary>
        /// Icons are indexed like defeatedStages. Index 4 is never loaded, and Draw's loops never
        /// read it because they cover 0 to 3 and 5 to 8.
        /// </summary>
        Texture2D[] weapons;
        Texture2D B, O, N, D;

        SpriteFont spriteFont;
        SpriteFont spriteFont2;
        /// <summary>
        /// Highlighted slot, which HandleInput keeps between 0 and 7.
        /// </summary>
        int selected;
        /// <summary>
        /// Preview record of the highlighted slot, reloaded whenever the slot changes or is
        /// written; Draw shows its stats only when it is not null.
        /// </summary>
        SaveFile data;

        /// <summary>
        /// True when the screen writes slots and false when it loads them. It decides the
        /// background, what Start does and which screen Cancel returns to.
        /// </summary>
        bool saving;
        StageSelectScreen.Mode mode;

        /// <summary>
        /// True while the overwrite prompt is open; left, right, Cancel and Start then act on the
        /// prompt instead of the slot row.
        /// </summary>
        bool overwriting;

        public SaveLoadScreen(Game game, bool Saving, StageSelectScreen.Mode MultiplayerMode)
        {
            saving = Saving;
            mode = MultiplayerMode;
            // Nine entries, matching the nine defeatedStages indices that Draw reads.
            weapons = new Texture2D[9];
        }

        public override void LoadContent()
        {
            // The background is the only content that differs between saving and loading.
            if (saving)
            {
                _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/SaveScreen");
            }
            else
            {
                _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/LoadScreen");
            }

            _nodata = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/LoadSaveScreenStaticNoData");
            _data = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/LoadSaveScreenStaticData");

            _cursor = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Screens/LoadSaveCursor");
            _cursorOW = MM25DGame.Instance.Content.Load<Texture2D>("Content/Menus/white_arrow");
            _overwrite = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/LoadScreen_OverwriteCover");

            B = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Screens/hidden_b");
            O = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Screens/hidden_o");
            N = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Screens/hidden_n");
            D = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Screens/hidden_d");
            AudioPlayer.Stop();
            // The save/load music replaces whatever was playing before.
            AudioPlayer.Play("achievement", true);
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;

            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Font");
            spriteFont2 = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman2Font");



            // selected starts at 0, so the first preview is slot 0 of the data set that matches
            // the mode.
            if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                data = Configuration.LoadFileSingle(0);
            }
            else
            {
                data = Configuration.LoadFileMulti(0);
            }

            weapons[0] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/ShadowBlade");
            weapons[1] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/SearchSnake");
            weapons[2] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TimeSlow");
            weapons[3] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/PharaohShot");
            weapons[5] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/StarCrash");
            weapons[6] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/QuickBoomerang");
            weapons[7] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");
            weapons[8] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/LaserTrident");

            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            // Only the first player's input pass drives this screen, but the checks below poll
            // both input objects, so the second pad can also move the cursor.
            if (input.player != Microsoft.Xna.Framework.PlayerIndex.One)
                return;
            PlayerIndex player;
            // Left on the keyboard or on either pad. While the prompt is open it selects YES;
            // otherwise it steps back one slot.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out player) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out player) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out player))
            {
                if (overwriting)
                {
                    AudioPlayer.PlaySfx("menu_select");
                    cursorYESNO = true;
                }
                else
                {
                    selected--;
                    // At slot 0 the cursor stays put without a sound and the preview is not
                    // reloaded; only a real move plays the sound and loads the new slot.
                    if (selected < 0)
                    {
                        selected = 0;
                    }
                    else
                    {
                        AudioPlayer.PlaySfx("menu_select");
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            data = Configuration.LoadFileSingle(selected);
                        }
                        else
                        {
                            data = Configuration.LoadFileMulti(selected);
                        }
                    }
                }
            }else  if(MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out player) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out player) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out player))
            {
                if (overwriting)
                {
                    cursorYESNO = false;
                    AudioPlayer.PlaySfx("menu_select");
                }
                else
                {

                    selected++;
                    // Slots run from 0 to 7, so a press at the last slot is ignored the same way
                    // as a press at the first.
                    if (selected > 7)
                    {
                        selected = 7;
                    }
                    else
                    {
                        AudioPlayer.PlaySfx("menu_select");
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            data = Configuration.LoadFileSingle(selected);
                        }
                        else
                        {
                            data = Configuration.LoadFileMulti(selected);
                        }
                    }
                }
            }

            // Cancel closes the prompt without writing anything. Outside the prompt it leaves the
            // screen: to the title screen after loading, or back to stage select after saving.
            // player holds whatever index the last evaluated key check above wrote into it.
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                if (overwriting)
                {
                    overwriting = false;
                }else
                {
                    // The screen is popped before the next screen is added.
                    MM25DGame.ScreenManager.Pop();
                    if (!saving)
                    {
                        MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), player);
                    }else
                    {
                        MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(mode), player);
                    }

                }
            }

            // Start confirms the current choice, whether that is the prompt answer or the
            // highlighted slot.
            if(MM25DGame.ScreenManager.PressStartOrShoot())
            {
                if(overwriting)
                {
                    overwriting = false;

                    // Only YES writes to the slot; NO just closes the prompt. After writing, the
                    // preview is reloaded from the new slot contents, and its busterOnly and
                    // noetanks flags are copied into Globals.
                    if (cursorYESNO)
                    {
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            AudioPlayer.PlaySfx("menu_open");
                            Configuration.SaveFileSinglePlayer(selected);
                        }
                        else
                        {
                            AudioPlayer.PlaySfx("menu_open");
                            Configuration.SaveFileMultiPlayer(selected);
                        }
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            data = Configuration.LoadFileSingle(selected);
                        }
                        else
                        {
                            data = Configuration.LoadFileMulti(selected);
                        }
                        Globals.busteronly = data.busterOnly;
                        Globals.noetanks = data.noetanks;
                    }
                    // Returning here means base.HandleInput is not called for this press.
                    return;
                }
                else if (!saving)
                {
                    // When loading, a false result from the load call plays an error sound and
                    // leaves the screen open on the same slot.
                    if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                    {
                        if (!Configuration.LoadSaveFileSingle(selected))
                        {
                            AudioPlayer.PlaySfx("error_select");
                            return;
                        }
                    }
                    else
                    {
                        if (!Configuration.LoadSaveFileMulti(selected))
                        {
                            AudioPlayer.PlaySfx("error_select");
                            return;
                        }
                    }

                    // When loading succeeds, the screen is popped and stage select is reached
                    // through a loading screen.
                    MM25DGame.ScreenManager.Pop();
                    LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageSelectScreen(mode));
                }
                else
                {
                    // Saving to an empty slot writes at once without a prompt, calls
                    // Globals.ResetOneShotMan and reloads the preview. Saving to an occupied slot
                    // opens the overwrite prompt instead, and the write waits for a YES.
                    if (!Configuration.FileExists(selected, mode))
                    {
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            AudioPlayer.PlaySfx("menu_open");
                            Configuration.SaveFileSinglePlayer(selected);
                            Globals.ResetOneShotMan();
                        }
                        else
                        {
                            AudioPlayer.PlaySfx("menu_open");
                            Configuration.SaveFileMultiPlayer(selected);
                            Globals.ResetOneShotMan();
                        }
                        if (mode == StageSelectScreen.Mode.SINGLEPLAYER)
                        {
                            data = Configuration.LoadFileSingle(selected);
                        }
                        else
                        {
                            data = Configuration.LoadFileMulti(selected);
                        }
                    }
                    else
                    {
                        overwriting = true;
                        
                    }
                }
            }

            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Adds only the Milliseconds component of the frame time. With the 120 ms period, a
            // running total of 130 advances one frame and keeps 10 ms for the next update.
            elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (elapsed >= _cursoranimSpeed)
            {
                elapsed -= _cursoranimSpeed;
                // Modulo 4 wraps frame 3 back to 0, cycling through the four 256-pixel frames.
                _cursorframe = (_cursorframe + 1) % 4;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void UnloadContent()
        {
            // Stops the save/load music when the screen is unloaded.
            AudioPlayer.Stop();
            base.UnloadContent();
        }

        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {

            Vector2 scale = MM25DGame.Instance.OverlayScale;
            if (scale.X > 1)
                scale.X = 1;
            if (scale.Y > 1)
                scale.Y = 1;
            scale = Vector2.One;
            // All drawing goes through OverlayTransform. Full-screen layers are sized as the
            // viewport divided by OverlayScale; for example, a 1920-wide viewport with a scale of
            // 1.5 gives a 1280-wide rectangle.
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            MM25DGame.SpriteBatch.Draw(_background, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);

            if (overwriting)
            {
                MM25DGame.SpriteBatch.Draw(_overwrite, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);
                // The prompt shows the slot 1-based, so selected 2 reads "OVERWRITE DATA 3 ?". The
                // text is centered on x 684 by subtracting half its measured width.
                Vector2 datanum = spriteFont2.MeasureString("OVERWRITE DATA " + (selected + 1) + " ?");
                MM25DGame.SpriteBatch.DrawString(spriteFont2, "OVERWRITE DATA " + (selected + 1) + " ?", new Vector2(684 - datanum.X / 2, 110), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

                Vector2 yesandnum = spriteFont2.MeasureString("YES                NO");
                MM25DGame.SpriteBatch.DrawString(spriteFont2, "YES                NO", new Vector2(684 - yesandnum.X / 2, 150), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                if (cursorYESNO)
                {
                    // The YES arrow sits 30 pixels left of the start of the YES/NO line. The NO
                    // arrow sits 40 pixels left of where "NO" begins, found by subtracting the
                    // width of "NO" from the line's right end.
                    MM25DGame.SpriteBatch.Draw(_cursorOW, new Vector2(684 - yesandnum.X /2 - 30, 150), new Rectangle(_cursorframe * 256, 0, 256, 256), Color.White);
                }else
                {
                    MM25DGame.SpriteBatch.Draw(_cursorOW, new Vector2(684 + yesandnum.X / 2 - spriteFont2.MeasureString("NO").X - 40, 150), new Rectangle(_cursorframe * 256, 0, 256, 256), Color.White);
                }

            }
            else
            {
                // The slot cursor moves 119 pixels per slot from x 136, so slot 3 is drawn at x
                // 493. The source rectangle picks column _cursorframe from the sheet.
                MM25DGame.SpriteBatch.Draw(_cursor, new Vector2(136 + 119 * selected, 26), new Rectangle(_cursorframe * 256, 0, 256, 256), Color.White);
            }
            // The panel is drawn after the cursor and the prompt, so it sits above them. It is
            // chosen by Configuration.FileExists, not by whether data is null.
            if (!Configuration.FileExists(selected, mode))
            {
                MM25DGame.SpriteBatch.Draw(_nodata, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);
            }else
            {
                MM25DGame.SpriteBatch.Draw(_data, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), Color.White);
            }
            if (data != null)
            {
                MM25DGame.SpriteBatch.DrawString(spriteFont2, data.lives.ToString(), new Vector2(300, 600), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                MM25DGame.SpriteBatch.DrawString(spriteFont2, data.etanks.ToString(), new Vector2(530, 600), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                // The difficulty label is centered on x 430 using its measured width.
                MM25DGame.SpriteBatch.DrawString(spriteFont2, data.difficulty + " MODE", new Vector2(430 - spriteFont2.MeasureString(data.difficulty + " MODE").X/2, 280), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);

                // gametime is in milliseconds. Hours come from integer division by 3,600,000;
                // minutes and seconds come from dividing by 60,000 and 1,000 and taking the
                // remainder by 60, each padded to two digits. For example, 3,725,000 gives
                // 01:02:05. The string is measured first so it can be centered on x 420.
                Vector2 gametimestr = spriteFont2.MeasureString(((int)data.gametime / 3600000).ToString("D2") + ":" +
                    ((int)((data.gametime / (1000d * 60)) % 60)).ToString("D2") + ":" + ((int)((data.gametime / 1000d) % 60)).ToString("D2"));

                MM25DGame.SpriteBatch.DrawString(spriteFont2, ((int)data.gametime / 3600000).ToString("D2") + ":" + ((int)((data.gametime / (1000d * 60)) % 60)).ToString("D2") + ":" + ((int)((data.gametime / 1000d) % 60)).ToString("D2"), new Vector2(420 - gametimestr.X / 2, 450), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);

                //weapon scores
                for (int i = 0; i < 4; i++)
                {
                    // The top row shows icons for indices 0 to 3, spaced 68 pixels apart from x
                    // 670.
                    if (data.defeatedStages[i])
                    {
                        MM25DGame.SpriteBatch.Draw(weapons[i], new Vector2(670 + i * 68, 300), Color.White);
                    }
                }
                // The bottom row covers indices 5 to 8 and uses i - 5 so each icon lines up under
                // the top row.
                for (int i = 5; i < 9; i++)
                {
                    if (data.defeatedStages[i])
                    {
                        MM25DGame.SpriteBatch.Draw(weapons[i], new Vector2(670 + (i-5) * 68, 368), Color.White);
                    }
                }

                //stage key scores
                if (data.secrets[0])
                {
                    // Each of the four secrets flags shows its letter tile; the tiles sit 64
                    // pixels apart starting at x 640.
                    MM25DGame.SpriteBatch.Draw(B, new Vector2(640, 450), Color.White);
                }

                if (data.secrets[1])
                {
                    MM25DGame.SpriteBatch.Draw(O, new Vector2(704, 450), Color.White);
                }

                if (data.secrets[2])
                {
                    MM25DGame.SpriteBatch.Draw(N, new Vector2(768, 450), Color.White);
                }

                if (data.secrets[3])
                {
                    MM25DGame.SpriteBatch.Draw(D, new Vector2(832, 450), Color.White);
                }
            }
            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
