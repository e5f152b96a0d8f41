/*
 * Shows a 12-item shop in two rows of six, where saved points buy unlocks that are recorded in the
 * save. HandleInput moves the selection and buys or reopens an item. A purchase also adds a robot
 * to availableRobots or reinitialises the extras or misc menu, then saves. Display indices are
 * translated by LegacySave into slots of the Unlockables array, and every read and write of that
 * array goes through it. After a purchase, or a press on an owned item, a description box opens;
 * input, or Update after five seconds, closes it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    public class UnlockablesScreen : GameScreen
    {
        private Texture2D _background;
        private Texture2D _frame;
        /// <summary>
        /// _iconsSelected holds the SoldOut textures drawn for owned items, and _iconsUnselected
        /// the plain ones for items not yet bought. The highlight itself is shown by tint in Draw.
        /// </summary>
        private Texture2D[] _iconsUnselected;
        private Texture2D[] _iconsSelected;
        private int[] _value;
        private string[] _descriptions;

        private SpriteFont spriteFont;

        /// <summary>
        /// Milliseconds the description box has been open; Update closes it at 5000.
        /// </summary>
        private float _elapsed;
        private bool showingDesc;
        /// <summary>
        /// Display index of the highlighted item: 0 to 5 on the top row, 6 to 11 on the bottom row.
        /// </summary>
        private int selected;

        private const int ITEMSPERROW = 6;

        public UnlockablesScreen(Game game)
        {
            // Point costs by display index. For example, item 4 costs 3 and item 5 costs 1. The
            // length of 12 matches the icon and description arrays.
            _value = new int[] { 1, 1, 1, 1, 3, 1, 3, 3, 3, 1, 1, 1 };
        }


        public override void LoadContent()
        {
            _iconsSelected = new Texture2D[12];
            _iconsUnselected = new Texture2D[12];
            for (int i = 0; i < _iconsSelected.Length; i++)
            {
                // The number in each asset name is the display index, and a SoldOut variant is
                // loaded next to each plain icon.
                _iconsUnselected[i] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Unlockables/UnlockableScreen_" + i);
                _iconsSelected[i] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Unlockables/UnlockableScreen_" + i + "SoldOut");
            }
            _frame = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Unlockables/UnlockablesScreen_ItemDescriptionBox");
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman2Font");
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Unlockables/UnlockablesScreen");

            _elapsed = 0;


            base.LoadContent();
            AudioPlayer.Play("shop", true);

            // Indexed by display index. Draw splits each text at its line breaks and centres every
            // line on its own.
            _descriptions = new string[12];
            _descriptions[0] = "Dr. Light is now a \nplayable character! ";
            _descriptions[1] = "Roll is now a \nplayable character! ";
            _descriptions[2] = "Bass is now a \nplayable character! ";
            _descriptions[3] = "Bad box art Mega man is now a \nplayable character!";
            _descriptions[4] = "You can now find a tough \nchallenge stage in the extras menu!";
            _descriptions[5] = "You can now find Spark Man's stage \nin the extras menu!";
            _descriptions[6] = "Mega Man can now use his charge shot\nattack! Toggle it on or off \nin options > misc's menu";
            _descriptions[7] = "Proto Man can now use his shield while \njumping to deflect projectiles! \nToggle it on or off in options > misc's menu";
            _descriptions[8] = "Bass can now use his speed dash!\nHis dash is now like the Megaman 9/10 style!\nToggle it on or off in options > misc's menu";
            _descriptions[9] = "You can now view the \ngallery in the extras menu!";
            _descriptions[10] = "You can now use different\ngraphical filters. You can find them\nin the options menu";
            _descriptions[11] = "Energy Balancer has been unlocked!\n Toggle it on or off in options > misc's menu";
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            PlayerIndex playerIndex;

            // Only player one can leave, and only with no description open. An open box is closed
            // by the branch at the end of this method instead.
            if (input.IsNewKeyPress(Keys.Escape, null, out playerIndex) || ScreenManager.PressCancelOrJump())
            {
                if (input.player != PlayerIndex.One) return;
                if (!showingDesc)
                {
                    // The shop is popped and a new TitleScreen pushed in its place, with the
                    // extras menu shown over it.
                    MM25DGame.ScreenManager.Pop();
                    MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
                    Menu_Extras.Show(null);
                }
            }

            if (!showingDesc)
            {
                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.UP, out playerIndex) || (input.player == PlayerIndex.One && input.IsNewKeyPress(Keys.Up, null, out playerIndex)))
                {
                    // Up subtracts a row. On the top row the result is negative and is undone
                    // silently, so 3 becomes -3 and goes back to 3, while 9 becomes 3.
                    selected -= ITEMSPERROW;
                    if (selected < 0) selected += ITEMSPERROW;
                    else AudioPlayer.PlaySfx("button_press_a");
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.DOWN, out playerIndex) || (input.player == PlayerIndex.One && input.IsNewKeyPress(Keys.Down, null, out playerIndex)))
                {
                    // Down adds a row and is undone if the result leaves the 12 items: 3 becomes
                    // 9, but 9 would become 15 and so stays 9.
                    selected += ITEMSPERROW;
                    if (selected >= _descriptions.Length) selected -= ITEMSPERROW;
                    else AudioPlayer.PlaySfx("button_press_a");
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.RIGHT, out playerIndex) || (input.player == PlayerIndex.One && input.IsNewKeyPress(Keys.Right, null, out playerIndex)))
                {
                    // Right stops at the last item of each row, indices 5 and 11, so it never
                    // moves into the next row.
                    if (selected != ITEMSPERROW - 1 && selected != _descriptions.Length - 1)
                    {
                        AudioPlayer.PlaySfx("button_press_a");
                        selected++;
                    }
                }

                if (input.IsNewKeyPress(input.player, Configuration.inputButtons.LEFT, out playerIndex) || (input.player == PlayerIndex.One && input.IsNewKeyPress(Keys.Left, null, out playerIndex)))
                {
                    // Left stops at the first item of each row, indices 0 and 6.
                    if (selected != 0 && selected != ITEMSPERROW && selected != _descriptions.Length)
                    {
                        AudioPlayer.PlaySfx("button_press_a");
                        selected--;
                    }
                }

                if (ScreenManager.PressStartOrShoot(input.player))
                {

                    // An owned item only reopens its description. The save slot comes from
                    // LegacySave, not from the display index.
                    if (Configuration.Data.Save.Unlockables[LegacySave(selected)])
                    {
                        showingDesc = true;
                        _elapsed = 0;
                        return;

                    }
                    else
                    {
                        // A purchase needs points at least equal to the cost. On success, the item
                        // is marked, its side effect applied, the cost deducted and the save
                        // written before the description opens.
                        if (Configuration.Data.Save.points >= _value[selected])
                        {
                            AudioPlayer.PlaySfx("unlockable_buy");
                            Configuration.Data.Save.Unlockables[LegacySave(selected)] = true;

                            // Items 0 to 3 add a robot name, which TitleScreen's background choice
                            // also checks. The other items call Init on the extras menu or the
                            // misc menu.
                            switch (selected)
                            {
                                case 0:
                                    Configuration.Data.Save.availableRobots.Add("DrLight");
                                    break;
                                case 1:
                                    Configuration.Data.Save.availableRobots.Add("Roll");
                                    break;
                                case 2:
                                    Configuration.Data.Save.availableRobots.Add("Bass");
                                    break;
                                case 3:
                                    Configuration.Data.Save.availableRobots.Add("BadBoxArtMegaMan");
                                    break;
                                case 4:
                                case 5:
                                case 9:
                                    Menu_Extras.Init();
                                    break;
                                case 6:
                                case 7:
                                case 8:
                                case 10:
                                case 11:
                                    Menu_Misc.Init();
                                    break;
                            }

                            Configuration.Data.Save.points -= (short)_value[selected];
                            Configuration.Save();
                            showingDesc = true;
                            _elapsed = 0;
                            return;
                        }
                        else
                        {
                            AudioPlayer.PlaySfx("error_select");
                        }

                    }

                }

            }
            else
            {
                // While the box is open, cancel or confirm closes it and the selection keys are
                // ignored.
                if (this.ScreenManager.PressCancelOrJump() || this.ScreenManager.PressStartOrShoot(input.player))
                {
                    showingDesc = false;
                }
            }


        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (showingDesc)
            {
                // Adds this frame's milliseconds, so the box closes on its own after five seconds.
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsed >= 5000) showingDesc = false;
            }
        }

        /// <summary>
        /// Stops the shop music when the screen is removed.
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

        public override void Draw(GameTime gameTime)
        {
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);

            // The background is a fixed 1360 by 768 rectangle, tinted gray behind an open
            // description.
            MM25DGame.SpriteBatch.Draw(_background, new Rectangle(0, 0, 1360, 768), null, showingDesc ? Color.Gray : Color.White);
            // The points line is centred on x 680 by subtracting half its measured width.
            MM25DGame.SpriteBatch.DrawString(spriteFont,
                "Achievement Points: " + Configuration.Data.Save.points,
                new Vector2(680 - spriteFont.MeasureString("Achievement Points: " + Configuration.Data.Save.points).X / 2, 138), Color.White);
            // Top-row icons sit at y 235 and bottom-row icons at y 389, with columns 150 units
            // apart starting at x 243. Item 8 is column 2 of the second row, drawn at (543, 389).
            // The selected item is drawn white and the rest gray.
            for (int i = 0; i < _iconsSelected.Length; i++)
            {
                if (i < ITEMSPERROW)
                {
                    if (Configuration.Data.Save.Unlockables[LegacySave(i)])
                    {
                        MM25DGame.SpriteBatch.Draw(_iconsSelected[i], new Vector2(243 + i * 150, 235), (i == selected) ? Color.White : Color.Gray);
                    }
                    else MM25DGame.SpriteBatch.Draw(_iconsUnselected[i], new Vector2(243 + i * 150, 235), (i == selected) ? Color.White : Color.Gray);
                }
                else
                {
                    if (Configuration.Data.Save.Unlockables[LegacySave(i)])
                    {
                        MM25DGame.SpriteBatch.Draw(_iconsSelected[i], new Vector2(243 + (i - ITEMSPERROW) * 150, 389), (i == selected) ? Color.White : Color.Gray);
                    }
                    else MM25DGame.SpriteBatch.Draw(_iconsUnselected[i], new Vector2(243 + (i - ITEMSPERROW) * 150, 389), (i == selected) ? Color.White : Color.Gray);
                }
            }

            if (showingDesc)
            {
                // The frame is centred on (683, 384) by subtracting half its width and height.
                MM25DGame.SpriteBatch.Draw(_frame, new Vector2(683 - _frame.Width / 2, 384 - _frame.Height / 2), Color.White);
                string[] description = _descriptions[selected].Split('\n');
                for (int i = 0; i < description.Length; i++)
                {
                    MM25DGame.SpriteBatch.DrawString(spriteFont,
                        description[i],
                        new Vector2(683 - spriteFont.MeasureString(description[i]).X / 2, 384 - spriteFont.MeasureString(description[i]).Y * description.Length / 2 + spriteFont.MeasureString(description[i]).Y * i), Color.White);
                }

            }

            MM25DGame.SpriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Maps a display index to its slot in the save's Unlockables array. Inputs 0 to 11 use
        /// every slot exactly once; for example, display 3 goes to slot 8 and display 4 to slot 3.
        /// Index 0, and any value outside 0 to 11, returns 0.
        /// </summary>
        public int LegacySave(int i)
        {
            switch (i)
            {
                default:
                    return 0;
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 8;
                case 4:
                    return 3;
                case 5:
                    return 9;
                case 6:
                    return 5;
                case 7:
                    return 6;
                case 8:
                    return 10;
                case 9:
                    return 4;
                case 10:
                    return 7;
                case 11:
                    return 11;
            }
        }

    }
}
