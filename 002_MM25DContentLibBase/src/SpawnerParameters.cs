/*
 * Spawner settings held through SpawnerParameters' base-typed Params field; each subclass names
 * its type through GetClassName, and the camera-collide one pairs a bounding box with the
 * parameters of what it spawns.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class SpawnerParameters
	{
		public SpawnerParametersBase Params;
	}

	public abstract class SpawnerParametersBase
	{
		public string UniqueName;

		public abstract string GetClassName();
	}

	public class SpawnerParameters_CameraCollide : SpawnerParametersBase
	{
		public Vector3 BBoxSize;
		public Vector3 BBoxPosition;
		public SpawnableParametersBase SpawnableParams;

		[ContentSerializerAttribute(Optional = true)]
		public bool ZAxisBounded;

		[ContentSerializerAttribute(Optional = true)]
		public bool XAxisBounded;
		/// <summary>
		/// Left out, this stays Single.MaxValue, which no finite distance exceeds.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public float MinDistanceToPlayer = Single.MaxValue;

		public override string GetClassName()
		{
			return "MM25D.Spawner_CameraCollide";
		}
	}
}
