/*
 * Loads and holds a screen's parameters and background music lists, and releases shared animation
 * data on unload. Load reads a ScreenParameters asset through the game's content manager and
 * throws if nothing is loaded afterwards. Unload clears the loaded flag together with global
 * loading state.
 */
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;

namespace MM25D
{
    public class Screen
    {
        private bool _isLoaded;
        string _screenAsset = "";
        private MM25DContentLibBase.ScreenParameters _screenParams;

        System.Collections.Generic.List<string> _bgMusic = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> _bgMusicRemix = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.List<string> BGMusic
        {
            get { return _bgMusic; }
        }

        public System.Collections.Generic.List<string> BGMusicRemix
        {
            get { return _bgMusicRemix; }
        }

        public ScreenParameters ScreenParameters
        {
            get { return _screenParams; }
        }

        static Screen _instance;
        public Screen()
        {
        }

        public static Screen Instance
        {
            get { return _instance; }
        }

        public void Load(string ParamsXml)
        {
            // Once parameters are loaded, later calls skip loading and keep the current
            // parameters, whatever asset name they pass.
            if (!_isLoaded && !_screenAsset.Equals(ParamsXml))
            {
                try
                {
                    _screenParams = MM25DGame.Instance.Content.Load<ScreenParameters>(ParamsXml);
                    _isLoaded = true;
                }
                catch
                {
                    // Any load failure is swallowed here and reported through the exception below
                    // instead.
                    _isLoaded = false;
                    _screenParams = null;
                }
            }
            if (!_isLoaded)
                throw new System.Exception();
        }

        public void Unload()
        {
            Globals.loaded = false;
            _isLoaded = false;
            Globals.AnimationSets.Clear();
            // A collection is forced right after the animation sets are cleared, so their memory
            // is reclaimed at this point rather than later.
            System.GC.Collect();
        }
    }
}
