/*
 * Describes named animation sets read as content; each sequence names an asset, its frame count
 * and per-frame durations.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class AnimSetData
	{
		public string							Name;

		public List<AnimSeqData>				Data;
	}
	
	public class AnimSeqData
	{
		public string							Name;
		public string Asset;
		public int NumFrames;
		public float[] FrameDurations;
	}
}
