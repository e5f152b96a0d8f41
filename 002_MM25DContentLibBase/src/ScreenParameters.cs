/*
 * Background music for a screen: track lists and loop tracks, with separate remix variants.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class ScreenParameters
	{
		public List<string> BGMusic;
		public string BGMusicLoop;

		public List<string> BGMusicRemix;
		public string BGMusicLoopRemix;
	}
}
