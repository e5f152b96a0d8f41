/*
 * Shows one of 18 full-screen gallery images at a time, with a caption and a navigation overlay.
 * Player one or two can step left or right with wraparound, and cancelling goes back to the title
 * screen with the extras menu open. Images 0 to 10 are always shown, while 11 to 17 are ending
 * artwork, each hidden behind a locked image and the caption "Ending - ???" until the matching
 * entry of the save's defeatedTheGameWith array is set. LoadContent loads all the textures and
 * captions and starts looping music; Update only refreshes the cached viewport size, and
 * UnloadContent stops the music.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    /// <summary>
    /// This Screen lets the player browse the image gallery
    /// </summary>
    class GalleryScreen : GameScreen
    {
        /// <summary>
        /// _images and captions are parallel arrays of 18 entries, both indexed by index.
        /// </summary>
        SpriteFont spriteFont;
        Texture2D[] _images;
        string[] captions;

        //Locked image
        Texture2D locked;

        // Screen size .. stored as ints.
        int _width, _height;

        // Navigation overlay
        Texture2D menu;
        /// <summary>
        /// The selected image, which starts at 0 and is kept in the range 0 to 17 by HandleInput.
        /// </summary>
        int index;

        // Music
        string _musicFile;


        /// <summary>
        /// Construct the gallery screen
        /// </summary>
        public GalleryScreen(Game game)
        {
            // So Shake dont appear
            Globals.ScreenShake = false;
            Globals.robotp1 = 0;
            Globals.robotp2 = 1;
        }


        /// <summary>
        /// Load graphics content for the game
        /// </summary>
        public override void LoadContent()
        {
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>(@"Content/Fonts2/Megaman1Font");
            // Slots 0 to 10 come from img1 to img11, since the file number is i + 1.
            _images = new Texture2D[18];

            for (int i = 0; i < 11; i++)
                _images[i] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Gallery/img" + (i + 1));

            // Slots 11 to 17 are read in Draw against defeatedTheGameWith[index - 11]. For
            // example, index 13 checks flag 2 and shows the Dr. Light artwork.
            _images[11] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_bass_wip");
            _images[12] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_coop_wip");
            _images[13] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_drlight_wip");
            _images[14] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_megaman_wip");
            _images[15] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_protoman_wip");
            _images[16] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_roll_wip");
            _images[17] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_badboxartmegaman_wip");

            captions = new string[18];
            captions[0] = " V1.0 Promo";
            captions[1] = "Beta 4.0 Promo";
            captions[2] = "Beta 3.0 Promo";
            captions[3] = "Beta 2.0 Promo";
            captions[4] = "Bad box art";
            captions[5] = "300 FB likes";
            captions[6] = "Mega saving the day";
            captions[7] = "Roll";
            captions[8] = "Charge shot";
            captions[9] = "Mega Comic";
            captions[10] = "Fan Art";
            captions[11] = "Ending - Bass";
            captions[12] = "Ending - Co-op";
            captions[13] = "Ending - Dr. Light";
            captions[14] = "Ending - Mega Man";
            captions[15] = "Ending - Proto Man";
            captions[16] = "Ending - Roll";
            captions[17] = "Ending - BBAMM";
            
            locked = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Gallery/LockedImage");
            menu = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/Gallery/GAlleryNavigationOverlay");

            _musicFile = "YouAreWinnar";

            // The current music is stopped before the gallery track starts looping.
            AudioPlayer.Stop();
            AudioPlayer.Play(_musicFile, true);
            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;

            base.LoadContent();
        }


        /// <summary>
        /// Browse the images left and right, go back to the extras menu on cancel
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            // Calls whose input.player is not 0 are ignored; the keys of both players are then
            // read directly through input1 and input2.
            if (input.player != 0) return;

            PlayerIndex playerIndex;

            // Left can come from player one's pad, the keyboard Left key or player two's pad, and
            // it wraps from index 0 to 17.
            if (MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out playerIndex) ||
                    MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Left, null, out playerIndex) ||
                    MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.LEFT, out playerIndex))
            {
                    AudioPlayer.PlaySfx("menu_select");
                    index--;
                    if (index < 0) index = 17;
            }
            else if ( MM25DGame.ScreenManager.input1.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out playerIndex) ||
                     MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Right, null, out playerIndex) ||
                    MM25DGame.ScreenManager.input2.IsNewKeyPress(PlayerIndex.Two, Configuration.inputButtons.RIGHT, out playerIndex))
            {
                    // Right wraps from index 17 back to 0.
                    AudioPlayer.PlaySfx("menu_select");
                    index++;
                    if (index > 17) index = 0;
            }

            // playerIndex holds the output of the last IsNewKeyPress call above and is passed to
            // the TitleScreen that replaces this screen.
            if (MM25DGame.ScreenManager.PressCancelOrJump())
            {
                MM25DGame.ScreenManager.Pop();
                MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), playerIndex);
                Menu_Extras.Show(null);
            }

            base.HandleInput(input);
        }


        /// <summary>
        /// Update Menu Screen - run standard update logic then update this screens bg position
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The size is read again on every frame so the full-screen rectangle in Draw follows
            // any resize.
            _width = (int)MM25DGame.Instance.Viewport.Width; // in case we resize
            _height = (int)MM25DGame.Instance.Viewport.Height; // in case we resize

            // Update our base class
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Unload content for this screen
        /// </summary>
        public override void UnloadContent()
        {
            AudioPlayer.Stop();
            base.UnloadContent();
        }


        /// <summary>
        /// Start again
        /// </summary>
        public override void reAppear()
        {
            base.reAppear();
        }


        /// <summary>
        /// Draw the current image and its caption.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Render bg image
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);

            // The caption scale follows OverlayScale but is capped at 1 on each axis; for example,
            // (1.5, 0.8) becomes (1, 0.8).
            Vector2 scale = MM25DGame.Instance.OverlayScale;
            if (scale.X > 1) scale.X = 1;
            if (scale.Y > 1) scale.Y = 1;

            // This local hides the locked texture field, which is why the texture is reached
            // through this.locked below.
            bool locked = false;
            // Indexes 11 to 17 map to save flags 0 to 6, so the free images 0 to 10 never read the
            // save data.
            if (index > 10 && !Configuration.Data.Save.defeatedTheGameWith[index - 11])
                locked = true;

            if(!locked)
                MM25DGame.SpriteBatch.Draw(_images[index],
                        new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)),
                        null, Color.White);
            else
                MM25DGame.SpriteBatch.Draw(this.locked,
                        new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)),
                        null, Color.White);
            
            // The navigation overlay is bottom-aligned to y 768, and the caption is drawn 30 px
            // above that edge.
            MM25DGame.SpriteBatch.Draw(menu, new Vector2(0, 768 - menu.Height), Color.White);

            Vector2 temp = spriteFont.MeasureString(captions[index]);
            if (!locked)
                MM25DGame.SpriteBatch.DrawString(spriteFont, captions[index],
                    new Vector2(20, 768 - 30), Color.White,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
            else
            {
                temp = spriteFont.MeasureString("Ending - ???");
                MM25DGame.SpriteBatch.DrawString(spriteFont, "Ending - ???",
                    new Vector2(20, 768 - 30), Color.White,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }

            MM25DGame.SpriteBatch.End();

            // Draw any components
            base.Draw(gameTime);
        }

    }
}
