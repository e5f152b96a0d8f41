/*
 * Texture entries read as content, each with a name, frame count, time per frame and alpha flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class TextureParameters
	{
		public List<TextureData> Data;
	}
	
	public class TextureData
	{
		public string							Name;
		public short							FrameCount;
		public float							TimePerFrame;
		public bool								UsesAlpha;
	}
}
