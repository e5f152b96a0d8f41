/*
 * Runs the title screen. On load it resets the run's save data, picks a random background and
 * music track among the unlocked characters, and shows the main menu. Update counts idle seconds
 * while the main menu is visible; after 30 of them it hides the menus and plays an intro video.
 * When playback stops (because the video ends, a key is pressed or the game loses focus), it
 * restores the music and the main menu. HandleInput matches player one's presses against seven
 * button sequences, tracked in the static cheatindx array, and toggles flags in Globals.KhatCheats
 * when one completes. Other screens can set which difficulty sprite Draw overlays on the
 * background.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    class TitleScreen : GameScreen
    {
        /// <summary>
        /// Static, so the texture last chosen by any instance's LoadContent is the one every
        /// instance draws.
        /// </summary>
        private static Texture2D _background;
        private Texture2D easy, medium, hard;

        private int _width;
        private int _height;
        private VideoPlayer _vplayer;
        private Video _intro;
        private String _musicFile;
        private Vector2 _robotPos;


        public enum State { ROBOTAPPEARING, IDLE, VIDEO }
        private float _totalElapsed = 0f;
        /// <summary>
        /// Seconds spent in IDLE with the main menu showing since the last key press. It drives
        /// both the cheat time window and the video trigger.
        /// </summary>
        private float _timeInIntro = 0;
        /// <summary>
        /// LoadContent sets this to IDLE; after that, Update only moves it between IDLE and VIDEO.
        /// </summary>
        private State _state = State.ROBOTAPPEARING;
        /// <summary>
        /// Idle seconds before the intro video starts; Update compares _timeInIntro against it.
        /// </summary>
        private float _secondsbeforeplayingvideo = 30f;

        /// <summary>
        /// Each row is one button sequence, written in the tokens GetInput returns. The row index
        /// selects the effect in HandleInput's switch.
        /// </summary>
        public static string[][] cheats = new string[][]
        {
            new string[]{ "RIGHT","RIGHT","LEFT","LEFT","DOWN","DOWN","UP","UP"},
            new string[]{ "UP", "UP", "DOWN", "DOWN", "LEFT", "RIGHT", "LEFT", "RIGHT","B","A"},
            new string[]{ "UP","DOWN","LEFT","RIGHT","RIGHT","LEFT","DOWN","UP"},
            new string[]{ "LEFT","RIGHT","LEFT","RIGHT","DOWN","UP"},
            new string[]{ "UP","DOWN","UP","DOWN","LEFT","RIGHT","RIGHT","LEFT"},
            new string[]{ "RIGHT", "A","RIGHT","RIGHT", "A", "RIGHT", "RIGHT", "RIGHT", "A"},
            new string[]{ "DOWN", "R", "UP", "L", "A", "B"}
        };
        /// <summary>
        /// Holds, for each row of cheats, the position of the next expected token. It is static, so
        /// progress is shared by all instances and carries over when a new TitleScreen is created.
        /// Its length must match the number of rows.
        /// </summary>
        public static int[] cheatindx = new int[7];

        private int cheatcount = cheats.Length;

        /// <summary>
        /// The game argument is not used. The constructor only clears ScreenShake and assigns
        /// robotp1 0 and robotp2 1.
        /// </summary>
        public TitleScreen(Game game)
        {
            Globals.ScreenShake = false;

            Globals.robotp1 = 0;
            Globals.robotp2 = 1;
        }

        public override void LoadContent()
        {
            Globals.nowahwee = true;

            // Loading the title starts a fresh run: lives, defeated stages, energy tanks, elapsed
            // time and secrets are reset below and then written out by Configuration.Save.
            Configuration.Data.Save.lives1 = 9;
            Configuration.Data.Save.lives2 = 9;
            // GetType().Name makes this Content/Params/Screens/TitleScreen.
            String path = "Content/Params/Screens/" + GetType().Name;
            MenuScreen = new Screen();
            MenuScreen.Load(path);
            // Each music list gets the intro parts from the parameters first and the loop track
            // appended last, for both the normal and the remix set.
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

            // A new bool array holds only false, so copying it clears the first nine
            // defeated-stage flags.
            bool[] Temp = new bool[9];
            for (int i = 0; i <= 8; i++)
            {
                Configuration.Data.Save.defeatedStages[i] = Temp[i];
            }

            Configuration.Data.Save.etank1 = 0;
            Configuration.Data.Save.etank2 = 0;
            Configuration.Data.Save.elapsedTime = 0;

            for (int i = 0; i < Configuration.Data.Save.Secrets.Length; i++)
                Configuration.Data.Save.Secrets[i] = false;

            Configuration.Save();

            _robotPos = new Vector2(MM25DGame.Instance.Viewport.Width, 0);

            easy = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/DifficultyEasy");
            medium = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/DifficultyNormal");
            hard = MM25DGame.Instance.Content.Load<Texture2D>("Content/Screens/DifficultyHard");
            _intro = MM25DGame.Instance.Content.Load<Video>("Content/TitleScreen/megaman25d_intro");
            _vplayer = new VideoPlayer();
            // Each pass draws 1 to 6, since Next's upper bound is exclusive. 1 falls to default
            // and 2 is handled directly; both always succeed. 3 to 6 succeed only when the named
            // robot is in availableRobots; otherwise needbg stays false and the loop draws again.
            // With nothing unlocked, the default background and the second one each come up half
            // the time.
            System.Random rng = new System.Random();
            bool needbg = false;
            do
            {
                int num = rng.Next(1, 7);
                switch (num)
                {
                    default:
                        _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_megamanbg");
                        needbg = true;
                        _musicFile = "TitleScreen/Mega";
                        break;
                    case 2:
                        _musicFile = "TitleScreen/title2";
                        _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_protomanbg");
                        needbg = true;
                        break;
                    case 3:
                        if (Configuration.Data.Save.availableRobots.Contains("Bass"))
                        {
                            needbg = true;
                            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_bassbg");
                            _musicFile = "TitleScreen/Bass";
                        }
                        break;
                    // _musicFile is set before the unlock check here. If the check fails the loop
                    // repeats, and the next succeeding branch overwrites it, because every
                    // succeeding branch assigns _musicFile.
                    case 4:
                        _musicFile = "TitleScreen/Proto";
                        if (Configuration.Data.Save.availableRobots.Contains("DrLight"))
                        {
                            needbg = true;
                            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_drlightbg");
                        }
                        break;
                    case 5:
                        if (Configuration.Data.Save.availableRobots.Contains("Roll"))
                        {
                            needbg = true;
                            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_rollbg");
                            _musicFile = "TitleScreen/Roll";
                        }
                        break;
                    case 6:
                        if (Configuration.Data.Save.availableRobots.Contains("BadBoxArtMegaMan"))
                        {
                            needbg = true;
                            _background = MM25DGame.Instance.Content.Load<Texture2D>("Content/TitleScreen/titlescreen_badboxartmegamanbg");
                            _musicFile = "TitleScreen/BadBoxArtMega";
                        }
                        break;
                }
            } while (!needbg);
            AudioPlayer.Stop();
            AudioPlayer.Play(_musicFile, true);
            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;

            // Replaces the initial ROBOTAPPEARING state, so the idle count starts on the first
            // Update.
            _state = State.IDLE;
            _timeInIntro = 0;

            Menu_Main.Show(null);

            base.LoadContent();
        }

        /// <summary>
        /// Maps player one's newly pressed button to the token used in cheats, or returns an empty
        /// string when none of these buttons was pressed. Each match overwrites inp, so when
        /// several buttons go down in one frame the last one checked wins; for example, UP and
        /// SHOOT together give "A".
        /// </summary>
        private static string GetInput(InputState input)
        {
            string inp = "";

            PlayerIndex playerIndex;
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.RIGHT, out playerIndex))
            {
                inp = "RIGHT";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.LEFT, out playerIndex))
            {
                inp = "LEFT";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.UP, out playerIndex))
            {
                inp = "UP";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.DOWN, out playerIndex))
            {
                inp = "DOWN";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.JUMP, out playerIndex))
            {
                inp = "B";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.SHOOT, out playerIndex))
            {
                inp = "A";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.NEXTWPN, out playerIndex))
            {
                inp = "R";
            }
            if (input.IsNewKeyPress(PlayerIndex.One, Configuration.inputButtons.PREVWPN, out playerIndex))
            {
                inp = "L";
            }

            return inp;
        }

        public override void HandleInput(InputState input)
        {
            string inp = "";
            // Only frames with a fresh press count. An unrelated key yields "", which matches no
            // token and so resets every sequence.
            if (input.IsThereANewKeyPress())
            {
                inp = GetInput(input);

                for (int i = 0; i < cheatcount; i++)
                {
                    // Presses from other players leave all progress unchanged, since the break
                    // comes before any index is touched.
                    if (input.player != PlayerIndex.One) break;
                    // A press advances a sequence only if it is the next expected token. Any press
                    // resets _timeInIntro, and Update clears all progress once the idle count
                    // reaches 1, so in practice presses must come within about a second of each
                    // other.
                    if (inp == cheats[i][cheatindx[i]] && _timeInIntro < 3)
                    {
                        // The sequence is complete when the index passes its last token. Its
                        // effect runs and the index returns to 0 so it can be entered again.
                        if (++cheatindx[i] >= cheats[i].Length)
                        {
                            switch (i)
                            {
                                // Sequence 0 has no case and takes default, so completing it only
                                // resets its index.
                                default:
                                    break;
                                case 1:
                                    // Switching this flag on also sets both players' lives to 30;
                                    // switching it off leaves lives as they are.
                                    if (Globals.KhatCheats[1])
                                    {
                                        Globals.KhatCheats[1] = false;
                                    }
                                    else
                                    {
                                        Globals.KhatCheats[1] = true;
                                        Configuration.Data.Save.lives1 = 30;
                                        Configuration.Data.Save.lives2 = 30;
                                    }
                                    AudioPlayer.PlaySfx("item_get");
                                    break;
                                case 2:
                                    Globals.KhatCheats[2] = !Globals.KhatCheats[2];
                                    AudioPlayer.PlaySfx("weapon_tornado_blow");
                                    break;
                                case 3:
                                    Globals.KhatCheats[3] = !Globals.KhatCheats[3];
                                    AudioPlayer.PlaySfx("vs_point");
                                    break;
                                case 4:
                                    Globals.KhatCheats[4] = !Globals.KhatCheats[4];
                                    AudioPlayer.PlaySfx("boss_loop");
                                    break;
                                case 5:
                                    Globals.KhatCheats[5] = !Globals.KhatCheats[5];
                                    AudioPlayer.PlaySfx("chargeshot_discharge");
                                    break;
                                case 6:
                                    Globals.KhatCheats[6] = !Globals.KhatCheats[6];
                                    AudioPlayer.PlaySfx("x_hadoken");
                                    break;
                            }
                            cheatindx[i] = 0;
                        }
                    }
                    else
                    {
                        // A wrong token resets to the start without being rechecked as a first
                        // token. For the sequence RIGHT RIGHT LEFT, pressing RIGHT three times
                        // leaves the index at 0, not 1.
                        cheatindx[i] = 0;
                    }
                }
                // Any press restarts the idle count and stops the intro video; Update then sees
                // the stopped player and returns to IDLE.
                _timeInIntro = 0;
                _vplayer.Stop();
            }
            base.HandleInput(input);
        }

        /// <summary>
        /// Hides every registered game component that is a Menu, used before the video starts and
        /// before the main menu is shown again.
        /// </summary>
        public void HideAllMenus()
        {
            foreach (GameComponent component in MM25DGame.Instance.Components)
            {
                if (component is Menu)
                {
                    (component as Menu).Hide();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Stopping playback when the game loses focus also ends VIDEO state in the check
            // below, on this same frame.
            if (!MM25DGame.Instance.IsActive)
            {
                _vplayer.Stop();
            }
            // Read every frame so Draw's full-screen rectangles follow viewport changes.
            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _totalElapsed += elapsed;

            if (_state == State.IDLE)
            {
                _robotPos.X = MM25DGame.Instance.Viewport.Width / 2;
            }

            // The video has ended or been stopped: the music restarts and only the main menu is
            // shown again.
            if (_state == State.VIDEO && _vplayer.State == MediaState.Stopped)
            {
                _state = State.IDLE;

                AudioPlayer.Stop();
                AudioPlayer.Play(_musicFile, true);
                _robotPos.X = MM25DGame.Instance.Viewport.Width;
                HideAllMenus();
                Menu_Main.Show(null);
            }

            if (_state == State.IDLE)
                _timeInIntro += elapsed;

            // While the main menu is hidden the idle count is held at 0, so neither the cheat
            // reset nor the video can start.
            if (Menu_Main._menu.CurrentState == Menu.State.hidden)
            {
                _timeInIntro = 0;
            }

            // After a second without presses, all partial sequences are dropped.
            if (_timeInIntro >= 1)
            {
                for (int i = 0; i < cheatcount; i++)
                {
                    cheatindx[i] = 0;
                }
            }

            // At 30 idle seconds the intro video starts at the sound-effect volume, with menus
            // hidden and music stopped until playback stops.
            if (_timeInIntro >= _secondsbeforeplayingvideo)
            {
                _timeInIntro = 0;
                _state = State.VIDEO;
                _vplayer.Play(_intro);
                _vplayer.Volume = Configuration.Data.Audio.SoundVolume;
                HideAllMenus();
                AudioPlayer.Stop();
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        }

        /// <summary>
        /// Stops and disposes the video player and stops the music; the player is not used again
        /// after this.
        /// </summary>
        public override void UnloadContent()
        {
            _vplayer.Stop();
            _vplayer.Dispose();
            AudioPlayer.Stop();
            base.UnloadContent();
        }

        /// <summary>
        /// Runs when this screen becomes current again. It sets both players' lives to 4 (not the 9
        /// that LoadContent sets), saves, and calls ChangeMusic.
        /// </summary>
        public override void reAppear()
        {
            Configuration.Data.Save.lives1 = 4;
            Configuration.Data.Save.lives2 = 4;
            Configuration.Save();
            ChangeMusic();

            base.reAppear();
        }

        #region Difficulty Selection

        /// <summary>
        /// When true, Draw overlays the difficulty sprite selected by difficulty.
        /// </summary>
        private bool showdif;

        /// <summary>
        /// This shows the difficulty being drawn as a sprite.
        /// </summary>
        /// <param name="show">Whether to show it or not</param>
        public void ShowDifficulty(bool show)
        {
            showdif = show;
        }

        private int difficulty; //Use theese ints to check with a switch case which sprite to draw 
        /// <summary>
        /// Chooses the difficulty
        /// </summary>
        /// <param name="diff">The difficulty index used by the sprite renderer</param>
        public void SetDifficulty(int diff)
        {
            difficulty = diff;
        }
        #endregion

        /// <summary>
        /// Full-screen rectangles are the viewport size divided by OverlayScale. For example, a
        /// 1920-wide viewport with an X scale of 1.5 gives a width of 1280 in the coordinates given
        /// to OverlayTransform.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            // The background and the difficulty sprite are skipped in VIDEO, leaving the video
            // frame as the only thing drawn.
            if (_state != State.VIDEO)
            {
                MM25DGame.SpriteBatch.Draw(_background, new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), null, Color.White);
                if (showdif)
                {
                    // Only 0, 1 and 2 draw a sprite, all at (300, 390); any other value draws
                    // nothing.
                    switch (difficulty)
                    {
                        default:
                            break;
                        case 0:
                            MM25DGame.SpriteBatch.Draw(easy, new Vector2(300, 390), Color.White);
                            break;
                        case 1:
                            MM25DGame.SpriteBatch.Draw(medium, new Vector2(300, 390), Color.White);
                            break;
                        case 2:
                            MM25DGame.SpriteBatch.Draw(hard, new Vector2(300, 390), Color.White);
                            break;
                    }
                }
            }

            // If the state is VIDEO but the player has already stopped, this frame draws neither
            // the background nor the video.
            if (_state == State.VIDEO && _vplayer.State != MediaState.Stopped)
            {
                MM25DGame.SpriteBatch.Draw(_vplayer.GetTexture(), new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)), null, Color.White);
            }
            MM25DGame.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
