/*
 * Runs the credits. Three layers of stars drift right at different speeds while a centered list of
 * credit lines scrolls upward, and when reached from the ending screen the ending art fades in
 * over them. The constructor sets the scroll timing from the previous screen and picks the ending
 * art from the robot names; LoadContent loads sprites, starts music on the title path and builds
 * the list. Update moves the stars, the scroll and the fade, and Draw renders them all in one
 * batch. HandleInput and Update can each replace this screen with a TitleScreen and a menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using MM25D;
using Microsoft.Xna.Framework.Input.Touch;

namespace MM25D
{
    /// <summary>
    /// Scrolls the credits over a moving starfield and fades into the ending art.
    /// </summary>
    public class CreditsScreen : GameScreen
    {
        public enum State { ENDING, CREDITS }
        /// <summary>
        /// These are the star positions per layer; index 0 is drawn with the small sprite, 1 with
        /// the medium and 2 with the large. The array is static, so positions moved by Update carry
        /// over to later CreditsScreen instances.
        /// </summary>
        public static Vector2[][] Stars = new Vector2[][]
        {
            new Vector2[]
            {
                new Vector2(11, 723), new Vector2(108, 234), new Vector2(110, 454), new Vector2(132, 50),
                new Vector2(384, 356), new Vector2(449, 610), new Vector2(560, 167), new Vector2(647, 42),
                new Vector2(723, 444), new Vector2(743, 698), new Vector2(909, 307), new Vector2(996, 54),
                new Vector2(1048, 518), new Vector2(1314, 165), new Vector2(1319, 350), new Vector2(1314, 578)
            },
            new Vector2[]
            {
                new Vector2(28, 87), new Vector2(157, 256), new Vector2(238, 697), new Vector2(382, 509),
                new Vector2(728, 587), new Vector2(782, 242), new Vector2(877, 63), new Vector2(1074, 674),
                new Vector2(1120, 310), new Vector2(1280, 512)
            },
            new Vector2[]
            {
                new Vector2(167, 667), new Vector2(362, 100), new Vector2(460, 345), new Vector2(668, 636),
                new Vector2(1161, 159), new Vector2(1191, 473)
            }
        };

        /// <summary>
        /// These are the per-layer speeds in pixels per millisecond, and Update adds them
        /// cumulatively: layer 0 moves 0.2, layer 1 0.2 + 0.3 = 0.5 and layer 2 0.8 pixels per
        /// millisecond.
        /// </summary>
        public static float[] StarSpeeds = new float[] { 0.2f, 0.3f, 0.3f };



        private static Texture2D _background, small, medium, large;
        /// <summary>
        /// This holds one float per star, in the same shape as Stars, and is sized in the
        /// constructor.
        /// </summary>
        private float[][] timers;
        private SpriteFont spriteFont;
        /// <summary>
        /// ScrollPos stops stepping once it has dropped below endpos.
        /// </summary>
        private int endpos = -4462;
        private int _width, _height;
        private float ScrollPos;
        /// <summary>
        /// _totalElapsed gains targettime on each Update, not the real frame time, so the scroll
        /// pace follows the number of updates.
        /// </summary>
        private float _totalElapsed, targettime = 12.083333f;
        private float lineSpace;
        private float acc;
        /// <summary>
        /// These are the elapsed fade milliseconds at which each of the four fade levels is
        /// reached.
        /// </summary>
        private float[] fadingTimers;
        List<string> credits;
        float _elapsedFading;
        /// <summary>
        /// A value of -1 means fading has started but no level has been reached yet; it counts up
        /// to 3.
        /// </summary>
        int currentFadeLevel = -1;
        bool fading;

        Texture2D endingScreen;

        string prevScreen;
        string robot1;
        string robot2;
        /// <summary>
        /// _Elapsed sums the real frame milliseconds since the screen started updating.
        /// </summary>
        float _Elapsed;

        public CreditsScreen(Game game, string prevScreen, string robot1 = null, string robot2 = null)
            : base()
        {
            // prevScreen must not be null; its value sets targettime, the amount _totalElapsed
            // grows on each Update.
            if (prevScreen.Equals("EndingScreen"))
            {
                targettime = 15.36666666666667f;
            }
            else
            {
                targettime = 10.33333333333333f;
            }


            fadingTimers = new float[4];
            fadingTimers[0] = 1000f;
            fadingTimers[1] = 1500f;
            fadingTimers[2] = 2000f;
            fadingTimers[3] = 2500f;

            // There is one timer array per star layer, each as long as that layer.
            timers = new float[Stars.Length][];

            for (int i = 0; i < Stars.Length; i++)
            {
                timers[i] = new float[Stars[i].Length];
            }

            lineSpace = 5;
            this.prevScreen = prevScreen;
            
            this.robot1 = robot1;
            this.robot2 = robot2;

            // When both robots are given, the co-op art is chosen; otherwise robot1 chooses by
            // name. An unlisted name or a null robot1 leaves endingScreen null.
            if (robot2 != null && robot1 != null)
            {
                this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_coop_wip");
            }
            else if (robot1 != null)
            {
                switch (robot1)
                {
                    case "MegaMan":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_megaman_wip");
                        break;
                    case "ProtoMan":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_protoman_wip");
                        break;
                    case "Bass":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_bass_wip");
                        break;
                    case "Roll":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_roll_wip");
                        break;
                    case "DrLight":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_drlight_wip");
                        break;
                    case "BadBoxArtMegaMan":
                        this.endingScreen = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_art_badboxartmegaman_wip");
                        break;
                }
            }
        }

        /// <summary>
        /// Loads graphics for the stars, the font and the background image.
        /// </summary>
        public override void LoadContent()
        {
            // The star textures are static, so all instances share them.
            small = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Stars/star_small");
            medium = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Stars/star_medium");
            large = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Stars/star_big");
            spriteFont = MM25DGame.Instance.Content.Load<SpriteFont>("Content/Fonts2/Megaman3Font");
            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_megamanbg");

            _width = MM25DGame.Instance.Viewport.Width;
            _height = MM25DGame.Instance.Viewport.Height;
            
            // The credit lines start at y = 768 and move upward from there.
            ScrollPos = 768f;
            
            base.LoadContent();
            // Only the title-screen path starts music here, and Update returns to the title once
            // that music stops.
            if (prevScreen.Equals("TitleScreen"))
            {
                AudioPlayer.Play("YouAreWinnar", false);
            }

            // Each string is one drawn line. Empty strings act as spacer lines, and the run of
            // blanks at the end pushes the closing line below the last name.
            this.credits = new List<string>();

            this.credits.Add("Mega Man 2.5D team");
            this.credits.Add("");
            this.credits.Add("Lead game designer");
            this.credits.Add("Lukas Verhoef");
            this.credits.Add("");
            this.credits.Add("Lead programmer");
            this.credits.Add("Marco Delvane");
            this.credits.Add("");
            this.credits.Add("Designers");
            this.credits.Add("Erik Tamsel");
            this.credits.Add("Owen Farrow / PixelHound");
            this.credits.Add("Niko Harlin / AmberFinch");
            this.credits.Add("");
            this.credits.Add("Level design");
            this.credits.Add("Lukas Verhoef");
            this.credits.Add("");
            this.credits.Add("Music");
            this.credits.Add("Daniel Roark / bytewolf22");
            this.credits.Add("ChipTide7");
            this.credits.Add("Felix Ardent / Stonecrow");
            this.credits.Add("");
            this.credits.Add("Testers");
            this.credits.Add("Erik Tamsel");
            this.credits.Add("Owen Farrow / PixelHound");
            this.credits.Add("Niko Harlin / AmberFinch");
            this.credits.Add("Kevin Doyle / Mr. Pebbles");
            this.credits.Add("Victor Lanza / hyperLANZA");
            this.credits.Add("Casey Milner / Fizzlemoth");
            this.credits.Add("Rob Quill / Dusktalon");
            this.credits.Add("Tomasz Ravel");
            this.credits.Add("");


            this.credits.Add("Special Thanks");
            this.credits.Add("Capcom");
            this.credits.Add("Sprite's INC");
            this.credits.Add("RetroStation");
            this.credits.Add("Keiji Inafune");
            this.credits.Add("QuietBladesIV");
            this.credits.Add("Henrik Valdo");
            this.credits.Add("Simon Brack");
            this.credits.Add("Liam Corrow");
            this.credits.Add("Monty Oum");
            this.credits.Add("Physbuddy");
            this.credits.Add("Kranel42");
            this.credits.Add("retrorumble / Zibbo");
            this.credits.Add("Anders Holm");
            this.credits.Add("Gregor Lasko");
            this.credits.Add("Gamerdude9");
            this.credits.Add("framedropper");
            this.credits.Add("Vortexa");
            this.credits.Add("NateQL");
            this.credits.Add("moxie");
            this.credits.Add("Solvane");
            this.credits.Add("TheQuietTinker");
            this.credits.Add("Pyke");
            this.credits.Add("Saga Lindqvist");
            this.credits.Add("Brent Ollis");
            this.credits.Add("Jolt");
            this.credits.Add("Kaveru");
            this.credits.Add("Surgeon");
            this.credits.Add("Valor");
            this.credits.Add("Gate Guard");
            this.credits.Add("stagerunner789");
            this.credits.Add("wyrmgreen");
            this.credits.Add("Nolan Pike");
            this.credits.Add("Ivar Berglund");
            this.credits.Add("Curtis Hale");
            this.credits.Add("Benny Benny");
            this.credits.Add("Diego Fuentes");
            this.credits.Add("Otavio Reis");
            this.credits.Add("Morgan Blythe");
            this.credits.Add("Rowan Fisk");
            this.credits.Add("Dr. Light");
            this.credits.Add("Goran Petrak");
            this.credits.Add("Colin Ashby");
            this.credits.Add("Elliot Crane");
            this.credits.Add("Ivy Thorne / sundaymage");
            this.credits.Add("Quintaro");
            this.credits.Add("Wade Kessler");
            this.credits.Add("Arnold Weiss");
            this.credits.Add("Calvin Tan");
            this.credits.Add("R.T. Roca");
            this.credits.Add("elsathebright");
            this.credits.Add("some_other");
            this.credits.Add("BattleNapkins");
            this.credits.Add("Pennyz2210");
            this.credits.Add("Maplefox");
            this.credits.Add("Rafael Couto");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");
            this.credits.Add("");

            // The closing line is added for every previous screen except the title screen.
            if (!this.prevScreen.Equals("TitleScreen"))
            {
                this.credits.Add("Thank you for playing!");
            }
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Coming from the ending screen, input is accepted only after the music has stopped;
            // from any other screen it is accepted at once.
            if (!prevScreen.Equals("EndingScreen") || !AudioPlayer.IsMusicPlaying())
            {
                PlayerIndex playerIndex;
                if (input.IsNewKeyPress(Keys.Enter, null, out playerIndex) || input.IsNewKeyPress(Keys.Escape, null, out playerIndex) || MM25DGame.ScreenManager.PressStartOrShoot())
                {
                    MM25DGame.ScreenManager.Pop();
                    MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);

                    // After returning to the title, the ending path opens the main menu and every
                    // other path opens the extras menu.
                    if (this.prevScreen.Equals("EndingScreen"))
                    {
                        Menu_Main.Show(null);
                    }
                    else
                    {
                        Menu_Extras.Show(null);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // This is the millisecond component of the frame time, which is the whole value for
            // frames under a second.
            float miliSeconds = gameTime.ElapsedGameTime.Milliseconds;

            //Estimate the position in the song
            _Elapsed += miliSeconds;

            // The title-screen path ends itself when its music stops. This check runs on every
            // Update, and after the pop the rest of the method still runs for this frame.
            if (!AudioPlayer.IsMusicPlaying() && prevScreen.Equals("TitleScreen"))
            {
                MM25DGame.ScreenManager.Pop();
                MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
                Menu_Extras.Show(null);
            }
            acc += gameTime.ElapsedGameTime.Milliseconds;
            acc -= targettime;
            // _totalElapsed grows by targettime on each call; with 12.083333 it reaches 36.25
            // after three calls, which crosses the 32 threshold used below.
            _totalElapsed += targettime;
            // From the ending screen, the fade starts once _Elapsed passes 1000 * 120 + 500 * 27 +
            // 250 = 133750 milliseconds.
            if (_Elapsed > (1000 * 120 + 500 * 27 + 250) && prevScreen.Equals("EndingScreen"))
            {
                fading = true;
            }
            // The fade level rises by at most one step per Update, when _elapsedFading reaches the
            // next threshold: 1000 ms gives level 0 and 2500 ms gives level 3.
            if (fading && currentFadeLevel < 3)
            {
                _elapsedFading += miliSeconds;
                if (_elapsedFading >= fadingTimers[currentFadeLevel + 1])
                {
                    currentFadeLevel++;
                }
            }

            for (int i = 0; i < Stars.Length; i++)
            {
                for (int j = 0; j < Stars[i].Length; j++)
                {
                    // The wrap check runs before the move, so a star passes 1368 for one frame and
                    // then restarts at x = -20 with its Y kept.
                    if (Stars[i][j].X > 1368f)
                    {
                        Stars[i][j] = new Vector2(-20, Stars[i][j].Y);
                    }

                    // The three checks stack, so each layer gets its own speed plus those of the
                    // layers before it. In a 16 ms frame, layer 0 moves 3.2 pixels and layer 2
                    // moves 0.8 * 16 = 12.8 pixels.
                    if (i >= 0)
                    {
                        Stars[i][j] += new Vector2(StarSpeeds[0] * gameTime.ElapsedGameTime.Milliseconds, 0);
                    }

                    if (i >= 1)
                    {
                        Stars[i][j] += new Vector2(StarSpeeds[1] * gameTime.ElapsedGameTime.Milliseconds, 0);
                    }

                    if (i >= 2)
                    {
                        Stars[i][j] += new Vector2(StarSpeeds[2] * gameTime.ElapsedGameTime.Milliseconds, 0);
                    }

                }
            }

            // At most one 1.4-pixel step is taken per Update, once 32 units have built up, and any
            // surplus carries over. The step still runs while ScrollPos is at or above endpos, so
            // it can end just below it. Going from 768 to -4462 is 5230 pixels, or about 3736
            // steps.
            if (_totalElapsed >= 32 && ScrollPos >= endpos)
            {
                ScrollPos -= 1.4f;
                _totalElapsed -= 32;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Stops whatever AudioPlayer is playing when the screen is unloaded.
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
                // NonPremultiplied blending makes the alpha byte set on the ending-art tint fade
                // that art. OverlayTransform applies to everything drawn in this batch.
                MM25DGame.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);

                for (int j = 0; j < Stars[0].Length; j++)
                {
                    MM25DGame.SpriteBatch.Draw(small, Stars[0][j], Color.White);
                }
                for (int j = 0; j < Stars[1].Length; j++)
                {
                    MM25DGame.SpriteBatch.Draw(medium, Stars[1][j], Color.White);
                }
                for (int j = 0; j < Stars[2].Length; j++)
                {
                    MM25DGame.SpriteBatch.Draw(large, Stars[2][j], Color.White);
                }
                
                // Each line is centered on x = 684 by subtracting half its measured width. Its y
                // is ScrollPos plus its index times the sum of its own measured height and
                // lineSpace, so lines of equal height are evenly spaced.
                for (int i = 0; i < this.credits.Count; i++)
                {
                    string credit = this.credits[i];
                    Vector2 spriteSize = spriteFont.MeasureString(credit);
                    MM25DGame.SpriteBatch.DrawString(spriteFont,
                       credit,
                       new Vector2(684f - spriteSize.X / 2, ScrollPos + (((spriteSize.Y + lineSpace) * i))),
                       Color.White);
                }
            if (fading)
            {
                Color f = Color.White;
                // The levels map to alpha 0, 64, 128, 194 and 255; level -1 keeps the art
                // invisible until the first threshold is reached.
                switch (currentFadeLevel)
                {
                    case -1:
                        f.A = (byte)(0);
                        break;
                    case 0:
                        f.A = (byte)(64);
                        break;
                    case 1:
                        f.A = (byte)(128);
                        break;
                    case 2:
                        f.A = (byte)(194);
                        break;
                    case 3:
                        f.A = (byte)(255);
                        break;
                }
                // The viewport size is divided by OverlayScale to give the art's size in the
                // coordinates that OverlayTransform works in.
                MM25DGame.SpriteBatch.Draw(endingScreen, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), f);
            }     
            
            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
