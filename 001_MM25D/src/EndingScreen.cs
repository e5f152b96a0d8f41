/*
 * Plays the ending video and times everything else against the video's play position rather than
 * game time: the winning robot and Wily slide up into view, three dialog boxes appear and
 * disappear in turn, and finally portraits of the one or two winners are drawn. The constructor
 * chooses textures, portrait x positions and dialog lines from the robot names, and LoadContent
 * loads the video and creates the player. Update starts playback on its first call, then compares
 * PlayPosition with SceneTimers to set the drawing flags and to add or remove the dialog
 * components from the game's component list. Draw draws nothing until that first Update has run.
 * Once the player reports Stopped, the screen hands both names to a CreditsScreen and removes
 * itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;


namespace MM25D
{
    /// <summary>
    /// This screen plays the ending movie and shows the dialog and portraits of the robots that beat the game
    /// </summary>
    public class EndingScreen : GameScreen
    {
        // Screen size .. stored as ints. Used a lot.
        int _width, _height;


        /// <summary>
        /// Created in LoadContent and used by both Update and Draw, so LoadContent must run before
        /// the first Update.
        /// </summary>
        private VideoPlayer _vplayer;
        Video _intro;


        // images of poses    
        Texture2D _wahwee;
        /// <summary>
        /// Drawn at x 600 during the slide-in, level with the Wily texture.
        /// </summary>
        Texture2D _robot1;
        Texture2D _robot1Portrait;
        /// <summary>
        /// Only loaded when a second robot name matches a case, and Draw only reads it when robot2
        /// is non-null.
        /// </summary>
        Texture2D _robot2Portrait;

        
        /// <summary>
        /// Update sets both flags and Draw reads them; renderRobots is on from SceneTimers[0] until
        /// SceneTimers[1], while renderPortraits turns on at SceneTimers[6] and is never cleared.
        /// </summary>
        bool renderRobots = false;
        bool renderPortraits = false;
        /// <summary>
        /// A null robot2 means a single winner; both names are passed on unchanged to
        /// CreditsScreen.
        /// </summary>
        string robot1;
        string robot2;

        /// <summary>
        /// _text0 appears once the slide-in ends, _text is shown from SceneTimers[2] to
        /// SceneTimers[3], and _text2 from SceneTimers[4] to SceneTimers[5].
        /// </summary>
        CutSceneText _text;
        CutSceneText _text2;
        CutSceneText _text0;
        /// <summary>
        /// Millisecond thresholds compared with the video's PlayPosition. Index 6 (21000) is lower
        /// than index 4 (21200), so the portraits appear about 200 ms before _text2 is added.
        /// </summary>
        static int[] SceneTimers = { 1700, 10300, 11000, 16000, 21200, 26100, 21000 };

        /// <summary>
        /// The sprites' y position moves from 768 (_startPos) up to 0 (_endPos); 768 is also the
        /// bottom edge used for the portraits in Draw.
        /// </summary>
        private float currentPosY;
        private float _startPos;
        private float _endPos;

        /// <summary>
        /// _elapsedTime counts milliseconds since SceneTimers[0], and _TargetTime is how long the
        /// slide lasts. For example, at play position 2800 ms the elapsed time is 1100, which is
        /// half of 2200, so currentPosY = 384.
        /// </summary>
        private float _elapsedTime;
        private float _TargetTime;

        /// <summary>
        /// [0] is the x of robot1's portrait and [1] the x of robot2's. With a partner, robot1
        /// moves 200 px to the right (100 px for DrLight and BadBoxArtMegaMan), and robot2's
        /// negative x pushes it partly past the left edge.
        /// </summary>
        private int[] EndRobots = new int[2];

        /// <summary>
        /// Once a time check passes, it stays true on every later frame, so these flags keep each
        /// dialog from being added more than once; firsttime makes playback start only on the first
        /// Update.
        /// </summary>
        bool text1shown = false;
        bool text2shown = false;
        bool text0shown = false;
        bool firsttime = true;

        public EndingScreen(string robot1Name, string robot2Name)
         {
             _wahwee = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_wily");
             robot1 = robot1Name;
             robot2 = robot2Name;

            // Worked example: "MegaMan" alone puts the portrait at x 275, and with a partner at
            // 475. A name that matches no case leaves the textures null and EndRobots[0] at 0.
            switch (robot1Name)
            {
                case "MegaMan":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_megaman");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_megaman_front");
                    if (robot2Name == null) EndRobots[0] = 275;
                    else EndRobots[0] = 475;
                    break;

                case "ProtoMan":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_protoman");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_protoman_front");
                    if (robot2Name == null) EndRobots[0] = 261;
                    else EndRobots[0] = 461;
                    break;

                case "Bass":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_bass");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_bass_front");
                    if (robot2Name == null) EndRobots[0] = 237;
                    else EndRobots[0] = 437;
                    break;

                case "Roll":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_roll");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_roll_front");
                    if (robot2Name == null) EndRobots[0] = 283;
                    else EndRobots[0] = 483;
                    break;

                case "DrLight":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_drlight");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_drlight_front");
                    if (robot2Name == null) EndRobots[0] = 223;
                    else EndRobots[0] = 323;
                    break;
                case "BadBoxArtMegaMan":
                    _robot1 = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_a_badboxartmegaman");
                    _robot1Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_badboxartmegaman_front");
                    if (robot2Name == null) EndRobots[0] = 223;
                    else EndRobots[0] = 323;
                    break;
            }
       
            // A null robot2Name matches no case, so no back portrait is loaded and EndRobots[1]
            // stays 0.
            switch (robot2Name)
            {
                case "MegaMan":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_megaman_back");
                    EndRobots[1] = -90;
                    break;

                case "ProtoMan":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_protoman_back");
                    EndRobots[1] = -92;
                    break;

                case "Bass":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_bass_back");
                    EndRobots[1] = -146;
                    break;

                case "Roll":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_roll_back");
                    EndRobots[1] = -143;
                    break;

                case "DrLight":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_drlight_back");
                    EndRobots[1] = -109;
                    break;

                case "BadBoxArtMegaMan":
                    _robot2Portrait = MM25DGame.Instance.Content.Load<Texture2D>("Content/Ending/Ending_scene_c_badboxartmegaman_back");
                    EndRobots[1] = -109;
                    break;
            }

            
            // The viewport size is read only once here, so Draw keeps using these values even if
            // the window is resized later.
            _width = (int)MM25DGame.Instance.Viewport.Width;
            _height = (int)MM25DGame.Instance.Viewport.Height;
            // The slide starts at y 768, at the bottom edge.
            currentPosY = 768;
            _startPos = currentPosY;
            _endPos = 0;

            _TargetTime = 2200;

            _text0 = new CutSceneText();
            _text0.Alpha = (byte)128;
            // Equals is called on robot1Name, so it must be non-null; a name not listed adds no
            // line to the dialog.
            if (robot1Name.Equals("MegaMan"))
                _text0.Texts.Add(new Text("Mega Man: You're going away for a long time, Wily.", 5000));
            else if (robot1Name.Equals("BadBoxArtMegaMan"))
                _text0.Texts.Add(new Text("Bad Box Art Mega Man: Crime never pays, you dastardly doctor.", 5000));
            else if (robot1Name.Equals("ProtoMan"))
                _text0.Texts.Add(new Text("Proto Man: Your luck has run out, Wily.", 5000));
            else if (robot1Name.Equals("Bass"))
                _text0.Texts.Add(new Text("Bass: So much for your plans, Doctor.", 5000));
            else if (robot1Name.Equals("Roll"))
                _text0.Texts.Add(new Text("Roll: Phew! That wasn't so hard.", 5000));
            else if (robot1Name.Equals("DrLight"))
                _text0.Texts.Add(new Text("Robot Dr. Light: Whew! That was a close call.", 5000));
            // In co-op, Wily's two-against-one line replaces whatever line the first robot was
            // given.
            if (robot2Name != null)
            {
                _text0.Texts.Clear();
                _text0.Texts.Add(new Text("Dr. Wily: Bah, two against one, it's not fair!", 5000));
            }

            _text = new CutSceneText();
            _text.Alpha = (byte)128;
            if (robot1Name.Equals("MegaMan"))
                _text.Texts.Add(new Text("Dr. Wily: Bah! I'll be out in no time, no prison cell can hold the great Dr. Wily!", 5000));
            else if (robot1Name.Equals("BadBoxArtMegaMan"))
                _text.Texts.Add(new Text("Dr. Wily: Fool! I'll be out in no time... Hmm, you look... Different, somehow...", 5000));
            else if (robot1Name.Equals("ProtoMan"))
                _text.Texts.Add(new Text("Dr. Wily: Curse you Proto Man! You're nothing but a second-rate robot!", 5000));
            else if (robot1Name.Equals("Bass"))
                _text.Texts.Add(new Text("Dr. Wily: Bass, why do you oppose me, the one who created you!?", 5000));
            else if (robot1Name.Equals("Roll"))
                _text.Texts.Add(new Text("Dr. Wily: This can't be... The great Dr. Wily, defeated by a mere household robot!?", 5000));
            else if (robot1Name.Equals("DrLight"))
                _text.Texts.Add(new Text("Dr. Wily: Insolent fool! When I get free I'll show you why I, Dr. Wily am the most\nbrilliant scientist!", 5000));
            if (robot2Name != null)
            {
                _text.Texts.Clear();
                _text.Texts.Add(new Text("Dr. Wily: I'll be out in no time, you'll see, no prison cell can hold the great Dr. Wily!", 5000));
            }

            _text2 = new CutSceneText();
            _text2.Alpha = (byte)128;
            if (robot1Name.Equals("MegaMan"))
                _text2.Texts.Add(new Text("Mega Man: And I'll be here to put a stop to your villainy.", 5000));
            else if (robot1Name.Equals("BadBoxArtMegaMan"))
                _text2.Texts.Add(new Text("Bad Box Art Mega Man: Justice always prevails!", 5000));
            else if (robot1Name.Equals("ProtoMan"))
                _text2.Texts.Add(new Text("Proto Man: See you around, Doctor.", 5000));
            else if (robot1Name.Equals("Bass"))
                _text2.Texts.Add(new Text("Bass: Hmph. Because you get in my way. I'll be the one to defeat Mega Man!", 5000));
            else if (robot1Name.Equals("Roll"))
                _text2.Texts.Add(new Text("Roll: I'll mop the floor with you any day, Wily!", 5000));
            else if (robot1Name.Equals("DrLight"))
                _text2.Texts.Add(new Text("Robot Dr. Light: I hope you rethink your goals, Albert.", 5000));
            // In co-op, both robots share one closing line spoken under the first robot's display
            // name.
            if (robot2Name != null)
            {
                _text2.Texts.Clear();
                // "Bass" and "Roll" already read as display names, so only the other ids are
                // mapped to spaced names.
                string s = robot1Name;
                if (robot1Name.Equals("MegaMan"))
                    s = "Mega Man";
                else if (robot1Name.Equals("ProtoMan"))
                    s = "Proto Man";
                else if (robot1Name.Equals("DrLight"))
                    s = "Robot Dr. Light";
                else if (robot1Name.Equals("BadBoxArtMegaMan"))
                    s = "Bad Box Art Mega Man";
                _text2.Texts.Add(new Text(s + ": See you around, Doctor.", 5000));
            }
        }



        /// <summary>
        /// Load graphics content for the game
        /// </summary>
        public override void LoadContent()
        {
            // The video must be loaded here because Update's first call plays it.
            _intro = MM25DGame.Instance.Content.Load<Video>("Content/Ending/EndingMovie");
            _vplayer = new VideoPlayer();
            base.LoadContent();
        }


        /// <summary>
        /// Update the ending scene - follow the movie position to show robots, texts and portraits
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // On the first frame the video starts, its volume is taken from the configured sound
            // volume, and the "YouAreWinnar" track starts alongside it.
            if (firsttime)
            {
                _vplayer.Play(_intro);
                _vplayer.Volume = Configuration.Data.Audio.SoundVolume;
                AudioPlayer.Play("YouAreWinnar", false);
                firsttime = false;
            }
            // Every time step below reads the same play position, so the dialog and sprites stay
            // in step with the video even if frames are slow.
            TimeSpan t = _vplayer.PlayPosition;
            if (t.TotalMilliseconds >= SceneTimers[0])
            {
                renderRobots = true;
            }
            // From here on _text0 is removed on every frame; removing it when it is already gone
            // has no effect.
            if (t.TotalMilliseconds >= SceneTimers[1])
            {
                // Removing Dr.Wily VS robot text.
                renderRobots = false;
                MM25DGame.Instance.Components.Remove(_text0);
            }

            // This is negative before SceneTimers[0], but renderRobots is still false then, so the
            // value is not used.
            _elapsedTime = (float)( t.TotalMilliseconds - SceneTimers[0] );

            // Lerp robot scene
            if (renderRobots && _elapsedTime <= _TargetTime)
                currentPosY = MathHelper.Lerp(_startPos, _endPos, _elapsedTime / _TargetTime);
            else
            {
                // Towards the end, we display Dr.Wily VS robot text
                if (renderRobots && !MM25DGame.Instance.Components.Contains(_text0) && !text0shown)
                {
                    MM25DGame.Instance.Components.Add(_text0);
                    text0shown = true;
                }
                currentPosY = _endPos;
            }

            // Without text1shown, _text would be added again on the frame after it is removed at
            // SceneTimers[3], because this time check stays true.
            if (t.TotalMilliseconds >= SceneTimers[2])
                if (!MM25DGame.Instance.Components.Contains(_text) && !text1shown)
                {
                    MM25DGame.Instance.Components.Add(_text);
                    text1shown = true;
                }
            if (t.TotalMilliseconds >= SceneTimers[3])
                if (MM25DGame.Instance.Components.Contains(_text))
                    MM25DGame.Instance.Components.Remove(_text);
            // This follows the same add-once pattern as _text, over the SceneTimers[4] to
            // SceneTimers[5] window.
            if (t.TotalMilliseconds >= SceneTimers[4])
                if (!MM25DGame.Instance.Components.Contains(_text2) && !text2shown)
                {
                    MM25DGame.Instance.Components.Add(_text2);
                    text2shown = true;
                }
            if (t.TotalMilliseconds >= SceneTimers[5])
                if (MM25DGame.Instance.Components.Contains(_text2))
                    MM25DGame.Instance.Components.Remove(_text2);
            if (t.TotalMilliseconds >= SceneTimers[6])
                renderPortraits = true;
            // Play is always called on the first Update before this check, so Stopped here means
            // the video has finished. Control then passes to the credits with both robot names.
            if (_vplayer.State == MediaState.Stopped)
            {
                ScreenManager screenManager = MM25DGame.ScreenManager;
                screenManager.AddScreen(new CreditsScreen(MM25DGame.Instance, "EndingScreen", robot1, robot2),null);
                screenManager.RemoveScreen(this);
                // Only _text is disposed here; _text0 and _text2 were removed from the components
                // earlier and are not disposed.
                _text.Dispose();
            }
        }


        /// <summary>
        /// Draw the ending movie with the robots and portraits.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Render backround image
            if (firsttime) return; // The video won't load in the first frame

            // The destination size is the viewport divided by OverlayScale, so after
            // OverlayTransform the video fills the whole viewport.
            MM25DGame.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, MM25DGame.Instance.OverlayTransform);
            MM25DGame.SpriteBatch.Draw(_vplayer.GetTexture(),
                    new Rectangle(0, 0, (int)(_width / MM25DGame.Instance.OverlayScale.X), (int)(_height / MM25DGame.Instance.OverlayScale.Y)),
                    null, Color.White);
            // Render robot wiki portrait
            if (renderRobots)
            {
                // The robot and Wily share currentPosY, so they slide together, with the robot at
                // x 600 and Wily at x 150.
                MM25DGame.SpriteBatch.Draw(_robot1,
                    new Vector2(600, currentPosY),
                    Color.White);
                MM25DGame.SpriteBatch.Draw(_wahwee,
                    new Vector2(150, currentPosY),
                    Color.White);
            }
            if (renderPortraits)
            {
                if (robot2 != null)
                {
                    // Both portraits are bottom-aligned to y 768. The partner is drawn first, so
                    // robot1's portrait sits on top where they overlap.
                    MM25DGame.SpriteBatch.Draw(_robot2Portrait,
                        new Vector2(EndRobots[1], 768 - _robot2Portrait.Height),
                        Color.White);

                }
                MM25DGame.SpriteBatch.Draw(_robot1Portrait,
                    new Vector2(EndRobots[0], 768 - _robot1Portrait.Height),
                    Color.White);
            }

            MM25DGame.SpriteBatch.End();
        }

    }
}
