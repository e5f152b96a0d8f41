/*
 * Shows a scrollable list of achievement cards, five at a time, with a crown on each card that the
 * save data marks as unlocked. The constructor loads one card texture per save-data achievement
 * slot, so the card list and the save array share indices. HandleInput moves the selection and the
 * scroll offset, and Draw reads both to pick which cards to show. Pressing cancel replaces this
 * screen with a new title screen. LoadContent starts the achievement music and UnloadContent stops
 * it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    class AchievementsScreen : GameScreen
    {

        /// <summary>
        /// Viewport size cached in LoadContent; Draw uses it to stretch the background.
        /// </summary>
        int _height;
        int _width;

        Texture2D _background;
        Texture2D _crown;
        

        /// <summary>
        /// Index of the highlighted card, kept between 0 and achievements.Count - 1 by HandleInput.
        /// </summary>
        int selected;
        /// <summary>
        /// Index of the top visible card; HandleInput keeps selected between firstone and firstone
        /// + 4, the five rows Draw shows.
        /// </summary>
        int firstone;
        const int achievementsOnScreen = 5;
        public AchievementsScreen(Microsoft.Xna.Framework.Game game)
        {
            Menu_Extras.Init();
            achievements = new List<Texture2D>();
            for (int i = 0; i < Configuration.Data.Save.Achievements.Length; i++)
            {
                // Texture names are numbered from 0 to match slots in
                // Configuration.Data.Save.Achievements, which Draw indexes with the same i.
                achievements.Add(MM25DGame.Instance.Content.Load<Texture2D>("Content/Achievements/Achievement" + i + "Full"));
            }
            
        }



        public override void LoadContent()
        {
            
            for (int i = 0; i < Configuration.Data.Save.Achievements.Length; i++)
            {
                if (!Configuration.Data.Save.Achievements[i])
                {
                    break;
                }
            }
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/AchievementScreen_bg");
            _crown = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/achievements_crown");
            // Stops whatever was playing, plays the achievement jingle once, then queues its
            // looping track to follow.
            AudioPlayer.Stop();
            AudioPlayer.Play("achievement", false);
            AudioPlayer.addSongToQueue("achievement_loop", true);
            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            // Input is handled only on the call for player one; the checks below read player one's
            // pad, the keyboard and player two's pad themselves.
            if (input.player != PlayerIndex.One)
            {
                return;
            }
            PlayerIndex playerIndexInControl;
            if(MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One,  Configuration.inputButtons.UP, out playerIndexInControl) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Up,null,out playerIndexInControl) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.UP, out playerIndexInControl))
            {
                selected--;
                // At the top of the list the index is clamped and no sound plays, so the click
                // only sounds when the selection really moves.
                if (selected < 0)
                {
                    selected = 0;
                }
                else
                {
                    AudioPlayer.PlaySfx("menu_select");
                }

                // Scrolls up when the selection moves above the visible window.
                if (selected < firstone)
                {
                    firstone = selected;
                }
            }
            else if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.DOWN, out playerIndexInControl) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Down, null, out playerIndexInControl) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.DOWN, out playerIndexInControl))
            {
                selected++;

                if (selected > achievements.Count - 1)
                {
                    selected = achievements.Count - 1;
                }
                else
                {
                    AudioPlayer.PlaySfx("menu_select");
                }
                // Scrolls down when the selection passes the fifth visible row; e.g. with firstone
                // 0 and selected moving from 4 to 5, firstone becomes 1 and cards 1 to 5 are
                // drawn.
                if (selected > firstone + 4)
                {
                    firstone = selected - 4;
                }

            }
            

            if (firstone < 0)
                firstone = 0;


            //Escape pressed back to mainmenu
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.CANCEL, out playerIndexInControl) || MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Escape, null, out playerIndexInControl) || MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.CANCEL, out playerIndexInControl) || MM25DGame.ScreenManager.PressCancelOrJump())
            {
                // Pops this screen and pushes a fresh title screen, handing it the index of the
                // player who pressed cancel.
                MM25DGame.ScreenManager.Pop();
                MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), playerIndexInControl);
                Menu_Extras.Show(null);
            }

            base.HandleInput(input);
        }

            
        

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void UnloadContent()
        {
            // Stops the achievement music when the screen is unloaded.
            AudioPlayer.Stop();
            base.UnloadContent();
        }

        public override void reAppear()
        {
            base.reAppear();
        }
        List<Texture2D> achievements; 
        public override void Draw(GameTime gameTime)
        {
            
            // Left edge in overlay units, 550 left of the screen centre; e.g. a 1280-wide viewport
            // at OverlayScale.X 1 gives 640 - 550 = 90.
            int posX = (int)(MM25DGame.Instance.Viewport.Width / 2 / MM25DGame.Instance.OverlayScale.X - 550);
            int posY = 84;
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            // The background covers the viewport size divided by OverlayScale, because the batch
            // draws through OverlayTransform.
            MM25DGame.SpriteBatch.Draw(_background, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), null, Color.White);
            
            // Draws at most five cards starting at firstone and stops early at the end of the
            // list; each row sits 120 below the previous one, so the third visible card is at y =
            // 84 + 240.
            for (int i = firstone; i < achievementsOnScreen +firstone && i < achievements.Count; i++)
            {
                // The selected card and its crown are drawn untinted, and every other card is
                // tinted gray.
                if (selected == i)
                {
                    MM25DGame.SpriteBatch.Draw(achievements[i], new Vector2(posX, posY + 120 * (i - firstone)), Color.White);
                    if (Configuration.Data.Save.Achievements[i])
                    {
                        // The crown sits 60 in from the card's right edge and 57 below its top.
                        MM25DGame.SpriteBatch.Draw(_crown, new Vector2(posX + achievements[i].Width - 60, posY + 120 * (i - firstone) + 57), Color.White);
                    }
                }
                else
                {
                    MM25DGame.SpriteBatch.Draw(achievements[i], new Vector2(posX, posY + 120 * (i - firstone)), Color.Gray);

                    if (Configuration.Data.Save.Achievements[i])
                    {
                        MM25DGame.SpriteBatch.Draw(_crown, new Vector2(posX + achievements[i].Width - 60, posY + 120 * (i - firstone) + 57), Color.Gray);
                    }
                }
                
            }

            

            MM25DGame.SpriteBatch.End();


            base.Draw(gameTime);
        }
    }
}
