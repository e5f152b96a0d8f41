/*
 * Shows the defeated boss's picture sliding in from the right edge, then waits for input before
 * going to stage select. LoadContent picks the picture from the stage name, builds this screen's
 * music lists from its parameter file and calls ChangeMusic. Update advances the slide over one
 * second and, when it ends, disposes the players. HandleInput reacts only once the slide has
 * stopped, and then replaces this screen with a StageSelectScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    /// <summary>
    /// Screen shown after a boss is defeated, sliding the boss picture in.
    /// </summary>
    class BossDefeatedScreen : GameScreen
    {

        public string _stageName;
        private int _height, _width;
        /// <summary>
        /// _pixelsPerDraw is how far the picture's left edge has moved in from the right, from 0 up
        /// to the viewport width.
        /// </summary>
        float _miliSecondsToMove = 1000f, /*Time the background is going to move accross the screen*/ _elapsedmiliSeconds, _pixelsPerDraw;
        /// <summary>
        /// This stays true while the slide runs, turns false once, and blocks input until then.
        /// </summary>
        bool moving = true;

        static Texture2D _background;


        public BossDefeatedScreen(Game game, string stageName)
            : base()
        {
            _stageName = stageName;
        }

        /// <summary>
        /// Loads graphics for the background image.
        /// </summary>
        public override void LoadContent()
        {
            //Split the stage name to get the boss name
            string[] splitStageName = _stageName.Split('_');
            // The boss picture is named by the part of the stage name before the first underscore:
            // "A_B" loads BossDefeated/A, and a name with no underscore is used whole.
            if (splitStageName != null && splitStageName.Length > 0)
            {
                //Load the image with the boss name
                _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/BossDefeated/" + splitStageName[0]);

                _width = MM25DGame.Instance.Viewport.Width;
                _height = MM25DGame.Instance.Viewport.Height;

                _pixelsPerDraw = 0f;

                base.LoadContent();

                string screenpath;

                // GetType().Name gives the runtime class name, so for this class the parameters
                // come from Content/Params/Screens/BossDefeatedScreen.
                screenpath = "Content/Params/Screens/" + GetType().Name;

                MenuScreen = new Screen();
                MenuScreen.Load(screenpath);



                // Each music list gets the parameter file's intro tracks in order, with the loop
                // track appended last; the remix list is built the same way.
                foreach (string s in MenuScreen.ScreenParameters.BGMusic)
    {
        MenuScreen.BGMusic.Add(s);
    }

                MenuScreen.BGMusic.Add(MenuScreen.ScreenParameters.BGMusicLoop);

                foreach (string s in MenuScreen.ScreenParameters.BGMusicRemix)
    {
        MenuScreen.BGMusicRemix.Add(s);
    }

                MenuScreen.BGMusicRemix.Add(MenuScreen.ScreenParameters.BGMusicLoopRemix);

    // ChangeMusic runs only after both lists are filled.
    ChangeMusic();

            }
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            if (!moving)
            {
                PlayerIndex playerIndex;
                if (input.IsNewKeyPress(Keys.Enter, null, out playerIndex) || input.IsNewKeyPress(Keys.Escape, null, out playerIndex) || input.WasSomethingPressed())
                {
                    // The transition is skipped while a StageSelectScreen is on top of the
                    // manager, so another press does not add a second one.
                    if (!(MM25DGame.ScreenManager.Peek() is StageSelectScreen))
                    {
                        AudioPlayer.Stop();
                        MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode), null);
                        this.ExitScreen();
                    }
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (moving)
            {
                _elapsedmiliSeconds += gameTime.ElapsedGameTime.Milliseconds;
                // Past _miliSecondsToMove the slide stops. The clock is clamped and the players
                // are disposed and cleared. The method then returns before base.Update and before
                // _pixelsPerDraw changes, so the next frame's else branch sets the final
                // full-width value.
                if (_elapsedmiliSeconds > _miliSecondsToMove)
                {
                    _elapsedmiliSeconds = _miliSecondsToMove;
                    moving = false;

                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        MM25DGame.Instance.Players[i].Dispose();
                    }

                    MM25DGame.Instance.Players.Clear();
                    return;
                }
                else
                {
                    // The slide is linear: with a 1280-pixel viewport, 500 ms gives 500 * 1280 /
                    // 1000 = 640 pixels.
                    _pixelsPerDraw = _elapsedmiliSeconds * _width / _miliSecondsToMove;
                }
            }
            else
            {
                _pixelsPerDraw = _width;
            }
            
            base.Update(gameTime , otherScreenHasFocus , coveredByOtherScreen);
        }
        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        public override void reAppear()
        {
            base.reAppear();
        }

        public override void Draw(GameTime gameTime)
        {
            MM25DGame.SpriteBatch.Begin();

            // X is _width - _pixelsPerDraw: at 0 the picture sits just past the right edge, and at
            // _width it covers the screen from x = 0.
            MM25DGame.SpriteBatch.Draw(_background,
                new Rectangle(_width - (int)_pixelsPerDraw, 0, _width, _height),
                Color.White);

            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
